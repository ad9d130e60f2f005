// Stand-in for Android Native's PermissionsManager (Android runtime permissions): a request is answered on a later frame as the setting GAME_PERMISSIONS_GRANTED says (granted unless "false"); a grant is remembered in the app's data folder as the device would.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PermissionsManager : SA_Singleton<PermissionsManager>
{
    private const string GrantsFileName = "android_permissions_granted.txt";

    public static event Action<AN_GrantPermissionsResult> ActionPermissionsRequestCompleted;

    /// <summary>
    /// Granted once a request was granted, for as long as the device owner's setting allows it.
    /// </summary>
    public static bool IsPermissionGranted(AN_ManifestPermission permission)
    {
        return MobilePluginsSettings.PermissionsGranted && ReadGrants().Contains(permission.ToString());
    }

    public void RequestPermissions(AN_ManifestPermission permission)
    {
        MobilePluginsRunner.Schedule(() =>
        {
            bool granted = MobilePluginsSettings.PermissionsGranted;
            if (granted)
            {
                HashSet<string> grants = ReadGrants();
                if (grants.Add(permission.ToString()))
                {
                    WriteGrants(grants);
                }
            }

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

    private static string GrantsPath
    {
        get { return Path.Combine(Application.persistentDataPath, GrantsFileName); }
    }

    private static HashSet<string> ReadGrants()
    {
        HashSet<string> grants = new HashSet<string>();
        if (File.Exists(GrantsPath))
        {
            foreach (string line in File.ReadAllLines(GrantsPath))
            {
                if (line.Trim().Length > 0)
                {
                    grants.Add(line.Trim());
                }
            }
        }

        return grants;
    }

    private static void WriteGrants(HashSet<string> grants)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(GrantsPath));
        File.WriteAllLines(GrantsPath, grants);
    }
}
