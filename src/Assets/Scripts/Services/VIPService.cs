/*
 * Keeps the player's VIP state: a score that can be spent on VIP levels, and a list of level
 * statuses whose last entry the code treats as the current level, each either permanent or timed.
 * Levels come from score purchases, real-money store purchases and gifts for chapter completion,
 * special race wins and the first real-money purchase, and all of these reach AddVIPLevel.
 * AddVIPLevel saves the outgoing level's timer before a higher level takes over. A coroutine polls
 * the shared "VIPTimer" timer and, on expiry, pops the current level and restores the saved timer
 * of the one beneath. Level and score changes are saved through SaveDataProxy and announced
 * through C# events, and static helpers read the singleton to turn the current level into bonuses,
 * time factors and localized names.
 */
using System;
using System.Collections;
using DB;
using UnityEngine;
using UnityEngine.UI;
using Utils.CustomEvents;
using DG.Tweening;
using Utils.Timers;

using DI;
using SaveData;
using Meta = DB.Meta;

public class VIPService : MonoBehaviour
{
	/// <summary>
	/// Played by the no-VIP-score effect
	/// </summary>
	public AudioClip noVIPScoreSound;

	[DI.Dependency] protected DB.BaseModel            m_model;
	[DI.Dependency] protected SaveData.SaveDataProxy  m_saveDataProxy;
	[DI.Dependency] protected TimeTracker             m_timeTracker;

	/// <summary>
	/// Row ids in the VIP score table: this one is read by GetVIPScoreForChapterComplete, and
	/// FIRST_WIN_DRIFT by GetDriftVIPScoreBonus.
	/// </summary>
	private const int CHAPTER_COMPLETE_ID = 1;
	private const int FIRST_WIN_DRIFT = 2;

	/// <summary>
	/// Only one VIP timer exists in the TimeTracker, shared by whichever timed level is current;
	/// lower levels keep their remaining time in their own status.
	/// </summary>
	private const string VIP_TIMER_NAME = "VIPTimer";

	/// <summary>
	/// Describes a VIP score reward for reaching a number of wins in a special race, built by
	/// GetVIPScoreForSpecailStageWin.
	/// </summary>
	public class SpecRaceWinReward
	{
		public int                      vipScore;
		public DB.Meta.RaceType         specialRaceType;
		public int                      curRaceWins;
		public int                      targetRaceWins;
		public DB.Enums.VIPReasonForAdding   reason;

		public bool IsCanBeGrantedNow()
		{
			return curRaceWins == targetRaceWins;
		}
		/// <summary>
		/// True one win before the target, e.g. curRaceWins 2 and targetRaceWins 3;
		/// IsCanBeGrantedNow becomes true at 3.
		/// </summary>
		public bool IsCanBeGrantedNext()
		{
			return curRaceWins+1 == targetRaceWins;
		}
	}

	// Update period of VIP time
	public float 				updatePeriod = 1f;


	public event Action<DB.Meta.VIPLevelsMetaMivatro, DB.Meta.VIPDeliveryMetaMivatro, VIPBoughtType>		VIPBoughtEvent;
	public event Action<DB.Meta.VIPLevelsMetaMivatro, DB.Meta.VIPLevelsMetaMivatro>		VIPLevelChangedEvent;
	public event Action<int>                     				    				VIPScoreChangedEvent;
	public event Action<long>                     				    				VIPDurationChangedEvent;
	public event Action<DB.Meta.VIPLevelsMetaMivatro, DB.Meta.VIPDeliveryMetaMivatro, DB.Meta.RaceType>	VIPBonusEvent;

	public enum VIPBoughtType
	{
		Points,
		Hard,
		Real
	}

	private Coroutine 						m_vipUpdateCoroutine;

	private SaveData.VIPStateSaveData        m_vipState;
	private int                             m_savedVipLevel;

	/// <summary>
	/// Zero both when there is no VIP level and when the current level is permanent, so callers
	/// cannot tell those two cases apart by this value alone.
	/// </summary>
	public long remainingVIPTime
	{
		get
		{
			return currentVIPLevel == 0 ? 0 :
				isCurrentVIPPermanent ? 0 :
					m_timeTracker.GetTimeLeft(VIP_TIMER_NAME, true);
		}
	}

