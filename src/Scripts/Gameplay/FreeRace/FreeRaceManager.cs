/*
 * Loads every free race from the metadata database into FreeRaceInfo objects, restores each one's
 * saved progress and purchase state by race order, and serves them through static methods keyed by
 * order. Load runs in Start and again whenever player data is applied from the server, and it
 * replaces the list each time, so a FreeRaceInfo held elsewhere goes stale. Before the first Load,
 * the static list and save data are null. Progress writes go through SaveResult or Purchase, which
 * update the info and copy it into the save data. Checkpoint rewards are cloned per checkpoint;
 * those already rewarded lose their items and experience and get the farming ratio.
 */
using DB;
using DB.Globals;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DI;
using SaveData;
using System;
using System.Collections.Generic;
using System.Linq;
using UI;
using UI.Windows.Lootboxes;
using UnityEngine;
using Utils.CustomEvents;
using Log = ZalreVo.Log;

public sealed class FreeRaceManager : MonoBehaviour {
	#region Variables
	public static FreeRaceManager instance;
	#endregion

	#region Static variables
	static List<FreeRaceInfo> s_freeRaceInfos;
	static List<StageMetaMivatro> s_stagesMeta;
	/// <summary>
	/// Set by Load; showGhost and every save path read it, so they need Load to have run.
	/// </summary>
	static FreeRaceSaveData m_saves;
	#endregion

	#region Properties
	public static bool showGhost {
		get { return m_saves.showGhost; }
		set {
			m_saves.showGhost = value;
			// Every set calls Save, even when the value is unchanged.
			m_saves.Save();
		}
	}
	#endregion

	#region Unity events
	void Awake() {
		instance = this;
		GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened += OnSynchronized;
		GlobalEventSystem.GlobalEventSystem<ProfileGameVersionMismatch>.EventHappened += OnVersionUpdate;
	}

	void OnDestroy() {
		GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened -= OnSynchronized;
		GlobalEventSystem.GlobalEventSystem<ProfileGameVersionMismatch>.EventHappened -= OnVersionUpdate;
	}

	void Start() {
		Load();
	}
	#endregion

	void OnSynchronized(PlayerDataHasAppliedFromServerEvent playerDataDownloadedFromServerEvent) {
		Load();
	}

	void OnVersionUpdate(ProfileGameVersionMismatch ev) {
		if (GameEvent_CompenasateFreeRaces.IsNeedCompensate(ev.profileVersion)) {
			GameNotifyManager.instance.AddGameEvent(new GameEvent_CompenasateFreeRaces());
		}
	}

	void Load() {
		var spd = DependencyInjector.Resolve<SaveDataProxy>();
		m_saves = spd.Get<FreeRaceSaveData>();

		s_freeRaceInfos = new List<FreeRaceInfo>();
		var dbModel = DependencyInjector.Resolve<BaseModel>();
		List<FreeRaceMetaMivatro> allSavedRaces = dbModel.QueryAll<FreeRaceMetaMivatro>();
		foreach (FreeRaceMetaMivatro freeRaceMeta in allSavedRaces) {
			FreeRaceInfo raceInfo = new FreeRaceInfo(freeRaceMeta);
			// Races with no saved entry keep the fresh state from the constructor: progress 0 and
			// not purchased.
			if (m_saves.savedData.ContainsKey(freeRaceMeta.order)) {
				raceInfo.TryRestoreFrom(m_saves.savedData[freeRaceMeta.order]);
			}
			s_freeRaceInfos.Add(raceInfo);
		}
	}

	public bool IsHaveCompletedChekpoints() {
		foreach (var value in m_saves.savedData.Values) {
			if (value.lastRewardedCheckpoint > 0) {
				return true;
			}
		}
		return false;
	}

	public static List<FreeRaceInfo> GetFreeRaceInfos() {
		return s_freeRaceInfos;
	}

	public static StageMetaMivatro GetStageMeta(int order) {
		return GetStagesMeta().Find((item) => { return item.order == order; });
	}

