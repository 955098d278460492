/*
 * Decides which special-offer store items the player currently sees, keeping two saved id lists:
 * actual offers that are open now and shown offers that were already opened once. Awake loads
 * offer metadata and the Special store items and subscribes to game events; Start and server sync
 * prune stale ids through Validate, and a purchases-available event marks the manager ready.
 * RefreshOffers is the central pass, run on sync, purchases, race restarts and lost stages: it
 * closes or opens offers, starts timeout and banner timers, saves, queues a banner and raises
 * OnRefreshed. Timers live in the TimeTracker under names built from each store item.
 */
using System;
using System.Collections.Generic;
using Shop.SpecialOffers;
using UnityEngine;
using System.Linq;
using DB;
using DB.Globals;
using DB.Meta;
using DB.Meta.Extensions;
using DI;
using SaveData;
using Utils;
using Utils.CustomEvents;

public class SpecialOffersManager : MonoBehaviour
{
    public event Action OnRefreshed;

    /// <summary>
    /// Holds only store items of type Special, filtered once in Awake; every id lookup in this
    /// class searches this list.
    /// </summary>
    private List<StoreItemMetaMivatro> m_specialStoreItems;
    private List<SpecialOfferMeta> m_spOfferItems;
    /// <summary>
    /// Set once by Initialize; gates race-restart refreshes and banner spawning.
    /// </summary>
    private bool m_initialized = false;

    private BaseModel m_model;
    private TimeTracker m_timeTracker;
    private PlayerManager m_playerManager;
    private SaveDataProxy m_saveDataProxy;

    private SpecialOfferDiscountAlgorithm m_discountAlgorithm;

    private GlobalParams.SpecialOffersParams specOffersParams
    {
        get { return GlobalParams.instance.specOffers; }
    }

    public List<StoreItemMetaMivatro> GetStoreSpecialItems()
    {
        return m_specialStoreItems;
    }

    public StoreItemMetaMivatro FindSpecialStoreItem(int id)
    {
        return m_specialStoreItems.Find((s) => s.id == id);
    }

    public StoreItemMetaMivatro FindSpecialStoreItemByCar(int carId)
    {
        return m_specialStoreItems.Find((s) => s.carId == carId);
    }

    public List<SpecialOfferMeta> GetSpecialOfferItems()
    {
        return m_spOfferItems;
    }

    /// <summary>
    /// Items sharing a name also share a banner timer.
    /// </summary>
    public static string GetBannerTimerName(StoreItemMetaMivatro item)
    {
        return "Banner_StoreItem_" + item.name;
    }

    /// <summary>
    /// Reads the static instance, so it needs Awake to have run on a live manager.
    /// </summary>
    public static bool IsForSpecialOffer(int carId)
    {
        var itemList = instance.GetStoreSpecialItems();
        var item = itemList.Find((i) => i.carId == carId);
        return item != null;
    }

    public static SpecialOffersManager instance { get; private set; }

    public SpecialOffersSaveData offersSaveData
    {
        get { return m_saveDataProxy.Get<SpecialOffersSaveData>(); }
    }

    public bool IsReady()
    {
        return m_initialized;
    }

    private void Awake()
    {
		// Registers this object as the static instance used by IsForSpecialOffer; OnDestroy
		// releases it.
		instance = this.InitInstance(instance);

        m_model = DependencyInjector.Resolve<BaseModel>();
        m_timeTracker = DependencyInjector.Resolve<TimeTracker>();
        m_playerManager = DependencyInjector.Resolve<PlayerManager>();
        m_saveDataProxy = DependencyInjector.Resolve<SaveDataProxy>();

        m_spOfferItems = m_model.QueryAll<SpecialOfferMeta>();

        m_specialStoreItems = m_model.QueryAll<StoreItemMetaMivatro>();
		// Keeps only Special items, so ids of other store items count as unknown offers everywhere
		// below.
		m_specialStoreItems = m_specialStoreItems.FindAll((item) => item.itemType == StoreItemType.Special);

		GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened += OnSynchronized;
        GlobalEventSystem.GlobalEventSystem<PurchasesNowAvailable>.EventHappened += OnPurchasesAvaliable;
		GlobalEventSystem.GlobalEventSystem<PurchaseSuccessfulEvent>.EventHappened += OnPurchaseSuccessfulEvent;

		GlobalEventSystem.GlobalEventSystem<GameStateViewReadyEvent>.EventHappened += OnGameStateViewReady;
        GlobalEventSystem.GlobalEventSystem<CarPurchasedChangeEvent>.EventHappened += OnPlayerCarPurchased;
        GlobalEventSystem.GlobalEventSystem<StageCompletedEvent>.EventHappened += OnStageCompleted;
    }

