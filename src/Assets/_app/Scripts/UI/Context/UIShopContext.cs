/*
 * Shop screen made of ShopContent tabs keyed by StoreItemType. Activation registers and activates
 * the tabs, runs the base activation, links every tab to the owner, sets up the restore card and
 * fuel from inventory, and subscribes to purchase events that relink the visible tabs to real
 * store items. The static Show checks the store, records the entry reason, places the shop on the
 * owner's stack, selects a tab and raises ShopEnteredEvent. Restore results are reported in a
 * modal only while the shop is still active.
 */
using DB.Meta;
using GlobalEventSystem;
using System.Collections.Generic;
using UI.Context;
using UI.MessageWindows;
using UI.SmallComponents;
using UnityEngine;
using Utils.CustomEvents;

public class UIShopContext : BaseContext
{
    /// <summary>
    /// Reason from the most recent Show call that passed the store check; it is static, so it is
    /// shared by all instances and not reset when the shop closes.
    /// </summary>
    public static ShopEnteredReasonType lastReason;
    
    public GameObject restoreCard;

    public ShopFuelFromInventory fuelFromInventory;
    
    public ShopContent[] contents;

    public enum ShopEnteredReasonType
    {
        None,
        CarBuying,
        CarSkipDelivery,
        UpgradeBuying,
        UpgradeSkipDelivery,
        FuelBuying,
        FuelNotEnough,
        CarPaint,
        CashForFreeBanner,
        BoosterBuying,
        NoFreeMechanics,
        ContainersBuy,
        SpecialOfferBanner,
        ResetRandomRaces,
        VIP,
        MechanicSP,
        SPTimerBanner,
        Seller,
    }

    /// <summary>
    /// Maps each StoreItemType to its first registered tab; DefineContent fills it and it is never
    /// cleared, so it persists across activations.
    /// </summary>
    private readonly Dictionary<StoreItemType, ShopContent> m_contentsDictionary = new Dictionary<StoreItemType, ShopContent>();

    public override ContextPreferredOrder preferredDisplayOrder
    {
        get
        {
            return UI.Context.ContextPreferredOrder.Default;
        }
    }

    public override BackButtonDisplayMode backButtonDisplayMode
    {
        get { return BackButtonDisplayMode.Show; }
    }

    public override bool shouldPauseMainRender
    {
        get { return true; }
    }

    public void OnRestorePurchases()
    {
        PurchaseService.RestorePurchases(OnRestoreProcessComplete);
    }

    private void OnRestoreProcessComplete(bool result)
    {
        // The modal is shown only if the shop is still active when the restore finishes; otherwise
        // the result goes unreported.
        bool alreadyUpdated = UpdateCurrentContent();

        if (alreadyUpdated)
        {
            if (result)
            {
                UIModalWindowContext.Show(owner, "#shop_done_title", "#shop_done_message", "#ui_ok");
            }
            else
            {
                UIModalWindowContext.Show(owner, "#something_went_wrong_title", "#something_went_wrong_message", "#ui_ok");
            }
        }
    }

    protected bool UpdateCurrentContent()
    {
        // Returns false without touching anything when the shop is inactive or has no tabs, and
        // true otherwise, even if no tab was active.
        if (gameObject == null || !gameObject.activeInHierarchy || contents == null)
        {
            return false;
        }

        foreach (ShopContent content in contents)
        {
            if (content != null)
            {
                if (content.content != null && content.content.gameObject.activeInHierarchy)
                {
                    content.LinkToRealStoreItems();
                }
            }
        }

        return true;
    }