	public int currentVIPLevel
	{
		get { return m_vipState.currentVIPLevel; }
	}

	public bool isCurrentVIPPermanent
	{
		get {
			var vipLevel = m_vipState.currentVIPState;
			return vipLevel != null ? vipLevel.isPermanent : false;
		}
	}

	public int vipScore
	{
		get
		{
			return m_vipState.vipScore;
		}

		// Negative values are clamped to 0, the changed event fires only when the stored score
		// actually differs, and the state is saved on every set.
		set
		{
			var curVipScore = m_vipState.vipScore;

			if(value < 0)
				value = 0;

			m_vipState.SetScore(value);

			if(curVipScore != value)
				OnUpdateVIPScore();

			Save();
		}
	}

	private static VIPService      s_instance;
/*__________________________________________Unity_routines__________________________________________ */

	protected void Awake()
	{
		// Load runs after injection because it needs m_saveDataProxy.
		s_instance = this.InitInstance(s_instance);
		DependencyInjector.MakeDependenciesInjected(this);
		Load();

		GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened += OnPlayerDataDownloaded;
		GlobalEventSystem.GlobalEventSystem<PurchaseSuccessfulEvent>.EventHappened += OnPurchaseSuccessful;
	}

	protected void Start()
	{
		// Taking the current level as the saved one means the first OnUpdateVIPLevel reports no
		// drop and raises no VIP-end game event.
		m_savedVipLevel = currentVIPLevel;

		OnUpdateVIPLevel();
		OnUpdateVIPScore();
		OnUpdateVIPDuration();

		StartVIPCoroutineIfNeed();
	}

	/// <summary>
	/// Server data replaces local save data, so the state is reloaded and Start rerun to re-raise
	/// all events and restart the timer coroutine if needed.
	/// </summary>
	private void OnPlayerDataDownloaded(PlayerDataHasAppliedFromServerEvent eventData)
	{
		Load();
		Start();
	}

	private void Load()
	{
		m_vipState = m_saveDataProxy.Get<SaveData.VIPStateSaveData>();
	}

	private void Save()
	{
		if (m_vipState == null)
			m_vipState = m_saveDataProxy.Get<SaveData.VIPStateSaveData>();
		m_vipState.ForceSave();
	}

	/// <summary>
	/// Three cases: a higher level (or none current) is pushed on top after saving the current
	/// timer; the same level, or any level when allowUpgradeCurrentLevelByLowLevel is set, extends
	/// the current timer; any other lower level only adds time to that level's own stored status.
	/// Example: current level 2 with 1000 s left and a 600 s level-1 gift with the flag set gives
	/// level 2 with 1600 s.
	/// </summary>
	public void AddVIPLevel(int level, bool isPermanent, long duration, bool allowUpgradeCurrentLevelByLowLevel)
	{
		var vipLevel = GetVIPLevelFromDB(level);
		if (vipLevel == null)
		{
			Trace.LogError("Not found VIP level: "+level);
			return;
		}

		if (currentVIPLevel == 0 || level > currentVIPLevel)
		{
			// Must run before the new level is added, while the last status is still the outgoing
			// one, so its remaining time can be restored when the new level ends.
			SaveTimerForCurrentVIP();

			m_vipState.AddVIPLevel(level);

			if(isPermanent)
			{
				m_vipState.currentVIPState.SetPermanent(true);
			}
			else
			{
				SetTimerForCurrentVIP(duration);
			}

			OnUpdateVIPLevel();
			OnUpdateVIPDuration();

		}
		else if (currentVIPLevel == level || allowUpgradeCurrentLevelByLowLevel)
		{
			if (!isCurrentVIPPermanent)
			{
				// A permanent upgrade is only applied at the same level; SetTimerForCurrentVIP
				// below then finds the status permanent and removes the timer.
				if (isPermanent && level == currentVIPLevel)
				{
					var vipState = m_vipState.currentVIPState;
					vipState.SetPermanent(true);
				}

				SetTimerForCurrentVIP(remainingVIPTime + duration);
				OnUpdateVIPDuration();
			}
		}
		else
		{
			var vipState = m_vipState.GetOrCreateVIPLevel(level);
			vipState.AddTimeDuration(isPermanent, duration);
		}

		StartVIPCoroutineIfNeed();
		Save();
	}

