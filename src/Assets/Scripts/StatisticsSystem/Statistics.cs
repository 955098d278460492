/*
 * Static game statistics: a scene MonoBehaviour loads StatisticsSaveData and
 * StageStatisticsSaveData into static fields on Awake, counts one launch, and reloads both
 * whenever server player data is applied. Static getters and recorders then read or change those
 * cached save objects. Money, cars, level and boosters are instead fetched from DependencyInjector
 * on every access. Most counts have an AsTier twin that buckets the number through TierUtils for
 * reporting. Recorders that raise a GlobalEventSystem event update the save data first, so
 * listeners see the new statistics. Members touching m_saves or m_stageSaves need Awake to have
 * run.
 */
using DB.Meta;
using SaveData;
using System;
using System.Collections.Generic;
using UnityEngine;
using DI;
using Utils.CustomEvents;
using DB;
using Tutors;
using GlobalEventSystem;
using static UIShopContext;

public class Statistics : MonoBehaviour
{

    #region Properties

    /// <summary>
    /// Not assigned in this class; read as seconds by lastRaceTimeAsTier and lastRaceTimeAsString.
    /// </summary>
    public static float lastRaceTime;

    /// <summary>
    /// Shared by every static member; null until Awake calls Load, and replaced on each server
    /// sync.
    /// </summary>
    private static StatisticsSaveData m_saves;
    private static StageStatisticsSaveData m_stageSaves;

    #endregion


    #region All

    public static DateTime? firstLauchTime { get { return m_saves.firstLauchTime; } }
    public static int launches { get { return m_saves.launches; } }
    public static string launchesAsTier { get { return TierUtils.ConvertCommon(launches); } }
    public static int launchesToFirstPurchase { get { return m_saves.launchesToFirstPurchase; } }
    public static string launchesToFirstPurchaseAsTier { get { return TierUtils.ConvertCommon(launchesToFirstPurchase); } }
    public static int launchesToFirstCarUnlock { get { return m_saves.launchesToFirstCarUnlock; } }
    public static string launchesToFirstCarUnlockAsTier { get { return TierUtils.ConvertCommon(launchesToFirstCarUnlock); } }
    public static int launchesToFirstCustomization { get { return m_saves.launchesToFirstCustomization; } }
    public static string launchesToFirstCustomizationAsTier { get { return TierUtils.ConvertCommon(launchesToFirstCustomization); } }
    public static int launchesToFirstUpgrade { get { return m_saves.launchesToFirstUpgrade; } }
    public static string launchesToFirstUpgradeAsTier { get { return TierUtils.ConvertCommon(launchesToFirstUpgrade); } }
    /// <summary>
    /// Whole days, truncated, measured against local time; .Value throws InvalidOperationException
    /// when firstLauchTime has no value.
    /// </summary>
    public static int daysSinceFirstLaunch { get { return (int)(DateTime.Now - firstLauchTime).Value.TotalDays; } }
    public static string daysSinceFirstLaunchAsTier { get { return TierUtils.ConvertDays(daysSinceFirstLaunch); } }
    public static int totalRacesPlayed { get { return m_saves.totalRacesPlayed; } }
    public static string totalRacesPlayedAsTier { get { return TierUtils.ConvertCommon(totalRacesPlayed); } }
    public static int totalRacesFinished { get { return m_saves.totalRacesFinished; } }
    public static string totalRacesFinishedAsTier { get { return TierUtils.ConvertCommon(totalRacesFinished); } }
    public static int totalRacesWon { get { return m_saves.totalRacesWon; } }
    public static string totalRacesWonAsTier { get { return TierUtils.ConvertCommon(totalRacesWon); } }
    public static int totalCompletedStages { get { return m_saves.GetNumberOfCompletedStages(); } }
    public static string totalCompletedStagesAsTier { get { return TierUtils.ConvertCommon(totalCompletedStages); } }
    public static RaceType currentRaceType { get { return RaceContextData.lastRaceType; } }
    public static string currentRaceTypeAsString { get { return currentRaceType.ToString(); } }
    public static string currentStageMode { get; private set; }
    /// <summary>
    /// With no stage recorded in RaceContextData this gives StageType.None instead of dereferencing
    /// null.
    /// </summary>
    public static StageType currentStageType { get { return (currentStage != null) ? currentStage.stageType : StageType.None; } }
    public static string currentStageTypeAsString { get { return currentStageType.ToString(); } }
    /// <summary>
    /// For raceChainId 2 and order 3 this gives "Stage 2-3"; it is the empty string when no stage
    /// is recorded.
    /// </summary>
    public static string currentStageName { get { return (currentStage != null) ? "Stage " + currentStage.raceChainId + "-" + currentStage.order : string.Empty; } }
    /// <summary>
    /// -1 marks that no stage is recorded.
    /// </summary>
    public static int currentRaceChainId { get { return currentStage != null ? currentStage.raceChainId : -1; } }
    public static StageMetaMivatro currentStage { get { return RaceContextData.lastStage; } }
    /// <summary>
    /// Truncated to whole seconds before tiering: 75.8 becomes 75, lands in the 60-119 seconds
    /// group with step 2 and gives "74-75".
    /// </summary>
    public static string lastRaceTimeAsTier { get { return TierUtils.ConvertSeconds((int)lastRaceTime); } }
    public static string lastRaceTimeAsString { get { return UIUtils.RaceTimeString(lastRaceTime); } }
    public static StageResultType lastRaceResult { get; private set; }
    /// <summary>
    /// Resolved on each read, so the value follows the MoneyManager's current total.
    /// </summary>
    public static int coins { get { return DI.DependencyInjector.Resolve<MoneyManager>().totalMoney; } }
    public static string coinsAsTier { get { return TierUtils.ConvertCommon(coins); } }
    public static int golds { get { return DI.DependencyInjector.Resolve<MoneyManager>().totalGold; } }
    public static string goldsAsTier { get { return TierUtils.ConvertCommon(golds); } }
    public static int numberOfPurchasesSuccessful { get { return m_saves.GetNumberOfPurchasesSuccessful(); } }
    public static string numberOfPurchasesSuccessfulAsTier { get { return TierUtils.ConvertCommon(numberOfPurchasesSuccessful); } }
    public static bool hadVIPAccount { get { return m_saves.hadVIPAccount; } }

