// Stand-in for PlayFab.PlayFabErrorCode: the error codes the game tests and those the in-process server answers with.
namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        Unknown,
        InvalidParams,
        NotAuthenticated,
        AccountNotFound,
        AccountAlreadyLinked,
        LinkedAccountAlreadyClaimed,
        AccountNotLinked,
        InvalidFacebookToken,
        InvalidGoogleToken,
        FacebookAPIError,
        ItemNotFound,
        NoRemainingUses,
        CloudScriptNotFound,
        InvalidReceipt,
        ReceiptAlreadyUsed
    }
}
