// Stand-in for the iOS StoreKit purchase details that Ultimate Mobile hands back (UM_PurchaseResult.IOS_PurchaseInfo).
public class IOSStoreKitResult
{
    public IOSTransactionErrorCode TransactionErrorCode { get; internal set; }

    public string Receipt { get; internal set; }

    public string TransactionIdentifier { get; internal set; }
}
