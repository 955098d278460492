/*
 * Merges child MeshRenderers that share a material into single meshes under this object, following
 * the rule list in config. Batch first undoes any earlier batching. Then, for each rule in turn,
 * it groups the still-unused enabled renderers by shared material and hands each group of two or
 * more to CombineGroup. CombineGroup moves vertices into this object's local space, appends the
 * channels the rule keeps, adds a child object holding the merged mesh and disables the source
 * renderers. Two lists keep that state, so the next Batch or Unbatch can re-enable the sources and
 * destroy the created objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rendering
{
    // Склеивает меши дочерних рендереров с одинаковым материалом в один меш (по правилам из BatchMeshConfig)
    public class BatchMesh : MonoBehaviour
    {
        /// <summary>
        /// Rules list; a null config or null batches array makes Batch only undo earlier batching.
        /// </summary>
        public BatchMeshConfig config;

        /// <summary>
        /// Child objects created by CombineGroup; Unbatch destroys them.
        /// </summary>
        private readonly List<GameObject> m_batchedObjects = new List<GameObject>();
        /// <summary>
        /// Source renderers disabled by CombineGroup; Unbatch enables them again.
        /// </summary>
        private readonly List<MeshRenderer> m_sourceRenderers = new List<MeshRenderer>();

        public void Batch()
        {
            // Undoing first re-enables sources disabled by a previous call, so they pass the
            // enabled check and can be regrouped, and old batch objects do not pile up.
            Unbatch();

            if (config == null || config.batches == null)
            {
                return;
            }

            // Collected once, after Unbatch, so batch objects created later in this loop are never
            // themselves grouped; renderers on this object itself are included.
            var renderers = GetComponentsInChildren<MeshRenderer>();
            // Renderers already merged under an earlier rule; a renderer joins at most one batch,
            // so earlier rules take priority.
            var used = new HashSet<MeshRenderer>();

            for (int i = 0; i < config.batches.Length; i++)
            {
                var info = config.batches[i];
                if (info == null)
                {
                    continue;
                }

                // The order list makes batches get built in the order materials first appear among
                // the renderers, not in dictionary order.
                var groups = new Dictionary<Material, List<MeshRenderer>>();
                var order = new List<Material>();
                for (int r = 0; r < renderers.Length; r++)
                {
                    var renderer = renderers[r];
                    if (renderer == null || !renderer.enabled || used.Contains(renderer))
                    {
                        continue;
                    }
                    var filter = renderer.GetComponent<MeshFilter>();
                    var material = renderer.sharedMaterial;
                    // Skips renderers with no mesh or material, or whose material name matches
                    // none of the rule's subname variants.
                    if (filter == null || filter.sharedMesh == null || material == null || !MatchesVariant(material, info))
                    {
                        continue;
                    }
                    List<MeshRenderer> group;
                    if (!groups.TryGetValue(material, out group))
                    {
                        group = new List<MeshRenderer>();
                        groups.Add(material, group);
                        order.Add(material);
                    }
                    group.Add(renderer);
                }

                for (int m = 0; m < order.Count; m++)
                {
                    var group = groups[order[m]];
                    // A lone renderer gains nothing from merging; it stays unused and can still
                    // match a later rule.
                    if (group.Count < 2)
                    {
                        continue;
                    }
                    CombineGroup(order[m], group, info);
                    for (int g = 0; g < group.Count; g++)
                    {
                        // Marked only after merging, so renderers from skipped one-member groups
                        // stay available to later rules.
                        used.Add(group[g]);
                    }
                }
            }
        }

        /// <summary>
        /// Reverses Batch; the null checks also pass over objects already destroyed elsewhere.
        /// </summary>
        private void Unbatch()
        {
            for (int i = 0; i < m_sourceRenderers.Count; i++)
            {
                if (m_sourceRenderers[i] != null)
                {
                    m_sourceRenderers[i].enabled = true;
                }
            }
            m_sourceRenderers.Clear();

            for (int i = 0; i < m_batchedObjects.Count; i++)
            {
                if (m_batchedObjects[i] != null)
                {
                    // Destroy takes effect at the end of the frame, so deactivating first hides
                    // the batch at once instead of drawing it beside the re-enabled sources.
                    m_batchedObjects[i].SetActive(false);
                    Destroy(m_batchedObjects[i]);
                }
            }
            m_batchedObjects.Clear();
        }

        /// <summary>
        /// True when the rule lists no variants, or when the material name contains any non-empty
        /// variant as a case-sensitive substring: a variant of "Road" matches "Road_Wet" but not
        /// "road".
        /// </summary>
        private static bool MatchesVariant(Material material, BatchMeshInfo info)
        {
            if (info.materialSubnameVariants == null || info.materialSubnameVariants.Length == 0)
            {
                return true;
            }
            string materialName = material.name ?? string.Empty;
            for (int i = 0; i < info.materialSubnameVariants.Length; i++)
            {
                string variant = info.materialSubnameVariants[i];
                if (!string.IsNullOrEmpty(variant) && materialName.Contains(variant))
                {
                    return true;
                }
            }
            return false;
        }

        private void CombineGroup(Material material, List<MeshRenderer> group, BatchMeshInfo info)
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var tangents = new List<Vector4>();
            var colors = new List<Color>();
            var uv = new List<Vector2>();
            var uv2 = new List<Vector2>();
            var uv3 = new List<Vector2>();
            var uv4 = new List<Vector2>();
            var triangles = new List<int>();

            // The batch object gets parented here with an identity local transform, so each vertex
            // goes to world space and back into this object's space.
            Matrix4x4 toLocal = transform.worldToLocalMatrix;

            for (int g = 0; g < group.Count; g++)
            {
                var renderer = group[g];
                var mesh = renderer.GetComponent<MeshFilter>().sharedMesh;
                Matrix4x4 matrix = toLocal * renderer.transform.localToWorldMatrix;
                // Shifts this mesh's indices past the vertices already appended: after a 24-vertex
                // first mesh, the second mesh's index 0 becomes 24.
                int offset = vertices.Count;

                var srcVertices = mesh.vertices;
                for (int v = 0; v < srcVertices.Length; v++)
                {
                    vertices.Add(matrix.MultiplyPoint3x4(srcVertices[v]));
                }
                // Every kept channel gets exactly one entry per vertex, with fallbacks filling
                // gaps, so its count matches the vertex list as the Mesh setters require.
                if (info.keepMeshNormals)
                {
                    var srcNormals = mesh.normals;
                    for (int v = 0; v < srcVertices.Length; v++)
                    {
                        // MultiplyVector ignores translation and normalizing removes scale;
                        // missing normals default to up.
                        normals.Add(v < srcNormals.Length ? matrix.MultiplyVector(srcNormals[v]).normalized : Vector3.up);
                    }
                }
                if (info.keepMeshTangents)
                {
                    var srcTangents = mesh.tangents;
                    for (int v = 0; v < srcVertices.Length; v++)
                    {
                        if (v < srcTangents.Length)
                        {
                            var t = srcTangents[v];
                            Vector3 dir = matrix.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized;
                            // Keeps w, the source tangent's bitangent sign.
                            tangents.Add(new Vector4(dir.x, dir.y, dir.z, t.w));
                        }
                        else
                        {
                            tangents.Add(new Vector4(1f, 0f, 0f, 1f));
                        }
                    }
                }
                if (info.keepMeshColors)
                {
                    AppendChannel(colors, mesh.colors, srcVertices.Length, Color.white);
                }
                if (info.keepMeshUV)
                {
                    AppendChannel(uv, mesh.uv, srcVertices.Length, Vector2.zero);
                }
                if (info.keepMeshUV2)
                {
                    AppendChannel(uv2, mesh.uv2, srcVertices.Length, Vector2.zero);
                }
                if (info.keepMeshUV3)
                {
                    AppendChannel(uv3, mesh.uv3, srcVertices.Length, Vector2.zero);
                }
                if (info.keepMeshUV4)
                {
                    AppendChannel(uv4, mesh.uv4, srcVertices.Length, Vector2.zero);
                }

                // mesh.triangles joins all submeshes, so the merged mesh ends up with a single
                // submesh.
                var srcTriangles = mesh.triangles;
                for (int t = 0; t < srcTriangles.Length; t++)
                {
                    triangles.Add(srcTriangles[t] + offset);
                }
            }

            var batched = new Mesh();
            batched.name = "Batch_" + material.name;
            // 16-bit indices stop at 65535, so for example 70000 vertices switch to 32-bit
            // indices; this is set before the triangles are assigned.
            if (vertices.Count > ushort.MaxValue)
            {
                batched.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }
            batched.SetVertices(vertices);
            if (info.keepMeshNormals)
            {
                batched.SetNormals(normals);
            }
            if (info.keepMeshTangents)
            {
                batched.SetTangents(tangents);
            }
            if (info.keepMeshColors)
            {
                batched.SetColors(colors);
            }
            if (info.keepMeshUV)
            {
                batched.SetUVs(0, uv);
            }
            if (info.keepMeshUV2)
            {
                batched.SetUVs(1, uv2);
            }
            if (info.keepMeshUV3)
            {
                batched.SetUVs(2, uv3);
            }
            if (info.keepMeshUV4)
            {
                batched.SetUVs(3, uv4);
            }
            batched.SetTriangles(triangles, 0);
            // Bounds come from the transformed vertices, in this object's local space.
            batched.RecalculateBounds();

            var batchObject = new GameObject(batched.name);
            // Only the group's first renderer decides the layer.
            batchObject.layer = group[0].gameObject.layer;
            batchObject.transform.SetParent(transform, false);
            batchObject.AddComponent<MeshFilter>().sharedMesh = batched;
            batchObject.AddComponent<MeshRenderer>().sharedMaterial = material;
            m_batchedObjects.Add(batchObject);

            for (int g = 0; g < group.Count; g++)
            {
                // Disabled rather than destroyed, so Unbatch can restore them.
                group[g].enabled = false;
                m_sourceRenderers.Add(group[g]);
            }
        }

        /// <summary>
        /// Appends exactly count entries, using fallback where the source is null or short: count 4
        /// with 2 source colors gives those 2 plus 2 white.
        /// </summary>
        private static void AppendChannel<T>(List<T> target, T[] source, int count, T fallback)
        {
            for (int i = 0; i < count; i++)
            {
                target.Add(source != null && i < source.Length ? source[i] : fallback);
            }
        }
    }
}
