/*
 * A garage row for one car upgrade, identified by car id, upgrade name and level. Link stores this
 * identity, sets the car image and localized texts, and calls UpdateState. UpdateState asks
 * UpgradeService for the state and shows the timer panel while the upgrade is in process, or the
 * install button once it is processed. The other members use the stored identity and service, so
 * Link must run first.
 */
using Core;
using DI;
using UI.SmallComponents;
using UnityEngine;
using TMPro;

public class CarUpgradeItem : MonoBehaviour
{
    [Header("Info")]
    public CarHardcodedImage carHardcodedImage;

    public LocalizedTextMeshPro categoryText;
    public LocalizedTextMeshPro partText;
    
    [Header("In Process")]
    public TextMeshProUGUI processTimerText;

    public GameObject processPanel;
    
    [Header("Processed")]
    public GameObject installButton;
    
    [HideInInspector]
    public CarUpgradeState state;
    
    private int m_carId;
    private DB.Meta.UpgradeName m_upgradeName;
    private int m_upgradeLevel;
    
    UpgradeService m_carUpgradeService;
    private ContextOwner m_contextOwner;


    public void Link(ContextOwner contextOwner, int carId, DB.Meta.UpgradeName upgradeName, int upgradeLevel)
    {
        m_contextOwner = contextOwner;
        // The service is resolved once and kept when the row is linked again.
        m_carUpgradeService = m_carUpgradeService ?? DependencyInjector.Resolve<UpgradeService>();
        m_carId = carId;
        m_upgradeName = upgradeName;
        m_upgradeLevel = upgradeLevel;

        carHardcodedImage.Set(carId);
        categoryText.SetTag(UpgradeUtils.GetUpgradeNameTag(m_upgradeName));
        partText.SetTag(UpgradeUtils.GetNameTag(m_upgradeName, m_upgradeLevel));

        UpdateState();
    }
    
    public void UpdateState()
    {
        state = m_carUpgradeService.GetUpgradeState(m_carId, m_upgradeName, m_upgradeLevel);

        UIUtils.SetActive(this.processPanel, state == CarUpgradeState.InProcess);
        UIUtils.SetActive(this.installButton, state == CarUpgradeState.Processed);
        
        if (state == CarUpgradeState.InProcess)
        {
            OnUpgradeTimerChanged();
        }
    }

    /// <summary>
    /// deltaTime is ignored. Each call reads the current timer from the service again.
    /// </summary>
    public void OnUpgradeTimerChanged(float deltaTime = 0)
    {
        var timer = m_carUpgradeService.GetSetupTimer(m_carId, m_upgradeName, m_upgradeLevel);
        this.processTimerText.text = UIUtils.TimeToString(timer, true);
    }

    /// <summary>
    /// True only when all three parts of the identity match.
    /// </summary>
    public bool Compare(int carId, DB.Meta.UpgradeName upgradeName, int upgradeLevel)
    {
        return m_carId == carId && m_upgradeName == upgradeName && m_upgradeLevel == upgradeLevel;
    }

    /// <summary>
    /// The skip modal opens only while the upgrade is in process. In any other state, the click
    /// does nothing.
    /// </summary>
    public void OnSkipClick()
    {
        if (this.state == CarUpgradeState.InProcess)
        {
            var modal = m_contextOwner.Push<UIUpgradeSkipModal>();
            modal.Link( m_carId, m_upgradeName, m_upgradeLevel);
        }
    }

    public void OnGoToClick()
    {
        States.State<GarageGUIState>().GoToUpgradeImmediately(m_carId, m_upgradeName);
    }

    /// <summary>
    /// The row hides itself only when the service reports a successful install. Otherwise it stays
    /// as it is.
    /// </summary>
    public void OnInstallClick()
    {
        if (this.state != CarUpgradeState.Processed)
        {
            return;
        }
        
        var isInstalled = m_carUpgradeService.SetUpgradeInstalled(m_carId, m_upgradeName, m_upgradeLevel);

        if (isInstalled)
        {
            Hide();
        }
    }

    void Hide()
    {
        this.gameObject.SetActive(false);
    }
}