    private void Start()
    {
        Validate();
    }

    private void OnDestroy()
    {
		instance = this.ReleaseInstance(instance);

        GlobalEventSystem.GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened -= OnSynchronized;
        GlobalEventSystem.GlobalEventSystem<PurchasesNowAvailable>.EventHappened -= OnPurchasesAvaliable;
        GlobalEventSystem.GlobalEventSystem<PurchaseSuccessfulEvent>.EventHappened -= OnPurchaseSuccessfulEvent;

        GlobalEventSystem.GlobalEventSystem<GameStateViewReadyEvent>.EventHappened -= OnGameStateViewReady;
        GlobalEventSystem.GlobalEventSystem<CarPurchasedChangeEvent>.EventHappened -= OnPlayerCarPurchased;
        GlobalEventSystem.GlobalEventSystem<StageCompletedEvent>.EventHappened -= OnStageCompleted;
    }

    private void OnSynchronized(PlayerDataHasAppliedFromServerEvent ev)
    {
        // Server data may carry ids or opened offers that no longer qualify, so they are pruned
        // before the refresh re-evaluates them; this refresh runs even before Initialize.
        Validate();
        RefreshOffers();
    }

    private void FilterOffersId(List<int> ids)
    {
        // correct wrong offers

        for (int i = 0; i < ids.Count; i++)
        {
			var id = ids[i];

            var storeItem = FindSpecialStoreItem(id);
            if (storeItem == null)
            {
				// Steps the index back after a removal so the next id is not skipped: with [5,7,9]
				// and 7 unknown, 9 slides to index 1 and is checked next.
				ids.RemoveAt(i--);
            }
        }
    }

    private void Validate()
    {
        // Both lists are live references into the save data, so the removals below change it
        // directly; they are persisted only when something calls Save.
        var shownOffers = offersSaveData.shownOffersIds;
        var actualOffers = offersSaveData.actualOffersIds;
        FilterOffersId(shownOffers);
        FilterOffersId(actualOffers);

        foreach (var storeItem in m_specialStoreItems)
        {
            if (shownOffers.Contains(storeItem.id) || actualOffers.Contains(storeItem.id))
            {
                var offer = GetAssociatedOfferMeta(storeItem);
                if(offer != null && !offer.openConditions.IsNullOrEmtpy())
                {
                    foreach (var condition in offer.openConditions)
                    {
                        // The first failing open condition drops the offer from both lists and
                        // removes its timeout timer, so a later refresh can evaluate it as a new
                        // offer.
                        if (!condition.IsSatisfied(m_playerManager, m_saveDataProxy))
                        {
                            var timerName = storeItem.GetTimerName();
                            if (m_timeTracker.DoesTimerExist(timerName))
                            {
                                m_timeTracker.RemoveTimer(timerName);
                            }
                            if (shownOffers.Contains(storeItem.id))
                            {
                                shownOffers.Remove(storeItem.id);
                            }
                            if (actualOffers.Contains(storeItem.id))
                            {
                                actualOffers.Remove(storeItem.id);
                            }
                            break;
                        }
                    }
                }
            }
        }
    }

    private void OnGameStateViewReady(GameStateViewReadyEvent ev)
    {
        // Only the race restart view triggers a refresh, and only after Initialize has run.
        if (!IsReady() || ev.stateType != typeof(RaceRestartState))
        {
            return;
        }
        RefreshOffers();
    }

    private void OnPurchasesAvaliable(PurchasesNowAvailable ev)
    {
        Initialize();
    }

    public SpecialOfferMeta GetAssociatedOfferMeta(StoreItemMetaMivatro shopItem)
    {
        return shopItem != null ? GetAssociatedOfferMeta(shopItem.id) : null;
    }

    public SpecialOfferMeta GetAssociatedOfferMeta(int shopItemId)
    {
        // Returns the first offer meta whose shopItemId matches, or null.
        var offer = m_spOfferItems.Find((o) => o.shopItemId == shopItemId);
        return offer;
    }

