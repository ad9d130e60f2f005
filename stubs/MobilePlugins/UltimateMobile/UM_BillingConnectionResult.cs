// Stand-in for Ultimate Mobile's UM_BillingConnectionResult: the store's answer to a connection request.
public class UM_BillingConnectionResult
{
    public UM_BillingConnectionResult(bool isSuccess)
    {
        this.isSuccess = isSuccess;
    }

    public bool isSuccess { get; private set; }
}
