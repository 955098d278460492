/*
 * Drives the always-on-top garage bar that shows coins, gold, fuel and player level progress, with
 * buttons that open the shop, VIP, mechanics, settings and cheat screens or navigate back.
 * Services are resolved once in Awake. OnActivate subscribes to their change events and
 * OnDeactivate unsubscribes, and each event feeds into UpdatePanel, the experience refresh or the
 * fuel handler. The last shown fuel value is kept between events, so a rise or a drop plays the
 * matching icon effect.
 */
using System.Collections;
using System.Collections.Generic;
using DB.Enums;
using DB.Meta;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using DynamicModels;
using Utils.CustomEvents;
using GlobalEventSystem;
using Ads;
using UnityEngine.Assertions;
using UI.Context;

public class UITopGarageRowContext : BaseContext
{
    public Slider levelProgressBar;
    public TextMeshProUGUI currentLevelLabel;
    public float shopAvailablityTimeout = 1.0f;
    public TextMeshProUGUI currentCoinsText;

    public TextMeshProUGUI currentGoldText;

    public TextMeshProUGUI currentFuelText;
    public Image currentFuelIcon;

    [Header("Back")]
    public Transform backButton;
    public Button settingsButton;

    [Header("Shop")]
    public Image shopButtonImage;
    public Color disabledShopColor;

    [Header("Cash For Free")]
    public GameObject cashForFreeButton;

    protected PlayerManager m_playerManager;
    protected NavigationHistoryManager m_navigationHistoryManager;
    protected MoneyManager m_moneyManager;
    protected FuelService m_fuelService;
    protected UpgradeService m_upgradeService;
    protected CarSelection m_carSelection;

    /// <summary>
    /// Last fuel value written to the label; it is -1 until the first activation, which overwrites
    /// it with the live value.
    /// </summary>
    protected int m_savedCurFuel = -1;

    public override ContextPreferredOrder preferredDisplayOrder
    {
        get { return ContextPreferredOrder.AlwaysOnTop; }
    }

