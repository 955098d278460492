// Stand-in for Unity's Shader, Material and MaterialPropertyBlock: properties and keywords kept in dictionaries (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class ShaderPropertyStore
    {
        internal readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

        internal void Set(int id, object value) { m_values[id] = value; }
        internal T Get<T>(int id, T fallback) { object v; return m_values.TryGetValue(id, out v) && v is T t ? t : fallback; }
        internal bool Has(int id) { return m_values.ContainsKey(id); }
        internal void Clear() { m_values.Clear(); }
        internal void CopyFrom(ShaderPropertyStore other)
        {
            foreach (KeyValuePair<int, object> p in other.m_values)
                m_values[p.Key] = p.Value is Array a ? a.Clone() : p.Value;
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
        private static readonly List<string> s_names = new List<string>();
        private static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        private static readonly HashSet<string> s_globalKeywords = new HashSet<string>();
        internal static readonly ShaderPropertyStore s_globals = new ShaderPropertyStore();

        private Shader() { }

        public int maximumLOD { get; set; } = -1;
        public static int globalMaximumLOD { get; set; } = int.MaxValue;
        /// <summary>
        /// Always true here, whereas Unity reports whether the shader can run on the current
        /// hardware.
        /// </summary>
        public bool isSupported { get { return true; } }
        public int renderQueue { get; set; } = 2000;

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Shader s;
            // Any non-empty name yields a shader here, made on first request and reused after,
            // unlike Unity, whose Find returns null when no shader of that name is loaded.
            if (!s_shaders.TryGetValue(name, out s) || s == null) { s = new Shader(); s.name = name; s_shaders[name] = s; }
            return s;
        }

        public static int PropertyToID(string name)
        {
            lock (s_ids)
            {
                int id;
                if (name == null) name = "";
                if (!s_ids.TryGetValue(name, out id)) { id = s_names.Count; s_ids[name] = id; s_names.Add(name); }
                return id;
            }
        }
        internal static string IDToName(int id) { lock (s_ids) return id >= 0 && id < s_names.Count ? s_names[id] : null; }

        public static void EnableKeyword(string keyword) { s_globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_globalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return s_globalKeywords.Contains(keyword); }

        public static void SetGlobalFloat(string name, float value) { s_globals.Set(PropertyToID(name), value); }
        public static void SetGlobalFloat(int nameID, float value) { s_globals.Set(nameID, value); }
        public static void SetGlobalInt(string name, int value) { s_globals.Set(PropertyToID(name), (float)value); }
        public static void SetGlobalInt(int nameID, int value) { s_globals.Set(nameID, (float)value); }
        public static void SetGlobalColor(string name, Color value) { s_globals.Set(PropertyToID(name), value); }
        public static void SetGlobalColor(int nameID, Color value) { s_globals.Set(nameID, value); }
        public static void SetGlobalVector(string name, Vector4 value) { s_globals.Set(PropertyToID(name), value); }
        public static void SetGlobalVector(int nameID, Vector4 value) { s_globals.Set(nameID, value); }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { s_globals.Set(PropertyToID(name), value); }
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { s_globals.Set(nameID, value); }
        public static void SetGlobalTexture(string name, Texture value) { s_globals.Set(PropertyToID(name), value); }
        public static void SetGlobalTexture(int nameID, Texture value) { s_globals.Set(nameID, value); }
        public static void SetGlobalFloatArray(string name, float[] values) { s_globals.Set(PropertyToID(name), values); }
        public static void SetGlobalVectorArray(string name, Vector4[] values) { s_globals.Set(PropertyToID(name), values); }
        public static void SetGlobalMatrixArray(string name, Matrix4x4[] values) { s_globals.Set(PropertyToID(name), values); }
        public static float GetGlobalFloat(string name) { return s_globals.Get(PropertyToID(name), 0f); }
        public static float GetGlobalFloat(int nameID) { return s_globals.Get(nameID, 0f); }
        public static int GetGlobalInt(string name) { return (int)GetGlobalFloat(name); }
        public static Color GetGlobalColor(string name) { return s_globals.Get(PropertyToID(name), new Color(0f, 0f, 0f, 0f)); }
        public static Vector4 GetGlobalVector(string name) { return s_globals.Get(PropertyToID(name), Vector4.zero); }
        public static Matrix4x4 GetGlobalMatrix(string name) { return s_globals.Get(PropertyToID(name), Matrix4x4.identity); }
        public static Texture GetGlobalTexture(string name) { return s_globals.Get<Texture>(PropertyToID(name), null); }
        /// <summary>
        /// Does nothing here, whereas Unity prewarms the variants of the loaded shaders.
        /// </summary>
        public static void WarmupAllShaders() { }
    }

    public class Material : Object
    {
        private static readonly int s_colorId = Shader.PropertyToID("_Color");
        private static readonly int s_mainTexId = Shader.PropertyToID("_MainTex");

        private ShaderPropertyStore m_props = new ShaderPropertyStore();
        private HashSet<string> m_keywords = new HashSet<string>();
        private Dictionary<int, Vector2> m_offsets = new Dictionary<int, Vector2>();
        private Dictionary<int, Vector2> m_scales = new Dictionary<int, Vector2>();
        private int m_renderQueue = -1;

        private Material() : this((Shader)null) { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException("source");
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor(s_colorId); } set { SetColor(s_colorId, value); } }
        public Texture mainTexture { get { return GetTexture(s_mainTexId); } set { SetTexture(s_mainTexId, value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset(s_mainTexId); } set { SetTextureOffset(s_mainTexId, value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale(s_mainTexId); } set { SetTextureScale(s_mainTexId, value); } }
        public int renderQueue { get { return m_renderQueue >= 0 ? m_renderQueue : shader != null ? shader.renderQueue : 2000; } set { m_renderQueue = value; } }
        /// <summary>
        /// Fixed at 1 here, whereas Unity gives the pass count of the material's shader.
        /// </summary>
        public int passCount { get { return 1; } }
        public bool enableInstancing { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }
        public string[] shaderKeywords
        {
            get { var a = new string[m_keywords.Count]; m_keywords.CopyTo(a); return a; }
            set { m_keywords = new HashSet<string>(value ?? new string[0]); }
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            shader = mat.shader;
            m_props.CopyFrom(mat.m_props);
            m_keywords = new HashSet<string>(mat.m_keywords);
            m_offsets = new Dictionary<int, Vector2>(mat.m_offsets);
            m_scales = new Dictionary<int, Vector2>(mat.m_scales);
            m_renderQueue = mat.m_renderQueue;
        }

        internal Material CloneMaterial() { var m = new Material(this); m.name = name + " (Instance)"; return m; }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        /// <summary>
        /// Unity asks the shader whether it declares the property. Here the answer is true only for
        /// an ID already set on this material or for the two IDs in s_colorId and s_mainTexId, so a
        /// property that was never set reads as missing.
        /// </summary>
        public bool HasProperty(int nameID) { return m_props.Has(nameID) || nameID == s_colorId || nameID == s_mainTexId; }
        public void EnableKeyword(string keyword) { m_keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_keywords.Contains(keyword); }
        /// <summary>
        /// Binds no pass and always returns true, unlike Unity, which activates the shader pass.
        /// </summary>
        public bool SetPass(int pass) { return true; }
        /// <summary>
        /// Gives defaultValue for every tag because shaders here carry no tags, whereas Unity looks
        /// the tag up in the shader.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") { return defaultValue; }
        /// <summary>
        /// Ignored, so GetTag never sees an override, unlike Unity.
        /// </summary>
        public void SetOverrideTag(string tag, string val) { }
        /// <summary>
        /// Leaves this material unchanged, whereas Unity blends the colours and floats of start and
        /// end into it by t.
        /// </summary>
        public void Lerp(Material start, Material end, float t) { }

        public void SetFloat(string name, float value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_props.Set(nameID, value); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public void SetColor(string name, Color value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_props.Set(nameID, value); }
        public void SetVector(string name, Vector4 value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_props.Set(nameID, value); }
        public void SetMatrix(string name, Matrix4x4 value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_props.Set(nameID, value); }
        public void SetTexture(string name, Texture value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_props.Set(nameID, value); }
        public void SetFloatArray(string name, float[] values) { m_props.Set(Shader.PropertyToID(name), values); }
        public void SetVectorArray(string name, Vector4[] values) { m_props.Set(Shader.PropertyToID(name), values); }
        public void SetMatrixArray(string name, Matrix4x4[] values) { m_props.Set(Shader.PropertyToID(name), values); }
        public void SetTextureOffset(string name, Vector2 value) { m_offsets[Shader.PropertyToID(name)] = value; }
        public void SetTextureOffset(int nameID, Vector2 value) { m_offsets[nameID] = value; }
        public void SetTextureScale(string name, Vector2 value) { m_scales[Shader.PropertyToID(name)] = value; }
        public void SetTextureScale(int nameID, Vector2 value) { m_scales[nameID] = value; }

        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return m_props.Get(nameID, 0f); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return m_props.Get(nameID, nameID == s_colorId ? new Color(1f, 1f, 1f, 1f) : new Color(0f, 0f, 0f, 0f)); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return m_props.Get(nameID, Vector4.zero); }
        public Matrix4x4 GetMatrix(string name) { return m_props.Get(Shader.PropertyToID(name), Matrix4x4.identity); }
        public Matrix4x4 GetMatrix(int nameID) { return m_props.Get(nameID, Matrix4x4.identity); }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return m_props.Get<Texture>(nameID, null); }
        public Vector2 GetTextureOffset(string name) { return GetTextureOffset(Shader.PropertyToID(name)); }
        public Vector2 GetTextureOffset(int nameID) { Vector2 v; return m_offsets.TryGetValue(nameID, out v) ? v : Vector2.zero; }
        public Vector2 GetTextureScale(string name) { return GetTextureScale(Shader.PropertyToID(name)); }
        public Vector2 GetTextureScale(int nameID) { Vector2 v; return m_scales.TryGetValue(nameID, out v) ? v : Vector2.one; }
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderPropertyStore m_props = new ShaderPropertyStore();

        public bool isEmpty { get { return m_props.m_values.Count == 0; } }
        public void Clear() { m_props.Clear(); }

        public void SetFloat(string name, float value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { m_props.Set(nameID, value); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetColor(string name, Color value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { m_props.Set(nameID, value); }
        public void SetVector(string name, Vector4 value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { m_props.Set(nameID, value); }
        public void SetMatrix(string name, Matrix4x4 value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_props.Set(nameID, value); }
        public void SetTexture(string name, Texture value) { m_props.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { m_props.Set(nameID, value); }
        public void SetFloatArray(string name, float[] values) { m_props.Set(Shader.PropertyToID(name), values); }
        public void SetFloatArray(int nameID, float[] values) { m_props.Set(nameID, values); }
        public void SetVectorArray(string name, Vector4[] values) { m_props.Set(Shader.PropertyToID(name), values); }
        public void SetVectorArray(int nameID, Vector4[] values) { m_props.Set(nameID, values); }
        public void SetMatrixArray(string name, Matrix4x4[] values) { m_props.Set(Shader.PropertyToID(name), values); }
        public void SetMatrixArray(int nameID, Matrix4x4[] values) { m_props.Set(nameID, values); }

        public float GetFloat(string name) { return m_props.Get(Shader.PropertyToID(name), 0f); }
        public float GetFloat(int nameID) { return m_props.Get(nameID, 0f); }
        public Color GetColor(string name) { return m_props.Get(Shader.PropertyToID(name), new Color(0f, 0f, 0f, 0f)); }
        public Color GetColor(int nameID) { return m_props.Get(nameID, new Color(0f, 0f, 0f, 0f)); }
        public Vector4 GetVector(string name) { return m_props.Get(Shader.PropertyToID(name), Vector4.zero); }
        public Vector4 GetVector(int nameID) { return m_props.Get(nameID, Vector4.zero); }
        public Matrix4x4 GetMatrix(string name) { return m_props.Get(Shader.PropertyToID(name), Matrix4x4.identity); }
        public Texture GetTexture(string name) { return m_props.Get<Texture>(Shader.PropertyToID(name), null); }
    }
}
