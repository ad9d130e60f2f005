// Stand-in for Android Native's PermissionsManager (Android runtime permissions): a permission is granted or not as the device owner's setting GAME_PERMISSIONS_GRANTED says (granted unless "false"), and a request is answered so on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PermissionsManager : SA_Singleton<PermissionsManager>
{
    public static event Action<AN_GrantPermissionsResult> ActionPermissionsRequestCompleted;

    public static bool IsPermissionGranted(AN_ManifestPermission permission)
    {
        return MobilePluginsSettings.PermissionsGranted;
    }

    public void RequestPermissions(AN_ManifestPermission permission)
    {
        MobilePluginsRunner.Schedule(() =>
        {
            bool granted = MobilePluginsSettings.PermissionsGranted;

            Debug.Log("PermissionsManager: " + permission + (granted ? " granted" : " denied"));
            Dictionary<AN_ManifestPermission, AN_PermissionState> states = new Dictionary<AN_ManifestPermission, AN_PermissionState>();
            states[permission] = granted ? AN_PermissionState.PERMISSION_GRANTED : AN_PermissionState.PERMISSION_DENIED;

            Action<AN_GrantPermissionsResult> handler = ActionPermissionsRequestCompleted;
            if (handler != null)
            {
                handler(new AN_GrantPermissionsResult(states));
            }
        });
    }
}
