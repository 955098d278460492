/*
 * Shows the garage's bottom-row controls for the currently selected car. Depending on the car, it
 * shows a cash delivery panel, a car-drawings panel, a special-offer card, or the upgrades and
 * customization panel once the car is owned. On activation it subscribes to player level changes,
 * current-car changes, car deliveries and global purchase-success events, and every one of them
 * leads to UpdatePanelsAndButtons; deactivation removes the same handlers. Awake resolves the
 * money and player managers before any activation. The car selection and delivery models are
 * fetched on the first activation and kept afterwards. Buying runs through OnBuyCarButton, which
 * opens the delivery context, and then OnBuyCarConfirm, which takes the currency and fast-delivers
 * the car.
 */
using UnityEngine;
using UnityEngine.UI;
using Utils.UI.Context;
using DB;
using DI;
using DB.Meta;
using Utils.CustomEvents;
using DynamicModels;
using UI.SmallComponents;

public class UIBottomGarageRowContext : BaseContext
{
    /// <summary>
    /// The one mutually exclusive view the row can show; each value except None maps to exactly one
    /// panel in SetView.
    /// </summary>
    private enum CarViewState
    {
        None,
        DeliveryForCash,
        CarDrawings,
        Purchased,
        SpecialOffer
    }

    [Header("Notification")]
    public CarUpgradesNotifier upgradesNotifier;
    
    [Header("Controls")]
    public GameObject controlsPanel;
    
    [Header("Buy & Delivery")]
    public GameObject deliveryPanel;
    public Utils.UI.SmallComponents.DeliveryButton deliveryButton;
    
    [Header("Customization")]
    public GameObject upgradesAndCustomizationPanel;
    public GameObject customizationButton;

    [Header("Car Drawings")]
    public CarDrawingsPanel carDrawingsPanel;

    [Header("Special Offer")]
    public SpecialOfferPanel specialOfferCard;

    private CarSelection m_carSelection;
    private CarDelivery m_carDelivery;
    private MoneyManager m_moneyManager;
    private PlayerManager m_playerManager;
    private BaseModel m_model;

    /// <summary>
    /// Read by SetView: when true, the delivery panel stays hidden even in the DeliveryForCash
    /// state.
    /// </summary>
    private bool m_isCarLocked;
    /// <summary>
    /// The last state chosen by UpdatePanels. UpdateButtons reads it to decide availableForSale, so
    /// UpdatePanels must run before UpdateButtons.
    /// </summary>
    private CarViewState m_carViewState;

    public override void OnActivate()
    {
        base.OnActivate();

        // m_playerManager is resolved in Awake, so Awake must already have run before this
        // subscription.
        m_playerManager.PlayerLevelChangedEvent += OnPlayerLevelChanged;

        // The ?? keeps a model found on an earlier activation and retries the lookup only while it
        // is still null.
        m_carSelection = m_carSelection ?? DynamicModelManager.Get<CarSelection>();
        if (m_carSelection != null)
        {
            m_carSelection.CurrentCarChangedEvent += OnCurrentCarChanged;
        }
        
        m_carDelivery = m_carDelivery ?? DynamicModelManager.Get<CarDelivery>();
        if (m_carDelivery != null)
        {
            m_carDelivery.OnCarDeliveredEvent += OnCarDelivered;
        }
        // A purchase anywhere in the game can change the player's balance, so it also triggers a
        // refresh of costs and panels.
        GlobalEventSystem.GlobalEventSystem<PurchaseSuccessfulEvent>.EventHappened += OnPurchaseSuccessfulEvent;

        UIUtils.SetActive(controlsPanel, true);
        UpdatePanelsAndButtons();
    }

    public override void OnDeactivate()
    {
        // Guarded because deactivation may happen without a matching activation.
        if (m_playerManager != null)
        {
            m_playerManager.PlayerLevelChangedEvent -= OnPlayerLevelChanged;
        }

        if (m_carDelivery != null)
        {
            m_carDelivery.OnCarDeliveredEvent -= OnCarDelivered;
        }
        if (m_carSelection != null)
        {
            m_carSelection.CurrentCarChangedEvent -= OnCurrentCarChanged;
        }
        GlobalEventSystem.GlobalEventSystem<PurchaseSuccessfulEvent>.EventHappened -= OnPurchaseSuccessfulEvent;

        // Handlers are removed before the base deactivation runs.
        base.OnDeactivate();
    }

    private void HidePanels()
    {
        // The None state turns all four panels off; m_carViewState itself is left unchanged.
        SetView(CarViewState.None);
    }

    //Toggling interactability of mainMenuButtons
    public void SetInteractable(bool on)
    {
        // Unity's GetComponentsInChildren without includeInactive skips inactive objects, so
        // buttons on hidden panels are not toggled.
        var buttons = GetComponentsInChildren<Button>();
        foreach (var button in buttons)
            button.interactable = on;
    }

