// Stand-in for Ultimate Mobile's UM_GameServiceManager (Game Center / Google Play Games sign-in): Connect signs in the local player named by the settings.
using System;

public class UM_GameServiceManager : SA_Singleton<UM_GameServiceManager>
{
    public static event Action OnPlayerConnected;
    public static event Action OnPlayerDisconnected;

    private UM_Player player;

    public bool IsConnected
    {
        get { return player != null; }
    }

    /// <summary>
    /// The signed-in player, or null before Connect has answered.
    /// </summary>
    public UM_Player Player
    {
        get { return player; }
    }

    public void Connect()
    {
        MobilePluginsRunner.Schedule(() =>
        {
            player = new UM_Player(MobilePluginsSettings.PlayerId, MobilePluginsSettings.PlayerName);
            UnityEngine.Debug.Log("UM_GameServiceManager: signed in " + player.PlayerId + " (" + player.Name + ")");

            Action handler = OnPlayerConnected;
            if (handler != null)
            {
                handler();
            }
        });
    }
}
