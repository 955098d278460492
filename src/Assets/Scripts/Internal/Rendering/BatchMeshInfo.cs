/*
 * Serializable settings that pair material subname variants with flags choosing which mesh vertex
 * channels to keep: normals, the four UV sets, colors and tangents.
 */
using System;
using UnityEngine;

namespace Rendering
{
    [System.Serializable]
    public class BatchMeshInfo
    {
        public string[] materialSubnameVariants;

        public bool keepMeshNormals;
        public bool keepMeshUV;
        public bool keepMeshUV2;
        public bool keepMeshUV3;
        public bool keepMeshUV4;
        public bool keepMeshColors;
        public bool keepMeshTangents;
    }
}
