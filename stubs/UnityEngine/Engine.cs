// The engine stand-in's host side: the frame loop, the message calls (Awake, Start, Update...), scenes,
// destruction, and the blank placeholders that a scene or prefab would have set. The start (example/) and tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class PendingInvoke
        {
            public string method;
            public float time;
            public float repeat;
        }

        /// <summary>
        /// Each Frame hands this fixed step to Time.BeginFrame rather than measured time. A Unity
        /// player's frame clock follows real elapsed time.
        /// </summary>
        public const float FrameTime = 1f / 30f;
        private const int MaxPlaceholderDepth = 5;
        private static readonly Assembly s_stubAssembly = typeof(Engine).Assembly;
        private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
        private static readonly List<Object> s_destroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> s_timedDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, Action> s_sceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<string, Func<GameObject>> s_prefabBuilders = new Dictionary<string, Func<GameObject>>();
        private static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
        private static readonly List<Action> s_sceneLoads = new List<Action>();
        private static readonly List<Action> s_nextFrame = new List<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_messageCache = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<Component> s_fillPath = new List<Component>();
        private static readonly List<Scene> s_scenes = new List<Scene>();
        private static int s_nextSceneHandle;
        private static float s_fixedAccumulator;
        private static bool s_creatingAsset;
        private static KeyCode s_pressedKey;
        private static int s_pressedKeyFrame = -1;

        internal static Scene DontDestroyScene = new Scene("DontDestroyOnLoad", -1);
        internal static Scene ActiveScene = new Scene("Untitled", 0);
        internal static Scene ActiveSceneForNew { get { return s_creatingAsset ? default : ActiveScene; } }

        // Raised once a frame after the Update calls (tween runners and web requests hook here).
        internal static event Action FrameUpdate;

        // Runs the action once, in the frame loop after the Update calls (a platform's answer that comes on a later frame).
        internal static void RunNextFrame(Action action) { s_nextFrame.Add(action); }

        public static bool quitRequested { get; private set; }
        public static int loggedExceptions { get; internal set; }

        public static void RegisterScene(string sceneName, Action builder) { s_sceneBuilders[sceneName] = builder; }
        public static bool HasScene(string sceneName) { return s_sceneBuilders.ContainsKey(sceneName); }

        // A prefab of the build (prefab files are not written): Resources.Load(path) returns it, built once as an asset.
        public static void RegisterPrefab(string path, Func<GameObject> builder) { s_prefabBuilders[path] = builder; s_prefabs.Remove(path); }
        internal static GameObject Prefab(string path)
        {
            if (!s_prefabs.TryGetValue(path, out GameObject prefab) || prefab == null)
            {
                if (!s_prefabBuilders.TryGetValue(path, out Func<GameObject> builder)) return null;
                s_prefabs[path] = prefab = CreateAsset(builder);
            }
            return prefab;
        }
        internal static int SceneCount { get { return s_sceneBuilders.Count; } }
        internal static int SceneBuildIndex(string sceneName) { return s_sceneBuilders.Keys.ToList().IndexOf(sceneName); }
        internal static string SceneNameAt(int buildIndex) { return buildIndex >= 0 && buildIndex < s_sceneBuilders.Count ? s_sceneBuilders.Keys.ElementAt(buildIndex) : null; }

        // Loads the first scene at once, as the player does at launch.
        public static void LoadFirstScene(string sceneName) { LoadSceneNow(sceneName, LoadSceneMode.Single, null); }

        public static void RunFrames(int count) { for (int i = 0; i < count; i++) Frame(); }

        public static void RunFor(float seconds) { RunFrames(Mathf.CeilToInt(seconds / FrameTime)); }

        public static void Frame()
        {
            HttpTransport.WaitPending();
            ProcessSceneLoads();
            Time.BeginFrame(FrameTime);
            RunPendingStarts();
            s_fixedAccumulator += Time.deltaTime;
            while (s_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedStep = true;
                foreach (MonoBehaviour mb in Running()) CallMessage(mb, "FixedUpdate", null);
                PhysicsWorld.Step();
                Time.inFixedStep = false;
            }
            foreach (MonoBehaviour mb in Running()) CallMessage(mb, "Update", null);
            foreach (MonoBehaviour mb in s_behaviours.ToArray()) RunInvokesAndCoroutines(mb);
            RunQueued();
            FrameUpdate?.Invoke();
            foreach (MonoBehaviour mb in Running()) CallMessage(mb, "LateUpdate", null);
            Camera.RenderAll();
            // Queued destroys run after Camera.RenderAll, so an object destroyed during this frame
            // is still rendered in it; Unity finishes such destruction before rendering.
            ProcessDestroys();
        }

        // Destroys every object and scene, and resets the clock: a fresh player for the next test.
        public static void Reset()
        {
            foreach (GameObject go in s_gameObjects.ToArray()) if (go.transform.parent == null) go.DestroyNow();
            s_gameObjects.Clear(); s_behaviours.Clear(); s_pendingStart.Clear(); s_destroyQueue.Clear(); s_timedDestroys.Clear();
            s_sceneLoads.Clear(); s_scenes.Clear(); s_prefabs.Clear(); s_pressedKeyFrame = -1;
            ActiveScene = new Scene("Untitled", 0);
            s_fixedAccumulator = 0f;
            quitRequested = false;
            Time.Reset();
            DG.Tweening.TweenManager.Reset();
            PhysicsWorld.Reset();
            Resources.Reset();
        }

        // The user's key press (the name of a KeyCode, e.g. "escape"): Input reports it down during the next frame.
        public static void PressKey(string key)
        {
            s_pressedKey = (KeyCode)Enum.Parse(typeof(KeyCode), key, true);
            s_pressedKeyFrame = Time.frameCount + 1;
        }
        internal static bool IsKeyDown(KeyCode key) { return s_pressedKey == key && s_pressedKeyFrame == Time.frameCount; }

        public static void ApplicationPause(bool paused) { SendToAll("OnApplicationPause", paused); }
        public static void ApplicationFocus(bool focused) { SendToAll("OnApplicationFocus", focused); }

        /// <summary>
        /// This only marks the quit, sends OnApplicationQuit and saves PlayerPrefs, and a second
        /// call does nothing. The process keeps running and more frames can still be run, whereas a
        /// Unity player exits.
        /// </summary>
        internal static void Quit()
        {
            if (quitRequested) return;
            quitRequested = true;
            SendToAll("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        private static void SendToAll(string message, object arg)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (mb && mb.gameObject.activeInHierarchy) CallMessage(mb, message, arg);
        }

        private static IEnumerable<MonoBehaviour> Running()
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (!mb.m_destroyed && mb.m_started && mb.isActiveAndEnabled) yield return mb;
        }

        private static void RunQueued()
        {
            Action[] due = s_nextFrame.ToArray();
            s_nextFrame.Clear();
            foreach (Action action in due)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        private static void RunPendingStarts()
        {
            while (s_pendingStart.Count > 0)
            {
                MonoBehaviour[] batch = s_pendingStart.ToArray();
                s_pendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.m_destroyed || mb.m_started || !mb.isActiveAndEnabled) continue;
                    mb.m_started = true;
                    if (CallMessage(mb, "Start", null) is IEnumerator routine) mb.StartCoroutine(routine);
                }
            }
        }

        private static void RunInvokesAndCoroutines(MonoBehaviour mb)
        {
            if (mb.m_destroyed || !mb.gameObject.activeInHierarchy) return;
            if (mb.m_invokes.Count > 0 && mb.enabled)
            {
                foreach (PendingInvoke inv in mb.m_invokes.ToArray())
                {
                    if (Time.time < inv.time || !mb.m_invokes.Contains(inv)) continue;
                    if (inv.repeat > 0f) inv.time += inv.repeat; else mb.m_invokes.Remove(inv);
                    CallMessage(mb, inv.method, null);
                    if (mb.m_destroyed) return;
                }
            }
            foreach (Coroutine c in mb.m_coroutines.ToArray()) c.Step();
        }

        private static void ProcessDestroys()
        {
            for (int i = s_timedDestroys.Count - 1; i >= 0; i--)
            {
                if (Time.time < s_timedDestroys[i].Value) continue;
                s_destroyQueue.Add(s_timedDestroys[i].Key);
                s_timedDestroys.RemoveAt(i);
            }
            while (s_destroyQueue.Count > 0)
            {
                Object[] batch = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object o in batch) if (!o.m_destroyed) o.DestroyNow();
            }
        }

        internal static void DestroyAtEndOfFrame(Object obj) { if (!s_destroyQueue.Contains(obj)) s_destroyQueue.Add(obj); }
        internal static void DestroyLater(Object obj, float t) { s_timedDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

        internal static void Register(GameObject go) { if (!s_creatingAsset) s_gameObjects.Add(go); }
        internal static void Unregister(GameObject go) { s_gameObjects.Remove(go); }
        internal static IEnumerable<GameObject> AllGameObjects() { return s_gameObjects.Where(g => !g.m_destroyed).ToArray(); }
        public static IEnumerable<GameObject> ActiveObjects() { return s_gameObjects.Where(g => !g.m_destroyed && g.activeInHierarchy).ToArray(); }
        internal static bool IsAsset(GameObject go) { return !s_gameObjects.Contains(go); }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (go.m_destroyed || !(includeInactive || go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- component life cycle ----

        internal static void ComponentAdded(Component c)
        {
            FillPlaceholders(c);
            if (!(c is MonoBehaviour mb) || IsAsset(c.gameObject)) return;
            s_behaviours.Add(mb);
            if (c.gameObject.activeInHierarchy) AwakeAndEnable(mb);
        }

        private static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                CallMessage(mb, "Awake", null);
            }
            if (mb.m_enabled && !mb.m_destroyed && mb.gameObject.activeInHierarchy)
            {
                CallMessage(mb, "OnEnable", null);
                if (!mb.m_started) s_pendingStart.Add(mb);
            }
        }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour mb) || mb.gameObject == null || !mb.gameObject.activeInHierarchy || IsAsset(mb.gameObject)) return;
            if (enabled) AwakeAndEnable(mb);
            else if (mb.m_awoken) CallMessage(mb, "OnDisable", null);
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (IsAsset(go)) return;
            foreach (Component c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
                if (active) AwakeAndEnable(mb);
                else
                {
                    if (mb.m_awoken && mb.m_enabled) CallMessage(mb, "OnDisable", null);
                    mb.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray())
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, active);
        }

        internal static void ComponentDestroyed(Component c, bool wasActive, bool destroy = true)
        {
            if (!(c is MonoBehaviour mb) || mb.m_destroyed) return;
            if (wasActive && mb.m_enabled && mb.m_awoken) CallMessage(mb, "OnDisable", null);
            if (!destroy) return;
            if (mb.m_awoken) CallMessage(mb, "OnDestroy", null);
            mb.StopAllCoroutines();
            mb.m_invokes.Clear();
            s_behaviours.Remove(mb);
            s_pendingStart.Remove(mb);
        }

        internal static void AwakeTree(GameObject root)
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                foreach (Component c in t.gameObject.m_components.ToArray())
                    if (c is MonoBehaviour mb && !IsAsset(t.gameObject)) s_behaviours.Add(mb);
            if (root.activeInHierarchy && !IsAsset(root)) ActivationChanged(root, true);
        }

        // Calls a message method (Awake, Update, OnApplicationPause(bool)...) wherever the class hierarchy declares it.
        internal static object CallMessage(object target, string message, object arg)
        {
            Type type = target.GetType();
            if (!s_messageCache.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == message && m.GetParameters().Length <= 1 && !m.IsAbstract && !m.ContainsGenericParameters)
                        .OrderBy(m => m.GetParameters().Length == (arg == null ? 0 : 1) ? 0 : 1).FirstOrDefault();
                s_messageCache[(type, message)] = method;
            }
            if (method == null) return null;
            try
            {
                ParameterInfo[] ps = method.GetParameters();
                return method.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ---- scenes ----

        internal static AsyncOperation RequestSceneLoad(string sceneName, LoadSceneMode mode)
        {
            if (!s_sceneBuilders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            var op = new AsyncOperation();
            s_sceneLoads.Add(() => LoadSceneNow(sceneName, mode, op));
            return op;
        }

        private static void ProcessSceneLoads()
        {
            while (s_sceneLoads.Count > 0)
            {
                Action load = s_sceneLoads[0];
                s_sceneLoads.RemoveAt(0);
                load();
            }
        }

        private static void LoadSceneNow(string sceneName, LoadSceneMode mode, AsyncOperation op)
        {
            if (op != null && !op.allowSceneActivation)
            {
                op.progress = 0.9f;
                s_sceneLoads.Add(() => LoadSceneNow(sceneName, mode, op));
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (Scene old in s_scenes.ToArray()) SceneManager.RaiseUnloaded(old);
                foreach (GameObject go in s_gameObjects.ToArray())
                    if (!go.m_destroyed && go.transform.parent == null && go.scene.handle != DontDestroyScene.handle) go.DestroyNow();
                s_scenes.Clear();
            }
            var scene = new Scene(sceneName, ++s_nextSceneHandle);
            s_scenes.Add(scene);
            Scene previous = ActiveScene;
            if (mode == LoadSceneMode.Single) ActiveScene = scene;
            Scene builderScene = ActiveScene;
            ActiveScene = scene;
            s_sceneBuilders[sceneName]();
            if (mode != LoadSceneMode.Single) ActiveScene = builderScene;
            op?.Finish();
            SceneManager.RaiseLoaded(scene, mode);
            if (mode == LoadSceneMode.Single) SceneManager.RaiseActiveChanged(previous, scene);
        }

        internal static IEnumerable<Scene> LoadedScenes() { return s_scenes; }

        internal static void UnloadScene(Scene scene)
        {
            foreach (GameObject go in s_gameObjects.ToArray())
                if (!go.m_destroyed && go.transform.parent == null && go.scene.handle == scene.handle) go.DestroyNow();
            s_scenes.RemoveAll(s => s.handle == scene.handle);
            SceneManager.RaiseUnloaded(scene);
        }

        internal static GameObject[] RootObjects(Scene scene)
        {
            return s_gameObjects.Where(g => !g.m_destroyed && g.transform.parent == null && g.scene.handle == scene.handle).ToArray();
        }

        // ---- serialized fields: blank placeholders, and copies for Instantiate ----

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        private static IEnumerable<FieldInfo> OwnFields(Type type)
        {
            for (Type t = type; t != null && t.Assembly != s_stubAssembly; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        // Creates an asset (a prefab that is not in any scene) through the given function.
        internal static T CreateAsset<T>(Func<T> create)
        {
            bool was = s_creatingAsset;
            s_creatingAsset = true;
            try { return create(); }
            finally { s_creatingAsset = was; }
        }

        private static void FillPlaceholders(Component c)
        {
            // Unlike Unity, where an unassigned reference field stays null, each null serialized
            // field of a component from outside this assembly gets a value here. That value is a
            // new child GameObject or component, a blank asset, an empty string or collection, or
            // a filled instance of a serializable class.
            if (c.GetType().Assembly == s_stubAssembly || s_fillPath.Count >= MaxPlaceholderDepth) return;
            s_fillPath.Add(c);
            try { FillObject(c, c.GetType(), c, 0); }
            finally { s_fillPath.RemoveAt(s_fillPath.Count - 1); }
        }

        private static void FillObject(object target, Type type, Component owner, int depth)
        {
            foreach (FieldInfo f in OwnFields(type))
            {
                if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                object value = MakePlaceholder(f.FieldType, f.Name, owner, depth);
                if (value != null) f.SetValue(target, value);
            }
        }

        private static object MakePlaceholder(Type ft, string fieldName, Component owner, int depth)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (ft == typeof(GameObject)) return NewChild(owner, fieldName, false);
            if (typeof(Component).IsAssignableFrom(ft))
            {
                Component onPath = s_fillPath.LastOrDefault(p => ft.IsInstanceOfType(p));
                if (onPath != null) return onPath;
                if (ft.IsAbstract || ft == typeof(Component) || s_fillPath.Count >= MaxPlaceholderDepth) return null;
                GameObject child = NewChild(owner, fieldName, ft == typeof(RectTransform) || RequiresCanvasGroup(ft));
                if (typeof(Transform).IsAssignableFrom(ft)) return child.transform;
                return child.GetComponent(ft) ?? child.AddComponent(ft);
            }
            if (typeof(Object).IsAssignableFrom(ft)) return ft.IsAbstract ? null : BlankAsset(ft, fieldName);
            if (ft.IsClass && !ft.IsAbstract && depth < MaxPlaceholderDepth && (ft.IsSerializable || ft.Assembly == s_stubAssembly)
                && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                && (ft.Namespace == null || !ft.Namespace.StartsWith("System")))
            {
                object o = Activator.CreateInstance(ft, true);
                FillObject(o, ft, owner, depth + 1);
                return o;
            }
            return null;
        }

        // A component that needs a CanvasGroup is a piece of UI: its object has a RectTransform.
        private static bool RequiresCanvasGroup(Type type)
        {
            return type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>()
                .Any(r => r.m_Type0 == typeof(CanvasGroup) || r.m_Type1 == typeof(CanvasGroup) || r.m_Type2 == typeof(CanvasGroup));
        }

        private static GameObject NewChild(Component owner, string fieldName, bool rect)
        {
            bool asset = IsAsset(owner.gameObject);
            return (asset ? (Func<Func<GameObject>, GameObject>)CreateAsset : f => f())(() =>
            {
                var go = new GameObject(fieldName, rect || owner.transform is RectTransform);
                go.transform.SetParent(owner.transform, false);
                return go;
            });
        }

        // A blank asset of the given type (a Sprite, Material, AudioClip, ScriptableObject...).
        internal static Object BlankAsset(Type type, string assetName)
        {
            Object o;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) o = ScriptableObject.CreateInstance(type);
            else if (type == typeof(GameObject)) o = CreateAsset(() => new GameObject(assetName));
            else if (typeof(Component).IsAssignableFrom(type))
                return CreateAsset(() => new GameObject(assetName, type == typeof(RectTransform)).GetComponent(type) ?? new GameObject(assetName).AddComponent(type));
            else
            {
                try { o = (Object)Activator.CreateInstance(type, true); }
                catch (MissingMethodException) { o = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
            }
            o.name = assetName;
            return o;
        }

        internal static Component CloneComponent(Component src)
        {
            Type type = src.GetType();
            var copy = (Component)Activator.CreateInstance(type, true);
            copy.name = src.name;
            bool stub = type.Assembly == s_stubAssembly;
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (stub && f.GetValue(src) is UnityEngine.Events.UnityEventBase e) ((UnityEngine.Events.UnityEventBase)f.GetValue(copy)).CopyPersistentCalls(e);
                    if (stub ? typeof(Delegate).IsAssignableFrom(f.FieldType) || f.FieldType.Name.StartsWith("UnityEvent") || f.FieldType.Name.EndsWith("Event") : !IsSerialized(f)) continue;
                    f.SetValue(copy, CopyValue(f.GetValue(src), 0));
                }
            if (src is Behaviour b) ((Behaviour)copy).m_enabled = b.m_enabled;
            return copy;
        }

        private static object CopyValue(object value, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object _: return value;
                case string _: return value;
                case Array a:
                    var array = (Array)a.Clone();
                    if (HoldsObjects(a.GetType().GetElementType())) for (int i = 0; i < array.Length; i++) array.SetValue(CopyValue(a.GetValue(i), depth + 1), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var copied = (IList)Activator.CreateInstance(value.GetType(), list);
                    if (HoldsObjects(value.GetType().GetGenericArguments()[0])) for (int i = 0; i < copied.Count; i++) copied[i] = CopyValue(list[i], depth + 1);
                    return copied;
            }
            Type t = value.GetType();
            if (t.IsClass && t.IsSerializable && depth < MaxPlaceholderDepth && (t.Namespace == null || !t.Namespace.StartsWith("System")) && !typeof(Delegate).IsAssignableFrom(t))
            {
                object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
                foreach (FieldInfo f in OwnFields(t)) if (IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(value), depth + 1));
                return copy;
            }
            return value;
        }

        // A list's elements that are serializable objects of their own (not assets, strings or values) are copied one by one.
        private static bool HoldsObjects(Type element)
        {
            return element.IsClass && element != typeof(string) && !typeof(Object).IsAssignableFrom(element);
        }

        internal static void RemapReferences(object target, Dictionary<Object, Object> map, int depth = 0)
        {
            for (Type t = target.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(target);
                    if (v is Object o) { if (map.TryGetValue(o, out Object mapped)) f.SetValue(target, mapped); }
                    else if (v is IList list && !(v is string))
                    {
                        for (int i = 0; i < list.Count; i++)
                            if (list[i] is Object e) { if (map.TryGetValue(e, out Object m)) list[i] = m; }
                            else if (list[i] != null && depth < MaxPlaceholderDepth && list[i].GetType().IsClass && list[i].GetType().IsSerializable
                                && (list[i].GetType().Namespace == null || !list[i].GetType().Namespace.StartsWith("System"))) RemapReferences(list[i], map, depth + 1);
                    }
                    else if (v != null && depth < MaxPlaceholderDepth && v.GetType().IsClass && v.GetType().IsSerializable
                        && (v.GetType().Namespace == null || !v.GetType().Namespace.StartsWith("System")) && !(v is Delegate))
                        RemapReferences(v, map, depth + 1);
                }
        }
    }
}
