using DI;
using UnityEngine;

namespace Example
{
    // The scenes of the build, built from the real classes in the order their Awake needs (scene files are not written).
    public static class Scenes
    {
        public const string First = "CDN";

        public static void Register()
        {
            Engine.RegisterScene(First, BuildFirst);
            Engine.RegisterScene("Start", BuildStart);
        }

        // The first scene of the build: it goes on to "Start".
        static void BuildFirst()
        {
            new GameObject("DelayedStartSceneLoad").AddComponent<DelayedStartSceneLoad>();
        }

        // The persistent core: KEEP ALIVE with the managers that DI finds.
        static void BuildStart()
        {
            var keepAlive = new GameObject("KEEP ALIVE");
            keepAlive.AddComponent<PlaceholderComponent>();

            var loading = new GameObject("LoadingScreen", typeof(RectTransform));
            loading.AddComponent<LoadingScreen>();
        }

        static T Add<T>(GameObject parent) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }
    }
}
