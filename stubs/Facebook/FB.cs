// Stand-in for the Facebook SDK (Facebook.Unity), a sign-in service that is not rebuilt here: it
// initialises, but nobody is ever signed in; a login answers cancelled, a Graph call and an app
// request answer an error or cancelled. Callbacks run on the main thread in a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public interface IGraphResult : IResult
    {
        IList<object> ResultList { get; }
    }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
        IEnumerable<string> To { get; }
    }

    public class AccessToken
    {
        /// <summary>Nobody is signed in: always null.</summary>
        public static AccessToken CurrentAccessToken { get; private set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public DateTime ExpirationTime { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    /// <summary>The answer of every call: an error or a cancellation, no data.</summary>
    internal class RefusedResult : ILoginResult, IGraphResult, IAppRequestResult
    {
        public RefusedResult(string error, bool cancelled)
        {
            Error = error;
            Cancelled = cancelled;
            RawResult = string.Empty;
        }

        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get { return null; } }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }
        public AccessToken AccessToken { get { return null; } }
        public IList<object> ResultList { get { return null; } }
        public string RequestID { get { return null; } }
        public IEnumerable<string> To { get { return null; } }
    }

    public static class FB
    {
        private const string NotSignedIn = "Facebook sign-in is not available on this device; not signed in.";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            // Always false here, whereas the Facebook SDK reports true while a current access
            // token is held.
            get { return false; }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            // onHideUnity and authResponse are ignored here; the SDK calls onHideUnity as its
            // dialogs hide or show the game.
            EngineLoop.Post(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null)
                {
                    onInitComplete();
                }
            });
        }

        /// <summary>
        /// Does nothing here; the SDK logs an app activation event.
        /// </summary>
        public static void ActivateApp()
        {
        }

        public static void LogOut()
        {
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // No login dialog is shown, and the permissions are ignored.
            Answer(callback, new RefusedResult("User cancelled login: " + NotSignedIn, true));
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            Answer(callback, new RefusedResult("User cancelled login: " + NotSignedIn, true));
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            // No request is sent: query, method and formData are ignored.
            Answer(callback, new RefusedResult("Graph API error: " + NotSignedIn, false));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Answer(callback, new RefusedResult("App request cancelled: " + NotSignedIn, true));
        }

        private static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            if (callback != null)
            {
                EngineLoop.Post(() => callback(result));
            }
        }
    }
}
