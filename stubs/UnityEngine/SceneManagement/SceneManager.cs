// Stand-in for Unity's UnityEngine.SceneManagement: loading a scene runs the builder that the start registered for its name.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        private readonly string m_name;
        private readonly int m_handle;

        internal Scene(string name, int handle) { m_name = name; m_handle = handle; }

        public string name { get { return m_name; } }
        public int handle { get { return m_handle; } }
        /// <summary>
        /// A fixed folder plus the name here, unlike Unity, which gives the path of the scene's own
        /// asset.
        /// </summary>
        public string path { get { return "Assets/Scenes/" + m_name + ".unity"; } }
        public int buildIndex { get { return m_name == null ? -1 : Engine.SceneBuildIndex(m_name); } }
        public bool isLoaded { get { int h = m_handle; return Engine.LoadedScenes().Any(s => s.handle == h); } }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public bool IsValid() { return m_name != null; }
        public GameObject[] GetRootGameObjects() { return Engine.RootObjects(this); }
        public static bool operator ==(Scene a, Scene b) { return a.m_handle == b.m_handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_handle != b.m_handle; }
        public override bool Equals(object other) { return other is Scene s && s == this; }
        public override int GetHashCode() { return m_handle; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount { get { return Engine.LoadedScenes().Count(); } }
        public static int sceneCountInBuildSettings { get { return Engine.SceneCount; } }

        public static Scene GetActiveScene() { return Engine.ActiveScene; }
        public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; Engine.ActiveScene = scene; return true; }
        public static Scene GetSceneAt(int index) { return Engine.LoadedScenes().ElementAt(index); }
        /// <summary>
        /// Matches only the exact name, unlike Unity, which also accepts the scene's path.
        /// </summary>
        public static Scene GetSceneByName(string name) { return Engine.LoadedScenes().FirstOrDefault(s => s.name == name); }
        public static Scene GetSceneByBuildIndex(int buildIndex) { return GetSceneByName(Engine.SceneNameAt(buildIndex)); }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestSceneLoad(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(Engine.SceneNameAt(sceneBuildIndex)); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Engine.RequestSceneLoad(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(Engine.SceneNameAt(sceneBuildIndex)); }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        /// <summary>
        /// Unloads at once and returns an operation that is already finished, unlike Unity, which
        /// unloads over later frames.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new AsyncOperation();
            Engine.UnloadScene(scene);
            op.Finish();
            return op;
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }
        internal static void RaiseUnloaded(Scene scene) { sceneUnloaded?.Invoke(scene); }
        internal static void RaiseActiveChanged(Scene previous, Scene scene) { activeSceneChanged?.Invoke(previous, scene); }
    }
}
