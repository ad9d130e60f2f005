// Stand-in machinery for the PlayFab server (not SDK API): checks a Facebook or Google access token with the provider, which here is the in-process sign-in stand-in, and names the player it stands for.
namespace PlayFab.Internal
{
    internal static class IdentityProviders
    {
        /// <summary>
        /// A Facebook token is valid when it is the signed-in Facebook player's token.
        /// </summary>
        public static bool TryResolveFacebook(string accessToken, out string facebookId, out string fullName)
        {
            facebookId = null;
            fullName = null;
            if (string.IsNullOrEmpty(accessToken))
            {
                return false;
            }

            SPFacebook facebook = SA_Singleton<SPFacebook>.Instance;
            if (!facebook.IsLoggedIn || facebook.AccessToken != accessToken || string.IsNullOrEmpty(facebook.UserId))
            {
                return false;
            }

            facebookId = facebook.UserId;
            // The name is known once the game has loaded the Facebook profile.
            fullName = facebook.userInfo != null ? facebook.userInfo.FirstName : null;
            return true;
        }

        /// <summary>
        /// A Google token is valid when it is the token Google Play handed to the signed-in
        /// game-services player.
        /// </summary>
        public static bool TryResolveGoogle(string accessToken, out string googleId)
        {
            googleId = null;
            if (string.IsNullOrEmpty(accessToken))
            {
                return false;
            }

            GooglePlayManager googlePlay = SA_Singleton<GooglePlayManager>.Instance;
            UM_Player player = SA_Singleton<UM_GameServiceManager>.Instance.Player;
            if (googlePlay.loadedAuthToken != accessToken || player == null || string.IsNullOrEmpty(player.PlayerId))
            {
                return false;
            }

            googleId = player.PlayerId;
            return true;
        }
    }
}
