// Stand-in for the iOS StoreKit transaction error codes that Ultimate Mobile reports (StoreKit's own numbering).
public enum IOSTransactionErrorCode
{
    SKErrorPaymentCanceled = 2
}
