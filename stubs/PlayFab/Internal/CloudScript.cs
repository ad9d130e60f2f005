// Stand-in for the PlayFab title's cloud-script functions that the game calls (not SDK API): "GetDateTime" answers this machine's UTC clock, "GiftCardPack" puts a friend pack in the target player's inventory.
using System;
using System.Globalization;
using System.Text.Json;
using PlayFab.ClientModels;
using PlayFab.Json;

namespace PlayFab.Internal
{
    internal static class CloudScript
    {
        /// <summary>
        /// The catalog item a gifted pack arrives as; the game opens it as its friend pack.
        /// </summary>
        public const string GiftedPackItemId = "Gift_01";

        public static ExecuteCloudScriptResult Execute(string session, ExecuteCloudScriptRequest request)
        {
            switch (request.FunctionName)
            {
                case "GetDateTime":
                    return GetDateTime(session);
                case "GiftCardPack":
                    return GiftCardPack(session, request.FunctionParameter);
                default:
                    throw new ServerFailure(PlayFabErrorCode.CloudScriptNotFound, "No cloud-script function is named " + request.FunctionName + ".");
            }
        }

        /// <summary>
        /// The server's time: milliseconds since the Unix epoch, as a string in "messageValue".
        /// </summary>
        private static ExecuteCloudScriptResult GetDateTime(string session)
        {
            StateStore.Read(state => LocalServer.Caller(state, session));
            long milliseconds = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var answer = new JsonObject();
            answer["messageValue"] = milliseconds.ToString(CultureInfo.InvariantCulture);
            return new ExecuteCloudScriptResult { FunctionResult = answer };
        }

        /// <summary>
        /// Sends a friend pack from the caller to TargetPlayerId; the gift's annotation is the
        /// sender's id, so the receiver's game can name who sent it.
        /// </summary>
        private static ExecuteCloudScriptResult GiftCardPack(string session, object functionParameter)
        {
            string targetPlayerId = ReadString(functionParameter, "TargetPlayerId");
            if (string.IsNullOrEmpty(targetPlayerId))
            {
                throw LocalServer.InvalidParams("GiftCardPack needs TargetPlayerId.");
            }

            return StateStore.Update(state =>
            {
                AccountRecord sender = LocalServer.Caller(state, session);
                AccountRecord receiver = LocalServer.Account(state, targetPlayerId);
                if (receiver == sender)
                {
                    throw LocalServer.InvalidParams("A player cannot gift themselves.");
                }
                LocalServer.GrantItem(state, receiver, GiftedPackItemId, sender.PlayFabId);
                return new ExecuteCloudScriptResult();
            });
        }

        /// <summary>
        /// A string member of the argument the game passes, which is any object written as JSON.
        /// </summary>
        private static string ReadString(object functionParameter, string name)
        {
            if (functionParameter == null)
            {
                return null;
            }

            JsonElement argument;
            try
            {
                argument = JsonSerializer.SerializeToElement(functionParameter, functionParameter.GetType());
            }
            catch (Exception e) when (e is NotSupportedException || e is JsonException || e is InvalidOperationException)
            {
                throw LocalServer.InvalidParams("The function argument cannot be written as JSON: " + e.Message);
            }

            JsonElement value;
            if (argument.ValueKind == JsonValueKind.Object && argument.TryGetProperty(name, out value) && value.ValueKind == JsonValueKind.String)
            {
                return value.GetString();
            }
            return null;
        }
    }
}