    public bool IsBackButtonVisible()
    {
        return backButton.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Starts a coroutine, so it does nothing while the context is inactive; the back and settings
    /// buttons are toggled opposite to each other.
    /// </summary>
    public void SetBackButtonVisible(bool visible)
    {
        if(isActive)
            StartCoroutine(SetBackButtonVisibleLater(visible));
    }

    private IEnumerator SetBackButtonVisibleLater(bool visible)
    {
        backButton.gameObject.SetActive(visible);
        settingsButton.gameObject.SetActive(!visible);
        yield return null; // In one case I saw that backbutton set to visible for one frame then unvisible. Repeat activation fixes this glitch.
        backButton.gameObject.SetActive(visible);
        settingsButton.gameObject.SetActive(!visible);
    }

    public override void OnActivate()
    {
        base.OnActivate();
        
        m_navigationHistoryManager.GoBackAvailabilityChangedEvent += OnBackButtonAvailabilityChanged;
        m_moneyManager.OnMoneyChanged += OnBackingValuesChanged;
        m_moneyManager.OnGoldChanged += OnBackingValuesChanged;
        m_playerManager.PlayerExperienceChangedEvent += OnPlayerExperienceChanged;
        m_fuelService.FuelStateUpdatedEvent += OnFuelStateUpdated;
        m_upgradeService.UpgradeInstalledEvent += OnUpgradeInstalled;
        GlobalEventSystem.GlobalEventSystem<PurchasesNowAvailable>.EventHappened += OnPurchasesAvaliable;

        // Car selection is fetched lazily and cached. It may be null, so the subscription here and
        // the later unsubscribe are both guarded.
        m_carSelection = m_carSelection ?? DynamicModelManager.Get<CarSelection>();
        if(m_carSelection != null)
            m_carSelection.CurrentCarChangedEvent += OnCurrentCarChanged;

        UpdatePanel();
        UpdateShopButtonColor();

        // Seeding the saved value first means the next call only writes the label, e.g. 5 of 10
        // fuel shows "5/10" and plays no effect on activation.
        m_savedCurFuel = m_fuelService.currentFuel;
        OnFuelStateUpdated(m_fuelService.currentFuel, m_fuelService.maxFuel);

        // The cash-for-free button reflects rewarded-video availability only at activation time.
        UIUtils.SetActive(cashForFreeButton, AdsManager.IsRewardVideoAvailable());
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();

        // Each removal mirrors a subscription made in OnActivate, and the null checks let
        // deactivation run even if a service was not resolved.
        if (m_navigationHistoryManager != null)
            m_navigationHistoryManager.GoBackAvailabilityChangedEvent -= OnBackButtonAvailabilityChanged;

        GlobalEventSystem.GlobalEventSystem<PurchasesNowAvailable>.EventHappened -= OnPurchasesAvaliable;

        if (m_moneyManager != null)
        {
            m_moneyManager.OnMoneyChanged -= OnBackingValuesChanged;
            m_moneyManager.OnGoldChanged -= OnBackingValuesChanged;
        }
        
        if (m_carSelection != null)
            m_carSelection.CurrentCarChangedEvent -= OnCurrentCarChanged;
        
        if (m_upgradeService != null)
            m_upgradeService.UpgradeInstalledEvent -= OnUpgradeInstalled;

        if (m_playerManager != null)
            m_playerManager.PlayerExperienceChangedEvent -= OnPlayerExperienceChanged;

        if (m_fuelService != null)
            m_fuelService.FuelStateUpdatedEvent -= OnFuelStateUpdated;
    }

    /// <summary>
    /// OnActivate dereferences these services without checks, so they must resolve here before the
    /// first activation.
    /// </summary>
    private void Awake()
    {
        m_playerManager = DI.DependencyInjector.Resolve<PlayerManager>();
        m_navigationHistoryManager = DI.DependencyInjector.Resolve<NavigationHistoryManager>();
        m_moneyManager = DI.DependencyInjector.Resolve<MoneyManager>();
        m_fuelService = DI.DependencyInjector.Resolve<FuelService>();
        m_upgradeService = DI.DependencyInjector.Resolve<UpgradeService>();
    }

    #region Public methods

    private void UpdateShopButtonColor()
    {
        // Called on activation and whenever PurchasesNowAvailable fires, so the colour follows
        // store status while the bar stays up.
        shopButtonImage.color = PurchaseService.instance.IsStoreOk() ? Color.white : disabledShopColor;
    }

    public void SetRestartMode()
    {
        SetBackButtonVisible(true);
    }

    #endregion

    #region Callbacks 
    private void OnBackButtonAvailabilityChanged(bool canGoBack)
    {
    }

    public void OnVIPButton()
    {
        UIVIPInfoWindowContext.Show(owner);
    }

    public void OnGoldButton()
    {
        UIShopContext.Show(owner, StoreItemType.Hard, UIShopContext.ShopEnteredReasonType.None, true);
    }

    public void OnFuelButton()
    {
        // Tries to refill from inventory through a spend dialog and passes the fuel-shop opener as
        // a callback. The fuel shop is opened directly only when nothing was restored.
        bool restored = InventoryUtils.TryRestoreFuelFromInventoryWithSpendDialog(owner, () => UIShopContext.Show(owner, StoreItemType.Fuel, UIShopContext.ShopEnteredReasonType.None, true), false);
        if (restored == true)
            return;
        UIShopContext.Show(owner, StoreItemType.Fuel, UIShopContext.ShopEnteredReasonType.None, true);
    }

    public void OnMechanicsButton()
    {
        owner.PushOrActivatFromStack(typeof(UIMechanicsWorkshopContext));
    }

    public void OnCashForFreeButton()
    {
        UIShopContext.Show(owner, StoreItemType.Reward, UIShopContext.ShopEnteredReasonType.CashForFreeBanner, false);
    }

    public void OnCheatPanel()
    {
        owner.HideStackAndPush<UICheatPanelContext>();
    }

    /// <summary>
    /// The changed amount is ignored; UpdatePanel re-reads both totals.
    /// </summary>
    private void OnBackingValuesChanged(int dummyValue)
    {
        UpdatePanel();
    }

    private void OnPurchasesAvaliable(PurchasesNowAvailable ev)
    {
        UpdateShopButtonColor();
    }

    public void ForceUpdatePanel()
    {
        UpdatePanel();
    }

    /// <summary>
    /// Also runs on car changes and upgrade installs, and refreshes experience as well as money.
    /// </summary>
    private void UpdatePanel()
    {
        currentCoinsText.text = m_moneyManager.totalMoney.FormatCash();
        currentGoldText.text = m_moneyManager.totalGold.FormatCash();

        RefreshExperienceValue();
    }

    /// <summary>
    /// Compares the new value with the saved one to pick an effect. With a max of 10, saved 5 and
    /// new 4 plays the decrement effect and shows "4/10"; an equal value plays no effect.
    /// </summary>
    protected void OnFuelStateUpdated(int curFuel, int maxFuel)
    {
        currentFuelText.text = $"{curFuel}/{maxFuel}";

        if(curFuel > m_savedCurFuel)        
            PlayFuelIncrementEffect();        

        if (curFuel < m_savedCurFuel)        
            PlayFuelDecrementEffect();        

        m_savedCurFuel = curFuel;
    }

    void PlayFuelIncrementEffect()
    {
        FuelService.PlayFuelIncrementEffect(currentFuelIcon.rectTransform);
    }

    void PlayFuelDecrementEffect()
    {
        FuelService.PlayFuelDecrementEffect(currentFuelIcon.rectTransform);
    }

    private void OnPlayerExperienceChanged(int total)
    {
        RefreshExperienceValue();
    }

    private void RefreshExperienceValue()
    {
        levelProgressBar.value = m_playerManager.GetExperienceRatio();
        currentLevelLabel.text = m_playerManager.GetCurrentLevel().FormatExp();
    }

    private void OnCurrentCarChanged(int? carId)
    {
        UpdatePanel();
    }

    private void OnUpgradeInstalled(int carId, UpgradeName upgradeType, int upgradeLevel)
    {
        UpdatePanel();
    }

    public void OnSettingsButton()
    {
        owner.HideStackAndPush<UISettingsMenuContext>();
    }

    public void OnHandleNextClick()
    {
        GoToWorldMap();
    }

    public void OnHelpExperienceClick()
    {
        // There is no next level at max level, so no help dialog is shown.
        if (m_playerManager.IsMaxLevelReached())
        {           
            return;
        }
        int status = m_playerManager.GetCurrentLevel() + 1;
        // Remaining experience is rounded, e.g. 1200 required minus 950.4 current gives 249.6,
        // shown as 250.
        int exp = Mathf.RoundToInt(m_playerManager.GetRequiredExperience() - m_playerManager.GetCurrentExperience());
        string title = LocDB.Get("#help_experience_next_title");
        string message = string.Format(LocDB.Get("#help_experience_next_message"), status, exp.FormatExp());

        UIModalWindowContext.ShowLocalized(owner, title, message, LocDB.Get("#ui_ok"), null, null, null).HideCrossCloseButton();
    }

    private void GoToWorldMap()
    {
        // Clears the navigation action stack recorded for WorldMapState before switching to that
        // state.
        m_navigationHistoryManager.ClearActionStackFor<WorldMapState>();
        States.Change<WorldMapState>();
    }

    public void OnBackButtonClick()
    {
        // A top context with its own animated back closes itself and navigation history is left
        // untouched; otherwise the history manager steps back. The check on top also covers the
        // case where no context is found.
        BaseContext top = owner.GetTopContextItem(false);
        if (top && top.isAnimatedBack)
        {
            top.AnimatedBack();
            return;
        }

        m_navigationHistoryManager.GoBack();
    }
    #endregion
}
