/*
 * Builds and keeps randomly rolled race stages, grouped into sections, each of which has its own
 * countdown timer. RandomRaceStaticData turns a section id into chain ids, slot indices and level
 * path numbers, and caches lookups of section meta. RandomRace resolves its services in Awake. In
 * Start, and again after a server sync, it rebuilds each section's stage clones from saved
 * RandomStageData. After that, an expired section timer clears the section's save entries and
 * statistics and rolls new stages, with ratings based on the best car rating. While the world map
 * is active, Update runs the timer pass every 0.3s and resets empty sections every 3s.
 */
using System;
using System.Collections.Generic;
using Custom;
using DB;
using DB.Globals;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DB.Localization;
using DI;
using SaveData;
using UnityEngine;

#region Extensions
namespace DB.Meta {

public static class RandomRaceStaticData {

	/// <summary>
	/// Number of distinct race chains per section id, filled by GetSlotsCount on first request and
	/// kept for the process lifetime.
	/// </summary>
	private static Dictionary<int, int> s_cachedNumSlots = new Dictionary<int, int>(3);
	/// <summary>
	/// Section meta by section id, filled lazily by GetSectionMeta.
	/// </summary>
	private static Dictionary<int, RandomRaceSectionMeta> s_cachedMetas = new Dictionary<int, RandomRaceSectionMeta>(3);
	/// <summary>
	/// Built on the first GetSectionIds call; every later caller, RandomRace included, gets this
	/// same array instance.
	/// </summary>
	private static int[] s_cachedIds = null;

	/// <summary>
	/// Width of one section's block of chain ids, used both to build ranges and to map a chain id
	/// back to its section.
	/// </summary>
	private static int sectionIdsStep {
		get { return GlobalParams.instance.specialRacesParams.randomRaceSectionStep; }
	}
	
	/// <summary>
	/// The first request for a section scans every section meta; later requests for that id come
	/// straight from the cache.
	/// </summary>
	private static RandomRaceSectionMeta GetSectionMeta(int sectionId, BaseModel model) {
		if (!s_cachedMetas.ContainsKey(sectionId)) {
			RandomRaceSectionMeta cachedMeta = model.QueryAll<RandomRaceSectionMeta>().Find(s => sectionId == s.sectionId);
			s_cachedMetas[sectionId] = cachedMeta;
		}
		return s_cachedMetas[sectionId];
	}

	/// <summary>
	/// Ids keep the order in which the model returns the section metas.
	/// </summary>
	public static int[] GetSectionIds(BaseModel model) {
		if (s_cachedIds == null) {
			s_cachedIds = model.QueryAll<RandomRaceSectionMeta>().ConvertAll(s => s.sectionId).ToArray();
		}
		return s_cachedIds;
	}

	public static int GetStageFilesCount(int sectionId, BaseModel model) {
		return GetSectionMeta(sectionId, model).numStages;
	}

	public static int GetResetTimeSeconds(int sectionId, BaseModel model) {
		return GetSectionMeta(sectionId, model).resetTimeSeconds;
	}

	public static int GetBasicRatingForSection(int sectionId, BaseModel model) {
		return GetSectionMeta(sectionId, model).baseRating;
	}

	public static int GetResetGoldCostForSection(int sectionId, BaseModel model) {
		return GetSectionMeta(sectionId, model).resetGoldCost;
	}

	/// <summary>
	/// Both bounds come from the meta; GenerateRatings adds 1 to max, so max is reachable.
	/// </summary>
	public static Range GetRatingRandomizerRange(int sectionId, BaseModel model) {
		RandomRaceSectionMeta meta = GetSectionMeta(sectionId, model);
		return new Range(meta.ratingRangeMin, meta.ratingRangeMax);
	}

	/// <summary>
	/// With a step of 10, section 30 gives min 3030 and max 3039, one id per possible slot.
	/// </summary>
	public static Range GetRaceChainIdsRange(int sectionId) {
		int min = 3000 + sectionId;
		int max = 3000 + sectionId + sectionIdsStep - 1;
		return new Range(min, max);
	}

	public static string GetSectionLocalizedName(int sectionId, BaseModel model) {
		return LocDB.Get(GetSectionMeta(sectionId, model).nameLocKey);
	}

