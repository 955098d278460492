/*
 * Shows one upgrade slot on a car's upgrade screen as a card. Init picks the upgrade type, then
 * UpdateCardStatus reads the currently selected car's levels, cost and running setup from the
 * upgrade service and the money manager. It then shows either an installed/total count or a live
 * setup timer, plus affordability and completion panels. OnEnable and OnDisable pair up the
 * service and money subscriptions so that money, gold and install events refresh the card, and
 * clicks are passed on through UpgradeCardClickEvent.
 */
using System;
using DB;
using DB.Meta;
using DynamicModels;
using UI.SmallComponents;
using UnityEngine;
using TMPro;

public class UpgradeCardTemplate : MonoBehaviour
{
    public event Action<UpgradeName> UpgradeCardClickEvent;

    public UpgradeName upgradeType;
    
    [Space(15)]
    public UpgradeImage upgradeImage;

    [Space(15)]
    public LocalizedTextMeshPro nameLocText;

    [Space(15)]
    [Space(15)]
    public GameObject informationPanel;
    public GameObject completePanel;

    [Space(15)]
    public TextMeshProUGUI setupTimerText;

    public Color countColorDone = new Color(255, 0.83137256f, 0.4117647f);
    public Color countColor = Color.white;

    [Header("Counts")]
    public TextMeshProUGUI countText;

    [Header("Navigation")]
    public GameObject navigationButton;

    [DI.Dependency]
    private UpgradeService m_carUpgradeService;
    [DI.Dependency]
    private MoneyManager m_moneyManager;

    private CarSelection m_carSelection;
    private bool m_isInited;

    public void Reset()
    {
        // Drops every click listener, so a reused card stops notifying earlier owners.
        UpgradeCardClickEvent = null;
    }

    public void Init(UpgradeName upgradeType)
    {
        this.upgradeType = upgradeType;
        m_isInited = true;

        // When the card is already live, cycling OnDisable and OnEnable rebinds the subscriptions
        // and refreshes the card for the new type. Otherwise only a refresh runs, and activating
        // the object inside it may trigger OnEnable.
        if (isActiveAndEnabled)
        {
            OnDisable();
            OnEnable();
        }
        else
        {
            UpdateCardStatus();
        }

        if (upgradeImage != null)
        {
            upgradeImage.Set(upgradeType);
        }

        if (nameLocText != null)
        {
            nameLocText.SetTag(UpgradeUtils.GetUpgradeNameTag(upgradeType));
        }
    }

    public void UpdateCardStatus()
    {
        if (m_carSelection == null || !m_isInited)
        {
            return;
        }

        // Always unsubscribed first, so repeated refreshes never stack timer handlers; it is added
        // back only while a setup is running.
        m_carUpgradeService.UpgradeTimerChangeEvent -= TickUpdate;

        informationPanel.SetActive(false);

        int level = m_carUpgradeService.GetUpgradesCount(upgradeType);
        int installedLevel = m_carUpgradeService.GetInstalledUpgradeLevel(m_carSelection.currentCarId.Value, upgradeType);

        // A type with no upgrade levels hides the whole card.
        if (level <= 0)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        UIUtils.SetActive(navigationButton, false);

        var upgradeProgress = m_carUpgradeService
            .GetUpgradeInProcess(m_carSelection.currentCarId.Value, upgradeType);
        
        if (upgradeProgress == null)
        {
            setupTimerText.gameObject.SetActive(false);
            countText.gameObject.SetActive(true);

            // For example, 2 installed of 5 shows "2/5" in countColor, and the information panel
            // appears only if totalMoney covers the cost of level 3.
            countText.text = String.Format("{0}/{1}", installedLevel, level);
            countText.color = installedLevel < level ? countColor : countColorDone;

            if (level > installedLevel)
            {
                int cost = m_carUpgradeService
                    .GetUpgradeCost(upgradeType, installedLevel + 1, m_carSelection.currentCarId.Value);
                informationPanel.SetActive(m_moneyManager.totalMoney >= cost);
            }
        }
        else
        {
            countText.gameObject.SetActive(false);
            setupTimerText.gameObject.SetActive(true);

            setupTimerText.text = UIUtils.TimeToString(upgradeProgress.setupTime);
            // Sets the timer text at once instead of waiting for the first timer event.
            TickUpdate();
            m_carUpgradeService.UpgradeTimerChangeEvent += TickUpdate;
        }

        // When every level is installed, the complete panel shows and the button stops responding
        // to clicks.
        bool complete = level == installedLevel;

        completePanel.SetActive(complete);
        GetComponent<UnityEngine.UI.Button>().interactable = !complete;
    }

    private void Awake()
    {
        DI.DependencyInjector.MakeDependenciesInjected(this);

        m_carSelection = DynamicModelManager.Get<CarSelection>();
        // The text's own color replaces the inspector value, so it is restored when the count is
        // not yet full.
        countColor = countText != null ? countText.color : countColor;
    }

    public void OnClick()
    {
        UpgradeCardClickEvent.SafeCall(upgradeType);
    }

    private void OnEnable()
    {
        // Before Init there is no type to show, so nothing is subscribed.
        if (m_carSelection == null || !m_isInited)
        {
            return;
        }

        m_moneyManager.OnMoneyChanged += OnGoldMoneyChanged;
        m_moneyManager.OnGoldChanged += OnGoldMoneyChanged;
        m_carUpgradeService.UpgradeInstalledEvent += OnUpgradeInstalled;
        UpdateCardStatus();
    }

    private void OnDisable()
    {
        // Removing a handler that was never added has no effect, so this also works for cards that
        // returned early in OnEnable.
        m_carUpgradeService.UpgradeTimerChangeEvent -= TickUpdate;
        m_carUpgradeService.UpgradeInstalledEvent -= OnUpgradeInstalled;
        m_moneyManager.OnMoneyChanged -= OnGoldMoneyChanged;
        m_moneyManager.OnGoldChanged -= OnGoldMoneyChanged;
    }

    void OnGoldMoneyChanged(int cost)
    {
        UpdateCardStatus();
    }

    /// <summary>
    /// The default argument lets the same method serve as a timer-event handler and as a direct
    /// call.
    /// </summary>
    void TickUpdate(float deltaTime = 0.0f)
    {
        UIUtils.SetTimerText(
            setupTimerText,
            m_carUpgradeService.GetSetupTimer(m_carSelection.currentCarId.Value, upgradeType));
    }

    void OnUpgradeInstalled(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        if (m_carSelection == null)
        {
            return;
        }

        // Install events for other cars or other upgrade types are ignored.
        if (carId != m_carSelection.currentCarId.Value || upgradeName != upgradeType)
        {
            return;
        }

        UpdateCardStatus();
    }
}
