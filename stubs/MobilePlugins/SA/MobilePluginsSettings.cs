// Stand-in machinery for the mobile plug-ins (not a plug-in API): the local player that sign-in signs in, and the device owner's permission choice, read from settings.
using System;

internal static class MobilePluginsSettings
{
    public static string PlayerId
    {
        get { return Read("GAME_PLAYER_ID", "local-player"); }
    }

    public static string PlayerName
    {
        get { return Read("GAME_PLAYER_NAME", "Player"); }
    }

    /// <summary>
    /// Permission requests are granted unless GAME_PERMISSIONS_GRANTED is "false".
    /// </summary>
    public static bool PermissionsGranted
    {
        get { return !string.Equals(Read("GAME_PERMISSIONS_GRANTED", "true").Trim(), "false", StringComparison.OrdinalIgnoreCase); }
    }

    private static string Read(string name, string fallback)
    {
        string value = Environment.GetEnvironmentVariable(name);
        return string.IsNullOrEmpty(value) ? fallback : value;
    }
}