	public int GetLastPermanentLevel()
	{
		var ls = m_vipState.vipStatuses.FindLast(ls1 => ls1.isPermanent);
		return ls != null ? ls.level : 0;
	}

	/// <summary>
	/// Only deliveries of reason Buy are accepted, and the score is deducted before the level is
	/// applied.
	/// </summary>
	public bool BuyVIPLevelForScore(Meta.VIPLevelsMetaMivatro vipLevel, Meta.VIPDeliveryMetaMivatro delivery)
	{
		if (!CanBuyVipLevel(vipLevel, 0))
			return false;

		if (delivery == null || delivery.reason != DB.Enums.VIPReasonForAdding.Buy)
			return false;

		if (delivery.price > vipScore)
			return false;

		vipScore -= delivery.price;
		ApplyVIPLevel(vipLevel, delivery, VIPBoughtType.Points);

		return true;
	}

	/// <summary>
	/// Uses the singleton because it is called from purchase handling without an instance; the
	/// delivery is found by the store item's id.
	/// </summary>
	public static bool OnPurchaseVIP(Meta.StoreItemMetaMivatro storeItem)
	{
		var delivery = GetVIPDeliveryFromDB(storeItem);
		if (delivery != null)
		{
			var vipLevel = GetVIPLevelFromDB(delivery.level);
			s_instance.ApplyVIPLevel(vipLevel, delivery, VIPBoughtType.Real);
			return true;
		}

		return false;
	}

	private void ApplyVIPLevel(Meta.VIPLevelsMetaMivatro vipLevel, Meta.VIPDeliveryMetaMivatro delivery, VIPBoughtType boughtType)
	{
		var duration = GetDeliveryDurationInSeconds(delivery);
		AddVIPLevel(vipLevel.id, delivery.permanent, duration, false);

		VIPBoughtEvent.Call(vipLevel, delivery, boughtType);
	}

	/// <summary>
	/// durationIndex must be 0 to 2; a permanent current level blocks buying the same or any lower
	/// level.
	/// </summary>
	public bool CanBuyVipLevel(DB.Meta.VIPLevelsMetaMivatro vipLevel, int durationIndex)
	{
		if (vipLevel == null || durationIndex < 0 || durationIndex >= 3)
			return false;

		if (isCurrentVIPPermanent)
		{
			if (vipLevel.id <= currentVIPLevel)
				return false;
		}

		return true;
	}

	private static int GetDeliveryDurationInSeconds(Meta.VIPDeliveryMetaMivatro delivery)
	{
		return delivery.durationSeconds + UTNotifications.TimeUtils.DaysToSeconds(delivery.durationDays);
	}

	/// <summary>
	/// Removing the last status makes the one beneath current, so its saved timer is restored; the
	/// coroutine stops only if no timed level remains.
	/// </summary>
	public void RemoveCurrentVIPLevel()
	{
		if(m_vipState.vipStatuses.Count > 0)
		{
			m_vipState.vipStatuses.PopLast();

			RestoreTimerForCurrentVIP();

			OnUpdateVIPLevel();
			OnUpdateVIPDuration();

			StopVIPCoroutineIfNeed();
			Save();
		}
	}

	private void RestoreTimerForCurrentVIP()
	{
		var cvss = m_vipState.vipStatuses.Last();

		if (cvss != null && !cvss.isPermanent)
		{
			// Rebuilds the start time from the saved total and remaining time so the timer resumes
			// where it was paused. Example: duration 3600 and estimate 1000 give a start 2600 s
			// ago, leaving 1000 s.
			long restoreTimeBegin = TimeTracker.GetCurrentTimeInSec() - (cvss.savedTimerDuration - cvss.savedTimerEstimate);

			m_timeTracker.RestoreTimer(VIP_TIMER_NAME, restoreTimeBegin , cvss.savedTimerDuration);
		}
		else
		{
			RemoveVIPTimer();
		}
	}

