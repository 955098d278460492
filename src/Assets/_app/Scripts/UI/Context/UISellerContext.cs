/*
 * Shows sales offers above other UI. While enabled, it listens to SalesService for cash offers and
 * car parts pack offers, and to global events that hide or minimize them. A cash offer picks the
 * hard or soft card, initializes and links it, then runs a DOTween sequence that slides the banner
 * in and back out before deactivating it. Each shown offer moves this object to the last sibling
 * so it draws on top, and m_cashBannerSequence holds the one running slide sequence.
 */
using DB.Meta;
using DG.Tweening;
using GlobalEventSystem;
using UI.Context;
using UI.SmallComponents;
using UnityEngine;
using Utils.CustomEvents;

public class UISellerContext : BaseContext
{
    [Header("Cash Banner")] 
    public RectTransform banner;
    public ShopItemCard softCard;
    public ShopItemCard hardCard;

    private ShopItemCard m_activeCard;
    
    /// <summary>
    /// The slide-in/slide-out sequence for the current cash banner, or null before the first offer;
    /// it is killed before a new one starts, never reused.
    /// </summary>
    private Sequence m_cashBannerSequence;

    [Header("Car Parts Pack")] 
    public CarPartsPackCard carPartsPackCard;
    
    private Transform m_transform;
    
    public override ContextPreferredOrder preferredDisplayOrder
    {
        get
        {
            return ContextPreferredOrder.AlwaysOnTop;
        }
    }

    private void Awake()
    {
        m_transform = transform;
    }

    private void OnEnable()
    {
        SalesService.instance.CashOfferFoundEvent += OnCashOfferFound;
        SalesService.instance.CarPartsPackOfferFoundEvent += OnCarPartsPackOfferFound;

        GlobalEventSystem<UpgradeCategoryChangedEvent>.EventHappened += OnUpgradeCategoryChanged;
        GlobalEventSystem<HidingSomeCostEvent>.EventHappened += OnHidingSomeCost;
        GlobalEventSystem<HidingCarUpgradesEvent>.EventHappened += OnHidingCarUpgrades;

        // Each enable starts with the banner and the pack card hidden, so nothing from a previous
        // enable stays visible.
        DeactivateCashBanner();
        HideOffers();
    }
    
    private void OnUpgradeCategoryChanged(UpgradeCategoryChangedEvent e)
    {
        carPartsPackCard.TryMinimize();
    }

    private void OnHidingSomeCost(HidingSomeCostEvent e)
    {
        HideOffers();
    }

    private void OnHidingCarUpgrades(HidingCarUpgradesEvent e)
    {
        HideOffers();
    }

    private void OnDisable()
    {
        SalesService.instance.CashOfferFoundEvent -= OnCashOfferFound;
        SalesService.instance.CarPartsPackOfferFoundEvent -= OnCarPartsPackOfferFound;
        
        GlobalEventSystem<UpgradeCategoryChangedEvent>.EventHappened -= OnUpgradeCategoryChanged;
        GlobalEventSystem<HidingSomeCostEvent>.EventHappened -= OnHidingSomeCost;
        GlobalEventSystem<HidingCarUpgradesEvent>.EventHappened -= OnHidingCarUpgrades;

        // Kills the tweens targeting the banner so no slide keeps running while the object is
        // disabled.
        banner.DOKill();
    }

    private void OnCarPartsPackOfferFound(CarPartsPackOffer carPartsPackOffer)
    {
        carPartsPackCard.LinkAndShow(owner, carPartsPackOffer);
        m_transform.SetAsLastSibling();
    }

    private void OnCashOfferFound(StoreItemMetaMivatro storeItem)
    {
        // Offers are ignored while PurchaseService reports the store as not ready.
        if (!PurchaseService.instance.IsStoreOk())
        {
            return;
        }
        
        if (m_cashBannerSequence != null)
        {
            // Kill(true) completes the running sequence first, so its OnComplete callback
            // deactivates the old banner before the new card is chosen.
            m_cashBannerSequence.Kill(true);
        }
        
        hardCard.gameObject.SetActive(false);
        softCard.gameObject.SetActive(false);

        // A null item leaves both cards hidden and shows no banner.
        if (storeItem != null)
        {
            m_activeCard = storeItem.itemType == StoreItemType.Hard ? hardCard : softCard;
            m_activeCard.Init(storeItem, -1, m_activeCard.transform.parent);
            m_activeCard.Link(owner);
            
            ShowCashBanner();
        }
    }

    private void HideOffers()
    {
        if (m_cashBannerSequence != null)
        {
            m_cashBannerSequence.Kill(true);
        }
        
        DeactivateCashBanner();

        carPartsPackCard.Hide();
    }

    private void ShowCashBanner()
    {
        m_transform.SetAsLastSibling();
        
        if (m_cashBannerSequence != null)
        {
            m_cashBannerSequence.Kill();
        }

        // Timeline: the banner starts at x 400, waits 1 s, then slides to x 0 in 0.3 s. It stays 5
        // s, slides back to 400 in 0.3 s and is then deactivated, about 6.6 s in all.
        banner.SetAnchoredX(400f);
        banner.gameObject.SetActive(true);
        m_activeCard.gameObject.SetActive(true);

        m_cashBannerSequence = DOTween.Sequence();
        m_cashBannerSequence.Append(banner.DOAnchorPosX(0f, 0.3f).SetDelay(1f));
        m_cashBannerSequence.Append(banner.DOAnchorPosX(400f, 0.3f).SetDelay(5f));
        m_cashBannerSequence.OnComplete(DeactivateCashBanner);
    }

    private void DeactivateCashBanner()
    {
        banner.gameObject.SetActive(false);
    }

    public void OnOtherOffersClick()
    {
        // Opens the shop on the tab that matches the last cash card shown; in every other case,
        // including before any offer arrived, the soft tab is used.
        if (m_activeCard == hardCard)
        {
            UIShopContext.Show(owner, StoreItemType.Hard, UIShopContext.ShopEnteredReasonType.Seller);
        }
        else
        {
            UIShopContext.Show(owner, StoreItemType.Soft, UIShopContext.ShopEnteredReasonType.Seller);
        }
    }
}
