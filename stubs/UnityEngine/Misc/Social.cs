// Stand-in for Unity's Social API (UnityEngine.SocialPlatforms): the default platform has no service, so authentication fails; a plug-in may set Social.Active.
using System;

namespace UnityEngine.SocialPlatforms
{
    public enum UserState { Online = 0, OnlineAndAway = 1, OnlineAndBusy = 2, Offline = 3, Playing = 4 }

    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        bool isFriend { get; }
        UserState state { get; }
        Texture2D image { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
        IUserProfile[] friends { get; }
        bool authenticated { get; }
        bool underage { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
        void Authenticate(ILocalUser user, Action<bool> callback);
        void Authenticate(ILocalUser user, Action<bool, string> callback);
    }

    public class LocalUser : ILocalUser
    {
        public string userName { get { return "Lerpz"; } }
        public string id { get { return "0"; } }
        public bool isFriend { get { return false; } }
        public UserState state { get { return UserState.Online; } }
        public Texture2D image { get { return null; } }
        public IUserProfile[] friends { get { return new IUserProfile[0]; } }
        public bool authenticated { get; internal set; }
        public bool underage { get { return false; } }
        public void Authenticate(Action<bool> callback) { Social.Active.Authenticate(this, callback); }
        public void Authenticate(Action<bool, string> callback) { Social.Active.Authenticate(this, callback); }
    }

    public class Local : ISocialPlatform
    {
        private readonly LocalUser m_user = new LocalUser();
        public ILocalUser localUser { get { return m_user; } }
        public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
        public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
        public void ShowAchievementsUI() { }
        public void ShowLeaderboardUI() { }
        /// <summary>
        /// Unity's local platform marks the user authenticated and calls back with true. Here the
        /// callback always gets false, and LocalUser.authenticated is never set.
        /// </summary>
        public void Authenticate(ILocalUser user, Action<bool> callback) { if (callback != null) callback(false); }
        public void Authenticate(ILocalUser user, Action<bool, string> callback) { if (callback != null) callback(false, "No social platform is available"); }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    public static class Social
    {
        private static ISocialPlatform s_active;
        public static ISocialPlatform Active { get { return s_active ?? (s_active = new Local()); } set { s_active = value; } }
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
    }
}

namespace UnityEngine.AI
{
    public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, LowQualityObstacleAvoidance = 1, MedQualityObstacleAvoidance = 2, GoodQualityObstacleAvoidance = 3, HighQualityObstacleAvoidance = 4 }
}
