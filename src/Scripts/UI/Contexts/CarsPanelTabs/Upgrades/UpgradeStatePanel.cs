/*
 * Shows which view fits one car upgrade (locked, buyable, short of money or parts, in progress,
 * processed or installed) and handles the buttons on those views. Link stores the owner and calls
 * Set, which loads the upgrade data and cost. UpdateState then reads the state from UpgradeService
 * and activates one view. It first removes every subscription and re-adds only those the state
 * needs, so money, inventory and upgrade events call back into UpdateState without piling up
 * handlers. Buy and parts clicks end in SetUpgradeInProcess, which starts the timer, charges the
 * cost and refreshes.
 */
using DB;
using DB.Meta;
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using DynamicModels;
using UI.SmallComponents;
using Utils.CustomEvents;

public class UpgradeStatePanel : MonoBehaviour
{
	public UpgradeModuleCardTemplate upgradeModuleCardTemplate;

    [Space(15)]
	[Header("Locked")]
	public GameObject stateLocked;
	[Header("Money")]
	public GameObject stateBuy;
	public GameObject stateNoMoney;
	[Header("Parts")]
	public GameObject stateNoParts;
	public GameObject stateBuyParts;
	[Header("Process")]
	public UpgradeSkipPanel stateInProcess;
	public GameObject stateProcessed;
	public GameObject stateInstalled;

    [Space(30)]
	[Header("Links - Cost/Timer")]
	public List<TextMeshProUGUI> costTexts;
	public List<TextMeshProUGUI> setupTimerTexts;
    [Header("Links - CarParts")]
	public TextMeshProUGUI buyPartsPriceText;
	public List<GameObject> partsBagdes;
	public List<TextMeshProUGUI> partsTexts;

    /// <summary>
    /// Set by Set and compared in the upgrade event handlers to ignore events for other upgrades.
    /// </summary>
    [HideInInspector]
    public int carId;
    [HideInInspector]
    public UpgradeName upgradeType;
    [HideInInspector]
    public int upgradeLevel;

    private CarUpgradeState m_state;
    /// <summary>
    /// The view currently shown; cleared in OnDisable so the next SetVisualState call applies its
    /// view again.
    /// </summary>
    private GameObject m_visualState;
	
	[DI.Dependency]
	private UpgradeService	m_carUpgradeService;
	[DI.Dependency]
	private MoneyManager	m_moneyManager;
	[DI.Dependency]
	private Inventory		m_inventory;

    private UpgradeMetaMivatro	m_upgrade;
	private ContextOwner	m_owner;

	/// <summary>
	/// Parts needed for this upgrade, zero when none are required. Computed in UpdateStateBuy on
	/// the Unlocked path only and read by the click handlers.
	/// </summary>
	private int	m_requiredPartsCount;

    /// <summary>
    /// Upgrade cost, computed once in Set.
    /// </summary>
    private int             m_cost;
    /// <summary>
    /// Inventory entry for this upgrade's part, null when none is held. Reset on each UpdateState
    /// and filled again only on the Unlocked path.
    /// </summary>
    private InventoryItemCarPart    m_carPart;
    
	void Awake()
	{
		DI.DependencyInjector.MakeDependenciesInjected(this);
	}

	/// <summary>
	/// Unsubscribes so a hidden panel stops reacting; Link makes the object active again and
	/// UpdateState rebuilds the subscriptions.
	/// </summary>
	void OnDisable()
	{
		RemoveEvents();
		m_visualState = null;
	}

	/// <summary>
	/// Removing a handler that was never added does nothing for C# events, so this can run from any
	/// state.
	/// </summary>
	void RemoveEvents()
	{
        m_carUpgradeService.UpgradeCollectedEvent -= OnUpgradeStateChanged;
		m_carUpgradeService.UpgradeStartedEvent -= OnUpgradeStateChanged;
		m_carUpgradeService.UpgradeProcessedEvent -= OnUpgradeStateChanged;
		m_carUpgradeService.UpgradeInstalledEvent -= OnUpgradeInstalled;
		m_moneyManager.OnMoneyChanged -= OnMoneyChanged;
        m_moneyManager.OnGoldChanged -= OnMoneyChanged;
        m_inventory.InventoryItemsChangedEvent -= OnInventoryItemsChanged;
	}

