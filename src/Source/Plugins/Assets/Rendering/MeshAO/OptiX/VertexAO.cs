/*
 * Component that keeps a vertex AO asset reference as an untyped Unity Object.
 */
using UnityEngine;

namespace OptiXBaking
{
    public class VertexAO : MonoBehaviour
    {
        [SerializeField] private Object m_vaoAsset;

        public Object vaoAsset
        {
            get => m_vaoAsset;
            set => m_vaoAsset = value;
        }
    }
}
