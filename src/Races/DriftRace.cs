/*
 * Time-limited race that sums the per-frame points from the player car's DriftController into
 * currentTotalDriftPoints. On end, a player who has not failed succeeds when the total is positive
 * and at least the stage's max drift score. That player also gets a rank from the stage's point
 * lookup. A failed player gets no success and rank -1.
 */
using DB.Enums;
using Gameplay.Race;
using DA.AssetTracker;
using DB.Globals;
using DB.Meta;
using DA.AssetTracker.Tracker;
using UnityEngine;
using DynamicModels;

namespace Races
{
	public class DriftRace : TimeLimitedRace
	{
	    private DriftController m_driftController;

		public float currentTotalDriftPoints { get; private set; }
		
	    public DriftRace(RaceManager raceManager, StageMetaMivatro stageMeta)
	        : base(raceManager, stageMeta)
		{
		}

		public override void OnStart()
		{
			base.OnStart();

	        m_driftController = m_ctx.playerCar.GetComponent<DriftController>();
	        m_driftController.DriftProgressEvent += OnDriftProgress;
		}

		private void OnDriftProgress( DriftController.DriftData driftData )
		{
			currentTotalDriftPoints += driftData.currentFramePoints;
		}

		public override void OnEnd()
		{
			base.OnEnd();

			RaceScores raceScores = DynamicModelManager.Get<RaceScores>();
			bool isCompletionSuccessful = false;
			int finishRank = -1;
			if ( !raceManager.GetPlayerCarRaceInfo().failed )
			{
				// The positive check keeps a zero total from passing when the max score is 0.
				isCompletionSuccessful = currentTotalDriftPoints > 0 && currentTotalDriftPoints >= m_ctx.stageMeta.driftScoreSetup.GetMaxScore();
				finishRank = m_ctx.stageMeta.GetFinishRankForDriftPoints(currentTotalDriftPoints);
			}
			raceScores.raceSummary.isCompletionSuccessful = isCompletionSuccessful;
			raceScores.raceSummary.finishRank = finishRank;
		}

		public override void OnCheckpointCarReached( RacerCarRaceInfo raceInfo )
		{
			EndRaceForOneCar( raceInfo.racerCar );
		}
	}
}
