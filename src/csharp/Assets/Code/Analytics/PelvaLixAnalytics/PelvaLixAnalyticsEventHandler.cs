/*
 * Turns game, shop, race, tutorial, ad, fuel, VIP and purchase events into
 * PelvaLixAnalytics.LogEvent calls, each made of a category, an event id and a string-to-string
 * parameter map. Awake injects the services, then subscribes to state changes, GlobalEventSystem
 * events and service events, and OnDestroy removes the same handlers. Public Send and On methods
 * are called directly by other code. Each handler builds its parameters from Statistics,
 * RaceContextData and the injected services, mostly as tier strings. Every parameter map is one
 * static dictionary, cleared by each builder, so each map has to be filled and logged before the
 * next one is built.
 */
using PelvaLix.Details;
using Utils;
using Utils.CustomEvents;
using System.Collections.Generic;
using PelvaLix.InputControl.Enums;
using DB.Meta;
using SocialProtocol;
using GlobalEventSystem;
using DI;
using DB;
using Ads;
using Utils;
using DB.Enums;
using DB.Meta;
using PelvaLix.InputControl.Enums;
using UnityEngine;

/// <summary>
/// Unity component that only reports to analytics and changes no game state, apart from marking the
/// VIP account flag in Statistics.
/// </summary>
public class PelvaLixAnalyticsEventHandler : MonoBehaviour
{
    #region DI

    /// <summary>
    /// The [Dependency] fields stay unset until MakeDependenciesInjected runs in Awake, so nothing
    /// may read them before that call. This one supplies the installed and maximum upgrade levels
    /// for the per-car upgrade report.
    /// </summary>
    [Dependency]
    UpgradeService m_carUpgradeService;

    /// <summary>
    /// Source of the rewarded ad click and result events, subscribed in Awake and removed in
    /// OnDestroy.
    /// </summary>
    [Dependency]
    AdsManager m_adsManager;

    /// <summary>
    /// Raises GettingFuelBonusesEvent, which becomes the Fuel events below.
    /// </summary>
    [Dependency]
    FuelService m_fuelService;

    [Dependency]
    Inventory m_inventory;

    /// <summary>
    /// Used only to look up the PlayerCarMetaMivatro of a special offer item by its carId.
    /// </summary>
    [Dependency]
    BaseModel m_model;

    /// <summary>
    /// Raises the VIP purchase and VIP bonus events handled below.
    /// </summary>
    [Dependency]
    VIPService m_vipService;
    
    #endregion

    /// <summary>
    /// The single backing map for every parameter set in this class. Each builder clears and
    /// returns this same instance, so calling a second builder wipes the first set. That is why
    /// each method logs one set before it asks for the next.
    /// </summary>
    private static readonly Dictionary<string, string> m_sharedDictionary = new Dictionary<string, string>();

    /// <summary>
    /// Purchase_State values written by LogSpecialPurchaseEvent for a requested and for a completed
    /// special offer purchase.
    /// </summary>
    private const string PURCHASE_STATE_REQUEST = "Request";
    private const string PURCHASE_STATE_SUCCESS = "Success";

    #region Private methods

    /// <summary>
    /// Returns the shared map after clearing it, so no key from an earlier event leaks into the
    /// next one. Every other builder starts here.
    /// </summary>
    private static Dictionary<string, string> GetEmptyParameters()
    {
        m_sharedDictionary.Clear();
        return m_sharedDictionary;
    }

    /// <summary>
    /// Common progress context: player level, completed stages, unlocked cars, days since first
    /// launch and races played, all as tier strings. Chapter is added only while a current stage
    /// exists, and Stage_Name only if getStageName is also true. With no current stage the map
    /// holds just the five tier keys.
    /// </summary>
    private Dictionary<string, string> GetBasicProgressParameters(bool getStageName)
    {
        var result = GetEmptyParameters();
        result["User_Level"] = Statistics.currentPlayerLevelAsTier;
        result["Total_Stages_Completed"] = Statistics.totalCompletedStagesAsTier;
        result["Cars_Unlocked"] = Statistics.numberOfUnlockedCarsAsTier;
        result["Days_Since_First_Launch"] = Statistics.daysSinceFirstLaunchAsTier;
        result["Total_Races_Played"] = Statistics.totalRacesPlayedAsTier;
        if (Statistics.currentStage != null)
        {
            result["Chapter"] = Statistics.currentStage.raceChainId.ToString();
            if (getStageName)
                result["Stage_Name"] = Statistics.currentStageName;
        }
        return result;
    }

    /// <summary>
    /// One-key parameter set, used by the tutorial events, for example ("ID", tutorial name) or
    /// ("When", e.when).
    /// </summary>
    private static Dictionary<string, string> GetParameters(string id, string value)
    {
        Dictionary<string, string> parameters = GetEmptyParameters();
        parameters[id] = value;
        return parameters;
    }
    #endregion

    #region Unity methods

    /// <summary>
    /// Subscribes every handler of this component in one place.
    /// </summary>
    private void Awake()
    {
        // Must run first: the subscriptions to m_adsManager, m_fuelService and m_vipService below
        // read injected fields.
        this.MakeDependenciesInjected();
        States.onEnterToNewState += OnEnterToNewState;
        GlobalEventSystem<PurchaseRequestedEvent>.EventHappened += OnPurchaseRequested;
        GlobalEventSystem<PurchaseSuccessfulEvent>.EventHappened += OnPurchaseSuccessful;
        GlobalEventSystem<PurchaseFailedEvent>.EventHappened += OnPurchaseFailed;
        GlobalEventSystem<CarPurchasedChangeEvent>.EventHappened += OnCarPurchasedChange;
        GlobalEventSystem<UpgradeInstalledEvent>.EventHappened += OnCarUpgradeInstalled;
        GlobalEventSystem<CustomizationCarColorChangedEvent>.EventHappened += OnCarColorChanged;
        GlobalEventSystem<TutorialStartEvent>.EventHappened += OnTutorialStart;
        GlobalEventSystem<TutorialFinishEvent>.EventHappened += OnTutorialFinish;
        GlobalEventSystem<SkipTutorialsEvent>.EventHappened += OnSkipTutorials;
        GlobalEventSystem<IntroStageResultEvent>.EventHappened += OnInputStageResult;
        GlobalEventSystem<ShopEnteredEvent>.EventHappened += OnShopEntered;
        m_adsManager.ShowRewardedAdEvent += OnShowRewardedAd;
        m_adsManager.RewardedAdResultEvent += OnRewardedAdResult;
        m_fuelService.GettingFuelBonusesEvent += OnGettingFuelBonuses;
        m_vipService.VIPBoughtEvent += OnVIPBought;
        m_vipService.VIPBonusEvent += OnVIPBonus;

        // Hands SendConnectedConfigServer to the protocol object as a callback instead of calling
        // it here, so the server name is read when that object invokes it.
        Protocol.GetProtocol().DelayIfNotInitialized(SendConnectedConfigServer);
    }

