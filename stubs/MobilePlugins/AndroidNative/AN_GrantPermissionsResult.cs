// Stand-in for Android Native's AN_GrantPermissionsResult: the answers to one permission request.
using System.Collections.Generic;

public class AN_GrantPermissionsResult
{
    private readonly Dictionary<AN_ManifestPermission, AN_PermissionState> requestedPermissionsState;

    public AN_GrantPermissionsResult(Dictionary<AN_ManifestPermission, AN_PermissionState> requestedPermissionsState)
    {
        this.requestedPermissionsState = requestedPermissionsState;
    }

    public Dictionary<AN_ManifestPermission, AN_PermissionState> RequestedPermissionsState
    {
        get { return requestedPermissionsState; }
    }

    /// <summary>
    /// The request itself always reaches the device owner here; a refusal shows in the states.
    /// </summary>
    public bool IsFailed
    {
        get { return false; }
    }
}
