/*
 * Routes every shop purchase by its cost type (real money, gold, rewarded ad or free) and gives
 * the bought item to the player. Each path ends in OnBuySuccess or OnBuyFail. These either show a
 * modal dialog whose closing calls them again with showModalResult false, or run the caller's
 * callback and then raise the global purchase event and statistics. Granting goes through
 * OnBoughtItem into AddStoreItemToPlayer, which switches on the item type. The real-money path
 * hands the item to PurchaseService, whose callbacks feed the same success and fail handlers. A
 * rewarded-ad purchase keeps its state in a static field until the ad reports a result, so only
 * one ad purchase can be pending at a time.
 */
using UnityEngine;
using System;
using DB;
using DB.Meta;
using DI;
using Utils;
using Utils.CustomEvents;
using SaveData;
using Ads;
using UI;

public static class ShopManager
{
    /// <summary>
    /// Carries the arguments of a pending ad purchase across the ad playback, because OnAdResult
    /// receives only the ad result.
    /// </summary>
    private class BuyForAdsParams
    {
        public StoreItemMetaMivatro storeItem;
        public Action<StoreItemMetaMivatro> onSuccessCallback;
        public Action<StoreItemMetaMivatro> onFailCallback;
        public bool showModalResult;
    }

    /// <summary>
    /// Non-null exactly while an ad purchase waits for its result; BuyForAds refuses a new one
    /// while it is set, and OnAdResult clears it.
    /// </summary>
    private static BuyForAdsParams m_buyForAdsParams;

    #region buy common

    /// <summary>
    /// May return null; callers then skip their UI, and ShowModalDialog runs its end callback at
    /// once.
    /// </summary>
    private static ContextOwner GetContextOwner()
    {
        return GameNotifyManager.instance.CurrentContextOwner();
    }

    /// <summary>
    /// Public entry point. A cost type not handled by the switch only logs an error, so neither
    /// callback runs and no event is raised.
    /// </summary>
    public static void Buy(
        StoreItemMetaMivatro storeItem,
        Action<StoreItemMetaMivatro> successCallback = null,
        Action<StoreItemMetaMivatro> failCallback = null,
        bool showModalResult = true)
    {
        if (storeItem == null)
        {
            // A null item still goes through the fail flow; ShowModaFailMessage reads it with ?.
            // and SendBuyFailEvent skips the event for null.
            OnBuyFail(storeItem, showModalResult, failCallback);
            return;
        }

        switch (storeItem.costType)
        {
            case CostType.RealMoney:
                BuyForReal(storeItem, successCallback, failCallback, showModalResult);
                break;
            case CostType.Gold:
                BuyForGold(storeItem, successCallback, failCallback, showModalResult);
                break;
            case CostType.Ads:
                BuyForAds(storeItem, successCallback, failCallback, showModalResult);
                break;
            case CostType.Free:
                // The free path has no failure branch, so no fail callback is passed.
                BuyForFree(storeItem, successCallback, showModalResult);
                break;
            default:
                Trace.LogError("[SM] Not supported costType: " + storeItem.costType);
                break;
        }
    }

    private static void BuyForReal(
        StoreItemMetaMivatro storeItem,
        Action<StoreItemMetaMivatro> successCallback = null,
        Action<StoreItemMetaMivatro> failCallback = null,
        bool showModalResult = true)
    {
        // InitiatePurchase returns whether the purchase started; the result arrives later through
        // these lambdas, which keep showModalResult and the caller's callbacks. If it started, a
        // "working" modal is shown that only its button can cancel. If it did not start, the fail
        // flow runs at once.
        if (PurchaseService.InitiatePurchase(
                storeItem,
                (s) => OnBuySuccess(s, showModalResult, successCallback),
                (s) => OnBuyFail(s, showModalResult, failCallback)))
        {
            ContextOwner contextOwner = GetContextOwner();
            if (contextOwner != null)
            {
                UIModalWindowContext
                    .Show(contextOwner, "#shop_working_title", "#shop_working_message")
                    .SetCancelableByButtonOnly(true);
            }
        }
        else
        {
            OnBuyFail(storeItem, showModalResult, failCallback);
        }
    }

    private static void BuyForGold(
        StoreItemMetaMivatro storeItem,
        Action<StoreItemMetaMivatro> successCallback = null,
        Action<StoreItemMetaMivatro> failCallback = null,
        bool showModalResult = true)
    {
        // Total cost is costValue times countToBuy, e.g. 50 × 3 = 150 gold. If SubGold returns
        // false, the not-enough-money message is shown. Otherwise the gold is already deducted
        // before the item is granted.
        if (!MoneyManager.instance.SubGold(storeItem.costValue * storeItem.countToBuy))
        {
            OnBuyFail(storeItem, showModalResult, failCallback, LocDB.Get("#shop_not_enough_money"));
            return;
        }

        OnBoughtItem(storeItem);
        OnBuySuccess(storeItem, showModalResult, successCallback);
    }

