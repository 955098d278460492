/*
 * Feeds nitro rewards from the car's TrickDetector into the car's nitro pool. It subscribes to
 * completed tricks, drifts and slipstreams on spawn and unsubscribes on despawn. Each reward goes
 * through AddNitro, so the booster scales it and a finished car gains nothing.
 */
using UnityEngine;

[RequireComponent(typeof(RacerCar))]
public class CarNitroRecovery : MonoBehaviour
{
	RacerCar m_racerCar;

	private void Awake()
	{
		m_racerCar = this.GetExistingComponent<RacerCar>();
	}

	void OnSpawn()
	{
		// Passing true also finds a TrickDetector on an inactive child object.
		var trickDetector = m_racerCar.GetComponentInChildren<TrickDetector>(true);
		if(trickDetector != null)
		{
			trickDetector.TrickCompletedEvent += OnTrickCompleted;
			trickDetector.DriftTrickEvent += OnDriftTrick;
			trickDetector.SlipStreamTrickEvent += OnSlipStreamTrick;
		}
	}

	void OnDespawn()
	{
		var trickDetector = m_racerCar.GetComponentInChildren<TrickDetector>(true);
		if(trickDetector != null)
		{
			trickDetector.TrickCompletedEvent -= OnTrickCompleted;
			trickDetector.DriftTrickEvent -= OnDriftTrick;
			trickDetector.SlipStreamTrickEvent -= OnSlipStreamTrick;
		}
	}

	void OnTrickCompleted(TrickDetector.TrickInfo trickInfo)
	{
		m_racerCar.nitro.AddNitro(trickInfo.totalComboRewardNitro);
	}

	private void OnDriftTrick(TrickDetector.TrickInfo trickInfo, DriftController.DriftData driftData)
	{
		// Drift pays out the points of the current frame, so nitro builds up over the course of
		// the drift.
		m_racerCar.nitro.AddNitro(driftData.currentFramePoints);
	}

	private void OnSlipStreamTrick(TrickDetector.TrickInfo trickInfo, float currentFrameNitroReward)
	{
		m_racerCar.nitro.AddNitro(currentFrameNitroReward);
	}
}
