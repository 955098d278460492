// Stand-in for GooglePlayGames.PlayGamesPlatform (plug-in before v11): one local player is signed in on this device; its id token is an unsigned JWT whose "sub" is the player's id.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public const string LOCAL_PLAYER_ID = "g01234567890123456789";
        public const string LOCAL_PLAYER_NAME = "Local Player";

        private static PlayGamesPlatform s_instance;
        private static PlayGamesClientConfiguration s_configuration = PlayGamesClientConfiguration.DefaultConfiguration;

        private readonly PlayGamesLocalUser m_localUser;

        /// <summary>When false the local player cancels the sign-in.</summary>
        public static bool localPlayerSignsIn = true;

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new PlayGamesPlatform(s_configuration);
                }
                return s_instance;
            }
        }

        internal PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            this.configuration = configuration;
            m_localUser = new PlayGamesLocalUser(this);
        }

        public PlayGamesClientConfiguration configuration { get; private set; }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (s_instance != null)
            {
                Debug.LogWarning("PlayGamesPlatform already initialized. Ignoring this call.");
                return;
            }
            s_configuration = configuration;
            s_instance = new PlayGamesPlatform(configuration);
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            Debug.Log("[GooglePlayGames] activated");
            return Instance;
        }

        public ILocalUser localUser { get { return m_localUser; } }

        public bool IsAuthenticated()
        {
            return m_localUser.authenticated;
        }

        public string GetUserId()
        {
            return IsAuthenticated() ? LOCAL_PLAYER_ID : "0";
        }

        public string GetIdToken()
        {
            if (!IsAuthenticated() || !configuration.IsRequestingIdToken)
            {
                return null;
            }
            string header = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}");
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            string payload = Base64Url("{\"sub\":\"" + LOCAL_PLAYER_ID + "\",\"name\":\"" + LOCAL_PLAYER_NAME + "\",\"iat\":" + now + ",\"exp\":" + (now + 3600) + "}");
            return header + "." + payload + ".";
        }

        private static string Base64Url(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public void Authenticate(ILocalUser user, Action<bool> callback)
        {
            Authenticate(user, (ok, error) => { if (callback != null) callback(ok); });
        }

        /// <summary>
        /// Whether sign-in succeeds depends only on localPlayerSignsIn, and the callback runs
        /// before this method returns. The plug-in signs in through Google Play services and calls
        /// back later.
        /// </summary>
        public void Authenticate(ILocalUser user, Action<bool, string> callback)
        {
            if (!localPlayerSignsIn)
            {
                Debug.Log("[GooglePlayGames] sign-in canceled");
                if (callback != null) callback(false, "Authentication canceled");
                return;
            }
            m_localUser.authenticated = true;
            Debug.Log("[GooglePlayGames] signed in " + LOCAL_PLAYER_NAME + " (" + LOCAL_PLAYER_ID + ")");
            if (callback != null) callback(true, null);
        }

        public void SignOut()
        {
            m_localUser.authenticated = false;
        }

        /// <summary>
        /// Nothing is sent, and the callback only reports whether the player is signed in.
        /// ReportScore below works the same way.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Debug.Log("[GooglePlayGames] ReportProgress " + achievementID + " " + progress);
            if (callback != null) callback(IsAuthenticated());
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            Debug.Log("[GooglePlayGames] ReportScore " + board + " " + score);
            if (callback != null) callback(IsAuthenticated());
        }

        /// <summary>
        /// Empty here; the plug-in opens the achievements screen.
        /// </summary>
        public void ShowAchievementsUI()
        {
        }

        /// <summary>
        /// Empty here; the plug-in opens the leaderboard screen.
        /// </summary>
        public void ShowLeaderboardUI()
        {
        }
    }

    public class PlayGamesLocalUser : ILocalUser
    {
        private readonly PlayGamesPlatform m_platform;

        internal PlayGamesLocalUser(PlayGamesPlatform platform)
        {
            m_platform = platform;
        }

        public string userName { get { return authenticated ? PlayGamesPlatform.LOCAL_PLAYER_NAME : ""; } }
        public string id { get { return m_platform.GetUserId(); } }
        public bool isFriend { get { return false; } }
        public UserState state { get { return UserState.Online; } }
        /// <summary>
        /// Always null here, while the plug-in can load the player's avatar.
        /// </summary>
        public Texture2D image { get { return null; } }
        public IUserProfile[] friends { get { return new IUserProfile[0]; } }
        public bool authenticated { get; internal set; }
        public bool underage { get { return false; } }

        public void Authenticate(Action<bool> callback)
        {
            m_platform.Authenticate(this, callback);
        }

        public void Authenticate(Action<bool, string> callback)
        {
            m_platform.Authenticate(this, callback);
        }
    }
}
