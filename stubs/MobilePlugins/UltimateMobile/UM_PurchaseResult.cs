// Stand-in for Ultimate Mobile's UM_PurchaseResult: the store's answer to one purchase, with the platform's purchase details.
public class UM_PurchaseResult
{
    public UM_PurchaseResult(bool isSuccess, UM_InAppProduct product)
    {
        this.isSuccess = isSuccess;
        this.product = product;
    }

    public bool isSuccess { get; private set; }

    public UM_InAppProduct product { get; private set; }

    /// <summary>
    /// Null off iOS.
    /// </summary>
    public IOSStoreKitResult IOS_PurchaseInfo { get; internal set; }

    /// <summary>
    /// Null on iOS and for a purchase that did not go through.
    /// </summary>
    public GooglePurchaseTemplate Google_PurchaseInfo { get; internal set; }

    public int ResponceCode { get; internal set; }
}
