/*
 * Sets every animation state on the required Animation component to one serialized playback speed,
 * once, at Start.
 */
using UnityEngine;
using UnityEngine.Assertions;

[RequireComponent(typeof(Animation))]
public class AnimationSpeedController : MonoBehaviour
{
	[SerializeField] private float m_speed = 1.0f;

	private void Start()
	{
		foreach (AnimationState anim in GetComponent<Animation>())
			anim.speed = m_speed;
	}
}
