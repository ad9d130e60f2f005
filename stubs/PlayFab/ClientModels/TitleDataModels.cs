// Stand-in for the PlayFab.ClientModels title data request and result.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class GetTitleDataRequest
    {
        public List<string> Keys;
    }

    public class GetTitleDataResult
    {
        public Dictionary<string, string> Data;
    }
}
