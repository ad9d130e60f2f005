// Stand-in for PlayFab.PlayFabClientAPI: each call is sent to the in-process server and answered through its callbacks on a later frame.
using System;
using PlayFab.ClientModels;
using PlayFab.Internal;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        public static bool IsClientLoggedIn()
        {
            return LocalServer.SessionPlayFabId != null;
        }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/LoginWithCustomID", resultCallback, errorCallback, session => LocalServer.LoginWithCustomID(request));
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/LoginWithFacebook", resultCallback, errorCallback, session => LocalServer.LoginWithFacebook(request));
        }

        public static void LoginWithGameCenter(LoginWithGameCenterRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/LoginWithGameCenter", resultCallback, errorCallback, session => LocalServer.LoginWithGameCenter(request));
        }

        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/LoginWithGoogleAccount", resultCallback, errorCallback, session => LocalServer.LoginWithGoogleAccount(request));
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/LinkFacebookAccount", resultCallback, errorCallback, session => LocalServer.LinkFacebookAccount(session, request));
        }

        public static void LinkGameCenterAccount(LinkGameCenterAccountRequest request, Action<LinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/LinkGameCenterAccount", resultCallback, errorCallback, session => LocalServer.LinkGameCenterAccount(session, request));
        }

        public static void LinkGoogleAccount(LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/LinkGoogleAccount", resultCallback, errorCallback, session => LocalServer.LinkGoogleAccount(session, request));
        }

        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/UnlinkFacebookAccount", resultCallback, errorCallback, session => LocalServer.UnlinkFacebookAccount(session));
        }

        public static void UnlinkGameCenterAccount(UnlinkGameCenterAccountRequest request, Action<UnlinkGameCenterAccountResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/UnlinkGameCenterAccount", resultCallback, errorCallback, session => LocalServer.UnlinkGameCenterAccount(session));
        }

        public static void UnlinkGoogleAccount(UnlinkGoogleAccountRequest request, Action<UnlinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/UnlinkGoogleAccount", resultCallback, errorCallback, session => LocalServer.UnlinkGoogleAccount(session));
        }

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/GetFriendsList", resultCallback, errorCallback, session => LocalServer.GetFriendsList(session, request));
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/UpdateUserData", resultCallback, errorCallback, session => LocalServer.UpdateUserData(session, request));
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/GetUserData", resultCallback, errorCallback, session => LocalServer.GetUserData(session, request));
        }

        public static void WritePlayerEvent(WriteClientPlayerEventRequest request, Action<WriteEventResponse> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/WritePlayerEvent", resultCallback, errorCallback, session => LocalServer.WritePlayerEvent(session, request));
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/UpdatePlayerStatistics", resultCallback, errorCallback, session => LocalServer.UpdatePlayerStatistics(session, request));
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/GetLeaderboard", resultCallback, errorCallback, session => LocalServer.GetLeaderboard(session, request));
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/GetLeaderboardAroundPlayer", resultCallback, errorCallback, session => LocalServer.GetLeaderboardAroundPlayer(session, request));
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/GetTitleData", resultCallback, errorCallback, session => LocalServer.GetTitleData(session, request));
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/GetCatalogItems", resultCallback, errorCallback, session => LocalServer.GetCatalogItems(session, request));
        }

        public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/GetUserInventory", resultCallback, errorCallback, session => LocalServer.GetUserInventory(session));
        }

        public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/ConsumeItem", resultCallback, errorCallback, session => LocalServer.ConsumeItem(session, request));
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/ExecuteCloudScript", resultCallback, errorCallback, session => CloudScript.Execute(session, request));
        }

        public static void ValidateIOSReceipt(ValidateIOSReceiptRequest request, Action<ValidateIOSReceiptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/ValidateIOSReceipt", resultCallback, errorCallback, session => LocalServer.ValidateReceipt(session, request.ReceiptData, new ValidateIOSReceiptResult()));
        }

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Send("/Client/ValidateGooglePlayPurchase", resultCallback, errorCallback, session => LocalServer.ValidateReceipt(session, request.ReceiptJson, new ValidateGooglePlayPurchaseResult()));
        }

        /// <summary>
        /// The request carries the session it was made in. The server handles it when it is sent,
        /// and its answer reaches the game on a later frame, through the error callback when it
        /// fails (logged when there is none).
        /// </summary>
        private static void Send<TResult>(string apiEndpoint, Action<TResult> resultCallback, Action<PlayFabError> errorCallback, Func<string, TResult> answer)
        {
            string session = LocalServer.SessionPlayFabId;
            TResult result = default(TResult);
            PlayFabError error = null;
            try
            {
                result = answer(session);
            }
            catch (ServerFailure failure)
            {
                error = new PlayFabError(failure.Code, failure.Message);
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
            {
                error = new PlayFabError(PlayFabErrorCode.Unknown, "The server could not keep its state: " + e.Message);
            }
            CallbackRunner.Enqueue(() =>
            {
                if (error != null)
                {
                    error.ApiEndpoint = apiEndpoint;
                    if (errorCallback != null)
                    {
                        errorCallback(error);
                    }
                    else
                    {
                        Debug.LogError("PlayFab: " + error.GenerateErrorReport());
                    }
                }
                else if (resultCallback != null)
                {
                    resultCallback(result);
                }
            });
        }
    }
}
