/*
 * Extension helpers that tell whether a stage is locked, completed or new, using unlocked-stage
 * and stage-statistics save data resolved through the dependency injector. A locked stage is never
 * completed and never new. A stage counts as completed when its id is below the first available
 * stage of its campaign, or when it has at least one successful try. It counts as new when it has
 * no tries at all. HasNewStages applies IsNew across one chain.
 */
using System.Collections.Generic;
using Custom;
using DB;
using DB.Meta;
using DI;
using SaveData;

namespace UI.Helpers
{
	public static class StagesAvailability
	{
		#region Dealing with Custom module
		public static List<StageMetaMivatro> GetChainStageList(BaseModel model, int chainId)
		{
			return model.QueryAll<StageMetaMivatro>().FindAll(stage => stage.raceChainId == chainId);
		}

		public static bool HasNewStages(this RaceChainMetaMivatro chain, BaseModel model)
		{
			// The search stops at the first stage that matches.
			return model.QueryAll<StageMetaMivatro>().Find(stage => stage.raceChainId == chain.id && IsNew(stage)) != null;
		}
		#endregion
		public static bool IsLocked(int raceChainId, int stageOrder)
		{
			var bm = DependencyInjector.Resolve<BaseModel>();
			var saveData = DependencyInjector.Resolve<SaveDataProxy>();

			var unST = saveData.Get<UnlockedStagesSaveData>();
			// The chain record supplies the campaign id that the unlocked-stages lookup needs.
			int campaignId = bm.GetById<RaceChainMetaMivatro>(raceChainId).campaignId;
			return unST.IsStageLocked(campaignId, stageOrder, raceChainId);
		}

		public static bool IsLocked(this StageMetaMivatro stageMeta)
		{
			return IsLocked(stageMeta.raceChainId, stageMeta.order);
		}

		public static bool IsCompleted(this StageMetaMivatro stageMeta)
		{
			// A null stage counts as not completed.
			if (stageMeta == null || IsLocked(stageMeta)) return false;

			ChapterManager cm = DependencyInjector.Resolve<ChapterManager>();
			if (cm != null)
			{ 
				int campaignId = CampaignsIds.ChapterIdToCampaignId(stageMeta.raceChainId);
				var firstAvalaibleStage = cm.GetFirstAvaliableStage(campaignId);
				// Stages with a lower id than the first available one count as passed; for
				// example, if the first available stage is 105, stage 104 is completed without any
				// statistics.
				if (firstAvalaibleStage != null && stageMeta.id < firstAvalaibleStage.id) return true;
			}

			var stats = DependencyInjector.Resolve<SaveDataProxy>().Get<StageStatisticsSaveData>();
			return stats.GetNumberOfSuccessfullTries(stageMeta.id) > 0;
		}

		public static bool IsNew(this StageMetaMivatro stageMeta)
		{
			if (IsLocked(stageMeta)) return false;

			var stats = DependencyInjector.Resolve<SaveDataProxy>().Get<StageStatisticsSaveData>();
			// With zero recorded tries, an unlocked stage is new; a single try, even a failed one,
			// clears this.
			return stats.GetNumberOfTries(stageMeta.id) <= 0;
		}
	}
}
