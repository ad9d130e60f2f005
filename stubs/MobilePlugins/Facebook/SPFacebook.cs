// Stand-in for Stan's Assets SPFacebook (Facebook SDK wrapper): Login signs in the local player named by the settings; each answer comes through the static events on a later frame.
using System;
using UnityEngine;

public class SPFacebook : SA_Singleton<SPFacebook>
{
    public static event Action OnInitCompleteAction;
    public static event Action<FB_Result> OnAuthCompleteAction;
    public static event Action<FB_Result> OnUserDataRequestCompleteAction;

    private bool isInited;
    private string userId;
    private string accessToken;
    private FB_UserInfo loadedUserInfo;

    public bool IsInited
    {
        get { return isInited; }
    }

    public bool IsLoggedIn
    {
        get { return !string.IsNullOrEmpty(accessToken); }
    }

    /// <summary>
    /// The signed-in player's id, or an empty string when no one is signed in.
    /// </summary>
    public string UserId
    {
        get { return userId ?? string.Empty; }
    }

    /// <summary>
    /// A token that stands for the signed-in player: the same player always gets the same token.
    /// </summary>
    public string AccessToken
    {
        get { return accessToken ?? string.Empty; }
    }

    /// <summary>
    /// Null until LoadUserData has answered.
    /// </summary>
    public FB_UserInfo userInfo
    {
        get { return loadedUserInfo; }
    }

    public void Init()
    {
        MobilePluginsRunner.Schedule(() =>
        {
            isInited = true;
            Action handler = OnInitCompleteAction;
            if (handler != null)
            {
                handler();
            }
        });
    }

    public void Login()
    {
        MobilePluginsRunner.Schedule(() =>
        {
            // Facebook names the player with an id of its own, never the game-services id.
            userId = "fb-" + MobilePluginsSettings.PlayerId;
            accessToken = "fb-token-" + userId;
            Debug.Log("SPFacebook: signed in " + userId);

            Action<FB_Result> handler = OnAuthCompleteAction;
            if (handler != null)
            {
                handler(new FB_LoginResult(true, false));
            }
        });
    }

    public void Logout()
    {
        userId = null;
        accessToken = null;
        loadedUserInfo = null;
        Debug.Log("SPFacebook: signed out");
    }

    public void LoadUserData()
    {
        MobilePluginsRunner.Schedule(() =>
        {
            bool loggedIn = IsLoggedIn;
            if (loggedIn)
            {
                loadedUserInfo = new FB_UserInfo(userId, MobilePluginsSettings.PlayerName);
            }

            Action<FB_Result> handler = OnUserDataRequestCompleteAction;
            if (handler != null)
            {
                handler(new FB_Result(loggedIn));
            }
        });
    }
}
