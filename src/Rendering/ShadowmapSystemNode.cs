/*
 * Pairs a culling object with its shadowmap object as one node.
 */
using Rendering.Utils;

namespace Rendering
{
    public class ShadowmapSystemNode : INode
    {
        public CullingObject cullingObject;
        public ShadowmapObject shadowmapObject;
    }
}
