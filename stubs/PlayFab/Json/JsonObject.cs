// Stand-in for PlayFab.Json.JsonObject: the JSON object a cloud-script function result arrives as.
using System.Collections.Generic;

namespace PlayFab.Json
{
    public class JsonObject : Dictionary<string, object>
    {
    }
}