    private static void BuyForFree(
        StoreItemMetaMivatro storeItem,
        Action<StoreItemMetaMivatro> successCallback = null,
        bool showModalResult = true)
    {
        OnBoughtItem(storeItem);
        OnBuySuccess(storeItem, showModalResult, successCallback);
    }

    /// <summary>
    /// Works in two phases. With showModalResult true it only shows the dialog, and the dialog's
    /// close re-enters here with false. So the callback and then the success event fire only after
    /// the player closes the dialog.
    /// </summary>
    private static void OnBuySuccess(
        StoreItemMetaMivatro storeItem,
        bool showModalResult,
        Action<StoreItemMetaMivatro> onSuccessCallback)
    {
        if (showModalResult)
        {
            ShowModalSuccessMessage(storeItem, onSuccessCallback);
        }
        else
        {
            onSuccessCallback.Call<StoreItemMetaMivatro>(storeItem);
            SendBuySuccessEvent(storeItem);
        }
    }

    private static void ShowModalSuccessMessage(StoreItemMetaMivatro storeItem, Action<StoreItemMetaMivatro> onSuccessCallback)
    {
        // The trailing false keeps the bug-report button off success dialogs.
        ShowModalDialog(LocDB.Get("#shop_done_title"), LocDB.Get("#shop_done_message"), () => OnBuySuccess(storeItem, false, onSuccessCallback), false);
    }

    /// <summary>
    /// Mirrors OnBuySuccess. With a modal it fills in the generic message when none is given, and
    /// the dialog's close re-enters with showModalResult false to run the fail callback and raise
    /// the fail event.
    /// </summary>
    private static void OnBuyFail(
        StoreItemMetaMivatro storeItem,
        bool showModalResult,
        Action<StoreItemMetaMivatro> onFailCallback,
        string failMessage = null)
    {
        if (showModalResult)
        {
            if (failMessage == null)
                failMessage = LocDB.Get("#shop_something_went_wrong_message");

            ShowModaFailMessage(storeItem, onFailCallback, failMessage);
        }
        else
        {
            onFailCallback.Call<StoreItemMetaMivatro>(storeItem);
            SendBuyFailEvent(storeItem);
        }
    }

    private static void ShowModaFailMessage(StoreItemMetaMivatro storeItem, Action<StoreItemMetaMivatro> onFailCallback, string failMessage)
    {
        // Every exit of this method ends in this action, so the fail callback and event always
        // follow, with or without a dialog.
        Action onFailDialogEnded = () => OnBuyFail(storeItem, false, onFailCallback);

        string title = LocDB.Get("#shop_something_went_wrong_title");
        string message = failMessage != null ? failMessage : LocDB.Get("#shop_something_went_wrong_message");

        // For real-money items, if PurchaseService.instance is null, no dialog is shown and the
        // non-modal fail flow runs directly. Otherwise the last IAP error is appended with its
        // numeric code, e.g. "...\n\n<error text> [3]".
        if (storeItem?.costType == CostType.RealMoney)
        {
            // add details of failure into message
            if (PurchaseService.instance == null)
            {
                onFailDialogEnded.Call();
                return;
            }

            var lastError = IAPManager.lastErrorString;
            if (!String.IsNullOrEmpty(lastError))
            {
                message += $"\n\n{lastError} [{(int)IAPManager.lastErrorCode}]";
            }
        }

        // The bug-report button appears only on real-money failures.
        ShowModalDialog(title, message, onFailDialogEnded, storeItem?.costType == CostType.RealMoney);
    }

    private static void ShowModalDialog(string title, string message, Action endDialogCallback, bool showButReportButton)
    {
        ContextOwner contextOwner = GetContextOwner();
        if (contextOwner != null)
        {
            // The same end callback fills both callback positions of ShowLocalized.
            var modal = UIModalWindowContext.ShowLocalized(contextOwner, title, message, LocDB.Get("#ui_ok"), null, endDialogCallback, endDialogCallback);
            if (showButReportButton)
                    modal.ShowBugReportingButton(BugReportingManager.Source.Purchase);
        }
        else
        {
            endDialogCallback.Call();
        }
    }