	public static Color GetSectionColor(int sectionId, BaseModel model) {
		return GetSectionMeta(sectionId, model).color;
	}

	/// <summary>
	/// Counts distinct raceChainId values among the stage metas inside the section's range; for
	/// example, stages on chains 3030, 3030 and 3031 give 2 slots.
	/// </summary>
	public static int GetSlotsCount(int sectionId, BaseModel model) {
		if (!s_cachedNumSlots.ContainsKey(sectionId)) {
			Range range = GetRaceChainIdsRange(sectionId);
			List<StageMetaMivatro> stages = model.QueryAll<StageMetaMivatro>().FindAll(s => range.IsInRange(s.raceChainId));
			int count = 0;
			List<int> raced = new List<int>(stages.Count);
			foreach (var stage in stages) {
				if (!raced.Contains(stage.raceChainId)) {
					raced.Add(stage.raceChainId);
					++count;
				}
			}
			s_cachedNumSlots[sectionId] = count;
		}
		return s_cachedNumSlots[sectionId];
	}

	/// <summary>
	/// Integer division drops the slot part, so with a step of 10 the chain 3037 maps to (37 / 10)
	/// * 10 = 30.
	/// </summary>
	public static int RaceChainIdToSectionId(int chainId) {
		return ((chainId - 3000) / sectionIdsStep) * sectionIdsStep;
	}

	/// <summary>
	/// Order here is zero-based, as the callers pass loop indices: order 0 in section 30 gives
	/// 3030.
	/// </summary>
	public static int OrderToRaceChainId(int sectionId, int order) {
		return 3000 + sectionId + order;
	}

	/// <summary>
	/// One-based counterpart of RaceChainIdToIndex: chain 3032 in section 30 gives index 2, order
	/// 3.
	/// </summary>
	public static int RaceChainIdToOrder(int sectionId, int chainId) {
		return 1 + RaceChainIdToIndex(sectionId, chainId);
	}

    public static int RaceChainIdToIndex(int sectionId, int chainId)
    {
        return chainId - sectionId - 3000;
    }

    /// <summary>
    /// With a step of 10, section 30 gives index 3.
    /// </summary>
    public static int SectionIdToIndex(int sectionId)
    {
        return sectionId / sectionIdsStep;
    }

    /// <summary>
    /// Section 30 with a step of 10 gives major 4, which becomes the first number in
    /// RandomStageData's level path.
    /// </summary>
    public static int SectionIdToLevelPathMajor(int sectionId) {
		return 1 + SectionIdToIndex(sectionId);
	}
}
}
#endregion

/// <summary>
/// Saved record of the stage rolled into one slot, together with the level file and rating that go
/// with it.
/// </summary>
[Serializable]
public class RandomStageData {
	/// <summary>
	/// Major 4 and minor 2 give "Highway_Random/Stage 4-2".
	/// </summary>
	private const string PATH_PATTERN = "Highway_Random/Stage {0}-{1}";

	public int chainId;
	public int sectionId;
	public int stageId;
	public int pathMajor = 1;
	public int pathMinor;
	public int rating;

	/// <summary>
	/// Key that FindAnyNewStage checks for duplicates; different combinations can give the same
	/// value, such as stage 5 with path 1-2 and stage 7 with path 1-0, which both give 107.
	/// </summary>
	public int hashCode {
		get {
			return stageId + pathMajor * 100 + pathMinor;
		}
	}

	public override string ToString() {
		return string.Format("id={0}, path=\"{1}-{2}\"", stageId, pathMajor, pathMinor);
	}

	/// <summary>
	/// Overwrites the rating and level path on the given meta, so callers pass the clone from
	/// GetStageMetaClone; a null meta is ignored.
	/// </summary>
	public void SetupStage(StageMetaMivatro stage) {
		if (stage != null) {
			stage.requiredRating = rating;
			stage.levelResourcePath = string.Format(PATH_PATTERN, pathMajor, pathMinor);
		}
	}
}