    /// <summary>
    /// Must be called before the panel shows anything, because UpdateState needs the car id,
    /// upgrade type and level that Set stores.
    /// </summary>
    public void Link(ContextOwner owner, int carId, UpgradeName upgradeType, int upgradeLevel)
	{
        m_owner = owner;
		gameObject.SetActive(true);
		Set(carId, upgradeType, upgradeLevel);
	}


	void Set(int carId, UpgradeName upgradeType, int upgradeLevel)
	{
		this.carId = carId;
		this.upgradeType = upgradeType;
		this.upgradeLevel = upgradeLevel;

		// The cost is computed from the upgrade data read here, so these two lines must stay in
		// this order.
		m_upgrade = m_carUpgradeService.GetUpgradeByLevel<IUpgrade>(upgradeType, upgradeLevel, carId).baseUpgradeData;
        m_cost = m_carUpgradeService.GetUpgradeCost(m_upgrade, carId);
        
		UpdateState();
	}

	void UpdateState()
	{
		m_state = GetCurrentUpgradeState();
        m_carPart = null;

		// Clearing first leaves at most one handler per event after each refresh.
		RemoveEvents();

		// An installed upgrade does not change further, so no upgrade events are followed.
		if (m_state != CarUpgradeState.Installed)
		{
			m_carUpgradeService.UpgradeCollectedEvent += OnUpgradeStateChanged;
			m_carUpgradeService.UpgradeStartedEvent += OnUpgradeStateChanged;
			m_carUpgradeService.UpgradeProcessedEvent += OnUpgradeStateChanged;
			m_carUpgradeService.UpgradeInstalledEvent += OnUpgradeInstalled;
		}

		// Collected and Unlocked share one path because UpdateStateBuy moves a collected upgrade
		// straight into processing.
		switch (m_state)
		{
			case CarUpgradeState.Unlocked:
			case CarUpgradeState.Collected:
				UpdateStateBuy(m_state);
				break;
			case CarUpgradeState.InProcess:
				SetVisualState(stateInProcess.gameObject);
				UpdateStateProcess();
				break;

            case CarUpgradeState.Locked:
				SetVisualState(stateLocked);
				break;
			case CarUpgradeState.Processed:
				SetVisualState(stateProcessed);
				break;
			case CarUpgradeState.Installed:
				SetVisualState(stateInstalled);
				break;
			default:
				// Any state not listed here is treated as an error.
				throw new ArgumentOutOfRangeException();
		}
	}

	CarUpgradeState GetCurrentUpgradeState()
	{
		return m_carUpgradeService.GetUpgradeState(carId, upgradeType, upgradeLevel);
	}

	void HideAllStates()
	{
		UIUtils.SetActive(stateLocked, false);
		UIUtils.SetActive(stateBuy, false);
		UIUtils.SetActive(stateNoMoney, false);
		UIUtils.SetActive(stateNoParts, false);
		UIUtils.SetActive(stateBuyParts, false);
		UIUtils.SetActive(stateInProcess, false);
		UIUtils.SetActive(stateProcessed, false);
		UIUtils.SetActive(stateInstalled, false);
	}

	void SetVisualState(GameObject visualState)
	{
		// Switches only when the target differs or is not active in the hierarchy, such as after
		// OnDisable cleared m_visualState. Repeated refreshes of the same shown state skip the
		// hide-all pass, and a null m_visualState never reaches the activeInHierarchy check.
		if (m_visualState != visualState || !m_visualState.activeInHierarchy)
		{
			m_visualState = visualState;
			HideAllStates();
			UIUtils.SetActive(visualState, true);
		}
	}