    /// <summary>
    /// Tags the event and the statistics entry with UIShopContext.lastReason; a null item produces
    /// neither.
    /// </summary>
    private static void SendBuySuccessEvent(StoreItemMetaMivatro storeItem)
    {
        if (storeItem != null)
        {
            GlobalEventSystem.GlobalEventSystem<PurchaseSuccessfulEvent>.Raise(new PurchaseSuccessfulEvent()
            {
                info = new PurchaseInfo() {storeItem = storeItem, reason = UIShopContext.lastReason}
            });

            Statistics.AddOneSuccessfulPurchase(storeItem, UIShopContext.lastReason);
        }
    }

    private static void SendBuyFailEvent(StoreItemMetaMivatro storeItem)
    {
        if (storeItem != null)
        {
            GlobalEventSystem.GlobalEventSystem<PurchaseFailedEvent>.Raise(new PurchaseFailedEvent()
            {
                info = new PurchaseInfo() {storeItem = storeItem, reason = UIShopContext.lastReason}
            });

            Statistics.AddOneFailedPurchase(storeItem, UIShopContext.lastReason);
        }
    }

    #endregion

    #region buy for ads

    /// <summary>
    /// Order matters. The nested check runs before anything is stored, so a refused call leaves the
    /// pending purchase alone. The parameters, UI lock and subscription are set up before
    /// ShowRewardedVideoAd, so the direct OnAdResult(Failed) call on a failed show can undo all
    /// three.
    /// </summary>
    private static void BuyForAds(
        StoreItemMetaMivatro storeItem,
        Action<StoreItemMetaMivatro> successCallback = null,
        Action<StoreItemMetaMivatro> failCallback = null,
        bool showModalResult = true)
    {
        if (m_buyForAdsParams != null)
        {
            Debug.LogError("[SM] Cannot nested rewards buy");
            OnBuyFail(storeItem, showModalResult, failCallback);
            return;
        }

        AdsManager adsManager = DependencyInjector.Resolve<AdsManager>();

        if (!adsManager.IsRewardedVideoAdReady())
        {
            Debug.Log("[SM] Not ready raward");
            OnBuyFail(storeItem, showModalResult, failCallback, LocDB.Get("#shop_ads_no_ready"));
            return;
        }

        m_buyForAdsParams = new BuyForAdsParams()
        {
            storeItem = storeItem,
            onSuccessCallback = successCallback,
            onFailCallback = failCallback,
            showModalResult = showModalResult
        };

        ContextOwner contextOwner = GetContextOwner();
        // The context owner may be null here; OnAdResult undoes this lock with the owner current
        // at that time.
        GameUI.Lock(contextOwner);

        adsManager.RewardedAdResultEvent += OnAdResult;

        if (!adsManager.ShowRewardedVideoAd())
        {
            Debug.Log("[SM] Cannot show: not ready raward");
            OnAdResult(CustomShowAdResult.Failed);
        }
    }

    /// <summary>
    /// Unsubscribes first so a purchase handles only one result, and unlocks the UI even when no
    /// purchase is pending. Only Finished grants the item; any other result fails. The pending
    /// parameters are cleared last, so an ad purchase started from a callback run synchronously
    /// here (showModalResult false) is refused as nested.
    /// </summary>
    private static void OnAdResult(CustomShowAdResult showResult)
    {
        AdsManager adsManager = DependencyInjector.Resolve<AdsManager>();
        adsManager.RewardedAdResultEvent -= OnAdResult;

        ContextOwner contextOwner = GetContextOwner();
        GameUI.Unlock(contextOwner);

        if (m_buyForAdsParams == null)
            return;

        if (showResult == CustomShowAdResult.Finished)
        {
            StoreItemMetaMivatro storeItem = m_buyForAdsParams.storeItem;
            OnBoughtItem(storeItem);
            OnBuySuccess(storeItem, m_buyForAdsParams.showModalResult, m_buyForAdsParams.onSuccessCallback);
        }
        else
        {
            OnBuyFail(m_buyForAdsParams.storeItem, m_buyForAdsParams.showModalResult, m_buyForAdsParams.onFailCallback);
        }

        m_buyForAdsParams = null;
    }

    #endregion

    /// <summary>
    /// Returns false for null, otherwise whether AddStoreItemToPlayer reported a grant.
    /// </summary>
    public static bool OnBoughtItem(StoreItemMetaMivatro storeItem)
    {
        if (storeItem == null)
            return false;

        bool result = AddStoreItemToPlayer(storeItem);

        return result;
    }