    /// <summary>
    /// Maps the last selected car id from save data to its meta name through GetCarNameByID, so an
    /// id with no meta entry yields the empty string.
    /// </summary>
    public static string currentCarName
    {
        get
        {
            var sp = DependencyInjector.Resolve<SaveDataProxy>();
            CarSelectionSaveData csdata = sp.Get<CarSelectionSaveData>();
            return GetCarNameByID(csdata.lastCarSelectedId);
        }
    }

    /// <summary>
    /// Counts purchased cars in PlayerCarsSaveData, not the unlocks recorded by SetCarUnlocked.
    /// </summary>
    public static int numberOfUnlockedCars
    {
        get
        {
            var sp = DependencyInjector.Resolve<SaveDataProxy>();
            PlayerCarsSaveData pcdata = sp.Get<PlayerCarsSaveData>();
            return pcdata.GetNumberOfPurchasedCars();
        }
    }
    public static string numberOfUnlockedCarsAsTier { get { return TierUtils.ConvertCommon(numberOfUnlockedCars); } }

    public static int currentPlayerLevel
    {
        get
        {
            var pm = DependencyInjector.Resolve<PlayerManager>();
            // Falls back to level 1 when no PlayerManager is resolved.
            return pm != null ? pm.GetCurrentLevel() : 1;
        }
    }
    public static string currentPlayerLevelAsTier { get { return TierUtils.ConvertCommon(currentPlayerLevel); } }

    public static DB.Enums.BoosterType[] currentActiveBoosters
    {
        get
        {
            var bm = DependencyInjector.Resolve<BoostersManager>();
            return bm.GetCurrentActiveBoostersTypes();
        }
    }

    public static DB.Enums.BoosterType[] currentSelectedBoosters
    {
        get
        {
            var bm = DependencyInjector.Resolve<BoostersManager>();
            return bm.GetCurrentSelectedBoostersTypes();
        }
    }

    #endregion


    #region Awake/OnDestroy 

    /// <summary>
    /// Load has to come first because IncreaseNumberOfLaunches writes into m_saves; each Awake
    /// counts one launch.
    /// </summary>
    void Awake()
    {
        Load();
        IncreaseNumberOfLaunches();
        GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened += OnSynchronized;
    }

    /// <summary>
    /// Unsubscribes the same handler so a destroyed component is not called on later syncs.
    /// </summary>
    void OnDestroy()
    {
        GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened -= OnSynchronized;
    }