    public override void OnActivate()
    {
        // define content
        DefineContent();
        
        // base
        base.OnActivate();
        
        // link card buttons
        LinkContent();

        // restore
        if (restoreCard)
        {
            bool isRestorePurchaseEnabled = PurchaseService.IsRestorePurchaseEnabled();
            restoreCard.SetActive(isRestorePurchaseEnabled);

            // The car purchase subscription depends on restoreCard existing, and OnDeactivate
            // checks the same condition, so subscribe and unsubscribe stay paired only if
            // restoreCard isn't changed while active.
            GlobalEventSystem<CarPurchasedChangeEvent>.EventHappened += OnPlayerCarPurchased;
        }
        
        // fuel from inventory
        if (fuelFromInventory)
        {
            fuelFromInventory.Link(owner);
        }
        
        GlobalEventSystem<PurchaseSuccessfulEvent>.EventHappened += OnPurchaseSuccessful;
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();
        
        if (restoreCard)
        {
            GlobalEventSystem<CarPurchasedChangeEvent>.EventHappened -= OnPlayerCarPurchased;
        }
        
        GlobalEventSystem<PurchaseSuccessfulEvent>.EventHappened -= OnPurchaseSuccessful;
    }

    private void OnPlayerCarPurchased(CarPurchasedChangeEvent e)
    {
        UpdateCurrentContent();
    }
    
    private void OnPurchaseSuccessful(PurchaseSuccessfulEvent e)
    {
        UpdateCurrentContent();
    }
    
    public void LinkContent()
    {
        if (contents != null)
        {
            foreach (ShopContent content in contents)
            {
                content.Link(owner);
            }
        }
    }

    private void DefineContent()
    {
        if (contents == null)
        {
            return;
        }

        foreach (ShopContent content in contents)
        {
            if (content != null)
            {
                // The first tab of each type wins; a later tab with the same type is neither
                // registered nor activated. Because the dictionary is kept, a tab is activated and
                // deselected only on the first activation.
                if (!m_contentsDictionary.ContainsKey(content.type))
                {
                    m_contentsDictionary[content.type] = content;

                    content.gameObject.SetActive(true);
                    content.Deselect();
                }
            }
        }
    }

    public void SelectContent(StoreItemType type)
    {
        if (m_contentsDictionary.ContainsKey(type))
        {
            var content = m_contentsDictionary[type];
            if (content != null)
            {
                content.Select(true);
            }
        }
    }

    public void OnRestoreFuelFromInventory()
    {
        PurchaseService.RestorePurchases(OnRestoreProcessComplete);
    }


    // Helpful statics

    public static bool CheckShopOrShowError(ContextOwner owner)
    {
        // Shows a connection error dialog and returns false when the store isn't ready, so callers
        // can stop there.
        if (!PurchaseService.instance.IsStoreOk())
        {
            UIModalWindowContext.Show(owner, "#ui_everyplay_attention_caption", "#shop_products_internet_err", "#ui_ok", null);
            return false;
        }

        return true;
    }
    
    // auto select shop item

    public void TryFocusItem(StoreItemMetaMivatro storeItem)
    {
        if (contents != null)
        {
            foreach (ShopContent content in contents)
            {
                content.TryFocusItem(storeItem);
            }
        }
    }
    
    // Helpful statics

    static public UIShopContext Show(ContextOwner owner, StoreItemType type = StoreItemType.Hard, ShopEnteredReasonType reason = ShopEnteredReasonType.None, bool substituteTop = true)
    {
        if (!CheckShopOrShowError(owner))
        {
            return null;
        }

        lastReason = reason;

        UIShopContext context = null;
        {
            if (substituteTop)
            {
                var topContext = owner.GetTopContextItem(false);
                // Replaces the current top with the shop unless the top is already a shop or a
                // UITopGarageRowContext, or there is no top; in those cases, or when substituteTop
                // is false, the shop is pushed.
                if (topContext != null && !(topContext is UIShopContext) && !(topContext is UITopGarageRowContext))
                {
                    context = owner.SubstituteTopAndPush<UIShopContext>();
                }
            }
        
            context = context ?? owner.Push<UIShopContext>();
            context.SelectContent(type);
        }
        
        // Raised only after the shop is placed; when the store check fails, Show returns null,
        // raises nothing and leaves lastReason unchanged.
        GlobalEventSystem<ShopEnteredEvent>.Raise(new ShopEnteredEvent { reason = reason });
        return context;
    }
}