/// <summary>
/// Owns the live random race state. The per-section timers decide when stages are regenerated, and
/// m_stages holds the clones that the rest of the game reads through GetStages.
/// </summary>
public class RandomRace : MonoBehaviour {
	/// <summary>
	/// Carries the section id and seconds left; raised for every section on each timer pass.
	/// </summary>
	public event Action<int, long> SectionTimerChangedEvent;
	/// <summary>
	/// Carries the section id and the same list instance that is stored in m_stages.
	/// </summary>
	public event Action<int, List<StageMetaMivatro>> SectionStagesGeneratedEvent;

	private BaseModel m_model;
	private TimeTracker m_timeTracker;
	private SaveDataProxy m_saveDataProxy;
	private ChapterManager m_chapterManager;

	/// <summary>
	/// Cloned stage metas per section id, in slot order; missing or failed slots are left out, so a
	/// list can be shorter than the slot count.
	/// </summary>
	private Dictionary<int, List<StageMetaMivatro>> m_stages;
	private Utils.Timers.RareUpdate m_rareUpdate = new Utils.Timers.RareUpdate(periodSec: 0.3f); // once in 300ms
	/// <summary>
	/// Set only between ProcessEnterWorldMap and ProcessExitWorldMap; Update does nothing while it
	/// is false.
	/// </summary>
	private bool m_timersEnabled = false;
	/// <summary>
	/// True once any saved or newly generated stage exists; while false, GetStages returns the
	/// shared empty list and never generates.
	/// </summary>
	private bool m_hasGeneratedStages = false;

	private Utils.Timers.RareUpdate m_fixRareUpdate = new Utils.Timers.RareUpdate(periodSec: 3f); // once in 3s

	private int[] m_sections;
	/// <summary>
	/// Same index as m_sections, so m_timerNames[i] is the timer for m_sections[i].
	/// </summary>
	private string[] m_timerNames;

	public int currentSectionId { get; set; }

	/// <summary>
	/// Shared by every caller of GetStages, so it must not be modified.
	/// </summary>
	private static List<StageMetaMivatro> s_emptyStageList = new List<StageMetaMivatro>();

	private ChapterCompletionSaveData chapterCompletionSaveData {
		get { return m_saveDataProxy.Get<SaveData.ChapterCompletionSaveData>(); }
	}

	private StageStatisticsSaveData statsSaveData {
		get { return m_saveDataProxy.Get<SaveData.StageStatisticsSaveData>(); }
	}

	/// <summary>
	/// The services must be resolved before InitSectionsAndTimerNames, because that method reads
	/// the section ids through m_model.
	/// </summary>
	private void Awake() {
		m_hasGeneratedStages = false;
		m_model = DependencyInjector.Resolve<BaseModel>();
		m_chapterManager = DependencyInjector.Resolve<ChapterManager>();
		m_saveDataProxy = DependencyInjector.Resolve<SaveData.SaveDataProxy>();
		m_timeTracker = DependencyInjector.Resolve<TimeTracker>();

		m_stages = new Dictionary<int, List<StageMetaMivatro>>();
		InitSectionsAndTimerNames();

		// Stays subscribed until OnDestroy, while the car-purchase handler follows enable and
		// disable.
		GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent>.EventHappened += OnSynchronized;
	}

	/// <summary>
	/// Section 30 gets the timer "rand_race_timer_30".
	/// </summary>
	private void InitSectionsAndTimerNames() {
		m_sections = RandomRaceStaticData.GetSectionIds(m_model);
		m_timerNames = new string[m_sections.Length];

		for (int i = 0; i < m_sections.Length; ++i) {
			m_timerNames[i] = "rand_race_timer_" + m_sections[i];
		}
	}

	public int[] GetSectionsIds() {
		return m_sections;
	}

	private void OnEnable() {
		GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.CarPurchasedChangeEvent>.EventHappened += OnPlayerCarPurchasedChange;
	}

	private void OnDisable() {
		GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.CarPurchasedChangeEvent>.EventHappened -= OnPlayerCarPurchasedChange;
	}

	private void OnDestroy() {
		GlobalEventSystem.GlobalEventSystem<Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent>.EventHappened -= OnSynchronized;
	}