    /// <summary>
    /// Re-reads both save objects after server data is applied, so the static fields point at what
    /// SaveDataProxy now returns.
    /// </summary>
    void OnSynchronized(PlayerDataHasAppliedFromServerEvent ev)
    {
        Load();
    }

    void Load()
    {
        m_saves = SaveDataProxy.GetSaveData<StatisticsSaveData>();
        m_stageSaves = SaveDataProxy.GetSaveData<StageStatisticsSaveData>();
    }

    #endregion

    
    #region Static Methods

    /// <summary>
    /// Returns the empty string when the model has no PlayerCarMetaMivatro with this id.
    /// </summary>
    public static string GetCarNameByID(int id)
    {
        var model = DependencyInjector.Resolve<BaseModel>();
        PlayerCarMetaMivatro metaItem = model.GetById<PlayerCarMetaMivatro>(id);
        return metaItem != null ? metaItem.name : string.Empty;
    }
    
    /// <summary>
    /// Records an unlock only if the statistics do not already hold it, so a repeated id leaves the
    /// data unchanged.
    /// </summary>
    public static void SetCarUnlocked(int id)
    {
        if (!m_saves.IsCarUnlocked(id))
        {
            m_saves.SetCarUnlocked(id);
        }
    }
    
    /// <summary>
    /// Answers from PlayerCarsSaveData purchases, not from the statistics record that
    /// SetCarUnlocked writes.
    /// </summary>
    public static bool IsCarUnlocked(int id)
    {
        var sp = DependencyInjector.Resolve<SaveDataProxy>();
        PlayerCarsSaveData pcdata = sp.Get<PlayerCarsSaveData>();
        return pcdata.IsCarPurchased(id);
    }

    /// <summary>
    /// The level is stored before UpgradeInstalledEvent is raised, so listeners that read
    /// statistics see the new level.
    /// </summary>
    public static void SetUpgradeInstalled(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        m_saves.SetUpgradeInstalled(carId, upgradeName, upgradeLevel);

        GlobalEventSystem<UpgradeInstalledEvent>.Raise(new UpgradeInstalledEvent()
        {
            carId = carId,
            upgradeName = upgradeName,
            upgradeLevel = upgradeLevel
        });
    }

    public static void SetCustomizationColor(int carId, string color)
    {
        m_saves.SetCustomizationCarColor(carId, color);

        GlobalEventSystem<CustomizationCarColorChangedEvent>.Raise(new CustomizationCarColorChangedEvent()
        {
            carId = carId,
            color = color
        });
    }

    /// <summary>
    /// Counts the dictionary values that are at least upgradeLevel. Example: values {3, 1, 5} with
    /// upgradeLevel 2 give 2. An empty dictionary gives 0.
    /// </summary>
    public static int GetTotalUpgradeInstalled(UpgradeName upgradeName, int upgradeLevel)
    {
        int install = 0;
        Dictionary<int, int> upgradeInstalled = m_saves.GetInstalledUpgradeDictionary(upgradeName);

        if (upgradeInstalled.Count > 0)
        {
            int[] values = new int[upgradeInstalled.Count];
            upgradeInstalled.Values.CopyTo(values, 0);

            for (int i = 0; i < values.Length; i++)
            {
                install = upgradeLevel <= values[i] ? install + 1 : install;
            }
        }

        return install;
    }

    /// <summary>
    /// Slot i holds the count for level i + 1, over levels 1 to 5, so the counts are cumulative:
    /// values {3, 1, 5} give [3, 2, 2, 1, 1].
    /// </summary>
    public static int[] GetTotalUpgradeInstalled(UpgradeName upgradeName)
    {
        int[] installed = new int[5];

        for (int i = 0; i < installed.Length; i++)
        {
            installed[i] = GetTotalUpgradeInstalled(upgradeName, (i + 1));
        }

        return installed;
    }

    /// <summary>
    /// With [3, 2, 2, 1, 1] this gives "1 - 3; 2 - 2; 3 - 2; 4 - 1; 5 - 1; ", trailing separator
    /// included.
    /// </summary>
    public static string GetTotalUpgradeInstalledAsString(UpgradeName upgradeName)
    {
        string instValue = string.Empty;
        int[] installed = GetTotalUpgradeInstalled(upgradeName);

        for (int i = 0; i < installed.Length; i++)
        {
            instValue += string.Format("{0} - {1}; ", (i + 1), installed[i]);
        }

        return instValue;
    }

