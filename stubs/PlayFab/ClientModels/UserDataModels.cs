// Stand-in for the PlayFab.ClientModels user data requests, results and records.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public enum UserDataPermission
    {
        Private,
        Public
    }

    /// <summary>
    /// PlayFab's record also carries LastUpdated and Permission; this stub drops them.
    /// </summary>
    public class UserDataRecord
    {
        public string Value;
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public List<string> KeysToRemove;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult
    {
    }

    public class GetUserDataRequest
    {
        public string PlayFabId;
        public List<string> Keys;
    }

    public class GetUserDataResult
    {
        public Dictionary<string, UserDataRecord> Data;
    }
}
