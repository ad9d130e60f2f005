// Stand-in for the PlayFab.ClientModels login requests and result (custom id, Facebook, Game Center, Google).
namespace PlayFab.ClientModels
{
    public class LoginWithCustomIDRequest
    {
        public string TitleId;
        public bool? CreateAccount;
        public string CustomId;
    }

    public class LoginWithFacebookRequest
    {
        public string AccessToken;
    }

    public class LoginWithGameCenterRequest
    {
        public string PlayerId;
    }

    public class LoginWithGoogleAccountRequest
    {
        public string AccessToken;
    }

    public class LoginResult
    {
        public string PlayFabId;
    }
}
