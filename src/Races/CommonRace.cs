/*
 * Standard race: rivals get start positions for the stage's rival count, and any car that reports
 * a checkpoint has its race ended. OnEnd scores the player. A finished player succeeds when their
 * position is at most raceMaxSuccessPosition and keeps that position as rank; for example,
 * position 2 with a limit of 3 succeeds with rank 2. Otherwise success is false and rank is -1.
 */
using Utils.CustomEvents;
using Gameplay.Race;
using GlobalEventSystem;
using UnityEngine;
using DA.AssetTracker;
using DB.Meta;
using DB.Enums;
using DB.Globals;
using DynamicModels;

namespace Races
{
	public sealed class CommonRace : BaseRace
	{
		public CommonRace( RaceManager raceManager, StageMetaMivatro stageMeta ) : base( raceManager, stageMeta )
		{
		}

		public override void OnEnd()
		{
			base.OnEnd();
			RacerCarRaceInfo playerCarRaceInfo = raceManager.GetPlayerCarRaceInfo();
			RaceScores raceScores = DynamicModelManager.Get<RaceScores>();
			if ( playerCarRaceInfo.finished )
			{
				raceScores.raceSummary.isCompletionSuccessful = playerCarRaceInfo.position <= GlobalParams.instance.general.raceMaxSuccessPosition;
				raceScores.raceSummary.finishRank = playerCarRaceInfo.position;
			}
			else
			{
				raceScores.raceSummary.isCompletionSuccessful = false;
				raceScores.raceSummary.finishRank = -1;
			}
		}

		public override void OnUpdate()
		{
		}

		public override void Cleanup()
		{
			base.Cleanup();
		}

		public override void OnCheckpointCarReached( RacerCarRaceInfo raceInfo )
		{
			EndRaceForOneCar( raceInfo.racerCar );
		}

		protected override StartPosition[] GetRivalsStartPositions()
		{
			return m_startPositionGenerator.GenerateRivalsStartPositions( m_ctx.stageMeta.GetRivalsCount() );
		}
	}
}