	/// <summary>
	/// The forced pass runs even off the world map, so sections whose time left is zero or below
	/// get stages right at startup.
	/// </summary>
	private void Start() {
		LoadCurrentStagesData();
		UpdateTimers(true);
	}


	/// <summary>
	/// Generation is triggered by a car purchase only while no stages exist yet, for example when
	/// an earlier pass found no valid best car rating.
	/// </summary>
	private void OnPlayerCarPurchasedChange(Utils.CustomEvents.CarPurchasedChangeEvent e) {
		if (e.isPurchased && !m_hasGeneratedStages) {
			ResetAndReGenerateAll();
		}
	}

	private void OnSynchronized(Utils.CustomEvents.PlayerDataHasAppliedFromServerEvent ev) {
		LoadCurrentStagesData();
	}

	/// <summary>
	/// Drops every section timer, then forces a pass that regenerates each section whose time left
	/// is zero or below.
	/// </summary>
	private void ResetAndReGenerateAll() {
		for (int i = 0; i < m_timerNames.Length; ++i) {
			m_timeTracker.RemoveTimer(m_timerNames[i]);
		}
		UpdateTimers(true);
	}

	/// <summary>
	/// Removes duplicate saved entries first, then clones and sets up each saved slot; a slot with
	/// no saved data or an unknown stage id is skipped.
	/// </summary>
	private void LoadCurrentStagesData() {
		RandomRacesSaveData curStages = m_saveDataProxy.Get<SaveData.RandomRacesSaveData>();
		FixupDoubleStages(curStages.curStages);
		for (int i = 0; i < m_sections.Length; ++i) {
			int sectionId = m_sections[i];
			int numSlots = RandomRaceStaticData.GetSlotsCount(sectionId, m_model);
			m_stages[sectionId] = new List<StageMetaMivatro>(numSlots);

			for (int j = 0; j < numSlots; ++j) {
				int chainId = RandomRaceStaticData.OrderToRaceChainId(sectionId, j);
				RandomStageData stageData = curStages.GetCurrentStageData(chainId, sectionId);
				if (stageData != null) {
					m_hasGeneratedStages = true;
					StageMetaMivatro stageMeta = GetStageMetaClone(stageData.stageId);
					stageData.SetupStage(stageMeta);

					if (stageMeta != null) {
						m_stages[sectionId].Add(stageMeta);
					}
				}
			}
		}


	}

	//a fix for "DG-4171 Freeze after machines completed the last stage"
	private void FixupDoubleStages(List<RandomStageData> stages) {
		// Keeps the first entry for each chain and section pair; inner is stepped back after
		// RemoveAt so the entry shifted into that index is still checked.
		for (int outer = 0; outer < stages.Count; ++outer) {
			RandomStageData outerStageData = stages[outer];
			for (int inner = outer + 1; inner < stages.Count; ++inner) {
				RandomStageData innerStageData = stages[inner];
				if (innerStageData.chainId == outerStageData.chainId && innerStageData.sectionId == outerStageData.sectionId) {
					stages.RemoveAt(inner--);
				}
			}
		}
	}

	/// <summary>
	/// Returns a memberwise clone so that SetupStage changes never touch the model's meta; returns
	/// null when the id is unknown.
	/// </summary>
	private StageMetaMivatro GetStageMetaClone(int stageId) {
		StageMetaMivatro sourceStageMeta = m_model.GetById<StageMetaMivatro>(stageId);
		StageMetaMivatro cloneStageMeta = null;
		if (sourceStageMeta != null) {
			cloneStageMeta = GeneralExtensions.MemberwiseClone(sourceStageMeta) as StageMetaMivatro;
		}
		return cloneStageMeta;
	}

	/// <summary>
	/// Both rare updates only accumulate time while timers are enabled, so no time builds up off
	/// the world map.
	/// </summary>
	private void Update() {
		if (m_timersEnabled) {
			float dt = Time.deltaTime;
			if (m_rareUpdate.IsReady(dt)) {
				UpdateTimers();
			}
			if (m_fixRareUpdate.IsReady(dt)) {
				FixTimersIfNoStages();
			}
		}
	}

