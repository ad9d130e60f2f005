// Stand-in for the PlayFab.ClientModels account link and unlink requests and results (Facebook, Game Center, Google).
namespace PlayFab.ClientModels
{
    /// <summary>
    /// PlayFab's request also takes ForceLink, which this stub lacks.
    /// </summary>
    public class LinkFacebookAccountRequest
    {
        public string AccessToken;
    }

    public class LinkFacebookAccountResult
    {
    }

    public class LinkGameCenterAccountRequest
    {
        public string GameCenterId;
    }

    public class LinkGameCenterAccountResult
    {
    }

    public class LinkGoogleAccountRequest
    {
        public string AccessToken;
    }

    public class LinkGoogleAccountResult
    {
    }

    public class UnlinkFacebookAccountRequest
    {
    }

    public class UnlinkFacebookAccountResult
    {
    }

    public class UnlinkGameCenterAccountRequest
    {
    }

    public class UnlinkGameCenterAccountResult
    {
    }

    public class UnlinkGoogleAccountRequest
    {
    }

    public class UnlinkGoogleAccountResult
    {
    }
}
