// Stand-in for Android Native's GooglePlayManager: LoadToken gives an OAuth token for the player signed in to game services, on a later frame.
using System;
using UnityEngine;

public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
    public static event Action<string> ActionOAuthTokenLoaded;

    private string authToken;

    /// <summary>
    /// Null until LoadToken has answered for a signed-in player.
    /// </summary>
    public string loadedAuthToken
    {
        get { return authToken; }
    }

    public void LoadToken()
    {
        MobilePluginsRunner.Schedule(() =>
        {
            // Only a player signed in to game services has a token; the same player always gets
            // the same one.
            UM_Player player = UM_GameServiceManager.Instance.Player;
            string token = player != null ? "google-token-" + player.PlayerId : string.Empty;
            if (player != null)
            {
                authToken = token;
            }

            Debug.Log("GooglePlayManager: token " + (player != null ? "loaded" : "not available, no player signed in"));
            Action<string> handler = ActionOAuthTokenLoaded;
            if (handler != null)
            {
                handler(token);
            }
        });
    }
}
