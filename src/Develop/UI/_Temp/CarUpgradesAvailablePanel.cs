/*
 * Shows whether one car upgrade can be bought now. The available container appears when the
 * upgrade is unlocked, enough parts are held and the money covers the cost. Otherwise, once the
 * upgrade is unlocked and found, the not-available container appears with a held/required parts
 * count. Link sets the target and refreshes, and OnEnable refreshes as well. Until Link runs, the
 * car id stays -1 and UpdateState returns false without changing anything.
 */
using Core;
using DG.Tweening;
using DI;
using DB;
using DB.Meta;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CarUpgradesAvailablePanel : MonoBehaviour, IGarageNotifier
{
    [Header("Available")]
    public GameObject availableContainer;
    
    [Header("NotAvailable")]
    public GameObject notAvailableContainer;

    public TextMeshProUGUI partsCountText;
    
    private UpgradeService m_upgradeService;
    private MoneyManager m_moneyManager;

    private int m_upgradeLevel;
    private int m_carId = -1; // Should be setted
    private UpgradeName m_upgradeType = UpgradeName.None;
    
    void Awake()
    {
        m_upgradeService = DependencyInjector.Resolve<UpgradeService>();
        m_moneyManager = DependencyInjector.Resolve<MoneyManager>();
    }

    void OnEnable()
    {
        UpdateState();
    }

    /// <summary>
    /// The mode is ignored. The panel refreshes only on enable and on Link.
    /// </summary>
    public void SetUpdateStateMode(GarageNotifierUpdateStateMode mode)
    {
        
    }

    public void Hide()
    {
        UIUtils.SetActive(availableContainer, false);
        UIUtils.SetActive(notAvailableContainer, false);
    }
    
    public void Link(int carId, UpgradeName upgradeType, int upgradeLevel)
    {
        m_carId = carId;
        m_upgradeType = upgradeType;
        m_upgradeLevel = upgradeLevel;

        UpdateState();
    }

    /// <summary>
    /// Returns true only when the available container ends up shown.
    /// </summary>
    public bool UpdateState()
    {
        if (m_carId == -1)
        {
            return false;
        }
        
        // Resolves the service here if Awake has not set it yet.
        m_upgradeService = m_upgradeService ?? DependencyInjector.Resolve<UpgradeService>();
        
        SetActive(availableContainer, false);
        
        if (m_upgradeService.IsUpgradeState(m_carId, m_upgradeType, m_upgradeLevel, CarUpgradeState.Unlocked))
        {
            var upgrade = m_upgradeService.GetUpgradeByLevel<IUpgrade>(m_upgradeType, m_upgradeLevel, m_carId);

            if (upgrade != null)
            {
                var carPart = Inventory.instance.GetCarPart(m_upgradeType, m_upgradeLevel);
                var partsRequired = CarDrawingsAndPartsUtils.GetCarPartsRequiredCount(m_carId, m_upgradeType, m_upgradeLevel);
             
                SetActive(notAvailableContainer, true);

                if (partsRequired > 0)
                {
                    UIUtils.SetActive(partsCountText, true);
                    // For example, 3 parts held of 5 needed shows "3/5". A missing part counts as
                    // 0.
                    UIUtils.SetText(partsCountText, $"{(carPart != null ? carPart.count : 0)}/{partsRequired}", true);
                }
                else
                {
                    UIUtils.SetActive(partsCountText, false);
                }
                
                // Money is checked only after the parts check passes. For example, a cost of 1000
                // with 800 in total money leaves the not-available container showing.
                if (CarDrawingsAndPartsUtils.IsUpgradeAvaliableForBuying(carPart, partsRequired, true))
                {
                    var totalPrice = m_upgradeService.GetUpgradeCost(upgrade, m_carId);
                    
                    if (m_moneyManager.totalMoney >= totalPrice)
                    {
                        SetActive(availableContainer, true);
                        SetActive(notAvailableContainer, false);
                        return true;
                    }
                }
            }
        }

        return false;
    }
    
    private static void SetActive(GameObject target, bool value)
    {
        UIUtils.SetActive(target, value);
    }
}
