// Stand-in for Unity's Mesh: vertex, index, uv, normal and color arrays with real bounds and normal recalculation (no GPU upload).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private Vector3[] m_normals = new Vector3[0];
        private Vector4[] m_tangents = new Vector4[0];
        private Color[] m_colors = new Color[0];
        private readonly Vector4[][] m_uvs = { new Vector4[0], new Vector4[0], new Vector4[0], new Vector4[0], new Vector4[0], new Vector4[0], new Vector4[0], new Vector4[0] };
        private readonly List<int[]> m_subMeshes = new List<int[]> { new int[0] };
        private Bounds m_bounds;

        public Mesh() { }

        /// <summary>
        /// This is always true in this stub, whereas in Unity it becomes false after
        /// UploadMeshData(true).
        /// </summary>
        public bool isReadable { get { return true; } }
        public Rendering.IndexFormat indexFormat { get; set; }
        public int vertexCount { get { return m_vertices.Length; } }
        public Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }
        public int subMeshCount
        {
            get { return m_subMeshes.Count; }
            set
            {
                value = Math.Max(value, 1);
                while (m_subMeshes.Count > value) m_subMeshes.RemoveAt(m_subMeshes.Count - 1);
                while (m_subMeshes.Count < value) m_subMeshes.Add(new int[0]);
            }
        }

        public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); } }
        public Vector3[] normals { get { return (Vector3[])m_normals.Clone(); } set { m_normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
        public Vector4[] tangents { get { return (Vector4[])m_tangents.Clone(); } set { m_tangents = value != null ? (Vector4[])value.Clone() : new Vector4[0]; } }
        public Color[] colors { get { return (Color[])m_colors.Clone(); } set { m_colors = value != null ? (Color[])value.Clone() : new Color[0]; } }
        public Vector2[] uv { get { return GetUV2(0); } set { SetUV2(0, value); } }
        public Vector2[] uv2 { get { return GetUV2(1); } set { SetUV2(1, value); } }
        public Vector2[] uv3 { get { return GetUV2(2); } set { SetUV2(2, value); } }
        public Vector2[] uv4 { get { return GetUV2(3); } set { SetUV2(3, value); } }
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (int[] s in m_subMeshes) all.AddRange(s); return all.ToArray(); }
            set { m_subMeshes.Clear(); m_subMeshes.Add(value != null ? (int[])value.Clone() : new int[0]); RecalculateBounds(); }
        }

        private Vector2[] GetUV2(int channel)
        {
            Vector4[] src = m_uvs[channel];
            var r = new Vector2[src.Length];
            for (int i = 0; i < src.Length; i++) r[i] = new Vector2(src[i].x, src[i].y);
            return r;
        }
        private void SetUV2(int channel, IList<Vector2> values)
        {
            int n = values != null ? values.Count : 0;
            var r = new Vector4[n];
            for (int i = 0; i < n; i++) r[i] = new Vector4(values[i].x, values[i].y, 0f, 0f);
            m_uvs[channel] = r;
        }

        public void Clear() { Clear(true); }
        public void Clear(bool keepVertexLayout)
        {
            m_vertices = new Vector3[0]; m_normals = new Vector3[0]; m_tangents = new Vector4[0]; m_colors = new Color[0];
            for (int i = 0; i < m_uvs.Length; i++) m_uvs[i] = new Vector4[0];
            m_subMeshes.Clear(); m_subMeshes.Add(new int[0]);
            m_bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { m_bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_vertices[0], max = m_vertices[0];
            foreach (Vector3 v in m_vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_vertices.Length];
            foreach (int[] tris in m_subMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    Vector3 face = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_normals = n;
        }
        /// <summary>
        /// Every tangent is set to a fixed value here, unlike Unity, which derives tangents from
        /// the UVs and normals.
        /// </summary>
        public void RecalculateTangents() { m_tangents = new Vector4[m_vertices.Length]; for (int i = 0; i < m_tangents.Length; i++) m_tangents[i] = new Vector4(1f, 0f, 0f, 1f); }
        public void MarkDynamic() { }
        /// <summary>
        /// The upload has an empty body in this stub, so the mesh stays readable, unlike in Unity.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Optimize() { }

        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_vertices); }
        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(m_normals); }
        public void SetNormals(List<Vector3> inNormals) { m_normals = inNormals.ToArray(); }
        public void GetColors(List<Color> colors) { colors.Clear(); colors.AddRange(m_colors); }
        public void SetColors(List<Color> inColors) { m_colors = inColors.ToArray(); }
        public void SetTangents(List<Vector4> inTangents) { m_tangents = inTangents.ToArray(); }
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(GetUV2(channel)); }
        public void GetUVs(int channel, List<Vector4> uvs) { uvs.Clear(); uvs.AddRange(m_uvs[channel]); }
        public void SetUVs(int channel, List<Vector2> uvs) { SetUV2(channel, uvs); }
        public void SetUVs(int channel, List<Vector3> uvs) { var r = new Vector4[uvs.Count]; for (int i = 0; i < r.Length; i++) r[i] = new Vector4(uvs[i].x, uvs[i].y, uvs[i].z, 0f); m_uvs[channel] = r; }
        public void SetUVs(int channel, List<Vector4> uvs) { m_uvs[channel] = uvs.ToArray(); }

        public int[] GetTriangles(int submesh) { return (int[])m_subMeshes[submesh].Clone(); }
        public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(m_subMeshes[submesh]); }
        public int[] GetIndices(int submesh) { return GetTriangles(submesh); }
        /// <summary>
        /// Triangles is returned for every submesh, even one set with another topology through
        /// SetIndices, which ignores its topology argument.
        /// </summary>
        public MeshTopology GetTopology(int submesh) { return MeshTopology.Triangles; }
        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            // An out-of-range submesh grows subMeshCount here, whereas Unity reports an error
            // instead.
            if (submesh >= m_subMeshes.Count) subMeshCount = submesh + 1;
            m_subMeshes[submesh] = triangles != null ? (int[])triangles.Clone() : new int[0];
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles.ToArray(), submesh, true); }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) { SetTriangles(triangles.ToArray(), submesh, calculateBounds); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetTriangles(indices, submesh, true); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) { SetTriangles(indices, submesh, calculateBounds); }

        internal Mesh CloneMesh()
        {
            var m = new Mesh();
            m.name = name + " Instance";
            m.m_vertices = (Vector3[])m_vertices.Clone(); m.m_normals = (Vector3[])m_normals.Clone();
            m.m_tangents = (Vector4[])m_tangents.Clone(); m.m_colors = (Color[])m_colors.Clone();
            for (int i = 0; i < m_uvs.Length; i++) m.m_uvs[i] = (Vector4[])m_uvs[i].Clone();
            m.m_subMeshes.Clear();
            foreach (int[] s in m_subMeshes) m.m_subMeshes.Add((int[])s.Clone());
            m.m_bounds = m_bounds;
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_sharedMesh;
        private bool m_instanced;

        public Mesh sharedMesh { get { return m_sharedMesh; } set { m_sharedMesh = value; m_instanced = false; } }
        public Mesh mesh
        {
            get
            {
                if (m_sharedMesh == null) { m_sharedMesh = new Mesh(); m_instanced = true; }
                else if (!m_instanced) { m_sharedMesh = m_sharedMesh.CloneMesh(); m_instanced = true; }
                return m_sharedMesh;
            }
            set { m_sharedMesh = value; m_instanced = true; }
        }
    }
}
