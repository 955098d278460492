/*
 * Ends a car's race at its first checkpoint and scores the player on time, with success meaning
 * the car did not fail.
 */
using DB.Meta;
using DB.Meta.SmallSerializables;
using DynamicModels;
using TireCombining;
using UnityEngine;

namespace Races
{
	public sealed class SoloRace : TimeLimitedRace
	{
		public SoloRace(RaceManager raceManager, StageMetaMivatro stageMeta) :
			base(raceManager, stageMeta)
		{
		}

		public override void OnEnd()
		{
			base.OnEnd();

			var playerRaceInfo = raceManager.GetPlayerCarRaceInfo();
			var raceScores = DynamicModelManager.Get<RaceScores>();
			GameplayUtils.FillScoresBasedOnTimePerformance(!playerRaceInfo.failed, playerRaceInfo, raceScores);
		}


		public override void OnCheckpointCarReached(RacerCarRaceInfo raceInfo)
		{
			base.OnCheckpointCarReached(raceInfo);
			EndRaceForOneCar(raceInfo.racerCar);
		}
	}
}
