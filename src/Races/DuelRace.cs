/*
 * Race against a single rival placed at one generated start position; any car reporting a
 * checkpoint has its race ended. On end, a finished player succeeds when their position is at most
 * raceMaxSuccessPosition. The rank is recorded as 1 on success and -1 otherwise, whatever the
 * actual position. For example, position 2 with a limit of 2 gives success and rank 1.
 */
using DA.AssetTracker;
using DB.Enums;
using DB.Globals;
using DB.Meta;
using DynamicModels;
using Gameplay.Race;
using GlobalEventSystem;
using UnityEngine;
using Utils.CustomEvents;

namespace Races
{
	public sealed class DuelRace : BaseRace
	{
		public DuelRace(RaceManager raceManager, StageMetaMivatro stageMeta) : base(raceManager, stageMeta)
		{
		}

		public override void OnEnd()
		{
			base.OnEnd();
			RacerCarRaceInfo playerCarRaceInfo = raceManager.GetPlayerCarRaceInfo();
			RaceScores raceScores = DynamicModelManager.Get<RaceScores>();
			if (playerCarRaceInfo.finished)
			{
				var success = playerCarRaceInfo.position <= GlobalParams.instance.general.raceMaxSuccessPosition;
				raceScores.raceSummary.isCompletionSuccessful = success;
				raceScores.raceSummary.finishRank = success ? 1 : -1;
			}
			else
			{
				raceScores.raceSummary.isCompletionSuccessful = false;
				raceScores.raceSummary.finishRank = -1;
			}
		}

		public override void OnCheckpointCarReached( RacerCarRaceInfo raceInfo )
		{
			EndRaceForOneCar( raceInfo.racerCar );
		}

		protected override StartPosition[] GetRivalsStartPositions()
		{
			return new StartPosition[1] { m_startPositionGenerator.GenerateRivalStartPosition() };
		}
	}
}
