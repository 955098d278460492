/*
 * Resizes a car's child box collider after each car update, shrinking it with track distance from
 * the player car or applying a user-set uniform scale instead. Awake caches the collider, its
 * original size and the reciprocal threshold spans. OnEnable hooks the car's post-update event and
 * OnDisable unhooks it. Disabling also restores the original size.
 */
using System;
using Analytics;
using PelvaLix;
using DB.Globals;
using SimpleJSON;
using UnityEngine;
using Random = UnityEngine.Random;

public class BoxColliderScaler : MonoBehaviour
{
	BoxCollider                                             m_targetBoxCollider;
	GlobalParams.BoxColliderScalingParams                   m_boxScalingParams;
	BaseCar                                                 m_baseCar;
	float                                                   m_aheadCalculationDenominator;
	float                                                   m_behindCalculationDenominator;
	Vector3                                                 m_initalBoxSize;

	void Awake()
	{
		m_baseCar = GetComponent<BaseCar>();
		m_targetBoxCollider = GetComponentInChildren<BoxCollider>();
		m_boxScalingParams = GlobalParams.instance.boxScalingParams;
		// Reciprocals of (min-size distance minus max-size distance), so OnPostUpdate can multiply
		// instead of divide.
		m_aheadCalculationDenominator = 1.0f/(m_boxScalingParams.minSizeThresholdDistanceAhead - m_boxScalingParams.maxSizeThresholdDistanceAhead);
		m_behindCalculationDenominator = 1.0f/(m_boxScalingParams.minSizeThresholdDistanceBehind - m_boxScalingParams.maxSizeThresholdDistanceBehind);
		m_initalBoxSize = m_targetBoxCollider.size;
	}

	void OnEnable()
	{
		m_baseCar.PostUpdateEvent += OnPostUpdate;
	}

	void OnDisable()
	{
		if (m_baseCar != null)
		{
			m_baseCar.PostUpdateEvent -= OnPostUpdate;
		}
		m_targetBoxCollider.size = m_initalBoxSize;
	}

	void OnPostUpdate()
	{
		var size = Vector3.one;
		if (UserSettings.userCustomBoxScaling)
		{
			size = m_initalBoxSize * UserSettings.customBoxScalingValue;
		}
		else
		{
			// With no valid track position the collider keeps whatever size it last had.
			if ((m_baseCar.positionOnTrack.valid == false))
			{
				return;
			}

			var myPos = m_baseCar.positionOnTrack.distanceFromStart;
			
				var plrPos = RaceGameCtx.instance.playerCar.baseCar.positionOnTrack.distanceFromStart;

				// Positive means this car is ahead of the player; exactly zero takes the behind
				// branch.
				var toPlr = myPos - plrPos;
				
				var scale = 1f;

				if (toPlr > 0f)
				{
					scale = (toPlr - m_boxScalingParams.minSizeThresholdDistanceAhead) * m_aheadCalculationDenominator;
				}
				else
				{
					toPlr *= -1f;
					scale = (toPlr - m_boxScalingParams.minSizeThresholdDistanceBehind) * m_behindCalculationDenominator;
				}
				
				// After negation, scale is 1 at the max-size distance and 0 at the min-size
				// distance. For example, with thresholds 50 and 10, a gap of 30 gives (30 - 50) /
				// 40 = -0.5, which negates to 0.5.
				scale *= -1f;
				
				scale = Mathf.Clamp01(scale);

				// The collider never shrinks below a tenth of its original size.
				if (scale < 0.1f)
				{
					scale = 0.1f;
				}
				
				size = m_initalBoxSize * scale;
		}
		
		// Height always stays at the original, so only width and length change.
		size.y = m_initalBoxSize.y;

		m_targetBoxCollider.size = size;
	}
}