	/// <summary>
	/// A section that has a running timer but no non-null stage gets reset, which removes its timer
	/// and runs a forced pass; GetStages may itself generate if the section has no entry.
	/// </summary>
	private void FixTimersIfNoStages() {
		for (int i = 0; i < m_sections.Length; ++i) {
			int sectionId = m_sections[i];
			string timerName = m_timerNames[i];

			if (m_timeTracker.DoesTimerExist(timerName)) {
				List<StageMetaMivatro> list = GetStages(sectionId);
				StageMetaMivatro stage = list.Find(item => item != null);
				if (stage == null) {
					ResetSection(sectionId);
				}
			}
		}
	}

	public void ProcessEnterWorldMap() {
		m_rareUpdate.Reset(delay: -1f);
		m_timersEnabled = true;
	}

	//Race Chain Id for "Random 33" = 3033
	//Section Id for "Random 33" = 3030
	public Range GetSectionRaceChainIdsRangeByRaceChainId(int chainId) {
		// With a step of 10, chain 3033 maps to section 30, and the range comes from that section.
		int sectionId = RandomRaceStaticData.RaceChainIdToSectionId(chainId);
		return GetSectionRaceChainIdsRange(sectionId);
	}

	public Range GetSectionRaceChainIdsRange(int sectionId) {
		return RandomRaceStaticData.GetRaceChainIdsRange(sectionId);
	}

