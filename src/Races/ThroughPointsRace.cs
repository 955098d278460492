/*
 * Runs a timed race in which the player must touch every race point, checked every 0.3 seconds and
 * once more at the checkpoint. A missed point fails the player unless a RacePointSkip booster
 * absorbs one miss. Touches are counted through the points manager's event and written to the race
 * summary at the end.
 */
using DB.Enums;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DI;
using DynamicModels;
using DynamicModels.Data;
using UnityEngine;
using Utils.Timers;

namespace Races
{
	public sealed class ThroughPointsRace : TimeLimitedRace
	{
		RareUpdate m_rareUpdate = new RareUpdate(0.3f);

		int m_pointsGained = 0;

		private RacePointsManager m_pointsManager;
		private int m_numBoosterSkips;

		public ThroughPointsRace(RaceManager raceManager, StageMetaMivatro stageMeta) :
			base(raceManager, stageMeta)
		{ }

		public override void Cleanup()
		{
			// Unsubscribes the handler added in OnInit, so the shared manager doesn't keep calling
			// into a finished race.
			m_pointsManager.RacePointTouchEvent -= OnRacePointTouch;

			base.Cleanup();
		}

		public override void OnInit(StageMetaMivatro stageMeta)
		{
			base.OnInit(stageMeta);

			m_pointsManager = DependencyInjector.Resolve<RacePointsManager>();
			m_pointsManager.Init(stageMeta);
			m_pointsManager.RacePointTouchEvent += OnRacePointTouch;
		}

		public override void OnStart()
		{
			base.OnStart();

			var boosters = DependencyInjector.Resolve<BoostersManager>();
			// The booster grants at most one skip.
			m_numBoosterSkips = boosters.GetActiveBoosterIfAny(BoosterType.RacePointSkip) != null ? 1 : 0;

			m_pointsGained = 0;
			m_rareUpdate.Reset(-1.0f);
		}

		void OnRacePointTouch()
		{
			m_pointsGained++;
		}

		bool FailIfAnyCheckpointMissed(float missDistance = -1.0f)
		{
			var playerCar = RaceGameCtx.instance.playerCar;

			float distanceOnTrack = playerCar.baseCar.positionOnTrack.distanceFromStart;

			bool ignoreMiss = m_numBoosterSkips > 0;
			var anyMiss = m_pointsManager.UpdateAndCheckMissedRacePoints(distanceOnTrack, missDistance, ignoreMiss);

			if(anyMiss)
			{
				// Each miss decrements the count, even below zero. Only the first miss while it is
				// positive is ignored, and every later miss fails the race.
				m_numBoosterSkips--;

				if(!ignoreMiss)
				{
					FailRace(playerCar);
					// Stops further periodic checks once the race has failed.
					m_rareUpdate.SetNeverReady();

					return true;
				}
			}

			return false;
		}

		public override void OnUpdate()
		{
			if (m_rareUpdate.IsReady(Time.deltaTime))
			{
				bool failed = FailIfAnyCheckpointMissed();

				if(failed)
				{
					// On the frame of failure, the base timer is not advanced.
					return;
				}
			}

			base.OnUpdate();
		}

		void FailRace(PlayerCar playerCar)
		{
			RaceGameCtx raceGameCtx = RaceGameCtx.instance;
			var info = raceGameCtx.raceManager.GetPlayerCarRaceInfo();
			info.failed = true;
			EndRaceForOneCar(playerCar.racerCar);
		}

		public override void OnEnd()
		{
			base.OnEnd();

			var raceInfo = raceManager.GetPlayerCarRaceInfo();
			var raceScores = DynamicModelManager.Get<RaceScores>();
			GameplayUtils.FillScoresBasedOnTimePerformance(!raceInfo.failed, raceInfo, raceScores);
			RaceSummary raceSummary = raceScores.raceSummary;
			raceSummary.racePointsGathered = m_pointsGained;
		}

		public override void OnCheckpointCarReached(RacerCarRaceInfo raceInfo)
		{
			// Passes 0 as the miss distance for a final check before finishing. A miss found here
			// fails the race instead of letting it finish.
			if (!FailIfAnyCheckpointMissed(0.0f))
			{
				base.OnCheckpointCarReached(raceInfo);
				EndRaceForOneCar(raceInfo.racerCar);
			}
		}
	}
}
