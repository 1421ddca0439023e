// Stand-in for the PlayFab client SDK (PlayFab): the Client API calls, each sent as
// POST {StandInSettings.ServerUrl}/Client/{Method} with the request as JSON; the answer
// {"code":200,"status":"OK","data":{...}} goes to the result callback, any other to the error callback,
// on the main thread in a later frame (UnityEngine.EngineLoop.Post).
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using PlayFab.Json;
using PlayFab.SharedModels;
using UnityEngine;

namespace PlayFab
{
    public static class PlayFabClientAPI
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private static volatile string sessionTicket;

        public static bool IsClientLoggedIn()
        {
            return !string.IsNullOrEmpty(sessionTicket);
        }

        /// <summary>Forgets the session ticket: later calls go out unauthenticated.</summary>
        public static void ForgetAllCredentials()
        {
            sessionTicket = null;
        }

        /// <summary>
        /// Unlike the PlayFab SDK, which fills a login request's TitleId from
        /// PlayFabSettings.TitleId when it is null and throws when both are missing, this stub
        /// sends the request as given, as do its other login calls.
        /// </summary>
        public static void LoginWithEmailAddress(LoginWithEmailAddressRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("LoginWithEmailAddress", request, resultCallback, errorCallback, customData);
        }

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("LoginWithPlayFab", request, resultCallback, errorCallback, customData);
        }

        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("LoginWithAndroidDeviceID", request, resultCallback, errorCallback, customData);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("LoginWithFacebook", request, resultCallback, errorCallback, customData);
        }

        public static void LoginWithGoogleAccount(LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("LoginWithGoogleAccount", request, resultCallback, errorCallback, customData);
        }

        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("RegisterPlayFabUser", request, resultCallback, errorCallback, customData);
        }

        public static void AddUsernamePassword(AddUsernamePasswordRequest request, Action<AddUsernamePasswordResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("AddUsernamePassword", request, resultCallback, errorCallback, customData);
        }

        public static void SendAccountRecoveryEmail(SendAccountRecoveryEmailRequest request, Action<SendAccountRecoveryEmailResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("SendAccountRecoveryEmail", request, resultCallback, errorCallback, customData);
        }

        public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("LinkAndroidDeviceID", request, resultCallback, errorCallback, customData);
        }

        public static void UnlinkAndroidDeviceID(UnlinkAndroidDeviceIDRequest request, Action<UnlinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("UnlinkAndroidDeviceID", request, resultCallback, errorCallback, customData);
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("LinkFacebookAccount", request, resultCallback, errorCallback, customData);
        }

        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("UnlinkFacebookAccount", request, resultCallback, errorCallback, customData);
        }

        public static void LinkGoogleAccount(LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("LinkGoogleAccount", request, resultCallback, errorCallback, customData);
        }

        public static void UnlinkGoogleAccount(UnlinkGoogleAccountRequest request, Action<UnlinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("UnlinkGoogleAccount", request, resultCallback, errorCallback, customData);
        }

        public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("GetPhotonAuthenticationToken", request, resultCallback, errorCallback, customData);
        }

        public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("GetPlayerCombinedInfo", request, resultCallback, errorCallback, customData);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("UpdateUserTitleDisplayName", request, resultCallback, errorCallback, customData);
        }

        public static void UpdateAvatarUrl(UpdateAvatarUrlRequest request, Action<EmptyResponse> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("UpdateAvatarUrl", request, resultCallback, errorCallback, customData);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("UpdateUserData", request, resultCallback, errorCallback, customData);
        }

        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("GetFriendsList", request, resultCallback, errorCallback, customData);
        }

        public static void AddFriend(AddFriendRequest request, Action<AddFriendResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("AddFriend", request, resultCallback, errorCallback, customData);
        }

        public static void RemoveFriend(RemoveFriendRequest request, Action<RemoveFriendResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("RemoveFriend", request, resultCallback, errorCallback, customData);
        }

        public static void GetPlayFabIDsFromFacebookIDs(GetPlayFabIDsFromFacebookIDsRequest request, Action<GetPlayFabIDsFromFacebookIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("GetPlayFabIDsFromFacebookIDs", request, resultCallback, errorCallback, customData);
        }

        public static void GetPlayFabIDsFromGoogleIDs(GetPlayFabIDsFromGoogleIDsRequest request, Action<GetPlayFabIDsFromGoogleIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("GetPlayFabIDsFromGoogleIDs", request, resultCallback, errorCallback, customData);
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("GetCatalogItems", request, resultCallback, errorCallback, customData);
        }

        public static void GetStoreItems(GetStoreItemsRequest request, Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("GetStoreItems", request, resultCallback, errorCallback, customData);
        }

        public static void PurchaseItem(PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("PurchaseItem", request, resultCallback, errorCallback, customData);
        }

        public static void ValidateGooglePlayPurchase(ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("ValidateGooglePlayPurchase", request, resultCallback, errorCallback, customData);
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null)
        {
            Send("ExecuteCloudScript", request, resultCallback, errorCallback, customData);
        }

        /// <summary>The wire form of an answer: data on success, the error fields otherwise.</summary>
        private class Answer<TResult> : PlayFabError
        {
            [JsonProperty("data")]
            public TResult Data;
        }

        /// <summary>
        /// The PlayFab SDK throws a PlayFabException before sending a call that needs a session
        /// when no one is logged in; this stub checks nothing and sends such a call without the
        /// X-Authorization header.
        /// </summary>
        private static void Send<TRequest, TResult>(string method, TRequest request, Action<TResult> resultCallback, Action<PlayFabError> errorCallback, object customData)
            where TRequest : PlayFabRequestCommon
            where TResult : PlayFabResultCommon, new()
        {
            string url = StandInSettings.ServerUrl.TrimEnd('/') + "/Client/" + method;
            string body = JsonWrapper.SerializeObject(request);
            string ticket = sessionTicket;
            Task.Run(() =>
            {
                PlayFabError error;
                TResult result = Call<TResult>(url, body, ticket, out error);
                if (result != null)
                {
                    result.Request = request;
                    result.CustomData = customData;
                    KeepSessionTicket(result);
                    EngineLoop.Post(() =>
                    {
                        if (resultCallback != null)
                        {
                            resultCallback(result);
                        }
                    });
                }
                else
                {
                    error.CustomData = customData;
                    EngineLoop.Post(() =>
                    {
                        if (errorCallback != null)
                        {
                            errorCallback(error);
                        }
                    });
                }
            });
        }

        private static TResult Call<TResult>(string url, string body, string ticket, out PlayFabError error)
            where TResult : PlayFabResultCommon, new()
        {
            error = null;
            int httpCode = 0;
            string text;
            try
            {
                using (var message = new HttpRequestMessage(HttpMethod.Post, url))
                {
                    message.Content = new StringContent(body, Encoding.UTF8, "application/json");
                    message.Headers.Add("X-PlayFabSDK", "UnitySDK-StandIn");
                    if (!string.IsNullOrEmpty(ticket))
                    {
                        message.Headers.Add("X-Authorization", ticket);
                    }
                    using (HttpResponseMessage response = http.SendAsync(message).GetAwaiter().GetResult())
                    {
                        httpCode = (int)response.StatusCode;
                        text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    }
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                error = new PlayFabError
                {
                    HttpCode = 503,
                    HttpStatus = "ServiceUnavailable",
                    Error = PlayFabErrorCode.ServiceUnavailable,
                    ErrorMessage = "Could not reach the server: " + e.Message
                };
                return default(TResult);
            }

            Answer<TResult> answer = null;
            try
            {
                answer = JsonWrapper.DeserializeObject<Answer<TResult>>(text);
            }
            catch (JsonException)
            {
            }
            if (answer == null)
            {
                error = new PlayFabError
                {
                    HttpCode = httpCode,
                    HttpStatus = "BadResponse",
                    Error = httpCode >= 500 ? PlayFabErrorCode.ServiceUnavailable : PlayFabErrorCode.JsonParseError,
                    ErrorMessage = "Unreadable answer (HTTP " + httpCode + ")"
                };
                return default(TResult);
            }
            if (answer.HttpCode == 200)
            {
                return answer.Data ?? new TResult();
            }
            error = answer;
            if (error.HttpCode == 0)
            {
                error.HttpCode = httpCode;
            }
            if (error.Error == PlayFabErrorCode.Success)
            {
                error.Error = PlayFabErrorCode.Unknown;
            }
            return default(TResult);
        }

        private static void KeepSessionTicket(PlayFabResultCommon result)
        {
            var login = result as LoginResult;
            if (login != null && !string.IsNullOrEmpty(login.SessionTicket))
            {
                sessionTicket = login.SessionTicket;
            }
            var register = result as RegisterPlayFabUserResult;
            if (register != null && !string.IsNullOrEmpty(register.SessionTicket))
            {
                sessionTicket = register.SessionTicket;
            }
        }
    }
}
