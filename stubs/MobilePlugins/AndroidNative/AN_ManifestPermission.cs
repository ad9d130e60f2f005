// Stand-in for Android Native's AN_ManifestPermission: the Android runtime permissions the game asks for.
public enum AN_ManifestPermission
{
    WRITE_EXTERNAL_STORAGE
}
