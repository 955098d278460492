/*
 * A panel shown while no free mechanic is available. It lists the upgrades that are in process and
 * closes itself once a mechanic becomes free. It listens to UpgradeProcessedEvent between
 * OnActivate and OnDeactivate.
 */
using DI;
using UnityEngine;
using SimpleUI;
using DB.Meta;

public class UINoFreeMechanicsPanelContext : BaseContext
{
    [Header("Upgrade Items")]
    public CarUpgradesPanel itemsPanel;

    [Dependency]
    private MoneyManager m_moneyManager;

    private int m_skipCost;
    private UpgradeService m_carUpgradeService;

    private int m_partCost;
    private int m_deliveryCost;

    public override void OnActivate()
    {
        base.OnActivate();
        DependencyInjector.MakeDependenciesInjected(this);
        m_carUpgradeService = DependencyInjector.Resolve<UpgradeService>();
        // The service reference is kept so that OnDeactivate can remove the same handler.
        m_carUpgradeService.UpgradeProcessedEvent += OnUpgradeStateChanged;
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();
        m_carUpgradeService.UpgradeProcessedEvent -= OnUpgradeStateChanged;
    }

    public void Link(ContextOwner owner)
    {
        var carUpgradeService = DependencyInjector.Resolve<UpgradeService>();
        var upgrades = carUpgradeService.GetAllUpgrades (CarUpgradeState.InProcess);
        itemsPanel.Link(owner, upgrades);
        // Checked right away, so if a mechanic is already free the panel closes immediately after
        // linking.
        UpdateState();
    }

    /// <summary>
    /// The event arguments are ignored. Any processed upgrade triggers the check.
    /// </summary>
    private void OnUpgradeStateChanged(int carId, UpgradeName upgradeName, int upgradeLevel)
    {
        UpdateState();
    }

    private void UpdateState()
    {
        if(UpgradeService.instance.HasFreeMechanics())
        {
            Back();
        }
    }
}
