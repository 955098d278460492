// Stand-in for Unity's UnityEngine.Time: the frame clock that the engine stand-in advances (a frame is 1/30 s).
namespace UnityEngine
{
    public static class Time
    {
        private static float s_deltaTime, s_unscaledDeltaTime;
        internal static bool inFixedStep;

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : s_deltaTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        /// <summary>
        /// Unsmoothed here, unlike Unity, which smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return s_deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float time { get; private set; }
        /// <summary>
        /// Equals time, unlike Unity, which advances fixedTime in fixed steps.
        /// </summary>
        public static float fixedTime { get { return time; } }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        /// <summary>
        /// Not reset by scene loads, unlike Unity.
        /// </summary>
        public static float timeSinceLevelLoad { get { return time; } }
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            s_unscaledDeltaTime = dt;
            s_deltaTime = dt * timeScale;
            time += s_deltaTime;
            unscaledTime += dt;
        }

        internal static void Reset()
        {
            s_deltaTime = s_unscaledDeltaTime = 0f;
            time = unscaledTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
