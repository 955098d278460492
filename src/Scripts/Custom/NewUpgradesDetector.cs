using System;
using System.Collections.Generic;
using DB.Meta;
using DI;
using SaveData;

public class NewUpgradesDetector
{
    public event Action<List<HashedUpgrade>, int> NewUpgradesAvailableEvent;

    private readonly Utils.Timers.RareUpdate m_rareUpdate;
    private readonly HashSet<HashedUpgrade> m_knownUpgrades = new HashSet<HashedUpgrade>();
    private readonly List<HashedUpgrade> m_available = new List<HashedUpgrade>();
    private readonly List<HashedUpgrade> m_newUpgrades = new List<HashedUpgrade>();
    private bool m_ignoreInitialState;

    public NewUpgradesDetector(float checkPeriod, bool ignoreInitialState)
    {
        m_rareUpdate = new Utils.Timers.RareUpdate(checkPeriod);
        m_ignoreInitialState = ignoreInitialState;
    }

    public void Update(float deltaTime)
    {
        if (m_rareUpdate.IsReady(deltaTime))
        {
            Detect();
        }
    }

    public void Detect()
    {
        var upgradeService = DependencyInjector.Resolve<UpgradeService>();
        var moneyManager = DependencyInjector.Resolve<MoneyManager>();
        var saveDataProxy = DependencyInjector.Resolve<SaveDataProxy>();
        if (upgradeService == null || moneyManager == null || saveDataProxy == null || Inventory.instance == null)
        {
            return;
        }

        m_available.Clear();
        saveDataProxy.Get<PlayerCarsSaveData>().ForEachPurchasedAndDeliveredCar(car => CollectAvailable(car.id, upgradeService, moneyManager));

        m_newUpgrades.Clear();
        foreach (var upgrade in m_available)
        {
            if (!m_knownUpgrades.Contains(upgrade))
            {
                m_newUpgrades.Add(upgrade);
            }
        }

        m_knownUpgrades.Clear();
        m_knownUpgrades.UnionWith(m_available);

        if (m_ignoreInitialState)
        {
            m_ignoreInitialState = false;
            return;
        }

        if (m_newUpgrades.Count > 0 && NewUpgradesAvailableEvent != null)
        {
            NewUpgradesAvailableEvent(new List<HashedUpgrade>(m_newUpgrades), m_newUpgrades.Count);
        }
    }

    private void CollectAvailable(int carId, UpgradeService upgradeService, MoneyManager moneyManager)
    {
        foreach (var upgradeName in UpgradeMetaMivatro.currentlyAvailableUpgrades)
        {
            int level = upgradeService.GetInstalledUpgradeLevel(carId, upgradeName) + 1;
            if (level > upgradeService.GetMaxUpgradeLevel(carId, upgradeName)
                || !upgradeService.IsUpgradeState(carId, upgradeName, level, CarUpgradeState.Unlocked))
            {
                continue;
            }

            var upgrade = upgradeService.GetUpgradeByLevel<IUpgrade>(upgradeName, level, carId);
            if (upgrade == null)
            {
                continue;
            }

            var carPart = Inventory.instance.GetCarPart(upgradeName, level);
            var partsRequired = CarDrawingsAndPartsUtils.GetCarPartsRequiredCount(carId, upgradeName, level);

            if (CarDrawingsAndPartsUtils.IsUpgradeAvaliableForBuying(carPart, partsRequired, false)
                && moneyManager.totalMoney >= upgradeService.GetUpgradeCost(upgrade, carId))
            {
                m_available.Add(new HashedUpgrade(carId, upgradeName, level));
            }
        }
    }
}