    /// <summary>
    /// Adds one only to the installLevel slot, and only when the pending upgrade has the same name
    /// and the level is within 1 to 5; otherwise the stored counts are printed. Example: [3, 2, 2,
    /// 1, 1] with installLevel 3 gives "3; 2; 3; 1; 1; ".
    /// </summary>
    public static string GetTotalUpgradeInstalledPlusWillBeInstalledAsString(UpgradeName upgradeName, UpgradeName willBeInstalledUpgradeName, int installLevel)
    {
        string instValue = string.Empty;
        int[] installed = GetTotalUpgradeInstalled(upgradeName);

        if (willBeInstalledUpgradeName == upgradeName && installLevel >= 1 && installLevel <= installed.Length)
        {
            installed[installLevel - 1]++;
        }

        for (int i = 0; i < installed.Length; i++)
        {
            instValue += string.Format("{0}; ", installed[i]);
        }

        return instValue;
    }

    /// <summary>
    /// Each tutorial recorder saves first and then raises its event carrying the same id or value.
    /// </summary>
    public static void AddTutorialStarted(string id)
    {
        m_saves.AddTutorialStarted(id);

        GlobalEventSystem<TutorialStartEvent>.Raise(new TutorialStartEvent() { name = id });
    }

    public static void AddTutorialFinished(string id)
    {
        m_saves.AddTutorialFinished(id);

        GlobalEventSystem<TutorialFinishEvent>.Raise(new TutorialFinishEvent() { name = id });
    }

    public static void SetTutorialIntroStageResult(IntroStageResult result)
    {
        m_saves.SetTutorialIntroStageResult(result);

        GlobalEventSystem<IntroStageResultEvent>.Raise(new IntroStageResultEvent() { result = result });
    }

    public static void SetTutorialsSkipped(TutorialsSkipType when)
    {
        m_saves.SetTutorialsSkipped(when);

        GlobalEventSystem<SkipTutorialsEvent>.Raise(new SkipTutorialsEvent() { when = when });
    }

    /// <summary>
    /// Wraps the item and shop-entry reason in a PurchaseInfo; the statistics store only the item,
    /// while PurchaseRequestedEvent carries both.
    /// </summary>
    public static void AddOneRequestedPurchase(StoreItemMetaMivatro storeItem, ShopEnteredReasonType reason)
    {
        AddOneRequestedPurchase(new PurchaseInfo()
        {
            storeItem = storeItem,
            reason = reason
        });
    }

    private static void AddOneRequestedPurchase(PurchaseInfo info)
    {
        m_saves.AddOneRequestedPurchase(info.storeItem);

        GlobalEventSystem<PurchaseRequestedEvent>.Raise(new PurchaseRequestedEvent() { info = info });
    }

    /// <summary>
    /// Only the store item is recorded here, and no event is raised, unlike a requested purchase.
    /// </summary>
    public static void AddOneSuccessfulPurchase(StoreItemMetaMivatro storeItem, ShopEnteredReasonType reason)
    {
        m_saves.AddOneSuccessfulPurchase(storeItem);
    }

    /// <summary>
    /// Counts the outcome and saves at once instead of waiting for a later save.
    /// </summary>
    public static void OnIAPResponse(bool result)
    {
        if (result) { m_saves.responsesGood++; }
        else { m_saves.responsesBad++; }
        m_saves.Save();
    }

    public static void OnIAPException()
    {
        m_saves.responsesExcept++;
        m_saves.Save();
    }

    /// <summary>
    /// The newest report id goes to index 0; once the list holds more than ten ids it is resized to
    /// ten.
    /// </summary>
    public static void OnSendBugReport(int id)
    {
        m_saves.bugReportIDs.Insert(0, id);

        if (m_saves.bugReportIDs.Count > 10)
        {
            m_saves.bugReportIDs.Resize(10);
        }
        m_saves.Save();
    }

    public static void AddOneFailedPurchase(StoreItemMetaMivatro storeItem, ShopEnteredReasonType reason)
    {
        m_saves.AddOneFailedPurchase(storeItem);
    }

    public enum NumberOfPurchasesType
    {
        Request,
        Success,
        Fail
    }

    /// <summary>
    /// Any other enum value returns 0.
    /// </summary>
    public static int GetNumberOfPurchase(NumberOfPurchasesType type, string storeItemId)
    {
        switch (type)
        {
            case NumberOfPurchasesType.Request:
                return m_saves.GetNumberOfPurchasesRequested(storeItemId);
            case NumberOfPurchasesType.Success:
                return m_saves.GetNumberOfPurchasesSuccessful(storeItemId);
            case NumberOfPurchasesType.Fail:
                return m_saves.GetNumberOfPurchasesFailed(storeItemId);
            default:
                return 0;
        }
    }

