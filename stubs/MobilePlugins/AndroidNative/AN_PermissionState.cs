// Stand-in for Android Native's AN_PermissionState: the device owner's answer for one permission.
public enum AN_PermissionState
{
    PERMISSION_GRANTED,
    PERMISSION_DENIED
}
