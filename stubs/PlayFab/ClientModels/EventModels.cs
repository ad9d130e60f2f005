// Stand-in for the PlayFab.ClientModels player event request and response.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class WriteClientPlayerEventRequest
    {
        public string EventName;
        public Dictionary<string, object> Body;
    }

    public class WriteEventResponse
    {
    }
}
