// Stand-in for Dynamic Shadow Projector's DrawTargetObject (DynamicShadowProjector.DrawTargetObject): keeps its projector aimed at the target along the light direction; nothing is drawn.
using UnityEngine;

namespace DynamicShadowProjector
{
	public class DrawTargetObject : MonoBehaviour
	{
		public Transform target;
		public Bounds bounds;
		public Vector3 lookDirection = Vector3.down;

		private void LateUpdate()
		{
			UpdateCameraProperties();
		}

		public void UpdateCameraProperties()
		{
			if (target == null)
			{
				return;
			}
			Vector3 dir = lookDirection.sqrMagnitude > 0f ? lookDirection.normalized : Vector3.down;
			Vector3 center = target.TransformPoint(bounds.center);
			float distance = bounds.extents.magnitude + 1f;
			transform.position = center - dir * distance;
			transform.rotation = Quaternion.LookRotation(dir);
		}
	}
}
