// Stand-in for Unity Ads 2.x/3.x (UnityEngine.Advertisements): Advertisement, ShowOptions, ShowResult. Ads are ready
// at once and an ad shown is watched to the end: its result (Finished) comes on the next frame.
using System;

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
                Engine.RunNextFrame(() => callback?.Invoke(ShowResult.Failed));
                return;
            }

            isShowing = true;
            Debug.Log("[Unity Ads] showing " + placementId);
            Engine.RunNextFrame(() =>
            {
                isShowing = false;
                callback?.Invoke(ShowResult.Finished);
            });
        }
    }
}
