/*
 * Creatable asset holding an array of batch mesh entries for rendering.
 */
using UnityEngine;

namespace Rendering
{
    [CreateAssetMenu(menuName = "Rendering/BatchMeshConfig")]
    public class BatchMeshConfig : ScriptableObject
    {
        public BatchMeshInfo[] batches;
    }
}