	public static List<StageMetaMivatro> GetStagesMeta() {
		if (s_stagesMeta == null) {
			var dbModel = DependencyInjector.Resolve<BaseModel>();
			// Cached on the first call and never refreshed, unlike the race list, which Load
			// rebuilds.
			s_stagesMeta = dbModel.QueryAll<StageMetaMivatro>().FindAll((item) => { return CampaignsIds.IsFreeRace(item.raceChainId); });
		}
		return s_stagesMeta;
	}

	public static bool IsCheckpointRewarded(int order, int checkPointId) {
		return GetFreeRaceInfo(order).IsCheckpointRewarded(checkPointId);
	}

	public static bool IsLocked(int order) {
		return GetFreeRaceInfo(order).IsLocked();
	}

	public static void Purchase(string storeItemId) {
		// Only races sold for real money match a store item id, and an unknown id does nothing.
		var raceInfo = s_freeRaceInfos.Find((item) => { return item.raceMeta.costType == CostType.RealMoney && item.raceMeta.storeItemId == storeItemId; });
		if (raceInfo != null) {
			Purchase(raceInfo);
		}
	}

	public static void Purchase(FreeRaceInfo raceInfo) {
		if (raceInfo != null && !raceInfo.isPurchased) {
			raceInfo.isPurchased = true;
			Save(raceInfo);
		}
	}

	public static void Save(FreeRaceInfo raceInfo) {
		if (raceInfo != null) {
			var prefs = m_saves.GetPrefs(raceInfo.order);
			prefs.isPurchased = raceInfo.isPurchased;
			prefs.lastRewardedCheckpoint = raceInfo.progressValue;
			m_saves.SetPrefs(prefs);
		}
	}

	public static void SaveResult(int order, int checkPointsCount) {
		FreeRaceInfo raceInfo = GetFreeRaceInfo(order);
		// The save is written only when this run beats the stored progress.
		if (raceInfo.TrySetProgressValue(checkPointsCount)) {
			Save(raceInfo);
		}
	}

	public static FreeRaceInfo GetFreeRaceInfo(int order) {
		// Returns null for an order with no loaded race.
		return s_freeRaceInfos.Find((item) => { return item.order == order; });
	}

	public static DropReward GetNextCheckPointDropRewardOrNull(int order) {
		FreeRaceInfo raceInfo = GetFreeRaceInfo(order);
		CheckPointInfo checkPointInfo = raceInfo.GetNextOrLastCheckPoint();
		// Returns null once every checkpoint is rewarded, because the fallback last checkpoint is
		// then already rewarded.
		return !raceInfo.IsCheckpointRewarded(checkPointInfo.number) ? checkPointInfo.reward : null;
	}

	public static DropReward GetCheckpointDropReward(int order, int checkPointNumber) {
		var ratio = GlobalParams.instance.freeRaceParams.farmingRewardRatio;

		FreeRaceInfo raceInfo = GetFreeRaceInfo(order);
		List<CheckPointInfo> checkpoints = raceInfo.GetCheckPoints();
		DropReward reward;
		int index = checkPointNumber - 1;
		// Numbers past the list reuse the last checkpoint's reward; with 5 checkpoints, number 7
		// gives index 6, so the reward of number 5 is cloned.
		if (index < checkpoints.Count) {
			reward = checkpoints[index].reward.Clone();
		} else {
			reward = checkpoints.Last().reward.Clone();
		}
		bool checkPointRewarded = raceInfo.IsCheckpointRewarded(checkPointNumber);
		// A checkpoint that is already rewarded loses its items and experience and gets the
		// farming ratio; a first-time checkpoint keeps everything, with ratio 1.
		if (checkPointRewarded) {
			reward.dropItems = null;
			reward.dropExperience.amount = 0;
		}
		reward.SetFarmingRatio(checkPointRewarded ? ratio : 1f);
		return reward;
	}

