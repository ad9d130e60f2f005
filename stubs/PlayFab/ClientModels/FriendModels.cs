// Stand-in for the PlayFab.ClientModels friends list request, result and friend entries.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class GetFriendsListRequest
    {
        public bool? IncludeFacebookFriends;
    }

    public class GetFriendsListResult
    {
        public List<FriendInfo> Friends;
    }

    public class FriendInfo
    {
        public string FriendPlayFabId;
        public UserFacebookInfo FacebookInfo;
    }

    public class UserFacebookInfo
    {
        public string FacebookId;
        public string FullName;
    }
}
