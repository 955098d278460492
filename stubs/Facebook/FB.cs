// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): one local player logs in on this device; Graph API "me" answers that player's fields.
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

    public static class FB
    {
        public const string LOCAL_USER_ID = "100000000000001";
        public const string LOCAL_USER_NAME = "Local Player";

        /// <summary>When false the local player cancels the login dialog.</summary>
        public static bool localUserLogsIn = true;

        private static string s_accessToken;
        private static List<string> s_permissions = new List<string>();

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return s_accessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            Debug.Log("[Facebook] initialized");
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>
        /// The login finishes, and the callback runs, before this method returns, with no dialog
        /// shown. In the SDK the result arrives later from the login flow.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("Facebook object is not yet loaded.  Did you call FB.Init() ?");
            }
            var result = new ResultBase();
            if (!localUserLogsIn)
            {
                result.Cancelled = true;
                result.RawResult = "{\"cancelled\":true}";
                result.ResultDictionary["cancelled"] = true;
                Debug.Log("[Facebook] login canceled");
            }
            else
            {
                s_accessToken = "EAAB" + Guid.NewGuid().ToString("N");
                s_permissions = permissions != null ? new List<string>(permissions) : new List<string>();
                result.ResultDictionary["user_id"] = LOCAL_USER_ID;
                result.ResultDictionary["access_token"] = s_accessToken;
                result.ResultDictionary["granted_permissions"] = string.Join(",", s_permissions);
                result.RawResult = "{\"user_id\":\"" + LOCAL_USER_ID + "\",\"access_token\":\"" + s_accessToken + "\"}";
                Debug.Log("[Facebook] logged in " + LOCAL_USER_NAME + " (" + LOCAL_USER_ID + ") with " + string.Join(",", s_permissions));
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        public static void LogOut()
        {
            s_accessToken = null;
            Debug.Log("[Facebook] logged out");
        }

        /// <summary>
        /// The method and formData are ignored and nothing is sent. Only queries beginning with me
        /// get an answer, built from the local player's fields.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            Debug.Log("[Facebook] API " + method + " " + query);
            var result = new ResultBase();
            if (!IsLoggedIn)
            {
                result.Error = "An active access token must be used to query information about the current user.";
            }
            else if (query.StartsWith("me", StringComparison.Ordinal))
            {
                // Without a fields list only the id is returned here, while the Graph API's me
                // answers with id and name by default.
                result.ResultDictionary["id"] = LOCAL_USER_ID;
                int fields = query.IndexOf("fields=", StringComparison.Ordinal);
                if (fields >= 0)
                {
                    foreach (string field in query.Substring(fields + 7).Split(','))
                    {
                        if (field == "name")
                        {
                            result.ResultDictionary["name"] = LOCAL_USER_NAME;
                        }
                    }
                }
                result.RawResult = "{\"id\":\"" + LOCAL_USER_ID + "\"" + (result.ResultDictionary.ContainsKey("name") ? ",\"name\":\"" + LOCAL_USER_NAME + "\"" : "") + "}";
            }
            else
            {
                result.Error = "Unsupported get request.";
            }
            if (callback != null)
            {
                callback(result);
            }
        }
    }
}