	private void SaveTimerForCurrentVIP()
	{
		var cvss = m_vipState.vipStatuses.Last();

		if (cvss != null && !cvss.isPermanent)
		{
			long unused;
			long timerDuration;
			// Only the duration is kept; the begin time is recomputed on restore.
			m_timeTracker.SaveTimerValues(VIP_TIMER_NAME, out unused, out timerDuration);
			var estimate = m_timeTracker.GetTimeLeft(VIP_TIMER_NAME, true);

			cvss.SaveTimer(timerDuration, estimate);
		}
	}

	private void SetTimerForCurrentVIP(long duration)
	{
		var cvss = m_vipState.vipStatuses.Last();

		if (cvss != null && !cvss.isPermanent)
		{
			m_timeTracker.SetupTimer(VIP_TIMER_NAME, duration);
		}
		else
		{
			RemoveVIPTimer();
		}
	}

	public static int GetCurrentVIPLevel()
	{
		if (s_instance)
			return s_instance.currentVIPLevel;

		return 0;
	}

	public static Meta.VIPLevelsMetaMivatro GetCurrentVIPLevelFromDB()
	{
		if (s_instance)
			return GetVIPLevelFromDB(s_instance.currentVIPLevel);

		return null;
	}

	/// <summary>
	/// Works only for levels 1, 2 and 3; any other id, or no VIP, returns null.
	/// </summary>
	public static T SelectByCurrentVIPLevel<T>(T bronze, T silver, T gold) where T : class
	{
		return SelectByVIPLevel<T>(GetCurrentVIPLevelFromDB(), bronze, silver, gold);
	}

	public static T SelectByVIPLevel<T>(Meta.VIPLevelsMetaMivatro vipLevel, T bronze, T silver, T gold)
	{
		if (vipLevel != null)
		{
			switch (vipLevel.id)
			{
				case 1: return bronze;
				case 2: return silver;
				case 3: return gold;
			}
		}

		return default(T);
	}

	/// <summary>
	/// Level 0 or below means no VIP and returns null without querying the model.
	/// </summary>
	public static Meta.VIPLevelsMetaMivatro GetVIPLevelFromDB(int level)
	{
		if (s_instance != null && level > 0)
		{
			return s_instance.m_model.GetById<Meta.VIPLevelsMetaMivatro>(level);
		}

		return null;
	}

	public static Meta.VIPDeliveryMetaMivatro GetVIPDeliveryFromDB(int id)
	{
		if (s_instance != null)
		{
			return s_instance.m_model.GetById<Meta.VIPDeliveryMetaMivatro>(id);
		}

		return null;
	}

	public static Meta.VIPDeliveryMetaMivatro GetVIPDeliveryFromDB(Meta.StoreItemMetaMivatro storeItem)
	{
		if (s_instance != null && storeItem != null)
		{
			// Finds the delivery whose shopItemId matches the purchased store item.
			return s_instance.m_model.Get<Meta.VIPDeliveryMetaMivatro>(d => d.shopItemId == storeItem.id);
		}

		return null;
	}

	private static Meta.VIPScoresMetaMivatro GetVIPScoreByID(int id)
	{
		if (s_instance != null)
		{
			var scoreData = s_instance.m_model.GetById<Meta.VIPScoresMetaMivatro>(id);
			if(scoreData != null)
			{
				return scoreData;
			}
		}

		return null;
	}

	/// <summary>
	/// The price argument is also used as a count when matching gift deliveries, as in chapter
	/// numbers or win counts.
	/// </summary>
	public static Meta.VIPDeliveryMetaMivatro GetVIPDeliveryFromDBByReason(DB.Enums.VIPReasonForAdding reason, int price)
	{
		return s_instance.m_model.Get<Meta.VIPDeliveryMetaMivatro>(
			d => d.reason == reason && d.price == price);
	}
	
	public static void PlayNoVIPScoreEffect(RectTransform rectTransform) 
	{
		if (rectTransform != null)
		{
			// Completing running tweens first puts the transform back at rest before a new shake
			// starts; SetUpdate with true ignores Unity's time scale.
			rectTransform.DOKill(true);
			rectTransform.DOShakePosition(1, new Vector3(8, 0, 0), 6).SetUpdate( UpdateType.Late, true );
		}

		if (s_instance)
		{
			SoundFxManager.PlayUI(s_instance.noVIPScoreSound);
		}
	}

