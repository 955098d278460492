/*
 * Reorders the triangles of every submesh in the given meshes so they run from farthest to nearest
 * relative to the track segment's position. For each submesh it moves each triangle's centroid
 * into world space, records its squared distance to the segment, sorts these records and writes
 * the index list back in that order. Vertices are left as they are; only the order of index
 * triples changes.
 */
using System;
using Trail;
using UnityEngine;

public static class SegmentTreeSorter
    {
        private struct TriangleInfo
        {
            public float distanceSq;
            public int triangleId;
        }


        /// <summary>
        /// Sorts by descending distance: a closer triangle compares as greater, so with distances 4
        /// and 9 the one at 9 comes first. Equal distances return 0, with no guaranteed order
        /// between them.
        /// </summary>
        private static Comparison<TriangleInfo> comparer = (TriangleInfo a, TriangleInfo b) =>
        {
            if (a.distanceSq < b.distanceSq)
            {
                return 1;
            }
            else if (a.distanceSq > b.distanceSq)
            {
                return -1;
            }
            return 0;
        };

        public static void SortMeshForSegment(TrackItem segment, GameObject treeMesh, MeshFilter[] meshes)
        {
            if (treeMesh == null)
            {
                return;
            }

            Vector3 trackCenter = segment.gameObject.transform.position;
            // This one matrix, from the tree object, converts the centroids of every mesh, so each
            // mesh's local space is treated as that object's space.
            Matrix4x4 meshMatrix = treeMesh.transform.localToWorldMatrix;

            // These buffers are reused across meshes and submeshes and resized for each submesh;
            // every slot is written before it is read.
            TriangleInfo[] triangles = new TriangleInfo[0];
            int[] newMeshTriangles = new int[0];
            System.Collections.Generic.List<Vector3> meshVertices = new System.Collections.Generic.List<Vector3>();
            System.Collections.Generic.List<int> meshTriangles = new System.Collections.Generic.List<int>();

            for (int i=0; i < meshes.Length; ++i)
            {
                MeshFilter m = meshes[i];
                Mesh mesh = m.mesh;
                mesh.GetVertices(meshVertices);

                for (int subMesh = 0; subMesh < mesh.subMeshCount; ++subMesh)
                {
                    mesh.GetTriangles(meshTriangles, subMesh);

                    // fill triangles distance
                    int indices = meshTriangles.Count;
                    Array.Resize(ref triangles, indices / 3);

                    int ti = 0;

                    for (int vi = 0; vi < indices; vi += 3)
                    {
                        // calc center of triangle
                        Vector3 p1 = meshVertices[meshTriangles[vi]];
                        Vector3 p2 = meshVertices[meshTriangles[vi + 1]];
                        Vector3 p3 = meshVertices[meshTriangles[vi + 2]];
                        Vector3 p = (p1 + p2 + p3) / 3.0f;

                        p = meshMatrix.MultiplyPoint3x4(p);

                        // triangleId holds the offset of the triangle's first index (0, 3, 6…)
                        // rather than its ordinal, so it indexes meshTriangles directly below.
                        triangles[ti] = new TriangleInfo
                        {
                            distanceSq = (p - trackCenter).sqrMagnitude,
                            triangleId = vi
                        };

                        ++ti;
                    }

                    // sort triangles
                    Array.Sort(triangles, comparer);

                    // update mesh
                    Array.Resize(ref newMeshTriangles, indices);

                    ti = 0;

                    for (int vi = 0; vi < indices; vi += 3)
                    {
                        TriangleInfo info = triangles[ti];
                        newMeshTriangles[vi] = meshTriangles[info.triangleId];
                        newMeshTriangles[vi + 1] = meshTriangles[info.triangleId + 1];
                        newMeshTriangles[vi + 2] = meshTriangles[info.triangleId + 2];

                        ++ti;
                    }

                    // Passing false leaves the mesh bounds untouched.
                    mesh.SetTriangles(newMeshTriangles, subMesh, false);
                }
            }
        }
    }