    public void OnCustomizationButton()
    {
        // Police mode is switched off before the row and the car-select context are substituted
        // with the tuning panel.
        owner.Get<UISelectCarContext>().policeModeToggle.TogglePoliceMode(false);
        owner.SubstituteMultipleAndPush<UICarTunningPanelContext> (typeof(UIBottomGarageRowContext), typeof(UISelectCarContext));
    }

    public bool AreUpgradeSetPending()
    {
        bool areUpgradeStagedOrPlaceholders = false;

        return areUpgradeStagedOrPlaceholders;
    }
        
    public void OnCarTilesButton()
    {
        owner.Push<UIGarageCarTilesContext>();
    }

    public void OnUpgradesButton()
    {
        // Same flow as customization, but the car specs panel is also among the contexts
        // substituted.
        owner.SubstituteMultipleAndPush<UICarUpgradeTypeListPanel> (typeof(UIBottomGarageRowContext), typeof(UICarSpecsPanelContext), typeof(UISelectCarContext));
    }

    public void OnInventoryButton()
    {
        owner.SubstituteMultipleAndPush<UIInventoryContext> (typeof(UIBottomGarageRowContext), typeof(UICarSpecsPanelContext), typeof(UISelectCarContext));
    }

    public void OnBuyCarButton()
    {
        // Only opens the delivery context here; the charge and delivery happen in OnBuyCarConfirm.
        if (CanBuyCar())
        {
            owner.Push<UIDeliveryPanelContext>();
        }
    }

    public void OnBuyCarConfirm()
    {
        // Re-checked because the car may have been bought, started delivering or changed while the
        // delivery context was open.
        if (!CanBuyCar())
        {
            return;
        }

        PlayerCarMetaMivatro currentCarMeta = m_carSelection.GetCurrentCarMeta();
        if (currentCarMeta != null)
        {
            int cost = currentCarMeta.GetHardOrSoftCost();
            // A non-positive price means the car has no cash price; the method logs and returns
            // without charging.
            if (cost <= 0)
            {
                Debug.LogWarning($"BuyCar->OnBuyCarConfirm error: zero cash cost for carId: {currentCarMeta.id}");
                return;
            }
            bool isHardCashOnly = currentCarMeta.IsHardCashOnly();
            // Gold is used for hard-cash-only cars and soft money otherwise. For example, a cost
            // of 5000 against totalMoney of 4000 takes the else branch and opens the Money shop.
            int money = isHardCashOnly ? m_moneyManager.totalGold : m_moneyManager.totalMoney;
            if (money >= cost)
            {
                if (isHardCashOnly)
                {
                    m_moneyManager.SubGold(cost);
                }
                else
                {
                    m_moneyManager.SubMoney(cost);
                }
                
                // Fast delivery starts only after the currency has been deducted.
                m_carDelivery.FastDeliveryCar(m_carSelection.currentCarId.Value);

                // The panels are refreshed to the new state before the delivery context is
                // removed.
                UpdatePanelsAndButtons();
                owner.UnsafeRemove<UIDeliveryPanelContext>();
            }
            else
            {
                StoreItemType shopCategory = isHardCashOnly ? StoreItemType.Gold : StoreItemType.Money;
                // Opens the shop on the currency the player lacks, tagged with the car-buying
                // reason.
                UIShopContext.Show(owner, shopCategory, UIShopContext.ShopEnteredReasonType.CarBuying, true);
            }
        }
    }

    //==========================
    // PRIVATE
    //==========================  

    private void OnPurchaseSuccessfulEvent(PurchaseSuccessfulEvent ev)
    {
        UpdatePanelsAndButtons();
    }

    void Awake()
    {
        // Resolved here, before OnActivate, because OnActivate subscribes to the player manager
        // without a null check.
        m_moneyManager = DI.DependencyInjector.Resolve<MoneyManager>();
        m_playerManager = DI.DependencyInjector.Resolve<PlayerManager>();
        
        // Falls back to searching the children when the inspector field is left empty; this must
        // happen before HidePanels, because SetView calls carDrawingsPanel.
        carDrawingsPanel = carDrawingsPanel ?? GetComponentInChildren<CarDrawingsPanel>();
        
        HidePanels();
    }

    private void UpdatePanelsAndButtons()
    {
        // Any cost display is hidden first; UpdateButtons raises ShowingSomeCostEvent again only
        // for an unpurchased car whose meta is found.
        GlobalEventSystem.GlobalEventSystem<HidingSomeCostEvent>.Raise(new HidingSomeCostEvent());

        UpdatePanels();
        UpdateButtons();
    }

