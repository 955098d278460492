/*
 * While enabled, plays a random side-close clip at this object's position each time the global
 * trick event reports a SideClose trick.
 */
using UnityEngine;
using Utils.CustomEvents;


public class CarTrickSoundPlayer : MonoBehaviour
{
	Transform m_transform;
	

	void Awake()
	{
		m_transform = transform;
	}

	void OnEnable()
	{
		GlobalEventSystem.GlobalEventSystem<PlayerCarTrickCompletedEvent>.EventHappened += OnTrickCompleted;
	}
	

	void OnDisable()
	{
		GlobalEventSystem.GlobalEventSystem<PlayerCarTrickCompletedEvent>.EventHappened -= OnTrickCompleted;
	}

	void OnTrickCompleted(PlayerCarTrickCompletedEvent ev)
	{
		if (ev.info.type == TrickDetector.TrickType.SideClose)
		{
			SoundFxManager.PlayWorld(CarResourceProvider.instance.sideCloseClip.RandomItem(), m_transform.position, false);
		}

	}
}
