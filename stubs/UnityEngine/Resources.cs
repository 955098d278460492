// Stand-in for Unity's UnityEngine.Resources, ScriptableObject and TextAsset. Resources.Load reads the Resources/ folder
// beside the program: text files as TextAssets, a ScriptableObject asset as its JSON (its references to other assets as their
// paths); any other asset that has no file is blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Engine.CallMessage(so, "Awake", null);
            Engine.CallMessage(so, "OnEnable", null);
            return so;
        }
        /// <summary>
        /// This does nothing here, whereas in the Unity editor it marks the asset as changed so
        /// that it gets saved.
        /// </summary>
        public void SetDirty() { }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }
        public string text { get { return Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF'); } }
        public byte[] bytes { get { return m_bytes; } }
        public override string ToString() { return text; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        private static readonly string[] s_textExtensions = { ".txt", ".xml", ".json", ".bytes", ".csv", ".html", ".htm", ".yaml", ".fnt" };

        public static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        private static string FindFile(string path, string[] extensions)
        {
            string baseName = Path.Combine(Root, path.Replace('\\', '/'));
            return extensions.Select(e => baseName + e).FirstOrDefault(File.Exists);
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        // As in Unity, every caller gets the same loaded asset (by path and type) until the engine resets.
        private static readonly Dictionary<(string, Type), Object> s_loaded = new Dictionary<(string, Type), Object>();
        internal static void Reset() { s_loaded.Clear(); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            if (!s_loaded.TryGetValue((path, systemTypeInstance), out Object asset) || asset == null)
                s_loaded[(path, systemTypeInstance)] = asset = LoadAsset(path, systemTypeInstance);
            return asset;
        }
        private static Object LoadAsset(string path, Type systemTypeInstance)
        {
            string name = Path.GetFileName(path);
            if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance))
            {
                // A blank instance is returned even when no .json or .asset file exists, whereas
                // Unity's Resources.Load returns null for a missing asset.
                var so = (ScriptableObject)Engine.BlankAsset(systemTypeInstance, name);
                string json = FindFile(path, new[] { ".json", ".asset" });
                if (json != null) LoadReferences(File.ReadAllText(json), so);
                return so;
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = FindFile(path, s_textExtensions);
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = name };
                if (systemTypeInstance == typeof(TextAsset)) return null;
            }
            if (systemTypeInstance == typeof(Object)) systemTypeInstance = typeof(GameObject);
            GameObject prefab = Engine.Prefab(path);
            if (prefab != null) return systemTypeInstance == typeof(GameObject) ? prefab : prefab.GetComponent(systemTypeInstance);
            if (systemTypeInstance.IsAbstract) return null;
            // A concrete type with no file or prefab gets a blank asset here, whereas Unity
            // returns null when nothing exists at the path.
            return Engine.BlankAsset(systemTypeInstance, name);
        }
        // An asset's JSON; a field that references another asset (a prefab, a clip) holds that asset's Resources path.
        private static void LoadReferences(string json, ScriptableObject so)
        {
            JsonUtility.FromJsonOverwrite(json, so);
            var fields = System.Text.Json.Nodes.JsonNode.Parse(json) as System.Text.Json.Nodes.JsonObject;
            foreach (var f in so.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                if (typeof(Object).IsAssignableFrom(f.FieldType) && fields[f.Name] is System.Text.Json.Nodes.JsonValue v && v.TryGetValue(out string path))
                    f.SetValue(so, Load(path, f.FieldType));
        }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { asset = Load(path, type) };
            // The load runs synchronously and the request is finished before it is returned,
            // whereas Unity completes a ResourceRequest over later frames.
            request.Finish();
            return request;
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Select(f => Path.Combine(path, Path.GetFileNameWithoutExtension(f)))
                .Distinct().Select(p => Load(p, typeof(T))).OfType<T>().ToArray();
        }
        /// <summary>
        /// This does nothing here, whereas Unity frees the asset's loaded data.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }
}
