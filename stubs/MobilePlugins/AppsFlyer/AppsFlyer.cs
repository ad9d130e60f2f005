// Stand-in for the AppsFlyer SDK (attribution events): each call is logged and nothing is sent.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class AppsFlyer
{
    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        StringBuilder line = new StringBuilder("AppsFlyer.trackRichEvent ").Append(eventName);
        if (eventValues != null)
        {
            foreach (KeyValuePair<string, string> pair in eventValues)
            {
                line.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
            }
        }

        Debug.Log(line.ToString());
    }
}
