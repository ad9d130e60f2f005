using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Evrivik.RCTM.Analytic
{
    /// <summary>
    /// The game's analytics calls. No analytics service is built in: each event is written to the
    /// log with its parameters.
    /// </summary>
    public static class AnalyticsWrapper
    {
        private const string LOG_PREFIX = "[Analytics] ";

        /// <summary>
        /// Set when this is the first time the game runs on this device.
        /// </summary>
        public static bool IsFirstRun { get; set; }

        public static void InitializeSDKs()
        {
            Debug.Log(LOG_PREFIX + "initialize");
        }

        /// <summary>
        /// Called once the player is signed in and events can carry the player's id.
        /// </summary>
        public static void StartSendingEvents()
        {
            Debug.Log(LOG_PREFIX + "start sending events");
        }

        public static void SendEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            StringBuilder line = new StringBuilder(LOG_PREFIX).Append("event ").Append(eventName);
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> pair in parameters)
                {
                    line.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
                }
            }
            Debug.Log(line.ToString());
        }

        public static void SendTapjoyEvent(string category, string name, string parameter, long value = 0)
        {
            Debug.Log(LOG_PREFIX + "tapjoy event " + category + " " + name + " " + parameter + " " + value);
        }

        public static void SendTapjoyEvent(string name, long value)
        {
            Debug.Log(LOG_PREFIX + "tapjoy event " + name + " " + value);
        }

        public static void SendTransactionEvent(string productId, double price, string currencyCode, string receipt, string signature, string transactionId = null)
        {
            Debug.Log(LOG_PREFIX + "transaction " + productId + " " + price + " " + currencyCode + " transaction " + transactionId);
        }
    }
}