    public static SpecRaceWinReward GetVIPScoreForSpecailStageWin(Meta.RaceType raceType)
    {
	    if (s_instance == null || !SpecialRaces.RaceTypeTraits.IsRaceSpecial(raceType))
		    return null;

	    var saveDataProxy = DI.DependencyInjector.Resolve<SaveDataProxy>();
	    var stageStatSaveData = saveDataProxy.Get<StageStatisticsSaveData>();
		var specialStats = stageStatSaveData.GetSpecialRaceStatictics(raceType);

		// Selects a score row for this race type whose dataValue is not below the current
		// successful tries.
		var vipScoreData = s_instance.m_model.Get<Meta.VIPScoresMetaMivatro>(
			t => t.raceType == raceType  &&  !(t.dataValue < specialStats.numberOfSuccessfullTries));
	    if (vipScoreData == null)
		    return null;

	    return new SpecRaceWinReward
	    {
			specialRaceType = raceType,
		    reason	= DB.Enums.VIPReasonForAdding.WinsSpecRaces,
			curRaceWins = specialStats.numberOfSuccessfullTries,
			targetRaceWins = vipScoreData.dataValue,
			vipScore = vipScoreData.score
		};
    }

	/// <summary>
	/// Example: a row with dataValue 30 and score 5 returns 0 for 20 drift seconds, and 5 with
	/// needDriftSeconds 30 for 45.
	/// </summary>
	public static int GetDriftVIPScoreBonus(int driftBonusSeconds, out int needDriftSeconds)
	{
		needDriftSeconds = 0;
		var vipScoreData = GetVIPScoreByID(FIRST_WIN_DRIFT);
		var firstDriftBonus = vipScoreData?.score ?? 0;

		if (firstDriftBonus == 0 || driftBonusSeconds < vipScoreData.dataValue)
			return 0;

		needDriftSeconds = vipScoreData.dataValue;
		return firstDriftBonus;
	}

	public static int GetVIPScoreForChapterComplete(int chapterId)
	{
	    int campaignId = CampaignsIds.ChapterIdToCampaignId(chapterId);
	    if (CampaignsIds.IsSurvivalCampaign(campaignId))
	    {
		    return DB.Globals.GlobalParams.instance.survivalParams.chapterRewardVIP;   
	    }
	    else
	    {
		   var vipScoreData = GetVIPScoreByID(CHAPTER_COMPLETE_ID);
		   return vipScoreData?.score ?? 0;
	    }
	}
	
	public static int GetVIPScoreForSurvivalStageComplete()
	{
		return DB.Globals.GlobalParams.instance.survivalParams.stageRewardVIP;
	}

	private void OnPurchaseSuccessful(PurchaseSuccessfulEvent e)
	{
		var storeItem = e.info.storeItem;
		if (storeItem == null) return;

		if (storeItem.costType == DB.Meta.CostType.RealMoney)
		{
			var iapStoreData = m_saveDataProxy.Get<SaveData.IapStoreSaveData>();

			// A count of exactly 1 means this purchase is the first real-money one, so the gift is
			// granted once.
			if(iapStoreData != null && iapStoreData.realMoneySpendedTimes == 1)
			{
				var vipDelivery = GetVIPDeliveryFromDBByReason(DB.Enums.VIPReasonForAdding.FirstRealBuy, price: 1);
				if(vipDelivery != null)
				{
					NavigationHistoryManager navigation = DependencyInjector.Resolve<NavigationHistoryManager>();
					if (navigation != null  &&  navigation.contextOwner != null)
					{
						// Closes a modal window on top so the VIP gift window shown by AddGiftVIP
						// is not covered.
						var topOwner = navigation.contextOwner.GetTopContextItem(false);
						var modalWindow = topOwner as UIModalWindowContext;
						if (modalWindow != null)
						{
							modalWindow.Back();
						}
					}

					AddGiftVIP(vipDelivery);
				}
			}
		}
	}

	public void OnChapterComplete(int chapterId)
	{
		vipScore += GetVIPScoreForChapterComplete(chapterId);

		// Chapter ids start at 0, so chapterId 0 matches the delivery for chapter 1.
		int chapterNumber = chapterId + 1;
		var vipDelivery = GetVIPDeliveryFromDBByReason(DB.Enums.VIPReasonForAdding.ChaptersComplete, chapterNumber);
		if (vipDelivery != null)
		{
			AddGiftVIP(vipDelivery);
		}
	}
	
