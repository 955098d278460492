/*
 * Pairs a culling object with the imposter that ImposterSystem shows in its place.
 */
using UnityEngine;

namespace Rendering
{
    public class ImposterSystemNode : INode
    {
        public CullingObject cullingObject;
        public ImposterObject imposterObject;
    }
}
