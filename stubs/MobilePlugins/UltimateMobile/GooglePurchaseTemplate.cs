// Stand-in for the Google Play purchase details that Ultimate Mobile hands back (UM_PurchaseResult.Google_PurchaseInfo).
public class GooglePurchaseTemplate
{
    public string OriginalJson { get; internal set; }

    public string Signature { get; internal set; }
}
