/*
 * Time-limited race in which the player may hit non-road objects only a limited number of times.
 * OnStart sets the allowance to one plus any active CleanRideTouch booster value, announces it and
 * subscribes to the player car's collisions. Each counted hit starts an invulnerability window
 * that OnUpdate counts down. Running out marks the player failed and ends their race, and OnEnd
 * scores by time performance.
 */
using GlobalEventSystem;
using Gameplay.Race;
using UnityEngine;
using DA.AssetTracker;
using DB.Meta;
using DB.Enums;
using DB.Globals;
using System;
using DynamicModels;
using Facebooking;
using Utils.CustomEvents;

namespace Races
{
	public class CleanRideRace : TimeLimitedRace
	{
		private int m_touches;
		private float m_invulnerabilityDuration;

		public CleanRideRace( RaceManager raceManager, StageMetaMivatro stageMeta )
			: base(raceManager, stageMeta)
		{
		}

		public override void OnStart()
		{
			base.OnStart();
			// Example: a booster value of 2 gives 3 touches.
			m_touches = 1;
			m_invulnerabilityDuration = 0;

			BoosterMetaMivatro boosterMeta = m_boosters.GetActiveBoosterIfAny(BoosterType.CleanRideTouch);
			if (boosterMeta != null)
			{
				m_touches += Convert.ToInt32(boosterMeta.value);
			}

		    GlobalEventSystem<CleanrideTouchesChangeEvent>.Raise(new CleanrideTouchesChangeEvent
		    {
					touchesLeft = m_touches
		    });

			RaceGameCtx.instance.playerCar.baseCar.CollisionEnterEvent += OnPlayerCarCollisionEnter;
		}

		public override void OnUpdate()
		{
			base.OnUpdate();

			// Counts down by frame time; the value may dip below zero, which still reads as not
			// invulnerable.
			if ( m_invulnerabilityDuration > 0f )
				m_invulnerabilityDuration -= Time.deltaTime;
		}

		public override void OnEnd()
		{
			base.OnEnd();
			// Removing a handler that is already removed is a no-op for C# events, so the several
			// unsubscribe points can overlap.
			RaceGameCtx.instance.playerCar.baseCar.CollisionEnterEvent -= OnPlayerCarCollisionEnter;
			RacerCarRaceInfo playerCarRaceInfo = raceManager.GetPlayerCarRaceInfo();
			RaceScores raceScores = DynamicModelManager.Get<RaceScores>();
			GameplayUtils.FillScoresBasedOnTimePerformance( !playerCarRaceInfo.failed, playerCarRaceInfo, raceScores );
		}

		/// <summary>
		/// Whichever car reports the checkpoint, it is the player's race that ends.
		/// </summary>
		public override void OnCheckpointCarReached( RacerCarRaceInfo raceInfo )
		{
			RaceGameCtx.instance.playerCar.baseCar.CollisionEnterEvent -= OnPlayerCarCollisionEnter;
			EndRaceForOneCar( RaceGameCtx.instance.playerCar.racerCar );
		}

	    private void OnPlayerCarCollisionEnter( Collision collision )
	    {
			// Contact with objects tagged Road never costs a touch.
			if ( collision.gameObject.CompareTag( "Road" ) )
				return;

			if ( m_invulnerabilityDuration > 0f )
				return;

			// Example: with cleanRideTouchInvulnerabilitySec at 2, further hits in the next 2
			// seconds are ignored.
			m_invulnerabilityDuration = GlobalParams.instance.timeParams.cleanRideTouchInvulnerabilitySec;
			m_touches--;

		    GlobalEventSystem<CleanrideTouchesChangeEvent>.Raise(new CleanrideTouchesChangeEvent
		    {
					touchesLeft = m_touches
		    });

			// Unsubscribing first keeps later collisions from decrementing the count again while
			// the race ends.
			if ( m_touches <= 0 )
			{
				RaceGameCtx.instance.playerCar.baseCar.CollisionEnterEvent -= OnPlayerCarCollisionEnter;

				RaceGameCtx.instance.raceManager.GetPlayerCarRaceInfo().failed = true;
				EndRaceForOneCar( RaceGameCtx.instance.playerCar.racerCar );
			}
	    }
	}
}