    public bool IsTimerOfferAndTimeNotOver(int id) 
    {
        var item = FindSpecialStoreItem(id);
        // True for an offer with a timeout that has not expired; a timer that does not exist yet
        // counts as not expired, and this check never resets a timer.
        return item != null && item.HasTimeout() && !IsBlockedByTimeOut(false, item, false);
    }

    public List<StoreItemMetaMivatro> GetSortedAvailableOffersAsStoreItems()
    {
        var offerData = offersSaveData;
        var actualIds = offerData.actualOffersIds;
        var offersCount = actualIds.Count;

        var storeItems = new List<StoreItemMetaMivatro>(offersCount);
        // Walks the saved ids from newest to oldest, skipping ids without a Special store item,
        // then orders the result by each item's sort value.
        for (int i = offersCount - 1; i >= 0; i -= 1)
        {
            var storeItemId = actualIds[i];
            var storeItem = FindSpecialStoreItem(storeItemId);
            if (storeItem != null)
            {
                storeItems.Add(storeItem);
            }
        }

        storeItems.Sort(
            (a, b) => { return a.sort.CompareTo(b.sort); }
        );

        return storeItems;
    }

    public bool IsOfferAvailable(StoreItemMetaMivatro shopItem)
    {
        // check for actuallity
        if(!CheckOfferIsAlreadyOwned(shopItem, false)) return false;
        // Uses the timeout check without restart, so this query never changes saved data; the
        // offer must also still be in the actual list.
        if (IsBlockedByTimeOut(false, shopItem, false)) return false;
		return offersSaveData.actualOffersIds.Contains(shopItem.id);
    }

