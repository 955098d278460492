/*
 * Writes a slice of baked AO values into one component of a mesh's vertex colours or of one of its
 * UV sets. Vertex i receives aoValues[aoValuesOffset + i]. Each case reads the mesh's current
 * array, allocates a zeroed one when the mesh has none, overwrites only the chosen component, and
 * assigns the array back so the mesh takes the change. A channel value with no matching case
 * leaves the mesh unchanged. Because the other components are kept, several calls with different
 * channels can pack separate AO sets into one mesh, for example one in colour red and one in UV2
 * x.
 */
using UnityEngine;

namespace OptiXBaking
{
    public static class Utils
    {
        /// <summary>
        /// aoValues needs at least aoValuesOffset + vertexCount elements; offset 1000 with 250
        /// vertices reads indices 1000 to 1249.
        /// </summary>
        public static void FillMapChannel(Mesh mesh, float[] aoValues, int aoValuesOffset, MapChannel mapChannel)
        {
            int vertexCount = mesh.vertexCount;
            switch (mapChannel)
            {
                case MapChannel.Color_A:
                {
                    // Mesh.colors returns a copy, so edits take effect only through the assignment
                    // after the loop.
                    Color[] colors = mesh.colors;
                    // A mesh without colours gets an array of all-zero colours, so the components
                    // this call does not write, alpha included, start at 0.
                    if (colors.Length == 0)
                    {
                        colors = new Color[vertexCount];
                    }

                    for (int i = 0; i < vertexCount; ++i)
                    {
                        // Only alpha is replaced, and the existing red, green and blue stay.
                        colors[i].a = aoValues[i + aoValuesOffset];
                    }

                    mesh.colors = colors;
                    break;
                }
                // Same pattern as Color_A, writing only red.
                case MapChannel.Color_R:
                {
                    Color[] colors = mesh.colors;
                    if (colors.Length == 0)
                    {
                        colors = new Color[vertexCount];
                    }

                    for (int i = 0; i < vertexCount; ++i)
                    {
                        colors[i].r = aoValues[i + aoValuesOffset];
                    }

                    mesh.colors = colors;
                    break;
                }
                // Same pattern, writing only green.
                case MapChannel.Color_G:
                {
                    Color[] colors = mesh.colors;
                    if (colors.Length == 0)
                    {
                        colors = new Color[vertexCount];
                    }

                    for (int i = 0; i < vertexCount; ++i)
                    {
                        colors[i].g = aoValues[i + aoValuesOffset];
                    }

                    mesh.colors = colors;
                    break;
                }
                // Same pattern, writing only blue.
                case MapChannel.Color_B:
                {
                    Color[] colors = mesh.colors;
                    if (colors.Length == 0)
                    {
                        colors = new Color[vertexCount];
                    }

                    for (int i = 0; i < vertexCount; ++i)
                    {
                        colors[i].b = aoValues[i + aoValuesOffset];
                    }

                    mesh.colors = colors;
                    break;
                }
                // Unlike the single-component cases, this replaces the whole colour with a grey
                // whose alpha equals the AO value, so earlier per-channel writes are lost.
                case MapChannel.Color_RGBA:
                {
                    Color[] colors = mesh.colors;
                    if (colors.Length == 0)
                    {
                        colors = new Color[vertexCount];
                    }

                    for (int i = 0; i < vertexCount; ++i)
                    {
                        float aoValue = aoValues[i + aoValuesOffset];
                        colors[i] = new Color(aoValue, aoValue, aoValue, aoValue);
                    }

                    mesh.colors = colors;
                    break;
                }
                // Same read-modify-assign pattern on the first UV set; a missing set starts as
                // zero vectors.
                case MapChannel.UV_X:
                {
                    Vector2[] uvs = mesh.uv;
                    if (uvs.Length == 0)
                    {
                        uvs = new Vector2[vertexCount];
                    }

                    for (int i = 0; i < vertexCount; ++i)
                    {
                        // Only x is replaced and y is kept.
                        uvs[i].x = aoValues[i + aoValuesOffset];
                    }

                    mesh.uv = uvs;
                    break;
                }
                // First UV set, writing only y.
                case MapChannel.UV_Y:
                {
                    Vector2[] uvs = mesh.uv;
                    if (uvs.Length == 0)
                    {
                        uvs = new Vector2[vertexCount];
                    }

                    for (int i = 0; i < vertexCount; ++i)
                    {
                        uvs[i].y = aoValues[i + aoValuesOffset];
                    }

                    mesh.uv = uvs;
                    break;
                }
                // Second UV set (uv2), writing only x.
                case MapChannel.UV2_X:
                {
                    Vector2[] uvs = mesh.uv2;
                    if (uvs.Length == 0)
                    {
                        uvs = new Vector2[vertexCount];
                    }

                    for (int i = 0; i < vertexCount; ++i)
                    {
                        uvs[i].x = aoValues[i + aoValuesOffset];
                    }

                    mesh.uv2 = uvs;
                    break;
                }
                // Second UV set, writing only y.
                case MapChannel.UV2_Y:
                {
                    Vector2[] uvs = mesh.uv2;
                    if (uvs.Length == 0)
                    {
                        uvs = new Vector2[vertexCount];
                    }

                    for (int i = 0; i < vertexCount; ++i)
                    {
                        uvs[i].y = aoValues[i + aoValuesOffset];
                    }

                    mesh.uv2 = uvs;
                    break;
                }
                // Third UV set (uv3), writing only x.
                case MapChannel.UV3_X:
                {
                    Vector2[] uvs = mesh.uv3;
                    if (uvs.Length == 0)
                    {
                        uvs = new Vector2[vertexCount];
                    }

                    for (int i = 0; i < vertexCount; ++i)
                    {
                        uvs[i].x = aoValues[i + aoValuesOffset];
                    }

                    mesh.uv3 = uvs;
                    break;
                }
                // Third UV set, writing only y.
                case MapChannel.UV3_Y:
                {
                    Vector2[] uvs = mesh.uv3;
                    if (uvs.Length == 0)
                    {
                        uvs = new Vector2[vertexCount];
                    }

                    for (int i = 0; i < vertexCount; ++i)
                    {
                        uvs[i].y = aoValues[i + aoValuesOffset];
                    }

                    mesh.uv3 = uvs;
                    break;
                }
                // Fourth UV set (uv4), writing only x.
                case MapChannel.UV4_X:
                {
                    Vector2[] uvs = mesh.uv4;
                    if (uvs.Length == 0)
                    {
                        uvs = new Vector2[vertexCount];
                    }

                    for (int i = 0; i < vertexCount; ++i)
                    {
                        uvs[i].x = aoValues[i + aoValuesOffset];
                    }

                    mesh.uv4 = uvs;
                    break;
                }
                // Fourth UV set, writing only y.
                case MapChannel.UV4_Y:
                {
                    Vector2[] uvs = mesh.uv4;
                    if (uvs.Length == 0)
                    {
                        uvs = new Vector2[vertexCount];
                    }

                    for (int i = 0; i < vertexCount; ++i)
                    {
                        uvs[i].y = aoValues[i + aoValuesOffset];
                    }

                    mesh.uv4 = uvs;
                    break;
                }
            }
        }
    }
}
