/*
 * Eliminates the trailing car at evenly spaced checkpoints until the race ends, and scores the
 * player by finishing position. An AntiKnockout booster gives the player a number of spared
 * eliminations.
 */
using System.Collections.Generic;
using DB.Enums;
using DB.Globals;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DynamicModels;
using GlobalEventSystem;
using Utils;
using Utils.CustomEvents;

namespace Races
{
	public sealed class KnockoutRace : BaseRace
	{
		private int m_bonusSafesCount;

		public KnockoutRace(RaceManager raceManager, StageMetaMivatro stageMeta) :
			base(raceManager, stageMeta)
		{
		}

		public override List<CheckPointInfo> CreateCheckPoints()
		{
			List<CheckPointInfo> checkPointInfos = new List<CheckPointInfo>();
			var rivalsCount = m_stageMeta.GetRivalsCount();
			// One checkpoint per rival at equal fractions of the track. For example, 4 rivals give
			// 0.25, 0.5, 0.75 and 1.0. With zero rivals the list is empty.
			var checkPointDistanceRatio = 1.0f / rivalsCount;
			for (var i = 0; i < rivalsCount; i++)
			{
				var newCheckPoint = new CheckPointInfo
				{
					distanceRatio = (i + 1) * checkPointDistanceRatio
				};

				checkPointInfos.Add(newCheckPoint);
			}

			return checkPointInfos;
		}

		public override void OnStart()
		{
			base.OnStart();

			m_bonusSafesCount = 0;

			BoosterMetaMivatro booster = m_boosters.GetActiveBoosterIfAny(BoosterType.AntiKnockout);

			if (booster != null)
			{
				// The booster value is converted to a whole count of saves.
				m_bonusSafesCount += System.Convert.ToInt32(booster.value);
			}
		}

		public override void OnEnd()
		{
			base.OnEnd();

			RacerCarRaceInfo playerRaceInfo = raceManager.GetPlayerCarRaceInfo();
			RaceScores raceScores = DynamicModels.DynamicModelManager.Get<RaceScores>();

			if (playerRaceInfo.finished)
			{
				// Finishing alone is not success: the position must be at or better than
				// raceMaxSuccessPosition. -1 marks a car that did not finish.
				raceScores.raceSummary.isCompletionSuccessful = playerRaceInfo.position <= GlobalParams.instance.general.raceMaxSuccessPosition;
				raceScores.raceSummary.finishRank = playerRaceInfo.position;
			}
			else
			{
				raceScores.raceSummary.isCompletionSuccessful = false;
				raceScores.raceSummary.finishRank = -1;
			}
		}

		public override void OnCheckpointCarReached(RacerCarRaceInfo raceInfo)
		{
			if (raceInfo.finished)
			{
				EndRaceForOneCar(raceInfo.racerCar);
			}
			else
			{
				// Counts the cars ForEach visits with false. The car reaching a checkpoint must
				// sit at position count-1, otherwise nothing happens.
				int activeCarsCount = 0;
				raceManager.ForEach(info => { activeCarsCount++; }, false);

				int maxPosition = activeCarsCount - 1;

				if (raceInfo.position != maxPosition)
				{
					return;
				}

				List<RacerCarRaceInfo> knockOutCandidates = new List<RacerCarRaceInfo>(maxPosition);

				raceManager.ForEach(info =>
				{
					if (info.position > maxPosition)
					{
						knockOutCandidates.Add(info);
					}
				}, false);

				if (knockOutCandidates.Count > 0)
				{
					// Sorted by descending position, so index 0 is the rearmost candidate.
					knockOutCandidates.Sort((a, b) => b.position - a.position);

					RacerCarRaceInfo knockOutCandidateInfo = knockOutCandidates[0];

					// A save is spent only when the player is the car about to go out. Rival
					// candidates are always eliminated.
					if(m_bonusSafesCount > 0 && RaceGameCtx.IsPlayerCar(knockOutCandidateInfo.racerCar))
					{
						m_bonusSafesCount--;
					}
					else
					{
						// failed is set before ending this car's race, so the result is recorded
						// as a loss.
						knockOutCandidateInfo.failed = true;
						EndRaceForOneCar(knockOutCandidateInfo.racerCar);

						var droppedOutEvent = new RacerCarDroppedOutEvent
						{
							position = knockOutCandidateInfo.position,
							racerCar = knockOutCandidateInfo.racerCar,
							isPlayerCar = CarUtils.IsPlayerCar(knockOutCandidateInfo.racerCar)
						};

						GlobalEventSystem<RacerCarDroppedOutEvent>.Raise(droppedOutEvent);
					}
				}
			}
		}

		protected override StartPosition[] GetRivalsStartPositions()
		{
			return m_startPositionGenerator.GenerateRivalsStartPositions(
				m_ctx.stageMeta.GetRivalsCount());
		}
	}
}