    /// <summary>
    /// Launch is logged before the build info, so the two Game events reach LogEvent in that order
    /// at startup.
    /// </summary>
    private void Start()
    {
        PelvaLixAnalytics.LogEvent("Game", "Launch");
        SendGameInfoData();
    }

    /// <summary>
    /// Mirrors Awake one to one. States and the GlobalEventSystem events are static, so without
    /// these removals they would keep invoking handlers on a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        States.onEnterToNewState -= OnEnterToNewState;
        GlobalEventSystem<PurchaseRequestedEvent>.EventHappened -= OnPurchaseRequested;
        GlobalEventSystem<PurchaseSuccessfulEvent>.EventHappened -= OnPurchaseSuccessful;
        GlobalEventSystem<PurchaseFailedEvent>.EventHappened -= OnPurchaseFailed;
        GlobalEventSystem<CarPurchasedChangeEvent>.EventHappened -= OnCarPurchasedChange;
        GlobalEventSystem<UpgradeInstalledEvent>.EventHappened -= OnCarUpgradeInstalled;
        GlobalEventSystem<CustomizationCarColorChangedEvent>.EventHappened -= OnCarColorChanged;
        GlobalEventSystem<TutorialStartEvent>.EventHappened -= OnTutorialStart;
        GlobalEventSystem<TutorialFinishEvent>.EventHappened -= OnTutorialFinish;
        GlobalEventSystem<SkipTutorialsEvent>.EventHappened -= OnSkipTutorials;
        GlobalEventSystem<IntroStageResultEvent>.EventHappened -= OnInputStageResult;
        GlobalEventSystem<ShopEnteredEvent>.EventHappened -= OnShopEntered;
        m_adsManager.ShowRewardedAdEvent -= OnShowRewardedAd;
        m_adsManager.RewardedAdResultEvent -= OnRewardedAdResult;
        m_fuelService.GettingFuelBonusesEvent -= OnGettingFuelBonuses;
        m_vipService.VIPBoughtEvent -= OnVIPBought;
        m_vipService.VIPBonusEvent -= OnVIPBonus;
    }

    /// <summary>
    /// Maps the four race states to their stage events and ignores every other state. It is
    /// virtual, so a subclass can change which states are reported.
    /// </summary>
    protected virtual void OnEnterToNewState(BaseState state)
    {
        if (state is RacePlayState)
        {
            OnRaceStarted();
        }
        else if (state is RaceEndState)
        {
            OnRaceEnded();
        }
        else if (state is RaceRestartState)
        {
            OnRaceRestarted();
        }
        else if (state is RaceReloadState)
        {
            OnRaceRetried();
        }
    }

    /// <summary>
    /// The event id carries the stage type, for example "Compensator_" followed by the StageType
    /// name. The coefficient is sent through its quantized string rather than as a raw value.
    /// </summary>
    public void SendDifficultyCompensatorWinState(StageType stageType, DifficultyCompensatorCoeffState coeff)
    {
        string eventId = "Compensator_" + stageType;
        var parameters = GetEmptyParameters();
        parameters["Compensator_Factor"] = coeff.ToQuantizedValueString();
        parameters["Car_Name"] = Statistics.currentCarName;
        if (Statistics.currentStage != null)
        {
            parameters["Chapter"] = Statistics.currentStage.raceChainId.ToString();
            parameters["Stage_Name"] = Statistics.currentStageName;
        }
        PelvaLixAnalytics.LogEvent("Compensator", eventId, parameters);
    }

    /// <summary>
    /// Sends device model, name and GPU from Unity's SystemInfo, together with the detected and
    /// current quality levels, the GFLOPS string and the auto-detection flag, all under
    /// Device/Quality_Settings.
    /// </summary>
    public void SendQualitySettings(QualityInfo qualityInfo)
    {
        var parameters = GetEmptyParameters();
        parameters["Device_Model"] = SystemInfo.deviceModel;
        parameters["Device_Name"] = SystemInfo.deviceName;
        parameters["Device_GPU"] = SystemInfo.graphicsDeviceName;
        parameters["Device_Quality_Detected_Level"] = qualityInfo.detectedLevel.ToString();
        parameters["Device_Quality_Current_Level"] = qualityInfo.currentLevel.ToString();
        parameters["Device_Quality_Gflops"] = qualityInfo.GetGflopsAsString();
        parameters["Device_Quality_Auto_Detecting"] = qualityInfo.autoDetection.ToString();
        PelvaLixAnalytics.LogEvent("Device", "Quality_Settings", parameters);
    }

    #region Inventory
    /// <summary>
    /// Same parameters as an inventory add, logged under a different event id.
    /// </summary>
    public void SendGachaContainerUsed(string stringId, int count)
    {
        Dictionary<string, string> parameters = GetInventoryParameters(stringId, count);
        PelvaLixAnalytics.LogEvent("Gacha", "Container_used", parameters);
    }

    /// <summary>
    /// Public, so other code can resend the build info that Start already logs once.
    /// </summary>
    public void SendGameInfoData()
    {
        Dictionary<string, string> parameters = GetGameInfoParameters();
        PelvaLixAnalytics.LogEvent("Game", "GameBuildInfo", parameters);
    }

    public void SendGachaInventoryAdd(string stringId, int count)
    {
        Dictionary<string, string> parameters = GetInventoryParameters(stringId, count);
        PelvaLixAnalytics.LogEvent("Gacha", "Inventory_got", parameters);
    }

    /// <summary>
    /// Inventory spend adds the current car name to the shared inventory parameters, and the add
    /// event does not.
    /// </summary>
    public void SendGachaInventoryRemove(string stringId, int count)
    {
        Dictionary<string, string> parameters = GetInventoryParameters(stringId, count);
        parameters["Car_Name"] = Statistics.currentCarName;
        PelvaLixAnalytics.LogEvent("Gacha", "Inventory_spent", parameters);
    }

    /// <summary>
    /// ID and Count identify the item and amount, and Count is written as a plain number rather
    /// than a tier. Chapter and Stage_Name appear only while a current stage exists.
    /// </summary>
    private Dictionary<string, string> GetInventoryParameters(string stringId, int count)
    {
        var result = GetEmptyParameters();
        result["ID"] = stringId;
        result["Count"] = count.ToString();
        result["User_Level"] = Statistics.currentPlayerLevelAsTier;
        if (Statistics.currentStage != null)
        {
            result["Chapter"] = Statistics.currentStage.raceChainId.ToString();
            result["Stage_Name"] = Statistics.currentStageName;
        }

        return result;
    }
    #endregion

    /// <summary>
    /// The ad manager's result enum is written by name under Result, so the click event and the
    /// result event below share the rewarded ad context.
    /// </summary>
    private void OnShowRewardedAd(CustomAdsResult result)
    {
        var parameters = GetRewardedAdParameters();
        parameters["Result"] = result.ToString();
        PelvaLixAnalytics.LogEvent("Ads", "Rewarded_Ad_Click", parameters);
    }

    private void OnRewardedAdResult(CustomShowAdResult result)
    {
        var parameters = GetRewardedAdParameters();
        parameters["Result"] = result.ToString();
        PelvaLixAnalytics.LogEvent("Ads", "Rewarded_Ad_Result", parameters);
    }

    /// <summary>
    /// Rewarded ad context: races played, current car, days since first launch, plus chapter and
    /// stage name when a current stage exists.
    /// </summary>
    private Dictionary<string, string> GetRewardedAdParameters()
    {
        var parameters = GetEmptyParameters();
        parameters["Total_Races_Played"] = Statistics.totalRacesPlayedAsTier;
        parameters["Car_Name"] = Statistics.currentCarName;
        parameters["Days_Since_First_Launch"] = Statistics.daysSinceFirstLaunchAsTier;
        if (Statistics.currentStage != null)
        {
            parameters["Chapter"] = Statistics.currentStage.raceChainId.ToString();
            parameters["Stage_Name"] = Statistics.currentStageName;
        }
        return parameters;
    }

    /// <summary>
    /// The id starts as Shop_Enter and is replaced by the group the reason belongs to: buying a car
    /// or upgrade gives Soft, skipping a delivery gives Hard, and fuel gives Fuel. A reason outside
    /// these groups keeps the plain Shop_Enter id.
    /// </summary>
    private void OnShopEntered(ShopEnteredEvent e)
    {
        var eventId = "Shop_Enter";
        if (e.reason == UIShopContext.ShopEnteredReasonType.CarBuying ||
            e.reason == UIShopContext.ShopEnteredReasonType.UpgradeBuying)
            eventId = "Shop_Enter_Soft";
        if (e.reason == UIShopContext.ShopEnteredReasonType.CarSkipDelivery ||
            e.reason == UIShopContext.ShopEnteredReasonType.UpgradeSkipDelivery)
            eventId = "Shop_Enter_Hard";
        if (e.reason == UIShopContext.ShopEnteredReasonType.FuelBuying)
            eventId = "Shop_Enter_Fuel";

        var parameters = GetEmptyParameters();
        parameters["User_Level"] = Statistics.currentPlayerLevelAsTier;
        parameters["Total_Stages_Completed"] = Statistics.totalCompletedStagesAsTier;
        parameters["Cars_Unlocked"] = Statistics.numberOfUnlockedCarsAsTier;
        if (Statistics.currentStage != null)
        {
            parameters["Chapter"] = Statistics.currentStage.raceChainId.ToString();
        }

        PelvaLixAnalytics.LogEvent("Shop", eventId, parameters);
    }

    /// <summary>
    /// Builds a bonus label from the delivery reason and logs it only when the label ends up
    /// non-empty. For example, ChaptersComplete with price 5 gives "ChaptersComplete_5". An invalid
    /// VIP level, a reason outside the listed cases, or a special-race win reason with
    /// RaceType.None logs nothing.
    /// </summary>
    private void OnVIPBonus(VIPLevelsMetaMivatro vip, VIPDeliveryMetaMivatro delivery, RaceType raceType)
    {
        if(!vip.IsValid()) return;
        
        var reasonType = string.Empty;
        switch (delivery.reason)
        {
            case VIPReasonForAdding.ChaptersComplete:
                reasonType = $"{delivery.reason}_{delivery.price}";
                break;
            case VIPReasonForAdding.WinsSpecRacesNoBoosters:
            case VIPReasonForAdding.WinsSpecRacesFirstAttempt:
                // Win-based reasons need a real race type for the label. Without one, reasonType
                // stays empty and the event is dropped below.
                if(raceType != RaceType.None)
                    reasonType = $"{delivery.reason}_{raceType}_{delivery.price}";
                break;
            case VIPReasonForAdding.FirstRealBuy:
                reasonType = delivery.reason.ToString();
                break;
        }

        if (!string.IsNullOrEmpty(reasonType))
        {
            var parameters = GetEmptyParameters();
            parameters["Bonus_Type"] = reasonType;
            PelvaLixAnalytics.LogEvent("VIP", "VIP_Bonus", parameters);
        }
    }

    /// <summary>
    /// An invalid VIP level returns before anything is changed. Otherwise the account is first
    /// flagged in Statistics as having had VIP, and then the event is logged.
    /// </summary>
    private void OnVIPBought(VIPLevelsMetaMivatro vip, VIPDeliveryMetaMivatro delivery, VIPService.VIPBoughtType boughtType)
    {
        if(!vip.IsValid()) return;
        Statistics.SetHadVIPAccount();
        
        // Gold and silver are tested in that order, and any other valid level is reported as
        // VIP_Bronze.
        var eventId = vip.IsGold() ? "VIP_Gold" : (vip.IsSilver() ? "VIP_Silver" : "VIP_Bronze");
        var noDaysToString = "Infinity";
        // A duration of 7 gives "7_Days". Zero or a negative duration keeps "Infinity".
        if (delivery.durationDays > 0)
            noDaysToString = $"{delivery.durationDays}_Days";
        
        var parameters = GetBasicProgressParameters(false);
        parameters["Activation_Time"] = noDaysToString;
        parameters["Bought_Type"] = boughtType.ToString();
        
        PelvaLixAnalytics.LogEvent("VIP", eventId, parameters);
    }

    /// <summary>
    /// Ads maps to Fuel_video, Gold to Fuel_purchase and None to Fuel_max. Any other cost type
    /// leaves the id empty and returns without logging.
    /// </summary>
    private void OnGettingFuelBonuses(FuelBonusType fuelBonusType, CostType costType)
    {
        var eventId = string.Empty;
        if (costType == CostType.Ads)
            eventId = "Fuel_video";
        else if(costType == CostType.Gold)
            eventId = "Fuel_purchase";
        else if(costType == CostType.None)
            eventId = "Fuel_max";

        if(eventId.IsNullOrEmtpy()) return;
        
        var parameters = GetBasicProgressParameters(true);
        PelvaLixAnalytics.LogEvent("Fuel", eventId, parameters);
    }

    /// <summary>
    /// Only a change to purchased is reported. The same event with isPurchased false, for a car
    /// that becomes unowned, is ignored. Virtual, so a subclass can change the report.
    /// </summary>
    protected virtual void OnCarPurchasedChange(CarPurchasedChangeEvent e)
    {
        if (!e.isPurchased) return;

        var parameters = GetEmptyParameters();
        parameters["ID"] = e.id.ToString();
        parameters["Car_Name"] = Statistics.GetCarNameByID(e.id);
        // Coins_Before and the other counters are read when the handler runs, so they reflect
        // Statistics at that moment.
        parameters["Coins_Before"] = Statistics.coinsAsTier;
        parameters["Cars_Unlocked"] = Statistics.numberOfUnlockedCarsAsTier;
        parameters["Total_Races_Played"] = Statistics.totalRacesPlayedAsTier;
        parameters["Total_Races_Won"] = Statistics.totalRacesWonAsTier;
        parameters["Launches_To_First_Unlock_Car"] = Statistics.launchesToFirstCarUnlockAsTier;
        parameters["Days_Since_First_Launch"] = Statistics.daysSinceFirstLaunchAsTier;
        if (Statistics.currentStage != null)
        {
            parameters["Chapter"] = Statistics.currentStage.raceChainId.ToString();
            parameters["Stage_Name"] = Statistics.currentStageName;
        }

        PelvaLixAnalytics.LogEvent("Unlocks", "Unlock_Car", parameters);
    }

    /// <summary>
    /// The color is reported as the item ID through the shared customization parameters.
    /// </summary>
    protected virtual void OnCarColorChanged(CustomizationCarColorChangedEvent e)
    {
        PelvaLixAnalytics.LogEvent("Unlocks", "Unlock_Customization_Item_Color",
                               GetCustomizationParameters(e.carId, e.color));
    }

    /// <summary>
    /// Wide economy and progress snapshot for customization unlocks. The stage name, type and mode
    /// are added only while a current stage exists.
    /// </summary>
    private Dictionary<string, string> GetCustomizationParameters(int carId, string itemId)
    {
        var parameters = GetEmptyParameters();
        parameters["ID"] = itemId;
        parameters["Car_Name"] = Statistics.GetCarNameByID(carId);
        parameters["Cars_Unlocked"] = Statistics.numberOfUnlockedCarsAsTier;
        parameters["Coins_Before"] = Statistics.coinsAsTier;
        parameters["Golds_Before"] = Statistics.goldsAsTier;
        parameters["Total_Races_Played"] = Statistics.totalRacesPlayedAsTier;
        parameters["Total_Races_Won"] = Statistics.totalRacesWonAsTier;
        parameters["Purchases_Successful"] = Statistics.numberOfPurchasesSuccessfulAsTier;
        parameters["Days_Since_First_Launch"] = Statistics.daysSinceFirstLaunchAsTier;
        parameters["Launches_To_First_Unlock_Customization"] = Statistics.launchesToFirstCustomizationAsTier;
        if (Statistics.currentStage != null)
        {
            parameters["Stage_Name"] = Statistics.currentStageName;
            parameters["Stage_Type"] = Statistics.currentStageTypeAsString;
            parameters["Stage_Mode"] = Statistics.currentStageMode;
        }
        return parameters;
    }

    /// <summary>
    /// One installation produces three events in this order: the car's part levels, the car and
    /// stage context, then totals over all cars. Each builder clears the shared map, so every event
    /// is logged before the next one is built.
    /// </summary>
    private void OnCarUpgradeInstalled(UpgradeInstalledEvent e)
    {
        PelvaLixAnalytics.LogEvent("Unlocks", "Car_Upgrade", GetCarUpgradeInstalledParameters(e.carId));
        PelvaLixAnalytics.LogEvent("Unlocks", "Car_Upgrade_Add", GetCarUpgradeInstalledAdditionalParameters(e.carId));
        LogTotalUpgradesLevels();
    }

    /// <summary>
    /// Reads the server name at the moment of the call, which is why Awake registers it as a
    /// callback and does not call it immediately.
    /// </summary>
    public void SendConnectedConfigServer()
    {
        var configServerName = Protocol.GetProtocol().GetConnectedServerName();
        Dictionary<string, string> parameters = GetEmptyParameters();
        parameters["ServerName"] = configServerName;
        PelvaLixAnalytics.LogEvent("Game", "ConfigServer", parameters);
    }

    /// <summary>
    /// Sends two events for one part purchase. Buy_Parts holds each of the nine parts' totals as
    /// Statistics reports them with the part being bought, at upgradeLevel, taken into account.
    /// Buy_Parts_Add holds the car and stage context plus Detail_Buy, for example "Turbo_3" for the
    /// Turbo part at level 3.
    /// </summary>
    public void SendDetailBuying(int carId, int upgradeLevel, UpgradeName upgrade, int goldsBefore)
    {
        var parameters = GetEmptyParameters();
        parameters["Turbo_Level"] = Statistics.GetTotalUpgradeInstalledPlusWillBeInstalledAsString(
            UpgradeName.Turbo, upgrade, upgradeLevel);
        parameters["ECU_Level"] = Statistics.GetTotalUpgradeInstalledPlusWillBeInstalledAsString(
            UpgradeName.Ecu, upgrade, upgradeLevel);
        parameters["Piston_Level"] = Statistics.GetTotalUpgradeInstalledPlusWillBeInstalledAsString(
            UpgradeName.PistonBlock, upgrade, upgradeLevel);
        parameters["Exhaust_Level"] = Statistics.GetTotalUpgradeInstalledPlusWillBeInstalledAsString(
            UpgradeName.Exhaust, upgrade, upgradeLevel);
        parameters["Crankshaft_Level"] = Statistics.GetTotalUpgradeInstalledPlusWillBeInstalledAsString(
            UpgradeName.Crankshaft, upgrade, upgradeLevel);
        parameters["Differential_Level"] = Statistics.GetTotalUpgradeInstalledPlusWillBeInstalledAsString(
            UpgradeName.Differential, upgrade, upgradeLevel);
        parameters["Dampers_Level"] = Statistics.GetTotalUpgradeInstalledPlusWillBeInstalledAsString(
            UpgradeName.Dampers, upgrade, upgradeLevel);
        parameters["Gearbox_Level"] = Statistics.GetTotalUpgradeInstalledPlusWillBeInstalledAsString(
            UpgradeName.Gearbox, upgrade, upgradeLevel);
        parameters["Antiroll_Level"] = Statistics.GetTotalUpgradeInstalledPlusWillBeInstalledAsString(
            UpgradeName.AntiRoll, upgrade, upgradeLevel);
        PelvaLixAnalytics.LogEvent("Unlocks", "Buy_Parts", parameters);
        
        // Reassigning the variable to a fresh builder result clears the first set, which has
        // already been logged above.
        parameters = GetEmptyParameters();
        parameters["Car_Name"] = Statistics.GetCarNameByID(carId);
        parameters["Total_Races_Played"] = Statistics.totalRacesPlayedAsTier;
        if (Statistics.currentStage != null)
        {
            parameters["Chapter"] = Statistics.currentStage.raceChainId.ToString();
            parameters["Stage_Name"] = Statistics.currentStageName;    
        }
        parameters["User_Level"] = Statistics.currentPlayerLevelAsTier;
        parameters["Golds_Before"] = Statistics.goldsAsTier;
        parameters["Detail_Buy"] = string.Format("{0}_{1}", upgrade.ToString(), upgradeLevel);
        PelvaLixAnalytics.LogEvent("Unlocks", "Buy_Parts_Add", parameters);
    }

    /// <summary>
    /// Per-part "installed/max" strings for one car, with the same nine part keys as the totals
    /// event.
    /// </summary>
    private Dictionary<string, string> GetCarUpgradeInstalledParameters(int carId)
    {
        var parameters = GetEmptyParameters();
        parameters["Car_Name"] = Statistics.GetCarNameByID(carId);
        parameters["Turbo_Level"] = GetInstalledUpgradesCount(carId, UpgradeName.Turbo);
        parameters["ECU_Level"] = GetInstalledUpgradesCount(carId, UpgradeName.Ecu);
        parameters["Piston_Level"] = GetInstalledUpgradesCount(carId, UpgradeName.PistonBlock);
        parameters["Exhaust_Level"] = GetInstalledUpgradesCount(carId, UpgradeName.Exhaust);
        parameters["Crankshaft_Level"] = GetInstalledUpgradesCount(carId, UpgradeName.Crankshaft);
        parameters["Differential_Level"] = GetInstalledUpgradesCount(carId, UpgradeName.Differential);
        parameters["Dampers_Level"] = GetInstalledUpgradesCount(carId, UpgradeName.Dampers);
        parameters["Gearbox_Level"] = GetInstalledUpgradesCount(carId, UpgradeName.Gearbox);
        parameters["Antiroll_Level"] = GetInstalledUpgradesCount(carId, UpgradeName.AntiRoll);
        return parameters;
    }

    /// <summary>
    /// Context for Car_Upgrade_Add. The stage name, type and mode are present only while a current
    /// stage exists.
    /// </summary>
    private Dictionary<string, string> GetCarUpgradeInstalledAdditionalParameters(int carId)
    {
        var parameters = GetEmptyParameters();
        parameters["Car_Name"] = Statistics.GetCarNameByID(carId);
        parameters["Total_Races_Played"] = Statistics.totalRacesPlayedAsTier;
        parameters["Launches_To_First_Unlock_Upgrade"] = Statistics.launchesToFirstUpgradeAsTier;
        if (Statistics.currentStage != null)
        {
            parameters["Stage_Name"] = Statistics.currentStageName;
            parameters["Stage_Type"] = Statistics.currentStageTypeAsString;
            parameters["Stage_Mode"] = Statistics.currentStageMode;
        }
        return parameters;
    }

    /// <summary>
    /// Formats the two levels from the upgrade service as "installed/max", for example "3/5" for
    /// level 3 of 5.
    /// </summary>
    private string GetInstalledUpgradesCount(int carId, UpgradeName upgradeName)
    {
        return string.Format("{0}/{1}", m_carUpgradeService.GetInstalledUpgradeLevel(carId, upgradeName),
                             m_carUpgradeService.GetMaxUpgradeLevel(carId, upgradeName));
    }

    /// <summary>
    /// Logs two events in sequence: totals for the nine parts across the game, then a smaller
    /// context set. Chapter and Stage_Name are added only when a current stage exists.
    /// </summary>
    private void LogTotalUpgradesLevels()
    {
        var totalUpgradesLevels = GetEmptyParameters();
        totalUpgradesLevels["Turbo_Level"] = Statistics.GetTotalUpgradeInstalledAsString(UpgradeName.Turbo);
        totalUpgradesLevels["ECU_Level"] = Statistics.GetTotalUpgradeInstalledAsString(UpgradeName.Ecu);
        totalUpgradesLevels["Piston_Level"] = Statistics.GetTotalUpgradeInstalledAsString(UpgradeName.PistonBlock);
        totalUpgradesLevels["Exhaust_Level"] = Statistics.GetTotalUpgradeInstalledAsString(UpgradeName.Exhaust);
        totalUpgradesLevels["Crankshaft_Level"] = Statistics.GetTotalUpgradeInstalledAsString(UpgradeName.Crankshaft);
        totalUpgradesLevels["Differential_Level"] =
            Statistics.GetTotalUpgradeInstalledAsString(UpgradeName.Differential);
        totalUpgradesLevels["Dampers_Level"] = Statistics.GetTotalUpgradeInstalledAsString(UpgradeName.Dampers);
        totalUpgradesLevels["Gearbox_Level"] = Statistics.GetTotalUpgradeInstalledAsString(UpgradeName.Gearbox);
        totalUpgradesLevels["Antiroll_Level"] = Statistics.GetTotalUpgradeInstalledAsString(UpgradeName.AntiRoll);
        totalUpgradesLevels["Total_Races_Played"] = Statistics.totalRacesPlayedAsTier;
        PelvaLixAnalytics.LogEvent("Unlocks", "Total_Upgrade", totalUpgradesLevels);

        var parameters = GetEmptyParameters();
        parameters["Car_Name"] = Statistics.currentCarName;
        parameters["Total_Races_Played"] = Statistics.totalRacesPlayedAsTier;
        if (Statistics.currentStage != null)
        {
            parameters["Chapter"] = Statistics.currentStage.raceChainId.ToString();
        }
        if (Statistics.currentStage != null)
        {
            parameters["Stage_Name"] = Statistics.currentStageName;
        }
        PelvaLixAnalytics.LogEvent("Unlocks", "Total_Upgrade_Add", parameters);
    }

    /// <summary>
    /// The tutorial name goes out as the single ID parameter.
    /// </summary>
    private void OnTutorialStart(TutorialStartEvent e)
    {
        PelvaLixAnalytics.LogEvent("Tutorial", "Tutorial_Start", GetParameters("ID", e.name));
    }

    private void OnTutorialFinish(TutorialFinishEvent e)
    {
        PelvaLixAnalytics.LogEvent("Tutorial", "Tutorial_Finish", GetParameters("ID", e.name));
    }

    /// <summary>
    /// The moment of skipping is sent by the enum name of e.when.
    /// </summary>
    private void OnSkipTutorials(SkipTutorialsEvent e)
    {
        PelvaLixAnalytics.LogEvent("Tutorial", "Skip_Tutorials", GetParameters("When", e.when.ToString()));
    }

    /// <summary>
    /// Subscribed to IntroStageResultEvent, and the result is written by name under Result.
    /// </summary>
    private void OnInputStageResult(IntroStageResultEvent e)
    {
        PelvaLixAnalytics.LogEvent("Tutorial", "Tutorial_Intro_Stage", GetParameters("Result", e.result.ToString()));
    }

    /// <summary>
    /// DeviceTilt maps to the tilt id, and every other steering type is reported as arrows. The
    /// computed id is sent as a parameter value under a fixed event id.
    /// </summary>
    public void OnSteeringTypeSelected(SteeringType steeringType)
    {
        string eventId = steeringType == SteeringType.DeviceTilt ? "Tutorial_Input_Steer_Tilt" : "Tutorial_Input_Steer_Arrows";
        PelvaLixAnalytics.LogEvent("Tutorial", "Tutorial_Steer_Type", GetParameters("ID", eventId));
    }

    /// <summary>
    /// Auto maps to the auto id, and any other acceleration type is reported as pedals.
    /// </summary>
    public void OnInputSchemeSelected(AccelerationType accelerationType)
    {
        string eventId = accelerationType == AccelerationType.Auto
            ? "Tutorial_Input_Scheme_Auto"
            : "Tutorial_Input_Scheme_Pedals";
        PelvaLixAnalytics.LogEvent("Tutorial", "Tutorial_Input_Scheme", GetParameters("ID", eventId));
    }

    /// <summary>
    /// Logs Stage_Start, Stage_Start_Add and Boosters_Start from separate builders, each consumed
    /// before the next one. Active boosters are joined with "{0}; ", and "None" is used when there
    /// are none.
    /// </summary>
    private void OnRaceStarted()
    {
        PelvaLixAnalytics.LogEvent("Stage", "Stage_Start", GetRaceCustomParameters());
        var parameters = GetRaceAdditionalCustomParameters();
        parameters["Stage_Boosters"] = Statistics.currentActiveBoosters.ToStringFormat("{0}; ", "None");
        PelvaLixAnalytics.LogEvent("Stage", "Stage_Start_Add", parameters);
        PelvaLixAnalytics.LogEvent("Stage", "Boosters_Start", GetRaceBoostersCustomParameters());
        // The unique start goes out only for non-special races whose stage shows exactly one try
        // in Statistics. The check on currentStage is required because GetStageChapterAndType
        // dereferences it.
        if (Statistics.currentStage != null && !RaceContextData.IsLastRaceSpecial())
        {
            int stageId = Statistics.currentStage.id;
            if (Statistics.GetNumberOfStageTries(stageId) == 1)
            {
                parameters = GetStageChapterAndType();
                PelvaLixAnalytics.LogEvent("Stage", "Stage_Unique_Start", parameters);
            }
        }
    }

    /// <summary>
    /// The result string is captured once and reused, because Stage_End, Boosters_End and the free
    /// race event all carry the same Result.
    /// </summary>
    private void OnRaceEnded()
    {
        var result = Statistics.lastRaceResult.ToString();
        var parameters = GetRaceCustomParameters();
        parameters["Result"] = result;
        PelvaLixAnalytics.LogEvent("Stage", "Stage_End", parameters);
        parameters = GetRaceAdditionalCustomParameters();
        parameters["Stage_Boosters"] = Statistics.currentActiveBoosters.ToStringFormat("{0}; ", "None");
        PelvaLixAnalytics.LogEvent("Stage", "Stage_End_Add", parameters);
        parameters = GetRaceBoostersCustomParameters();
        parameters["Result"] = result;
        PelvaLixAnalytics.LogEvent("Stage", "Boosters_End", parameters);
        // For a non-special race with a current stage, unique tracking depends on the result. A
        // win counts only when it is the stage's first successful try, and it then logs both
        // Attempts and Won. A non-win logs Attempts only while the stage has no successful try
        // yet.
        if (Statistics.currentStage != null && !RaceContextData.IsLastRaceSpecial())
        {
            parameters = GetStageChapterAndType();
            int stageId = Statistics.currentStage.id;
            if (Statistics.lastRaceResult == Statistics.StageResultType.Win)
            {
                if (Statistics.GetNumberOfStageSuccessfullTries(stageId) == 1)
                {
                    PelvaLixAnalytics.LogEvent("Stage", "Stage_Unique_Attempts", parameters);
                    PelvaLixAnalytics.LogEvent("Stage", "Stage_Unique_Won", parameters);
                }
            }
            else
            {
                if (Statistics.GetNumberOfStageSuccessfullTries(stageId) == 0)
                {
                    PelvaLixAnalytics.LogEvent("Stage", "Stage_Unique_Attempts", parameters);
                }
            }
        }

        // Free races get an extra FreeRace/Stage_End event with order and progress values, but
        // only when freeRaceInfo is present.
        if (RaceContextData.IsFreeRace())
        {
            var freeRaceInfo = RaceContextData.freeRaceInfo;
            if (freeRaceInfo != null)
            {
                parameters = GetEmptyParameters();
                parameters["Car_Name"] = Statistics.currentCarName;
                parameters["User_Level"] = Statistics.currentPlayerLevelAsTier;
                parameters["Result"] = result;
                parameters["Order"] = freeRaceInfo.order.ToString();
                parameters["Progress_Value"] = freeRaceInfo.progressValue.ToString();
                parameters["Progress_Max"] = freeRaceInfo.progressMax.ToString();
                parameters["Progress_Ratio"] = freeRaceInfo.progressRatio.ToString();
                parameters["New_Record"] = freeRaceInfo.isNewRecord.ToString();
                PelvaLixAnalytics.LogEvent("FreeRace", "Stage_End", parameters);
            }
        }
    }

    /// <summary>
    /// Static, so it can be called without this component, and it still uses the shared static map.
    /// The win flag is sent as a boolean string.
    /// </summary>
    public static void OnFreeRaceEnd(string raceId, int buyAttempts, bool isWin)
    {
        var parameters = GetEmptyParameters();
        parameters["RaceName"] = raceId;
        parameters["BuyTimesCount"] = buyAttempts.ToString();
        parameters["Car_Name"] = Statistics.currentCarName;
        parameters["User_Level"] = Statistics.currentPlayerLevelAsTier;
        parameters["Result"] = isWin.ToString();
        PelvaLixAnalytics.LogEvent("FreeRace", "FreeRaceEnd", parameters);
    }

    /// <summary>
    /// Time_Spent comes from the last race time tier. Restart and retry report the selected
    /// boosters, while start and end report the active ones.
    /// </summary>
    private void OnRaceRestarted()
    {
        var parameters = GetRaceCustomParameters();
        parameters["Time_Spent"] = Statistics.lastRaceTimeAsTier;
        PelvaLixAnalytics.LogEvent("Stage", "Stage_Restart", parameters);
        parameters = GetRaceAdditionalCustomParameters();
        parameters["Stage_Boosters"] = Statistics.currentSelectedBoosters.ToStringFormat("{0}; ", "None");
        PelvaLixAnalytics.LogEvent("Stage", "Stage_Restart_Add", parameters);
    }

    /// <summary>
    /// The previous result goes under Last_try_result, unlike Stage_End, which uses Result.
    /// </summary>
    private void OnRaceRetried()
    {
        var parameters = GetRaceCustomParameters();
        parameters["Last_try_result"] = Statistics.lastRaceResult.ToString();
        PelvaLixAnalytics.LogEvent("Stage", "Stage_Retry", parameters);
        parameters = GetRaceAdditionalCustomParameters();
        parameters["Stage_Boosters"] = Statistics.currentSelectedBoosters.ToStringFormat("{0}; ", "None");
        PelvaLixAnalytics.LogEvent("Stage", "Stage_Retry_Add", parameters);
    }

    /// <summary>
    /// Race context. Race Type and Campaign depend on RaceContextData.lastStage, not on
    /// Statistics.currentStage, and the Race Type key contains a space.
    /// </summary>
    private Dictionary<string, string> GetRaceCustomParameters()
    {
        var parameters = GetEmptyParameters();
        parameters["Total_Races_Played"] = Statistics.totalRacesPlayedAsTier;
        parameters["Total_Races_Finished"] = Statistics.totalRacesFinishedAsTier;
        parameters["Total_Races_Won"] = Statistics.totalRacesWonAsTier;
        parameters["Days_Since_First_Launch"] = Statistics.daysSinceFirstLaunchAsTier;
        parameters["Car_Name"] = Statistics.currentCarName;
        parameters["User_Level"] = Statistics.currentPlayerLevelAsTier;
        if (RaceContextData.lastStage != null)
        {
            parameters["Race Type"] = Statistics.currentRaceTypeAsString;
            parameters["Campaign"] = CampaignsIds.GetName(RaceContextData.lastCampaignId);
        }

        return parameters;
    }

    /// <summary>
    /// Booster_Type_Stage combines the stage name and the boosters, for example "stage: A; B; ". It
    /// is added only when RaceContextData.lastStage is set.
    /// </summary>
    private Dictionary<string, string> GetRaceBoostersCustomParameters()
    {
        var parameters = GetEmptyParameters();
        parameters["Booster_Type"] = Statistics.currentActiveBoosters.ToStringFormat("{0}; ", "None");
        parameters["User_Level"] = Statistics.currentPlayerLevelAsTier;
        parameters["Car_Name"] = Statistics.currentCarName;
        parameters["Cars_Unlocked"] = Statistics.numberOfUnlockedCarsAsTier;
        parameters["Total_Races_Played"] = Statistics.totalRacesPlayedAsTier;
        if (RaceContextData.lastStage != null)
        {
            parameters["Booster_Type_Stage"] = string.Format("{0}: {1}", Statistics.currentStageName,
                                                             Statistics.currentActiveBoosters.ToStringFormat("{0}; ",
                                                                 "None"));
            parameters["Stage_Name"] = Statistics.currentStageName;
            parameters["Stage_Type"] = Statistics.currentStageTypeAsString;
            parameters["Race Type"] = Statistics.currentRaceTypeAsString;
        }
        return parameters;
    }

    /// <summary>
    /// Precondition: Statistics.currentStage must be non-null, since raceChainId is read without a
    /// check. Both callers test it first.
    /// </summary>
    private Dictionary<string, string> GetStageChapterAndType()
    {
        var parameters = GetEmptyParameters();
        parameters["Stage_Name"] = Statistics.currentStageName;
        parameters["Chapter"] = Statistics.currentStage.raceChainId.ToString();
        parameters["Stage_Type"] = Statistics.currentRaceTypeAsString;
        parameters["Campaign"] = CampaignsIds.GetName(RaceContextData.lastCampaignId);
        return parameters;
    }

    /// <summary>
    /// The per-stage counters for starts, successes, fails and lefts are looked up by
    /// RaceContextData.lastStage.id and added only when that stage is set.
    /// </summary>
    private Dictionary<string, string> GetRaceAdditionalCustomParameters()
    {
        var parameters = GetEmptyParameters();
        parameters["Total_Stages_Completed"] = Statistics.totalCompletedStagesAsTier;
        if (RaceContextData.lastStage != null)
        {
            int stageId = RaceContextData.lastStage.id;
            parameters["Stage_Type"] = Statistics.currentStageTypeAsString;
            parameters["Stage_Name"] = Statistics.currentStageName;
            parameters["Stage_Mode"] = Statistics.currentStageMode;
            parameters["Campaign"] = CampaignsIds.GetName(RaceContextData.lastCampaignId);
            parameters["Number_Of_Stage_Start"] = Statistics.GetNumberOfStageTriesAsTier(stageId);
            parameters["Number_Of_Stage_Result_Success"] = Statistics.GetNumberOfStageSuccessfullTriesAsTier(stageId);
            parameters["Number_Of_Stage_Result_Fail"] = Statistics.GetNumberOfStageFailedTriesAsTier(stageId);
            parameters["Number_Of_Stage_Result_Left"] = Statistics.GetNumberOfStageLeftTriesAsTier(stageId);
        }

        return parameters;
    }

    /// <summary>
    /// Public entry points for special offer purchases. They share one event and differ only in
    /// Purchase_State.
    /// </summary>
    public void OnSpecialPurchaseRequested(StoreItemMetaMivatro storeItem)
    {
        LogSpecialPurchaseEvent(storeItem, PURCHASE_STATE_REQUEST);
    }

    public void OnSpecialPurchaseSuccessful(StoreItemMetaMivatro storeItem)
    {
        LogSpecialPurchaseEvent(storeItem, PURCHASE_STATE_SUCCESS);
    }

    /// <summary>
    /// Nothing is logged when the model has no car for storeItem.carId. The event id embeds the
    /// car's name. A purchase counts as a banner purchase when the last shop entry reason recorded
    /// in UIShopContext was the special offer banner.
    /// </summary>
    private void LogSpecialPurchaseEvent(StoreItemMetaMivatro storeItem, string purchaseSate)
    {
        PlayerCarMetaMivatro car = m_model.GetById<PlayerCarMetaMivatro>(storeItem.carId);
        if (car == null)
            return;
        bool isBannerPurchase = UIShopContext.lastReason == UIShopContext.ShopEnteredReasonType.SpecialOfferBanner;
        var parameters = GetEmptyParameters();
        parameters["Cars_Unlocked"] = Statistics.numberOfUnlockedCarsAsTier;
        parameters["User_Level"] = Statistics.currentPlayerLevelAsTier;
        parameters["Coins_Before"] = Statistics.coinsAsTier;
        parameters["Golds_Before"] = Statistics.goldsAsTier;
        parameters["Days_Since_First_Launch"] = Statistics.daysSinceFirstLaunchAsTier;
        parameters["Total_Races_Played"] = Statistics.totalRacesPlayedAsTier;
        parameters["Banner_Purcased"] = isBannerPurchase.ToString();
        parameters["Purchase_State"] = purchaseSate;
        var eventId = string.Format("Special_Offer_Item_Purchase_{0}", car.name);
        PelvaLixAnalytics.LogEvent("Purchases", eventId, parameters);
    }

    /// <summary>
    /// Reward items return false without logging. Every other item logs the event and its "_Add"
    /// companion in that order and returns true, and the success handler relies on that result.
    /// </summary>
    private bool LogPurchaseEvent(PurchaseInfo info, string eventId)
    {
        if (info.storeItem.IsRewardItem())
        {
            return false;
        }
        PelvaLixAnalytics.LogEvent("Purchases", eventId, GetPurchasesCustomParameters(info));
        PelvaLixAnalytics.LogEvent("Purchases", eventId + "_Add", GetPurchasesAdditionalCustomParameters(info));
        return true;
    }

    private void OnPurchaseRequested(PurchaseRequestedEvent e)
    {
        LogPurchaseEvent(e.info, "Purchase_Request");
    }

    /// <summary>
    /// Only a false result, meaning a reward item, falls through to the Cash_Free_Ad event, so each
    /// success is reported under exactly one of the two.
    /// </summary>
    private void OnPurchaseSuccessful(PurchaseSuccessfulEvent e)
    {
        if(LogPurchaseEvent(e.info, "Purchase_Success")) return;
        LogCashFreeAdEvent(e.info);
    }

    /// <summary>
    /// Static, and it uses only Statistics and the store item id. The chapter is included only
    /// while a current stage exists.
    /// </summary>
    private static void LogCashFreeAdEvent(PurchaseInfo info)
    {
        var parameters = GetEmptyParameters();
        parameters["ID"] = info.storeItem.storeItemId;
        parameters["Coins_Before"] = Statistics.coinsAsTier;
        parameters["Golds_Before"] = Statistics.goldsAsTier;
        parameters["Days_Since_First_Launch"] = Statistics.daysSinceFirstLaunchAsTier;
        parameters["Total_Races_Played"] = Statistics.totalRacesPlayedAsTier;
        parameters["User_Level"] = Statistics.currentPlayerLevelAsTier;
        parameters["Total_Stages_Completed"] = Statistics.totalCompletedStagesAsTier;
        parameters["Cars_Unlocked"] = Statistics.numberOfUnlockedCarsAsTier;
        if(Statistics.currentStage != null)
        {
            parameters["Chapter"] = Statistics.currentStage.raceChainId.ToString();
        }
        
        PelvaLixAnalytics.LogEvent("Ads", "Cash_Free_Ad", parameters);
    }

    private void OnPurchaseFailed(PurchaseFailedEvent e)
    {
        LogPurchaseEvent(e.info, "Purchase_Fail");
    }

    /// <summary>
    /// Both counters are read before the shared map is cleared and filled. The ratio is sent raw,
    /// for example 2 successes of 3 requests gives "2:3", while the two single counts go out as
    /// tiers through TierUtils.ConvertCommon.
    /// </summary>
    private Dictionary<string, string> GetPurchasesCustomParameters(PurchaseInfo info)
    {
        int numberOfRequests =
            Statistics.GetNumberOfPurchase(Statistics.NumberOfPurchasesType.Request, info.storeItem.storeItemId);
        int numberOfSuccesses =
            Statistics.GetNumberOfPurchase(Statistics.NumberOfPurchasesType.Success, info.storeItem.storeItemId);
        var parameters = GetEmptyParameters();
        parameters["ID"] = info.storeItem.storeItemId;
        parameters["Purchases_Requested"] = TierUtils.ConvertCommon(numberOfRequests);
        parameters["Purchases_Successful"] = TierUtils.ConvertCommon(numberOfSuccesses);
        parameters["Purchases_Successful_To_Requested"] = string.Format("{0}:{1}", numberOfSuccesses, numberOfRequests);
        parameters["Days_Since_First_Launch"] = Statistics.daysSinceFirstLaunchAsTier;
        parameters["Launches_To_First_Purchase"] = Statistics.launchesToFirstPurchaseAsTier;
        parameters["Total_Stages_Completed"] = Statistics.totalCompletedStagesAsTier;
        parameters["Cars_Unlocked"] = Statistics.numberOfUnlockedCarsAsTier;
        parameters["Car_Name"] = Statistics.currentCarName;
        return parameters;
    }

    /// <summary>
    /// Reason is included only when the purchase carries a shop entry reason other than None.
    /// </summary>
    private Dictionary<string, string> GetPurchasesAdditionalCustomParameters(PurchaseInfo info)
    {
        var parameters = GetEmptyParameters();
        parameters["ID"] = info.storeItem.storeItemId;
        parameters["Coins_Before"] = Statistics.coinsAsTier;
        parameters["Golds_Before"] = Statistics.goldsAsTier;
        parameters["Total_Races_Played"] = Statistics.totalRacesPlayedAsTier;
        parameters["User_Level"] = Statistics.currentPlayerLevelAsTier;
        if (Statistics.currentStage != null)
        {
            parameters["Chapter"] = Statistics.currentStage.raceChainId.ToString();
        }
        if (info.reason != UIShopContext.ShopEnteredReasonType.None)
        {
            parameters["Reason"] = info.reason.ToString();
        }
        return parameters;
    }
    #endregion

    /// <summary>
    /// Build and install info from Unity's Application properties (genuine check availability and
    /// result, installer name and install mode), together with the economy tiers recorded at
    /// launch.
    /// </summary>
    private Dictionary<string, string> GetGameInfoParameters()
    {
        var parameters = GetEmptyParameters();
        parameters["GenStateAvail"] = Application.genuineCheckAvailable.ToString();
        parameters["GenStateValue"] = Application.genuine.ToString();
        parameters["Installer"] = Application.installerName;
        parameters["InstallMode"] = Application.installMode.ToString();
        parameters["Coins_Before"] = Statistics.coinsAsTier;
        parameters["Golds_Before"] = Statistics.goldsAsTier;
        parameters["Purchases_Successful"] = Statistics.numberOfPurchasesSuccessfulAsTier;
        parameters["Cars_Unlocked"] = Statistics.numberOfUnlockedCarsAsTier;
        return parameters;
    }
}
