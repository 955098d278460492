/*
 * Card for one level of one upgrade type. Init fills its image, state panel, name, description and
 * stars. UpdateSelection then decides whether this level is the one to preview for the selected
 * car, and the install event re-runs that check while the card is enabled.
 */
using DB;
using DB.Meta;
using DynamicModels;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class UpgradeModuleCardTemplate : BaseContext
{
    public int carId;
    public UpgradeName upgradeType;
    public int upgradeLevel;
    
    [Header("Info")]
    public UI.SmallComponents.UpgradeImage upgradeImage;
    public TextMeshProUGUI upgradeNameText;
    public TextMeshProUGUI upgradeDescriptionText;

    [Header("Stars")]
    public StarsBar starsBar;

    [Header("State")]
    public UpgradeStatePanel upgradeStatePanel;

    [Header("Completed")]
    public GameObject lockedPanel;

    private UpgradeService m_upgradeService;
    private CarSelection m_carSelection;
    
    private UpgradeMetaMivatro m_upgrade;
    /// <summary>
    /// Highest level of this upgrade for the car passed to Init.
    /// </summary>
    private int m_maxUpdatesCount;

    private void Awake()
    {
        m_upgradeService = DI.DependencyInjector.Resolve<UpgradeService>();
    }

    private void OnEnable()
    {
        m_upgradeService.UpgradeInstalledEvent += OnUpgradeInstalled;
        // Init reads m_carSelection through UpdateSelection, so the card must have been enabled
        // once before Init is called.
        m_carSelection = m_carSelection ?? DynamicModelManager.Get<CarSelection>();
    }

    private void OnDisable()
    {
        m_upgradeService.UpgradeInstalledEvent -= OnUpgradeInstalled;
    }

    public void Init(int carId, UpgradeName upgradeName, int upgradeLevel, ContextOwner owner)
    {
        this.carId = carId;
        upgradeType = upgradeName;
        this.upgradeLevel = upgradeLevel;

        if (upgradeImage != null)
        {
            upgradeImage.Set(upgradeType, upgradeLevel);
        }

        if (upgradeStatePanel != null)
        {
            upgradeStatePanel.Link(owner, carId, upgradeType, upgradeLevel);
        }

        UIUtils.SetText(upgradeNameText, UpgradeUtils.GetName(upgradeType, upgradeLevel), true);
        UIUtils.SetText(upgradeDescriptionText, UpgradeUtils.GetDescription(upgradeType, upgradeLevel), false);

        m_maxUpdatesCount = m_upgradeService.GetMaxUpgradeLevel(carId, upgradeType);

        starsBar.Set(upgradeLevel);

        UpdateState();
    }

    void UpdateState()
    {
        UpdateSelection();
    }

    void UpdateSelection()
    {
        // Uses the currently selected car rather than the carId field.
        int carId = m_carSelection.currentCarId.Value;

        bool upgradeInstalled = m_upgradeService.IsUpgradeInstalled(carId, upgradeType, upgradeLevel);

        // An installed level is chosen only when it is the maximum level. An uninstalled one is
        // chosen only when it is the next to install, or level 1 if nothing is installed. Example:
        // with levels 1 and 2 installed of 5, the level 3 card is selected; with all 5 installed,
        // the level 5 card is.
        if (upgradeInstalled)
        {
            if (upgradeLevel == m_maxUpdatesCount)
            {
                Select();
            }
        }
        else
        {
            int nextLevel = 1;

            var installedUpgrade = m_upgradeService
                .GetLastInstalledUpgrade<IUpgrade>(carId, upgradeType);

            if (installedUpgrade != null)
            {
                nextLevel = installedUpgrade.baseUpgradeData.upgradeLevel + 1;
            }
            
            if (upgradeLevel == nextLevel)
            {
                Select();
            }
        }
    }

    /// <summary>
    /// Selecting means asking the service for preview specs of this type and level; the returned
    /// value is not kept here.
    /// </summary>
    void Select()
    {
      m_upgradeService.GetCarSpecsForPreview(upgradeType, upgradeLevel);
    }

    private void OnUpgradeInstalled(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        if (upgradeName != upgradeType || carId != m_carSelection.currentCarId.Value)
        {
            return;
        }

        UpdateState();
    }
}