	void UpdateStateBuy(CarUpgradeState upgradeState)
	{
		GameObject buyView = null;

		// A collected upgrade is started at once. The state is read again because
		// SetUpgradeInProcess may change it; if it is no longer Unlocked, buyView stays null and
		// the view set by the nested UpdateState call is kept.
		if(upgradeState == CarUpgradeState.Collected)
		{
			SetUpgradeInProcess();
			upgradeState = GetCurrentUpgradeState();
		}

		if (upgradeState == CarUpgradeState.Unlocked)
		{
			buyView = stateBuy;

            m_requiredPartsCount = CarDrawingsAndPartsUtils.GetCarPartsRequiredCount(carId, upgradeType, upgradeLevel);

            // Removed before adding so repeated refreshes do not stack this handler.
            m_inventory.InventoryItemsChangedEvent -= OnInventoryItemsChanged;
			m_inventory.InventoryItemsChangedEvent += OnInventoryItemsChanged;

            m_carPart = m_inventory.GetCarPart(upgradeType, upgradeLevel);
            bool needParts = (m_requiredPartsCount > 0);
			// Part badges show only when parts are required.
			partsBagdes.ForEach(item => UIUtils.SetActive(item, needParts));
			if(needParts)
			{
                int haveCount = (m_carPart != null ? m_carPart.count : 0);
				string partsString = string.Format(LocDB.Get("#ui_car_parts_count"), haveCount, m_requiredPartsCount);
				partsTexts.ForEach(item => UIUtils.SetText(item, partsString));

				// More than half of the parts offers buying the rest for hard currency, a full set
				// allows a normal buy, and anything else shows the not-enough-parts view.
				CarPartsProgressType progressType = CarDrawingsAndPartsUtils.GetCarPartsProgressType(m_carPart, m_requiredPartsCount);
				switch(progressType)
				{
					case CarPartsProgressType.MoreThanHalf:
						buyView = stateBuyParts;
						int priceBuyParts = CarDrawingsAndPartsUtils.GetBuyMissingCarPartsPrice(carId, upgradeType, upgradeLevel);
						if(buyPartsPriceText != null)
						{
							buyPartsPriceText.text = priceBuyParts.FormatCash();
						}
                        GlobalEventSystem.GlobalEventSystem<ShowingSomeCostEvent>.Raise(new ShowingSomeCostEvent()
                        {
                            storeItemType = StoreItemType.Hard,
                            costValue = priceBuyParts,
                            availableForSale = true
                        });
                        break;
					case CarPartsProgressType.Full:
						buyView = stateBuy;
						break;
					default:
						buyView = stateNoParts;
						break;
				}
			}

			// Money is checked only when a plain buy is possible, which includes the case where no
			// parts are required.
			if(buyView == stateBuy)
			{
				// Example: a cost of 500 with 300 money shows the no-money view. The money events
				// stay subscribed, so a top-up refreshes the view.
				bool haveMoney = m_cost <= m_moneyManager.totalMoney;
				if (!haveMoney)
				{
					buyView = stateNoMoney;
				}

				// Added without removing first; the RemoveEvents call at the start of UpdateState
				// keeps them from stacking.
				m_moneyManager.OnMoneyChanged += OnMoneyChanged;
				m_moneyManager.OnGoldChanged += OnMoneyChanged;

				var setupTime = (float)m_upgrade.actualSetupTime;
				var timeString = UIUtils.TimeToString(setupTime);
				var cost = m_cost.FormatCash();

				costTexts.ForEach(item => UIUtils.SetText(item, cost));
                setupTimerTexts.ForEach(item => UIUtils.SetText(item, timeString));
                
                // raise about event
                GlobalEventSystem.GlobalEventSystem<ShowingSomeCostEvent>.Raise(new ShowingSomeCostEvent()
                {
                    storeItemType = StoreItemType.Soft,
                    costValue = m_cost,
                    availableForSale = true
                });
			}
		}

		if (buyView != null)
		{
			SetVisualState(buyView);
		}
	}

	void UpdateStateProcess()
	{
		var cars = DynamicModelManager.Get<CarSelection>();
        // Links the skip panel to the selected car, not to carId. With no car selected, the skip
        // panel stays unlinked.
        if (cars.currentCarId.HasValue)
        {
            stateInProcess.Link(this.m_owner, cars.currentCarId.Value, upgradeType, upgradeLevel);
        }
    }

    void OnMoneyChanged(int cost)
	{
		UpdateState();
	}


	void OnInventoryItemsChanged(List<InventoryItem> items)
	{
		UpdateState();
	}


	void OnUpgradeStateChanged(int carId, UpgradeName upgradeType, int upgradeLevel)
	{
		// Only the car and upgrade type are compared, so an event for any level of this upgrade
		// type refreshes the panel.
		if (this.carId != carId || this.upgradeType != upgradeType)
		{
			return;
		}

		UpdateState();
	}


	void OnUpgradeInstalled(int carId, UpgradeName upgradeType, int upgradeLevel)
	{
		if (this.carId != carId || this.upgradeType != upgradeType)
		{
			return;
		}

		UpdateState();
	}

