// Stand-in for Unity Ads 2.x/3.x (UnityEngine.Advertisements): Advertisement, ShowOptions, ShowResult. Ads are ready
// at once and an ad shown is watched to the end: its result (Finished) comes on the next frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
        public string gamerSid { get; set; }
    }

    public static class Advertisement
    {
        // The Android game id set in the project's Services settings (Unity Ads initializes itself with it).
        private const string ProjectGameId = "1000002";

        private static readonly List<Action> s_later = new List<Action>();
        private static bool s_hooked;

        public static string gameId { get { return ProjectGameId; } }

        public static bool isInitialized { get { return true; } }

        public static bool isShowing { get; private set; }

        public static bool IsReady(string placementId)
        {
            return !isShowing;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Action<ShowResult> callback = showOptions != null ? showOptions.resultCallback : null;
            if (isShowing)
            {
                Later(() => callback?.Invoke(ShowResult.Failed));
                return;
            }

            isShowing = true;
            Debug.Log("[Unity Ads] showing " + placementId);
            Later(() =>
            {
                isShowing = false;
                callback?.Invoke(ShowResult.Finished);
            });
        }

        private static void Later(Action action)
        {
            s_later.Add(action);
            if (!s_hooked)
            {
                s_hooked = true;
                Engine.FrameUpdate += RunLater;
            }
        }

        private static void RunLater()
        {
            Action[] due = s_later.ToArray();
            s_later.Clear();
            foreach (Action action in due)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