    private bool HasMoreActualSameCategoryOffers(SpecialOfferMeta currentOffer, List<int> actualOffersIds)
    {
        if(actualOffersIds.IsNullOrEmtpy())
        {
            return false;
        }
        foreach (var actualOfferId in actualOffersIds)
        {
            // if compares itself
            if (actualOfferId == currentOffer.shopItemId)
            {
                continue;
            }
            var offer = GetAssociatedOfferMeta(actualOfferId);
            if(offer != null && offer.category == currentOffer.category)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true when the item can still be offered; it returns false for a null item, an owned
    /// car, or a mechanic that is owned or cannot be found, or when no UpgradeService instance
    /// exists.
    /// </summary>
    private bool CheckOfferIsAlreadyOwned(StoreItemMetaMivatro shopItem, bool enableLog)
    {
        if (shopItem == null) return false;
        if(shopItem.IsSpecialOfferCar() && CarServiceManager.IsCarOwned(shopItem.carId, null))
        {
            return false;
        }
        if(shopItem.IsSpecialOfferMechanic())
        {
            var mechanic = UpgradeService.FindMechanicFromStoreItem(shopItem);
            var mechanicId = mechanic != null ? mechanic.id : -1;
            if(mechanic == null || UpgradeService.instance == null || UpgradeService.instance.IsMechanicOwned(mechanicId))
            {
                return false;
            }
        }
        return true;
    }

    private bool IsBlockedByTimeOut(bool allowRestartTimer, StoreItemMetaMivatro shopItem, bool enableLog)
    {
        if (!shopItem.HasTimeout())
        {
            // no timeout
            return false;
        }

        if (!shopItem.DoesTimerExist())
        {
            // no timer => not expired => ok
            return false;
        }

        // Time left becomes negative once the timer has expired; its absolute value is how long
        // ago it ran out.
        var itemTimeLeft = (int)TimeTracker.instance.GetTimeLeft(shopItem.GetTimerName(), false);

        if (itemTimeLeft > 0)
        {
            return false;
        }

        if (allowRestartTimer)
        {
            // Return window in seconds, e.g. 3 days gives 259200; an offer expired for longer
            // loses its timer and its shown mark, so RefreshOffers may open it again.
            var restartTime = specOffersParams.timedOfferReturnGlobalTimerDays * 24 * 60 * 60;
            itemTimeLeft = Mathf.Abs(itemTimeLeft);
            if (itemTimeLeft > restartTime)
            {
                shopItem.RemoveTimoutTimer();
				offersSaveData.shownOffersIds.Remove(shopItem.id);
                return false;
            }
        }

        // Reached when the timer has expired and either restart is not allowed or the offer is
        // still inside the return window: blocked.
        return true;
    }

    private bool CheckSingletonOfferAvailabilityConditions(SpecialOfferMeta offerMeta, List<int> actualOffersIds)
    {
        if (!offerMeta.IsSingletonOffer())
        {
            return true;
        }

        // A singleton offer is blocked while any other actual offer has the same category.
        return !HasMoreActualSameCategoryOffers(offerMeta, actualOffersIds);
    }

    /// <summary>
    /// Runs the checks in order: ownership, timeout (which may reset an old expired timer and the
    /// shown mark), existing offer meta, singleton category, then open conditions. Open conditions
    /// are skipped for ids already in actualOffersIds, so an open offer is not closed here by them;
    /// Validate covers that case.
    /// </summary>
    public bool CheckOfferAvailabilityInitialConditions(StoreItemMetaMivatro shopItem, List<int> actualOffersIds = null, bool enableLog = false)
    {
        if (!CheckOfferIsAlreadyOwned(shopItem, enableLog)) return false;

        if (IsBlockedByTimeOut(true, shopItem, enableLog))
        {
            return false;
        }

        var offerItem = GetAssociatedOfferMeta(shopItem);
        if (offerItem == null) return false;

        if (!CheckSingletonOfferAvailabilityConditions(offerItem, actualOffersIds)) 
        {
            return false;
        }

        if (!offerItem.openConditions.IsNullOrEmtpy())
        {
            // check for conditions only if offer do not included in actual offers
            if (actualOffersIds.IsNullOrEmtpy() || !actualOffersIds.Contains(shopItem.id))
            {
                foreach(var condition in offerItem.openConditions)
                {
                    if(!condition.IsSatisfied(m_playerManager, m_saveDataProxy))
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    public int CalcDiscountPercent(StoreItemMetaMivatro shopItem)
    {
        // Only valid after Initialize, which creates the algorithm.
        return m_discountAlgorithm.CalcDiscountPercent(shopItem);
    }

    private void Initialize()
    {
        // Repeated purchases-available events return here, so the algorithm is created and the
        // first refresh runs only once.
        if(IsReady())
        {
            return;
        }
        m_initialized = true;
        m_discountAlgorithm = new SpecialOfferDiscountAlgorithm(m_model);
        Debug.Log("[SOM] Initialized");
        RefreshOffers();
    }

    private void SpawnBannerForNextShow()
    {
        if(!IsReady())
        {
            return;
        }

        var item = GetFirstReadyBanner();
        if (item != null)
        {
            var ev = new GameEvent_SpecialOffer();
            ev.Init(item);
			GameNotifyManager.instance.AddGameEvent(ev);
        }
    }

    public List<int> GetActualOffersIds()
    {
        return offersSaveData.actualOffersIds;
    }

    private void RefreshOffers()
    {
        var offerData = offersSaveData;
        var actualOffersIds = offerData.actualOffersIds;
        var shownOffersIds = offerData.shownOffersIds;
        bool needDebugLog = true;

        // Iterates every Special item; because actualOffersIds grows during the loop, an offer
        // opened earlier in this pass can block a singleton offer of the same category later in
        // it.
        foreach (var shopItem in m_specialStoreItems)
        {
            if (actualOffersIds.Contains(shopItem.id))
            {
                if(!CheckOfferAvailabilityInitialConditions(shopItem, actualOffersIds, needDebugLog))
                {
                    // closed
                    actualOffersIds.Remove(shopItem.id);
                    RemoveBannerTimer(shopItem);
                }
                else
                {
                    // mb just opened
                    UpdateTimerIfNotSet(needDebugLog, shopItem);
                }
            }
            else
            {
                if(CheckOfferAvailabilityInitialConditions(shopItem, actualOffersIds, needDebugLog))
                {
                    // opened
                    if (shownOffersIds.Contains(shopItem.id))
                    {
                        // An offer already opened once stays closed until the shown list is
                        // cleared below.
                        continue;
                    }

                    shownOffersIds.Add(shopItem.id);

                    actualOffersIds.Add(shopItem.id);

                    // Starts the banner timer with zero duration, then the timeout timer if the
                    // item has a timeout and no timer exists yet.
                    SetupBannerTimer(shopItem, 0);
                    UpdateTimerIfNotSet(needDebugLog, shopItem);
                }
            }
        }

        // When nothing is open but some offers were shown before, forgets them all so each can
        // open again on a later refresh.
        if(actualOffersIds.Count == 0 && shownOffersIds.Count > 0)
        {
            shownOffersIds.Clear();
        }

        // Saves both lists, including removals made earlier by Validate or IsBlockedByTimeOut.
        offerData.Save();

        SpawnBannerForNextShow();
        OnRefreshed.Call();
    }

    private static void UpdateTimerIfNotSet(bool needDebugLog, StoreItemMetaMivatro storeItem)
    {
        if (storeItem.HasTimeout() && !storeItem.DoesTimerExist())
        {
            storeItem.StartTimeOutTimer();
        }
    }

    private static string GetOffersString(List<int> actualOffersIdsRef)
    {
        // Joins ids with commas, e.g. [3,8] gives "3,8".
        return string.Join(",", actualOffersIdsRef.ConvertAll(i => i.ToString()).ToArray());
    }

    private StoreItemMetaMivatro GetFirstReadyBanner()
    {
        if(!CheckInitialized())
        {
            return null;
        }

        StoreItemMetaMivatro res = null;
        var maxTime = -1L;

		// Offers this close to timing out get no banner, e.g. 10 minutes gives 600 seconds, so an
		// offer with 500 seconds left is skipped.
		long bannerHideTimeSec = specOffersParams.bannerHideTimeMinutes * 60;

        foreach(var shopItemId in offersSaveData.actualOffersIds)
        {
            var shopItem = FindSpecialStoreItem(shopItemId);
            if(shopItem == null)
            {
                continue;
            }

			if (shopItem.HasTimeout() && shopItem.GetTimeoutLeft() <= bannerHideTimeSec)
			{
				continue;
			}

			var timerName = GetBannerTimerName(shopItem);
            var itemTimeLeft = m_timeTracker.GetTimeLeft(timerName, true);

            // Among banner timers that have run out, picks the one that ran out longest ago;
            // maxTime starts at -1 so the first ready one is taken.
            if (itemTimeLeft <= 0)
            {
                var passedTime = m_timeTracker.GetTimePassed(timerName);
                if(passedTime > maxTime)
                {
                    res = shopItem;
                    maxTime = passedTime;
                }
            }
        }

        return res;
    }

    public void SafeRestartBannerTimer(StoreItemMetaMivatro item)
    {
        // An offer that is still open gets its banner again after bannerRestartTimeMinutes; a
        // closed one just loses its banner timer.
        if(offersSaveData.actualOffersIds.Contains(item.id))
        {
            // banner restart
			long doubledTime = specOffersParams.bannerRestartTimeMinutes * 60;
            SetupBannerTimer(item, doubledTime);
        }
        else
        {
            RemoveBannerTimer(item);
        }        
    }

    private void SetupBannerTimer(StoreItemMetaMivatro item, long duration)
    {
        var timerName = GetBannerTimerName(item);
        m_timeTracker.SetupTimer(timerName, duration);
    }

    private void OnPurchaseSuccessfulEvent(PurchaseSuccessfulEvent ev)
    {
        var storeItem = ev.info.storeItem;
        if (storeItem == null)
        {
            return;
        }    
        // A bought offer leaves the actual list and is marked shown, so it will not reopen until
        // the shown list is cleared; any purchase then triggers a refresh.
        if(storeItem.IsSpecialOffer())
        {
            var offerData = offersSaveData;
            offerData.actualOffersIds.Remove(storeItem.id);
            offerData.shownOffersIds.AddOnce(storeItem.id);
            offerData.Save();

			RemoveBannerTimer(storeItem);
            storeItem.RemoveTimoutTimer();
        }

        RefreshOffers();
    }

    private void OnPlayerCarPurchased(CarPurchasedChangeEvent ev)
    {
        // Owning a new car can close car offers through the ownership check.
        RefreshOffers();
    }

    private void OnStageCompleted(StageCompletedEvent ev)
    {
		// player can win within race competition then it will be disabled on race restart by RefreshOffers
		if(ev.result == Statistics.StageResultType.Lose)
		{
			RefreshOffers();
		}
    }

    public void RemoveBannerTimer(StoreItemMetaMivatro item)
    {
        var timerName = GetBannerTimerName(item);
        // Removes only an existing timer, so calling this for an item without a banner does
        // nothing.
        if(m_timeTracker.DoesTimerExist(timerName))
        {
            m_timeTracker.RemoveTimer(timerName);
        }
    }

    private bool CheckInitialized()
    {
        if(!IsReady())
        {
            return false;
        }
        return true;
    }
}