    private void UpdatePanels()
    {
        // With no current car, or one that is not available, every panel is hidden and the state
        // is not recomputed.
        if (!m_carSelection.hasCurrentCar || !m_carSelection.IsCurrentCarAvailable())
        {
            HidePanels();
            return;
        }

        int carId = m_carSelection.currentCarId.Value;
        
        // Decision order: a drawings car gives CarDrawings; otherwise a non-positive price gives
        // SpecialOffer if an offer exists for the car, else None; a purchased car overrides all of
        // these. For example, a price of 0 with an offer on an owned car ends as Purchased,
        // although the offer card has already been linked.
        m_carViewState = CarViewState.DeliveryForCash;
        if (CarDrawingsAndPartsUtils.IsForDrawings(carId))
        {
            m_carViewState = CarViewState.CarDrawings;
        }
        else
        {
            PlayerCarMetaMivatro meta = m_carSelection.GetCurrentCarMeta();
            if (meta.GetHardOrSoftCost() <= 0)
            {
                StoreItemMetaMivatro specialStoreItem = SpecialOffersManager.instance.FindSpecialStoreItemByCar(carId);
                if (specialStoreItem != null)
                {
                    m_carViewState = CarViewState.SpecialOffer;
                    specialOfferCard.Link(owner, carId, specialStoreItem);
                }
                else
                {
                    m_carViewState = CarViewState.None;
                }
            }
        }

        // Ownership takes priority over every state chosen above.
        if (m_carSelection.IsCurrentCarPurchased())
        {
            m_carViewState = CarViewState.Purchased;
        }

        // The drawings panel is linked only when CarDrawings is the final state, so an owned
        // drawings car does not link it.
        if (m_carViewState == CarViewState.CarDrawings)
        {
            carDrawingsPanel.Link(owner, carId);
        }

        SetView(m_carViewState);
    }

    private void UpdateButtons()
    {
        // The customization button is visible exactly when a car is selected.
        customizationButton.SetActive(m_carSelection.hasCurrentCar);
        
        if (!m_carSelection.hasCurrentCar)
        {
            return;
        }
        // Re-enables every active child button, undoing any earlier SetInteractable(false).
        SetInteractable(true);

        if (!m_carSelection.IsCurrentCarPurchased())
        {
            PlayerCarMetaMivatro meta = m_carSelection.GetCurrentCarMeta();
            if (meta != null)
            {
                bool isHardCashOnly = meta.IsHardCashOnly();
                int cost = meta.GetHardOrSoftCost();
                int money = isHardCashOnly ? m_moneyManager.totalGold : m_moneyManager.totalMoney;
                
                // The delivery button is set up for every unpurchased car; whether the player sees
                // it depends on the panel visibility chosen by SetView.
                deliveryButton.SetActive(true);
                deliveryButton.Setup(cost, money, string.Empty, isHardCashOnly);
                    
                // availableForSale is true only in the DeliveryForCash state with an available
                // car, which relies on UpdatePanels having already run.
                GlobalEventSystem.GlobalEventSystem<ShowingSomeCostEvent>.Raise(new ShowingSomeCostEvent{
                    storeItemType = isHardCashOnly ? StoreItemType.Gold : StoreItemType.Money,
                    costValue = cost,
                    availableForSale = m_carViewState == CarViewState.DeliveryForCash && m_carSelection.IsCurrentCarAvailable()
                });
            }
        }
    }

    private void SetView(CarViewState state)
    {
        // Each panel is active exactly when the state matches it, so None hides all four.
        UIUtils.SetActive(deliveryPanel, state == CarViewState.DeliveryForCash && !m_isCarLocked);
        UIUtils.SetActive(upgradesAndCustomizationPanel, state == CarViewState.Purchased);
        carDrawingsPanel.SetActive(state == CarViewState.CarDrawings);
        specialOfferCard.SetActive(state == CarViewState.SpecialOffer);

        if (state == CarViewState.Purchased)
        {
            // The notifier is pointed at the car only when it is owned; other states leave its
            // last car id in place.
            upgradesNotifier.SetCarId(m_carSelection.currentCarId.Value);
        }
    }

    private bool CanBuyCar()
    {
        // A car can be bought only if it is selected, available and not yet owned.
        if (!m_carSelection.hasCurrentCar || !m_carSelection.IsCurrentCarAvailable() || m_carSelection.IsCurrentCarPurchased())
        {
            return false;
        }
        int carId = m_carSelection.currentCarId.Value;
        // A car that is already being delivered cannot be bought a second time.
        if (m_carDelivery.IsCarDelivering(carId))
        {
            return false;
        }
        return true;
    }

    private void OnCurrentCarChanged(int? carId)
    {
        // The panels are hidden right away, and the full refresh still runs afterwards.
        if (!carId.HasValue)
        {
            HidePanels();
        }
        UpdatePanelsAndButtons();
    }

    private void OnPlayerLevelChanged(int level)
    {
        UpdatePanelsAndButtons();
    }

    private void OnCarDelivered(int? carId)
    {
        // Refreshes only when the delivered car is the one on screen; deliveries of other cars are
        // ignored.
        if (m_carSelection.hasCurrentCar)
        {
            if (m_carSelection.currentCarId.Value == carId.Value)
            {
                UpdatePanelsAndButtons();
            }
        }
    }
}