    /// <summary>
    /// A one-time offer already marked as bought is refused. Common items grant nothing and count
    /// as unsuccessful. On success the one-time offer is recorded and the timeout timer started,
    /// but only when the type's helper returned true.
    /// </summary>
    private static bool AddStoreItemToPlayer(StoreItemMetaMivatro storeItem)
    {
        if (IsAlreadyBought(storeItem))
        {
            Debug.LogWarning("[SM] Store item already bought: " + storeItem.storeItemId);
            return false;
        }

        bool success = false;

        switch (storeItem.itemType)
        {
        case StoreItemType.Common:
            break;
        case StoreItemType.Soft:
            success = AddShopItemSoft(storeItem);
            break;
        case StoreItemType.Hard:
            success = AddShopItemHard(storeItem);
            break;
        case StoreItemType.Fuel:
            success = AddShopItemFuel(storeItem);
            break;
        case StoreItemType.Special:
            success = AddShopItemSpecial(storeItem);
            break;
        case StoreItemType.Reward:
                // Both calls run before the ||, so a Reward item grants both money and gold; it
                // succeeds if either bonus was positive.
                bool softAdded = AddShopItemSoft(storeItem);
                bool hardAdded = AddShopItemHard(storeItem);
                success = softAdded || hardAdded;
                break;
        case StoreItemType.Containers:
            success = AddContainer(storeItem);
            break;
        case StoreItemType.Mechanics:
            success = AddShopItemMechanic(storeItem);
            break;
        case StoreItemType.VIP:
            success = AddShopItemVIP(storeItem);
            break;
        case StoreItemType.FreeRaceStages:
            success = AddFreeRaceStage(storeItem);
            break;
        case StoreItemType.CarUpgradesPack:
            success = AddCarUpgradesPack(storeItem);
            break;
        default:
            Debug.LogWarning("[SM] Unsupported type: " + storeItem.itemType);
            break;
        }

        // VIP score is added whenever positive, before success is checked, so it applies even to
        // types that reported no grant.
        if (storeItem.vipScore > 0)
        {
            VIPService vipService = DependencyInjector.Resolve<VIPService>();
            vipService.vipScore += storeItem.vipScore;
        }

        if (success)
        {
            if (storeItem.isOneTimerOffer)
            {
                IapStoreSaveData iapSaverData = SaveDataProxy.GetSaveData<IapStoreSaveData>();
                if (iapSaverData != null)
                {
                    iapSaverData.SetOneTimeOfferBought(storeItem.storeItemId);
                }
            }

            // offtop: start time out
            if (storeItem.itemType != StoreItemType.Special && storeItem.HasTimeout())
            {
                storeItem.StartTimeOutTimer();
            }

            return true;
        }

        return false;
    }

    private static bool AddShopItemSoft(StoreItemMetaMivatro storeItem)
    {
        // Grants only a positive bonus and only when MoneyManager exists; otherwise it reports
        // false. AddShopItemHard follows the same rule for gold.
        if (storeItem.moneyBonus > 0 && MoneyManager.instance != null)
        {
            MoneyManager.instance.AddMoney(storeItem.moneyBonus);
            return true;
        }

        return false;
    }

    private static bool AddShopItemHard(StoreItemMetaMivatro storeItem)
    {
        if (storeItem.goldBonus > 0 && MoneyManager.instance != null)
        {
            MoneyManager.instance.AddGold(storeItem.goldBonus);
            return true;
        }

        return false;
    }

    private static bool AddShopItemFuel(StoreItemMetaMivatro storeItem)
    {
        // Reports success whenever the fuel service resolves, whatever the item holds.
        FuelService fuelService = Resolve<FuelService>();
        if (fuelService != null)
        {
            fuelService.AddStoreItems(storeItem);
            return true;
        }

        return false;
    }

    private static bool AddContainer(StoreItemMetaMivatro storeItem)
    {
        BaseModel baseModel = Resolve<BaseModel>();
        if (baseModel != null)
        {
            // Looks up the container meta whose id equals storeItem.container, then adds
            // countToBuy new containers. A count of 0 adds none but still reports success.
            ContainerMetaMivatro containerMeta = baseModel.Get<ContainerMetaMivatro>(c => c.id == storeItem.container);
            if (containerMeta != null && Inventory.instance != null)
            {
                for (int i = 0; i < storeItem.countToBuy; ++i)
                {
                    Inventory.instance.Add(InventoryUtils.CreateContainer(containerMeta), true, true);
                }

                return true;
            }
        }

        return false;
    }