	/// <summary>
	/// Общий ривард за гонку без учета выигрыша или нет
	/// </summary>
	public static DropReward GetDropRewardSummary(int order, int checkPointsCount, bool isWin) {
		// A win pays every checkpoint of the race, whatever checkPointsCount says; a loss pays
		// only the first checkPointsCount.
		var rewards = isWin ? GetFullRewards(order) : GiveRewardsFor(order, checkPointsCount);
		return GetSummOfDropReward(rewards);
	}

	/// <summary>
	/// Полная награда для победителей, вообще без фарминга
	/// </summary>
	static List<DropReward> GetFullRewards(int order) {
		FreeRaceInfo info = GetFreeRaceInfo(order);
		if (info == null) {
			return new List<DropReward>();
		}
		int checkPointsCount = info.GetCheckPoints().Count;
		return GiveRewardsFor(info, checkPointsCount);
	}

	public static List<DropReward> GiveRewardsFor(int order, int checkpointsCount) {
		return GiveRewardsFor(GetFreeRaceInfo(order), checkpointsCount);
	}

	public static List<DropReward> GiveRewardsFor(FreeRaceInfo freeRaceInfo, int checkpointsCount) {
		var result = new List<DropReward>();
		if (freeRaceInfo != null) {
			var ratio = GlobalParams.instance.freeRaceParams.farmingRewardRatio;
			List<CheckPointInfo> checkpoints = freeRaceInfo.GetCheckPoints();
			// Capped at the checkpoint count, so a larger count pays each checkpoint once: 7 for a
			// 5-checkpoint race gives 5 rewards.
			int count = Mathf.Min(checkpointsCount, checkpoints.Count);
			for (int i = 0; i < count; i++) {
				CheckPointInfo info = checkpoints[i];
				if (info != null) {
					// This reads stored progress, so rewards must be built before SaveResult
					// raises it; otherwise the checkpoints just passed count as already rewarded.
					bool isRewarded = freeRaceInfo.IsCheckpointRewarded(i + 1); // index 0 is number 1
					var reward = info.reward.Clone();
					if (isRewarded) {
						reward.dropItems = null;
						reward.SetExperience(0);
					} 
					reward.SetFarmingRatio(isRewarded ? ratio : 1f);
					result.Add(reward);
				}
			}
		}
		return result;
	}

	public List<DropReward> GetCompensation1571Rewards() {
		var rewards = new List<DropReward>();

		foreach (var save in m_saves.savedData.Values) {
			// Only races that were bought and have some progress pay out, once per rewarded
			// checkpoint up to the checkpoint count, with full rewards and no farming ratio.
			if (save.isPurchased && save.lastRewardedCheckpoint > 0) {
				var info = GetFreeRaceInfo(save.order);
				var checkpoints = info.GetCheckPoints();
				int count = Mathf.Min(save.lastRewardedCheckpoint, checkpoints.Count);
				for (int i = 0; i < count; i++) {
					CheckPointInfo cpInfo = checkpoints[i];
					var reward = cpInfo.reward.Clone();
					// Index 1 is the checkpoint numbered 2, and only its coins are zeroed.
					if (i == 1) { // чтоб не накручивать монеты
						reward.dropCoins.amount = 0;
					}
					rewards.Add(reward);
				}
			}
		}

		return rewards;
	}

	public static List<InventoryItem> GetGachaRewards(int order, int checkPointsCount) {
		// These are the same per-checkpoint rewards a loss gets, so checkpoints that are already
		// rewarded reach the extraction with dropItems cleared.
		List<DropReward> rewards = GiveRewardsFor(order, checkPointsCount);
		return InventoryUtils.ExtractInventoryItems(rewards);
	}

	public static DropReward GetSummOfDropReward(List<DropReward> rewards) {
		int soft = 0;
		int hard = 0;
		int experience = 0;
		// Adds up the actual coin, gold and experience figures of each reward; an empty list
		// yields a reward of zeros.
		rewards.ForEach((reward) => {
			soft += reward.actualCoins;
			hard += reward.actualGold;
			experience += reward.actualExperience;
		});
		DropReward result = new DropReward();
		result.SetCoins(soft);
		result.SetGold(hard);
		result.SetExperience(experience);
		return result;
	}
}