	public void OnBuyClick()
	{
		if(false == m_carUpgradeService)
		{
			return;
		}

		// Does nothing when this upgrade is already running, for example after a second click.
		if(m_carUpgradeService.HasUpgradeInProcess(carId, upgradeType, upgradeLevel))
		{
			return;
		}

        // When parts are required, the click does nothing unless the inventory holds enough of
        // them.
        if (m_requiredPartsCount > 0 && (null == m_carPart || false == m_carPart.IsEnough(m_requiredPartsCount)))
		{
			return;
		}

		// Goes through the static instance rather than the injected service.
		bool hasMechanics = UpgradeService.instance.HasFreeMechanics();

		// Without a free mechanic, an explanation panel is pushed onto the owner and nothing is
		// charged.
		if (!hasMechanics)
		{
			UINoFreeMechanicsPanelContext noFreeMechanicsContext = this.m_owner.Push<UINoFreeMechanicsPanelContext>();

            noFreeMechanicsContext.Link(m_owner);

			return;
		}

		if (m_cost > m_moneyManager.totalMoney)
		{
			// The message receives the shortfall: a cost of 500 with 300 money passes 200.
			UIModalWindowContext.ShowFormat(
                m_owner,
				"#ui_upgrades_process_upgrades",
				"#upgrades_needcoinsto_process",
				"#ui_close",
				null,
				m_cost - m_moneyManager.totalMoney
			);
		}
        else if (m_inventory.Spend(m_carPart, m_requiredPartsCount))
		{
			// Parts are spent before the upgrade starts, and nothing starts if Spend fails.
			SetUpgradeCollectedAndStartProcess();
		}
	}

	public void OnBuyNoMoneyClick()
	{
        UIShopContext.Show(this.m_owner, DB.Meta.StoreItemType.Soft, UIShopContext.ShopEnteredReasonType.UpgradeBuying);
	}

	public void OnBuyPartsClick()
	{
        // Uses owned parts first. Otherwise it tries to buy the missing ones, with UpdateState as
        // the callback, and shows a parts-farming message if that purchase cannot start.
        if (m_inventory.Spend(m_carPart, m_requiredPartsCount))
		{
			SetUpgradeCollectedAndStartProcess();
		}
		else if(false == CarDrawingsAndPartsUtils.TryBuyMissingCarParts(m_owner, carId, upgradeType, upgradeLevel, UpdateState))
		{
			UIModalWindowContext.Show(
                m_owner,
				"#ui_car_parts_farm_title",
				"#ui_car_parts_farm_message",
				"#ui_ok"
			);
		}
	}

	public void OnInstallClick()
	{
		// Installing is allowed only from Processed; the installed view is then set directly.
		if (IsUpgradeState(CarUpgradeState.Processed))
		{
			m_carUpgradeService.SetUpgradeInstalled(carId, upgradeType, upgradeLevel);
			SetVisualState(stateInstalled);
		}
	}

	public void OnNavigationClick()
	{
        CarPartsNavigationInfo info = ItemNavigation.FindCarPart(upgradeType, upgradeLevel, carId);
        UINavigatorContext context = m_owner.Push<UINavigatorContext>();
        // The callback refreshes only while the panel is active, because the navigator can return
        // after the panel was hidden.
        context.LinkWithBuyParts(info, () =>
        {
            //Refresh
            if (this.gameObject.activeInHierarchy)
                this.UpdateState();
        });

        // Counterpart to the ShowingSomeCostEvent raised while prices are shown.
        GlobalEventSystem.GlobalEventSystem<HidingSomeCostEvent>.Raise(new HidingSomeCostEvent());
    }

    bool IsUpgradeState(CarUpgradeState carUpgradeState)
	{
        return m_carUpgradeService.IsUpgradeState(carId, upgradeType, upgradeLevel, carUpgradeState);
	}

	void SetUpgradeCollectedAndStartProcess()
	{
        SetUpgradeInProcess();
	}

	void SetUpgradeInProcess()
	{
		// Money handlers are removed first so a money change from the charge below does not
		// re-enter UpdateState. The cost is taken only if the service accepted the start, and the
		// final UpdateState subscribes again to whatever the new state needs.
		m_moneyManager.OnMoneyChanged -= OnMoneyChanged;
        m_moneyManager.OnGoldChanged -= OnMoneyChanged;

        if(m_carUpgradeService.SetUpgradeInProcess(carId, upgradeType, upgradeLevel, m_upgrade.actualSetupTime))
        {
            m_moneyManager.SubMoney(m_cost);
        }

        UpdateState();
	}
}
