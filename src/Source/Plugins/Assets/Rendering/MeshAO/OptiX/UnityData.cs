/*
 * Reads baked per-vertex AO data from a binary stream. The stream holds a version that must be
 * 105, then mesh and channel counts and a total vertex count, a table of mesh hashes and offsets,
 * and finally one channel entry per AO set holding totalVertexCount floats.
 */
using System;
using System.IO;

namespace OptiXBaking
{
    public struct UnityData
    {
        public struct MeshInfo
        {
            public string hash;
            public int offset;
        }

        public struct AOData
        {
            public MapChannel mapChannel;
            public float[] values;
        }

        public uint version;

        public int meshCount;
        public int aoDataCount;

        public int totalVertexCount;

        public MeshInfo[] meshInfos;
        public AOData[] aoData;

        public bool Read(BinaryReader br)
        {
            version = br.ReadUInt32();
            // On a mismatch Read logs, returns false and leaves every other field unread.
            if (version != 105u)
            {
                Trace.LogError($"OptiX Baking: Version of UnityData is invalid. Actual Data Version: {105u}, File Version: {version}");
                return false;
            }

            meshCount = br.ReadInt32();
            aoDataCount = br.ReadInt32();

            totalVertexCount = br.ReadInt32();

            meshInfos = new MeshInfo[meshCount];
            aoData = new AOData[aoDataCount];

            for (int i = 0; i < meshCount; ++i)
            {
                // BinaryReader's length-prefixed string format.
                meshInfos[i].hash = br.ReadString();
                meshInfos[i].offset = br.ReadInt32();
            }

            for (int i = 0; i < aoDataCount; ++i)
            {
                aoData[i].mapChannel = (MapChannel) br.ReadInt32();
                // Each channel has one value for every vertex counted in totalVertexCount.
                aoData[i].values = new float[totalVertexCount];
                for (int j = 0; j < totalVertexCount; ++j)
                {
                    aoData[i].values[j] = br.ReadSingle();
                }
            }

            return true; 
        }
    }
}
