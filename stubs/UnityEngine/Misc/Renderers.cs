// Stand-in for Unity's Renderer, MeshRenderer, SkinnedMeshRenderer and Projector: materials, bounds and flags kept as state (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's renderers as plain state, and nothing is drawn. Materials are copied on the
    /// first per-renderer access, and world bounds enclose the eight transformed corners of the
    /// local mesh bounds.
    /// </summary>
    public class Renderer : Component
    {
        private Material[] m_materials = new Material[0];
        private bool[] m_instanced = new bool[0];
        private MaterialPropertyBlock m_block;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Checks only that the renderer is enabled and active in the hierarchy, while Unity
        /// reports whether any camera sees it.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject != null && gameObject.activeInHierarchy; } }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public Transform probeAnchor { get; set; }

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set { if (m_materials.Length == 0) { m_materials = new Material[1]; m_instanced = new bool[1]; } m_materials[0] = value; m_instanced[0] = false; }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
            set { m_materials = value != null ? (Material[])value.Clone() : new Material[0]; m_instanced = new bool[m_materials.Length]; }
        }
        public Material material
        {
            get { if (m_materials.Length == 0) return null; InstanceMaterial(0); return m_materials[0]; }
            set { sharedMaterial = value; if (m_instanced.Length > 0) m_instanced[0] = true; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_materials.Length; i++) InstanceMaterial(i); return (Material[])m_materials.Clone(); }
            set { sharedMaterials = value; for (int i = 0; i < m_instanced.Length; i++) m_instanced[i] = true; }
        }
        private void InstanceMaterial(int i)
        {
            if (m_instanced[i] || m_materials[i] == null) return;
            m_materials[i] = m_materials[i].CloneMaterial();
            m_instanced[i] = true;
        }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(m_materials); }
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }

        public bool HasPropertyBlock() { return m_block != null && !m_block.isEmpty; }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { m_block = null; return; }
            m_block = new MaterialPropertyBlock();
            m_block.m_props.CopyFrom(properties.m_props);
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (m_block != null) dest.m_props.CopyFrom(m_block.m_props);
        }

        public virtual Bounds localBounds
        {
            get
            {
                MeshFilter f = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
                return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds();
            }
        }
        public Bounds bounds
        {
            get
            {
                Bounds local = localBounds;
                Transform t = transform;
                if (t == null) return local;
                Vector3 c = local.center, e = local.extents;
                var result = new Bounds(t.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    result.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return result;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public override Bounds localBounds { get { return sharedMesh != null ? sharedMesh.bounds : new Bounds(); } }
        /// <summary>
        /// Copies only the vertices and triangles of the unskinned mesh, while Unity bakes the
        /// current skinned pose.
        /// </summary>
        public void BakeMesh(Mesh mesh) { if (sharedMesh != null) { mesh.vertices = sharedMesh.vertices; mesh.triangles = sharedMesh.triangles; } }
        public float GetBlendShapeWeight(int index) { float w; return m_weights.TryGetValue(index, out w) ? w : 0f; }
        public void SetBlendShapeWeight(int index, float value) { m_weights[index] = value; }
        private readonly Dictionary<int, float> m_weights = new Dictionary<int, float>();
    }

    public sealed class Projector : Behaviour
    {
        public float nearClipPlane { get; set; } = 0.1f;
        public float farClipPlane { get; set; } = 100f;
        public float fieldOfView { get; set; } = 60f;
        public float aspectRatio { get; set; } = 1f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 10f;
        public int ignoreLayers { get; set; }
        public Material material { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}