	public void OnSpecialRaceWin(Meta.RaceType specialRaceType)
	{
		var saveDataProxy = DI.DependencyInjector.Resolve<SaveDataProxy>();
		var stageStatSaveData = saveDataProxy.Get<StageStatisticsSaveData>();
		var specialStats = stageStatSaveData.GetSpecialRaceStatictics(specialRaceType);

		// Both gift lookups are independent, so one win can grant two deliveries.
		var vipDelivery = GetVIPDeliveryFromDBByReason(DB.Enums.VIPReasonForAdding.WinsSpecRacesNoBoosters, specialStats.winsNoBoosters);
		if (vipDelivery != null)
		{
			AddGiftVIP(vipDelivery, specialRaceType);
		}

		vipDelivery = GetVIPDeliveryFromDBByReason(DB.Enums.VIPReasonForAdding.WinsSpecRacesFirstAttempt, specialStats.winsFirstAttempt);
		if (vipDelivery != null)
		{
			AddGiftVIP(vipDelivery, specialRaceType);
		}
	}

	private void AddGiftVIP(Meta.VIPDeliveryMetaMivatro vipDelivery, Meta.RaceType specialRaceType = Meta.RaceType.Race)
	{
		var vipLevel = GetVIPLevelFromDB(vipDelivery.level);
		if (vipLevel == null) return;

		// Skipped when a permanent level at the same or higher id already exists; otherwise a
		// lower gift extends the current timer.
		if(isCurrentVIPPermanent && currentVIPLevel >= vipLevel.id)
			return;

		AddVIPLevel(vipLevel.id, vipDelivery.permanent, GetDeliveryDurationInSeconds(vipDelivery), allowUpgradeCurrentLevelByLowLevel: true);
		VIPBonusEvent.Call(vipLevel, vipDelivery, specialRaceType);

		NavigationHistoryManager navigation = DependencyInjector.Resolve<NavigationHistoryManager>();
		if (navigation != null  &&  navigation.contextOwner != null)
			UIVIPGetWindowContext.Show(
				navigation.contextOwner,
				GetCurrentVIPLevelFromDB(),
				vipDelivery.reason,
				vipDelivery.durationDays,
				vipDelivery.price,
				specialRaceType
			);
	}

	private void LogVIP(string desc)
	{
	}

	private void OnUpdateVIPLevel()
	{
		LogVIP("Level update");

		Meta.VIPLevelsMetaMivatro curVipLevel = GetCurrentVIPLevelFromDB();
		Meta.VIPLevelsMetaMivatro prevVipLevel = GetVIPLevelFromDB(m_savedVipLevel);

		VIPLevelChangedEvent.Call(curVipLevel, prevVipLevel);

		// A drop below the previously seen level posts a VIP-end game event for that previous
		// level.
		if (currentVIPLevel < m_savedVipLevel)
		{
			GameEvent_VIPEnd gevent = new GameEvent_VIPEnd();
			gevent.Init(m_savedVipLevel);
			GameNotifyManager.instance.AddGameEvent(gevent);
		}
		m_savedVipLevel = m_vipState.currentVIPLevel;
	}

	private void OnUpdateVIPScore()
	{
		LogVIP("Score update");
		VIPScoreChangedEvent.Call(m_vipState.vipScore);
	}

	private void OnUpdateVIPDuration()
	{
		LogVIP("Duration update");
		VIPDurationChangedEvent.Call(remainingVIPTime);
	}

	private void StartVIPCoroutineIfNeed()
	{
		if (currentVIPLevel > 0 && !isCurrentVIPPermanent)
		{
			StartVIPTimerCoroutine();
		}
	}

	private void StopVIPCoroutineIfNeed()
	{
		if (currentVIPLevel == 0 || isCurrentVIPPermanent)
		{
			StopVIPTimerCoroutine();
		}
	}

	private void StartVIPTimerCoroutine()
	{
		// Guards against running two polling loops at once.
		if (m_vipUpdateCoroutine != null)
			return;

		m_vipUpdateCoroutine = TimeController.RunCoroutine(VIPTimerCoroutine());
	}

