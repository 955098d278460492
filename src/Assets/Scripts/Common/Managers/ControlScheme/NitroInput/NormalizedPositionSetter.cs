/*
 * Places its transform on the straight line between two local positions: 0 gives minPosition, 1
 * gives maxPosition and 0.5 the midpoint. Vector3.Lerp clamps values outside 0..1.
 */
using UnityEngine;

namespace PelvaLix.InputControl.NitroInput
{
    public class NormalizedPositionSetter : MonoBehaviour
    {
        public Vector3 minPosition;
        public Vector3 maxPosition;

        private Transform m_transform;

        private void Awake()
        {
            m_transform = GetComponent<Transform>();
        }

        public void SetNormalizedPosition(float normalizedPosition)
        {
            m_transform.localPosition = Vector3.Lerp(minPosition, maxPosition, normalizedPosition);
        }
    }
}
