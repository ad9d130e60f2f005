// Stand-in for the PlayFab.ClientModels store receipt validation requests and results (App Store, Google Play).
namespace PlayFab.ClientModels
{
    public class ValidateIOSReceiptRequest
    {
        public string ReceiptData;
        public string CurrencyCode;
        public int PurchasePrice;
    }

    public class ValidateIOSReceiptResult
    {
    }

    public class ValidateGooglePlayPurchaseRequest
    {
        public string ReceiptJson;
        public string Signature;
        public string CurrencyCode;
        public uint? PurchasePrice;
    }

    public class ValidateGooglePlayPurchaseResult
    {
    }
}