	private void StopVIPTimerCoroutine()
	{
		if (m_vipUpdateCoroutine != null)
		{
			TimeController.EndCoroutine(m_vipUpdateCoroutine);
			m_vipUpdateCoroutine = null;
		}
	}

	/// <summary>
	/// Polls every updatePeriod seconds of real time, so pausing game time does not stop VIP
	/// expiry.
	/// </summary>
	private IEnumerator VIPTimerCoroutine()
	{
		while (true)
		{
			UpdateVIPStatusByTimer();
			yield return CoroutineUtilities.WaitForRealTime(updatePeriod);
		}
	}

	private void RemoveVIPTimer()
	{
		m_timeTracker.RemoveTimer(VIP_TIMER_NAME);
	}

	private void UpdateVIPStatusByTimer()
	{
		if (m_vipState.currentVIPLevel == 0 || isCurrentVIPPermanent)
		{
			RemoveVIPTimer();
			StopVIPTimerCoroutine();

			OnUpdateVIPDuration();

			return;
		}

		long diffSeconds = m_timeTracker.GetTimeLeft(VIP_TIMER_NAME, true);

		// Expiry pops the level; if a timed level lies beneath, the loop keeps going and checks
		// its restored timer next tick.
		if (diffSeconds <= 0)
		{
			RemoveCurrentVIPLevel();
		}
	}

	public static float GetFuelTimeDurationFactor(DB.Meta.VIPLevelsMetaMivatro vipLevel)
	{
		if (vipLevel != null)
		{
			// Turns a percentage boost into a duration factor clamped to 0..1. Example: boost 25
			// gives 0.75; boost 120 gives 0.
			return Mathf.Clamp01((100-vipLevel.fuelRestoreBoost)/100f);
		}
		return 1f;
	}
	
	public static float GetUpgradeDeliveryTimeDurationFactor(DB.Meta.VIPLevelsMetaMivatro vipLevel)
	{
		if (vipLevel != null)
		{
			return Mathf.Clamp01((100-vipLevel.upgradeDeliveryBoost)/100f);
		}
		return 1f;
	}

	public static void CorrectTimer(TimeTracker timeTracker, string timerName, float newTimeFactor, float prevTimeFactor)
	{
		// Keeps the begin time and rescales the whole duration. Example: 1000 s with factor change
		// 1 to 0.75 becomes 750 s.
		if (newTimeFactor == prevTimeFactor) return;
		if(!timeTracker.DoesTimerExist(timerName)) return;

		long beginTime;
		long timerDuration;
		timeTracker.SaveTimerValues(timerName, out beginTime, out timerDuration);
		timerDuration = (long)(timerDuration*(newTimeFactor/prevTimeFactor));
		timeTracker.RestoreTimer(timerName, beginTime, timerDuration);
	}

	public static int GetCurrentCashWinBonus(int totalValue)
	{
		if (s_instance != null)
		{
			var vipLevel = GetCurrentVIPLevelFromDB();
			if (vipLevel != null)
			{
				// Example: softIncomeBoost 10 on a total of 257 gives 25.7, rounded to 26.
				float factor = vipLevel.softIncomeBoost/100f;
				return Mathf.RoundToInt(totalValue*factor);
			}
		}

		return 0;
	}
	
	public static int GetMaxFreeBoosters()
	{
		var vipLevel = GetCurrentVIPLevelFromDB();
		return vipLevel?.maxFreeBoosters ?? 0;
	}
	
	public static string GetVIPLevelName(Meta.VIPLevelsMetaMivatro vipLevel, string postfix = "")
	{
		if (vipLevel == null)
			return "none";

		string vipLevelName = GelLocIDForVIPLevel(vipLevel.id);
		return LocDB.Get(vipLevelName + postfix);
	}

	/// <summary>
	/// Unknown ids return an empty string, so GetVIPLevelName then looks up the postfix alone.
	/// </summary>
	public static string GelLocIDForVIPLevel(int id)
	{
		string vipLevelName = string.Empty;
		switch (id)
		{
			case 1: vipLevelName = "#vipLevelName_Bronze"; break;
			case 2: vipLevelName = "#vipLevelName_Silver"; break;
			case 3: vipLevelName = "#vipLevelName_Gold"; break;
		}
		return vipLevelName;
	}

}