    private static bool AddShopItemCar(StoreItemMetaMivatro storeItem)
    {
        // A carId of -1 means the item carries no car. Only AddShopItemSpecial calls this.
        if (storeItem.carId != -1)
        {
            PlayerCarsSaveData sd = SaveDataProxy.GetSaveData<PlayerCarsSaveData>();
            if (sd != null)
            {
                sd.SetCarPurchased(storeItem.carId, true);
                return true;
            }
        }

        return false;
    }

    private static bool AddShopItemMechanic(StoreItemMetaMivatro storeItem)
    {
        CarMechanicMetaMivatro mechanic = UpgradeService.FindMechanicFromStoreItem(storeItem);
        if (mechanic != null)
        {
            CarMechanicSaveData sd = SaveDataProxy.GetSaveData<CarMechanicSaveData>();
            if (sd != null)
            {
                sd.SetPurchased(mechanic.id);
                // Raises the mechanics-count event after saving, so listeners see the new
                // purchase.
                UpgradeService.instance.SendMechanicsCountChangedEvent();
                return true;
            }
        }

        return false;
    }

    private static bool AddShopItemVIP(StoreItemMetaMivatro storeItem)
    {
        return VIPService.OnPurchaseVIP(storeItem);
    }

    private static bool AddShopItemSpecial(StoreItemMetaMivatro storeItem)
    {
        // Tries every reward kind the item may carry and ignores each helper's result. It reports
        // true whenever the item was not already bought.
        if (!IsSpecialAllreadyBought(storeItem))
        {
            AddShopItemCar(storeItem);
            AddShopItemMechanic(storeItem);
            AddShopItemVIP(storeItem);
            AddShopItemSoft(storeItem);
            AddShopItemHard(storeItem);
            AddShopItemFuel(storeItem);

            return true;
        }

        return false;
    }

    private static bool AddFreeRaceStage(StoreItemMetaMivatro storeItem)
    {
        // Always returns false, so for this type and CarUpgradesPack no one-time offer is recorded
        // and no timeout timer starts.
        FreeRaceManager.Purchase(storeItem.storeItemId);
        return false;
    }

    private static bool AddCarUpgradesPack(StoreItemMetaMivatro storeItem)
    {
        SalesService.instance.Purchase(storeItem.storeItemId);
        return false;
    }

    public static bool IsAlreadyBought(StoreItemMetaMivatro storeItem)
    {
        // Only one-time offers can count as bought; missing save data counts as not bought.
        if (storeItem.isOneTimerOffer)
        {
            IapStoreSaveData iapSaverData = SaveDataProxy.GetSaveData<IapStoreSaveData>();
            if (iapSaverData != null && iapSaverData.IsOneTimeOfferBought(storeItem.storeItemId))
            {
                return true;
            }
        }

        return false;
    }

    private static bool IsSpecialAllreadyBought(StoreItemMetaMivatro storeItem)
    {
        if (IsAlreadyBought(storeItem))
        {
            return true;
        }

        // A special offer also counts as bought when the car it grants is already owned.
        if (storeItem.carId != -1)
        {
            PlayerCarsSaveData sd = SaveDataProxy.GetSaveData<PlayerCarsSaveData>();
            if (sd != null && sd.IsCarPurchased(storeItem.carId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The constraint means every type resolved through this helper must be a MonoBehaviour.
    /// </summary>
    private static T Resolve<T>() where T : MonoBehaviour
    {
        return DependencyInjector.Resolve<T>();
    }

    #region helper queries

    public static bool IsTimedStoreItemsAvailable(StoreItemType itemType)
    {
        BaseModel baseModel = DependencyInjector.Resolve<BaseModel>();
        // True when some item of the type has a timeout whose remaining time has reached zero or
        // below.
        StoreItemMetaMivatro item = baseModel.Get<StoreItemMetaMivatro>(i => i.itemType == itemType && i.HasTimeout() && i.GetTimeoutLeft() <= 0);
        return item != null;
    }

    public static StoreItemMetaMivatro GetFirstSuitableStoreItem(StoreItemType itemType, int value)
    {
        BaseModel baseModel = DependencyInjector.Resolve<BaseModel>();
        // Returns the first match in QueryAll order. Only Soft and Hard can match, when the bonus
        // covers value: for Soft with value 500, a moneyBonus of 1000 matches and 400 does not.
        // Any other type never matches.
        return baseModel.QueryAll<StoreItemMetaMivatro>().Find(target =>
        {
            if (target.itemType == itemType)
            {
                if (itemType == StoreItemType.Soft && target.moneyBonus >= value)
                {
                    return true;
                }

                if (itemType == StoreItemType.Hard && target.goldBonus >= value)
                {
                    return true;
                }
            }

            return false;
        });
    }

    #endregion
}