    public static string GetNumberOfPurchaseAsTier(NumberOfPurchasesType type, string storeItemId)
    {
        return TierUtils.ConvertCommon(GetNumberOfPurchase(type, storeItemId));
    }

    public static void SetHadVIPAccount()
    {
        m_saves.SetHadVIPAccount();
    }

    /// <summary>
    /// Returns the stored value so a caller can set and use it in one expression.
    /// </summary>
    public static string SetCurrentStageMode(string value)
    {
        currentStageMode = value;
        return currentStageMode;
    }

    public static void IncreaseNumberOfRacesPlayed()
    {
        m_saves.IncreaseNumberOfRacesPlayed();
    }

    public static void IncreaseNumberOfRacesFinished()
    {
        m_saves.IncreaseNumberOfRacesFinished();
    }

    public static int GetNumberOfStageTries(int stageId)
    {
        return m_stageSaves.GetNumberOfTries(stageId);
    }

    public static string GetNumberOfStageTriesAsTier(int stageId)
    {
        return TierUtils.ConvertCommon(GetNumberOfStageTries(stageId));
    }
    
    public static int GetNumberOfStageSuccessfullTries(int stageId)
    {
        return m_stageSaves.GetNumberOfSuccessfullTries(stageId);
    }

    public static string GetNumberOfStageSuccessfullTriesAsTier(int stageId)
    {
        return TierUtils.ConvertCommon(GetNumberOfStageSuccessfullTries(stageId));
    }
    
    public static int GetNumberOfStageFailedTries(int stageId)
    {
        return m_stageSaves.GetNumberOfFailedTries(stageId);
    }

    public static string GetNumberOfStageFailedTriesAsTier(int stageId)
    {
        return TierUtils.ConvertCommon(GetNumberOfStageFailedTries(stageId));
    }

    public static int GetNumberOfStageLeftTries(int stageId)
    {
        return m_stageSaves.GetNumberOfLeftTries(stageId);
    }

    public static string GetNumberOfStageLeftTriesAsTier(int stageId)
    {
        return TierUtils.ConvertCommon(GetNumberOfStageLeftTries(stageId));
    }

    public static string GetPurchasesSummary()
    {
        return m_saves.GetPurchaseSummary();
    }

    /// <summary>
    /// Joins the ids newest first, each followed by "; "; an empty list gives the empty string.
    /// </summary>
    public static string GetBugReportSummary()
    {
        string bugs = string.Empty;
        foreach (var item in m_saves.bugReportIDs)
        {
            bugs += item.ToString() + "; ";
        }

        return bugs;
    }

    private static void IncreaseNumberOfLaunches()
    {
        m_saves.IncreaseNumberOfLaunches();
    }

    public enum StageResultType
    {
        Win,
        Lose,
        Left
    }

    /// <summary>
    /// A Left result only adds a left try and is not counted as a finished race; Win and Lose both
    /// count a finished race before their per-stage counters change.
    /// </summary>
    public static void CommitRaceResult(int stageId, StageResultType stageResult)
    {
        Debug.LogFormat("[RACE] stage:{0} result:{1}", stageId, stageResult);
        // Set before the event is raised, so StageCompletedEvent listeners can read it.
        lastRaceResult = stageResult;
        
        if (stageResult == StageResultType.Left)
        {
            m_stageSaves.AddOneLeftTry(stageId);
        }
        else
        {
            IncreaseNumberOfRacesFinished();

            if (stageResult == StageResultType.Win)
            {
                // The returned value is this stage's total of successful tries, and a total of 1
                // tells AddOneSuccessfulStage that this is the stage's first success.
                int totalNumberOfSuccessfulStageTries = m_stageSaves.AddOneSuccessfullTry(stageId);
                m_saves.AddOneSuccessfulStage(totalNumberOfSuccessfulStageTries == 1);
            }
            
            if (stageResult == StageResultType.Lose)
            {
                m_stageSaves.AddOneFailedTry(stageId);
            }
        }

        // Raised for every result, Left included.
        GlobalEventSystem<StageCompletedEvent>.Raise(new StageCompletedEvent()
        {
            stageId = stageId,
            result = stageResult
        });
    }

    #endregion

}
