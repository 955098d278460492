/*
 * Drives one toggle in the upgrade-type list for a car. After LinkToUpgradeType binds it to an
 * upgrade type, a car id and an UpgradeService, it keeps a star bar and two notifier panels in
 * step with that upgrade's progress, and shows the toggle's on state through a highlight and an
 * icon. Changes from the upgrade service, money, inventory and the global full-specs event all
 * lead into UpdateAvailability. Toggle changes go through UpdateImage, which raises SelectedEvent
 * when the item turns on. Subscriptions made in LinkToUpgradeType are removed only by Release, so
 * call Release before relinking or destroying the item.
 */
using System;
using DB;
using DB.Meta;
using UI.SmallComponents;
using Utils.CustomEvents;
using UnityEngine;


[RequireComponent(typeof(UnityEngine.UI.Toggle))]
public class UpgradeTypeListItemTemplate : MonoBehaviour
{
    /// <summary>
    /// Raised with upgradeType each time UpdateImage runs while the toggle is on, including the
    /// call made from LinkToUpgradeType.
    /// </summary>
    public event Action<UpgradeName> SelectedEvent;

    public UpgradeName upgradeType;
    public UnityEngine.UI.Image highlight;

    [Header("Icons")]
    public UpgradeTypeSpriteArray upgradeSprites;

    [Header("Stars")]
    public StarsBar starsBar;

    [Header("Notifiers")]
    public CarUpgradesAvailablePanel availablePanelNotifier;
    public CarUpgradesProcessPanel processedPanelNotifier;

    private int m_carId;

    private UnityEngine.UI.Toggle m_toggle;
    private UpgradeService m_carUpgradeService;
    private MoneyManager m_moneyManager;

    private Inventory m_inventory;

    private void Awake()
    {
        m_toggle = GetComponent<UnityEngine.UI.Toggle>();
    }

    /// <summary>
    /// Resolves money and inventory, stores the binding, subscribes every handler, then draws the
    /// image and the availability once. Each call adds another set of subscriptions, so calling it
    /// twice without Release makes every handler run twice per event.
    /// </summary>
    public void LinkToUpgradeType(UpgradeName type, UpgradeService upgrades, int carId)
    {
        m_moneyManager = DI.DependencyInjector.Resolve<MoneyManager>();
        m_inventory = Inventory.instance;
        upgradeType = type;
        m_carId = carId;
        m_carUpgradeService = upgrades;
        m_carUpgradeService.UpgradeStartedEvent += OnUpgradeStateChange;
        m_carUpgradeService.UpgradeInstalledEvent += OnUpgradeStateChange;
        m_carUpgradeService.PresetsInstalledEvent += OnPresetsInstalled;
        m_moneyManager.OnMoneyChanged += OnMoneyChanged;
        m_inventory.InventoryItemsChangedEvent += OnInventoryItemsChanged;
        m_inventory.InventoryItemChangedEvent += OnInventoryItemChanged;
        GlobalEventSystem.GlobalEventSystem<CarSpecsFullChangedEvent>.EventHappened += OnCarSpecsFullChanged;
        
        UpdateImage();
        UpdateAvailability();
    }

    private void OnInventoryItemChanged(InventoryItem inventoryItem)
    {
        UpdateAvailability();
    }

    private void OnInventoryItemsChanged(System.Collections.Generic.List<InventoryItem> inventoryItems)
    {
        UpdateAvailability();
    }

    public void Release()
    {
        if (m_carUpgradeService != null)
        {
            m_carUpgradeService.UpgradeStartedEvent -= OnUpgradeStateChange;
            m_carUpgradeService.UpgradeInstalledEvent -= OnUpgradeStateChange;
            m_carUpgradeService.PresetsInstalledEvent -= OnPresetsInstalled;
        }

        if (m_moneyManager != null)
        {
            m_moneyManager.OnMoneyChanged -= OnMoneyChanged;
        }

        if (m_inventory != null)
        {
            m_inventory.InventoryItemsChangedEvent -= OnInventoryItemsChanged;
            m_inventory.InventoryItemChangedEvent -= OnInventoryItemChanged;
        }

        GlobalEventSystem.GlobalEventSystem<CarSpecsFullChangedEvent>.EventHappened -= OnCarSpecsFullChanged;
    }

    private void OnMoneyChanged(int credits)
    {
        UpdateAvailability();
    }

    /// <summary>
    /// Presets can change any upgrade of the car, so only the car id is checked here.
    /// </summary>
    private void OnPresetsInstalled(int carId)
    {
        if(carId == m_carId)
        {
            UpdateAvailability();
        }
    }

    /// <summary>
    /// Ignores events for other cars or other upgrade types.
    /// </summary>
    private void OnUpgradeStateChange(int carId, UpgradeName type, int level)
    {
        if(carId != m_carId || type != upgradeType)
        {
            return;
        }

        UpdateAvailability();
    }
    
    /// <summary>
    /// Reads installed and maximum levels from the service. When the car has no levels of this type
    /// (maxLevel 0 or less), nothing is touched, so the stars and panels keep what they last
    /// showed. Example: installed 2 of max 5 fills 2 stars and links the available panel to level
    /// 3.
    /// </summary>
    private void UpdateAvailability()
    {

        int maxLevel;
        int installedLevel;
        m_carUpgradeService.GetUpgradeProgress(m_carId, upgradeType, out installedLevel, out maxLevel);

        if (maxLevel > 0)
        {
            starsBar.Set(installedLevel);

            if (processedPanelNotifier != null)
            {
                processedPanelNotifier.Link(m_carId, upgradeType);
            }

            if (availablePanelNotifier != null)
            {
                int newLevel = installedLevel + 1;
                availablePanelNotifier.Link(m_carId, upgradeType, newLevel);

            }
        }
    }

    private void OnEnable()
    {
        m_toggle.onValueChanged.AddListener(OnValueChange);
    }

    /// <summary>
    /// RemoveAllListeners clears every listener added from code to the toggle, not only
    /// OnValueChange; listeners set in the Inspector stay.
    /// </summary>
    private void OnDisable()
    {
        m_toggle.onValueChanged.RemoveAllListeners();
    }

    public void OnValueChange(bool isOn)
    {
        UpdateImage();
    }

    private void UpdateImage()
    {
        // LinkToUpgradeType can run before Awake when the object was created inactive, so the
        // toggle is fetched here if it is not yet cached.
        if (m_toggle == null)
        {
            m_toggle = GetComponent<UnityEngine.UI.Toggle>();
        }

        bool on = m_toggle.isOn;
        highlight.gameObject.SetActive(on);

        upgradeSprites.SetUpgradeTypeImage(upgradeType, on);

        if (on)
        {
            SelectedEvent.Call(upgradeType);
        }
    }

    /// <summary>
    /// Preview spec changes are ignored. For real changes the refresh is deferred by one frame, so
    /// it runs after the rest of this frame's handling of the event.
    /// </summary>
    private void OnCarSpecsFullChanged(CarSpecsFullChangedEvent e)
    {
        if (!e.isPreview)
        {
            StartCoroutine(Utils.Timers.CoroutineUtilities.CallOnNextFrame(UpdateAvailability));
        }
    }
}