	/// <summary>
	/// An empty stage list counts as completed, since no stage can fail the check.
	/// </summary>
	public bool IsSectionCompleted(int sectionId) {
		List<StageMetaMivatro> stages = GetStages(sectionId);
		StageStatisticsSaveData stats = statsSaveData;
		foreach (var stage in stages) {
			if (stats.GetNumberOfSuccessfullTries(stage.id) <= 0) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Uses the static id array, so this works even before Awake has filled m_sections.
	/// </summary>
	public bool IsRandomRaceChain(int raceChainId) {
		int sectionId = RandomRaceStaticData.RaceChainIdToSectionId(raceChainId);
		return Array.IndexOf(RandomRaceStaticData.GetSectionIds(m_model), sectionId) >= 0;
	}

	public bool DetectIfSectionCompletedByRaceChainId(int raceChainId) {
		if (IsRandomRaceChain(raceChainId)) {
			int sectionId = RandomRaceStaticData.RaceChainIdToSectionId(raceChainId);
			bool result = IsSectionCompleted(sectionId);
			return result;
		}
		return false;
	}

	/// <summary>
	/// The result depends only on whether the chain's section is completed.
	/// </summary>
	public bool DetectIfLastStageByRaceChainId(int stageId, int raceChainId) {
		if (DetectIfSectionCompletedByRaceChainId(raceChainId)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reads m_stages directly, without the lazy generation in GetStages. For a completed section
	/// it returns the last stage; otherwise it scans from the end for the first stage not yet won.
	/// With three stages where the first and third are won, it returns the second.
	/// </summary>
	public StageMetaMivatro GetLastStageByRaceChainId(int raceChainId) {
		int sectionId = RandomRaceStaticData.RaceChainIdToSectionId(raceChainId);
		List<StageMetaMivatro> stages = m_stages[sectionId];
		if (stages.Count == 0) {
			return null;
		}
		if (DetectIfSectionCompletedByRaceChainId(raceChainId)) {
			return stages.Last();
		}
		StageStatisticsSaveData stats = statsSaveData;
		for (int i = stages.Count;(--i) >= 0;) {
			StageMetaMivatro stage = stages[i];
			if (stats.GetNumberOfSuccessfullTries(stage.id) <= 0) {
				return stage;
			}
		}
		return null;
	}

	public void ProcessExitWorldMap() {
		m_timersEnabled = false;
	}

	/// <summary>
	/// For each section whose time left is zero or below, restarts the timer at the meta reset
	/// time, regenerates the stages, and reports the full time instead of the stale value.
	/// </summary>
	private void UpdateTimers(bool force = false) {
		if (!force && !m_timersEnabled) {
			return;
		}
		for (int i = 0; i < m_sections.Length; ++i) {
			int sectionId = m_sections[i];
			var timeLeft = GetSecondsLeft(sectionId);
			if (timeLeft <= 0) {
				long maxExpireTime = RandomRaceStaticData.GetResetTimeSeconds(sectionId, m_model);
				string timerName = m_timerNames[i];
				m_timeTracker.SetupTimer(timerName, maxExpireTime);

				GenerateStagesForSection(sectionId);

				timeLeft = maxExpireTime;
			}
			//Note: Different sections have different time left.
			SectionTimerChangedEvent.Call(sectionId, timeLeft);
		}
	}

	/// <summary>
	/// An unknown section logs an error and falls back to the first section's timer.
	/// </summary>
	private string GetTimerNameForSectionId(int sectionId) {
		int index = Array.IndexOf<int>(m_sections, sectionId);
		if (index != -1) {
			return m_timerNames[index];
		} else {
			Trace.LogError("[Random] Not founded timer name for section: " + sectionId);
			return m_timerNames[0];
		}
	}

	public long GetSecondsLeft(int sectionId) {
		return GetSecondsLeft(GetTimerNameForSectionId(sectionId));
	}

	private long GetSecondsLeft(string timerName) {
		return m_timeTracker.GetTimeLeft(timerName, true);
	}


	/// <summary>
	/// Reads the saved count, which can differ from the in-memory list when some clones failed.
	/// </summary>
	public int GetCurrentStagesCount(int sectionId) {
		RandomRacesSaveData curStages = m_saveDataProxy.Get<SaveData.RandomRacesSaveData>();
		return curStages.GetStagesCount(sectionId);
	}

	public int GetCompletedStagesCount(int sectionId) {
		var stats = statsSaveData;
		var stages = GetStages(sectionId).FindAll(s => stats.GetNumberOfSuccessfullTries(s.id) > 0);
		return stages.Count;
	}

	/// <summary>
	/// Returns null when the best car rating is negative. Otherwise the base is max(best, section
	/// base): with best 120, base 100 and range -10..15, each slot gets a value from 110 to 135,
	/// floored at 0.
	/// </summary>
	private int[] GenerateRatings(int sectionId, int numSlots) {
		chapterCompletionSaveData.ClearEventsForRandomRaceSection(sectionId);

		int bestCarRating = RatingUtility.GetBestCarRating();
		if (bestCarRating < 0) {
			return null;
		}
		int basicRating = Math.Max(bestCarRating, RandomRaceStaticData.GetBasicRatingForSection(sectionId, m_model));
		Range rating = RandomRaceStaticData.GetRatingRandomizerRange(sectionId, m_model);

		int[] ratings = new int[numSlots];
		for (int i = 0; i < numSlots; ++i) {
			ratings[i] = Math.Max(0, basicRating + UnityEngine.Random.Range(rating.min, rating.max + 1));
		}

		return ratings;
	}

	/// <summary>
	/// Stepping i back after each reset means the loop moves past a matching entry only once
	/// ResetCurrentStageData has taken it out of curStages.
	/// </summary>
	private void ClearDataForSection(int sectionId) {
		var stats = statsSaveData;

		RandomRacesSaveData curStages = m_saveDataProxy.Get<SaveData.RandomRacesSaveData>();
		for (int i = 0; i < curStages.curStages.Count; ++i) {
			var curStageData = curStages.curStages[i];
			if (curStageData.sectionId == sectionId) {
				stats.ClearEntry(curStageData.stageId);
				curStages.ResetCurrentStageData(curStageData.chainId, sectionId);
				--i;
			}
		}

		m_stages[sectionId] = new List<StageMetaMivatro>();
	}

	/// <summary>
	/// The order matters: old data and stats are cleared before rolling. A failed rating roll marks
	/// the state as having no stages and leaves the section's list empty.
	/// </summary>
	private void GenerateStagesForSection(int sectionId) {
		ClearDataForSection(sectionId);

		var numSlots = RandomRaceStaticData.GetSlotsCount(sectionId, m_model);

		int[] ratings = GenerateRatings(sectionId, numSlots);
		if (ratings == null) {
			m_hasGeneratedStages = false;
			return;
		}
		var numStageFiles = RandomRaceStaticData.GetStageFilesCount(sectionId, m_model);
		List<StageMetaMivatro> generatedStagesInSection = new List<StageMetaMivatro>(numStageFiles);
		RandomRacesSaveData curStages = m_saveDataProxy.Get<SaveData.RandomRacesSaveData>();
		StageStatisticsSaveData stats = statsSaveData;
		List<int> genratedHashCodes = new List<int>(numSlots);
		// Each slot is rolled on its own; a slot with no stage found or an unknown stage id has
		// its saved data reset and is left out.
		for (int chainIndex = 0; chainIndex < numSlots; ++chainIndex) {
			int chainId = RandomRaceStaticData.OrderToRaceChainId(sectionId, chainIndex);
			var newStage = FindAnyNewStage(stats, chainId, sectionId, genratedHashCodes);
			if (newStage == null) {
				curStages.ResetCurrentStageData(chainId, sectionId);
				continue;
			}

			StageMetaMivatro stageMeta = GetStageMetaClone(newStage.stageId);
			if (stageMeta == null) {
				curStages.ResetCurrentStageData(chainId, sectionId);
				continue;
			}
			curStages.SetCurrentStageData(newStage, chainId, sectionId, ratings[chainIndex]);

			newStage.SetupStage(stageMeta);
			generatedStagesInSection.Add(stageMeta);
		}

		m_hasGeneratedStages = true;
		m_stages[sectionId] = generatedStagesInSection;

		// Listeners get the same list that GetStages returns afterwards.
		SectionStagesGeneratedEvent.Call(sectionId, m_stages[sectionId]);

		var randomRaceSeen = m_saveDataProxy.Get<SpecialRacesSaveData>();
		// Every regeneration clears the seen flag on the random race.
		randomRaceSeen.SetSeenRandomRace(false);
	}

	public int GetSectionResetGoldCost(int sectionId) {

		return RandomRaceStaticData.GetResetGoldCostForSection(sectionId, m_model);

	}

	public DropItem GetStageDropRewardCarPart(int stageId) {
		StageDropMetaMivatro randomStageReward = m_model.GetById<StageDropMetaMivatro>(stageId);
		return randomStageReward.reward.dropItems.FindFirstCarPart();
	}

	public void Debug_CompleteAllButOneRaces() {
	}

	/// <summary>
	/// Takes the drop meta of order 1 on the section's first chain; returns 0 when it has no reward
	/// items.
	/// </summary>
	public int GetDropRewardLevel(int sectionId) {
		Range range = GetSectionRaceChainIdsRange(sectionId);
		int stageId = StageMetaMivatro.OrderAndRaceChainIdToStageId(1, range.min);

		StageDropMetaMivatro dropMeta = m_model.GetById<StageDropMetaMivatro>(stageId);
		if (dropMeta != null && dropMeta.reward != null && !dropMeta.reward.dropItems.isEmpty) {
			return InventoryUtils.ExtractItemCarPartLevel( dropMeta.reward.dropItems );
		}

		return 0;
	}

	/// <summary>
	/// Drops this section's timer, then forces a pass that regenerates every section whose time
	/// left is zero or below.
	/// </summary>
	public void ResetSection(int sectionId) {
		m_timeTracker.RemoveTimer(GetTimerNameForSectionId(sectionId));
		UpdateTimers(force: true);
	}

	/// <summary>
	/// Sorts a copy ascending by required rating, so the stored list keeps its slot order.
	/// </summary>
	public List<StageMetaMivatro> GetStagesOrderedByRating(int sectionId) {
		List<StageMetaMivatro> stagesOfSection = new List<StageMetaMivatro>(GetStages(sectionId));
		stagesOfSection.Sort((s1, s2) => s1.requiredRating - s2.requiredRating);
		return stagesOfSection;
	}

	public List<StageMetaMivatro> GetAllStages() {
		List<StageMetaMivatro> stages = new List<StageMetaMivatro>();
		int[] sectionsIds = GetSectionsIds();
		foreach (var sectionId in sectionsIds) {
			stages.AddRange(GetStages(sectionId));
		}
		return stages;
	}

	/// <summary>
	/// A section with no entry yet gets generated on first request, which also clears its save data
	/// and stats.
	/// </summary>
	public List<StageMetaMivatro> GetStages(int sectionId) {

		if (!m_hasGeneratedStages) {
			return s_emptyStageList;
		}

		if (!m_stages.ContainsKey(sectionId)) {
			GenerateStagesForSection(sectionId);
		}

		return m_stages[sectionId];
	}

	/// <summary>
	/// Returns 0 when no section holds the stage; it can trigger generation through GetStages.
	/// </summary>
	public int GetSectionIdOfStage(int stageId) {
		int[] sectionsIds = GetSectionsIds();
		foreach (var sectionId in sectionsIds) {
			List<StageMetaMivatro> stages = GetStages(sectionId);
			foreach (var stage in stages) {
				if (stage.id == stageId) {
					return sectionId;
				}
			}
		}

		return 0;
	}

	/// <summary>
	/// Counts stages never tried, only in sections already present in m_stages, so it never
	/// generates.
	/// </summary>
	public int GetNewStagesCount() {
		int count = 0;
		StageStatisticsSaveData stats = statsSaveData;
		for (int i = 0; i < m_sections.Length; i++) {
			int sectionId = m_sections[i];
			if (m_stages.ContainsKey(sectionId)) {
				List<StageMetaMivatro> list = m_stages[sectionId];
				foreach (var stage in list) {
					if (stats.GetNumberOfTries(stage.id) == 0) {
						count++;
					}
				}
			}
		}
		return count;
	}

	/// <summary>
	/// The reward meta is keyed by the first chain id of the section.
	/// </summary>
	public ChapterRewardMeta GetChapterReward(int chapterId) {
		if (IsRandomRaceChain(chapterId)) {
			Range section = GetSectionRaceChainIdsRangeByRaceChainId(chapterId);
			ChapterRewardMeta meta = m_model.GetById<ChapterRewardMeta>(section.min);
			return meta;
		}

		return null;
	}

	/// <summary>
	/// Retries by recursion, spending one attempt per retry, up to 1000. When every candidate has
	/// been tried, their stats are cleared and the roll starts again. A fresh stage is picked at
	/// random, its stats cleared, and a level file 1..numStageFiles chosen. A duplicate hash code
	/// triggers a reroll.
	/// </summary>
	private RandomStageData FindAnyNewStage(StageStatisticsSaveData stats, int chainId, int sectionId, List<int> generatedHashCodes, int attempts = 1000) {
		if (attempts <= 0) {
			Trace.LogErrorFormat("[RANDOMRACE] Cannot generate a stage for random race (section: {0}, slot: {1}), no attempts left", sectionId, chainId);
			return null;
		}

		int orderId = 3000;
		List<StageMetaMivatro> stagesFromUpgrade = m_chapterManager.GetStages(orderId, chainId);
		if (stagesFromUpgrade.IsNullOrEmtpy()) {
			Trace.LogErrorFormat("[RANDOMRACE] Cannot generate a stage for random race (section: {0}, no stages for slot: {1})", sectionId, chainId);
			return null;
		}

		List<StageMetaMivatro> freshStages = stagesFromUpgrade.FindAll(s => stats.GetNumberOfTries(s.id) == 0);
		//Roll the stage in slot.
		//If we allready try the all stages - reset the history of tries(won't clear the stages they completed previousely because we will save it).

		if (freshStages.IsNullOrEmtpy()) {
			foreach (var stageMeta in stagesFromUpgrade) {
				stats.ClearEntry(stageMeta.id);
			}
			return FindAnyNewStage(stats, chainId, sectionId, generatedHashCodes, attempts - 1);
		}

		int stageId = freshStages.RandomItem().id;
		stats.ClearEntry(stageId);

		var numStageFiles = RandomRaceStaticData.GetStageFilesCount(sectionId, m_model);
		int stageFilePath = UnityEngine.Random.Range(1, numStageFiles + 1);
		RandomStageData stageData = new RandomStageData { stageId = stageId, pathMajor = RandomRaceStaticData.SectionIdToLevelPathMajor(sectionId), pathMinor = stageFilePath };

		if (generatedHashCodes.Contains(stageData.hashCode)) {
			return FindAnyNewStage(stats, chainId, sectionId, generatedHashCodes, attempts - 1);
		}

		return stageData;
	}
}
