/*
 * Builds localization tags and texts for car upgrades, and checks whether a car has an upgrade the
 * player can buy right now. Name and description tags come from the upgrade's DB meta for the
 * given level when it holds a non-empty localized key. Otherwise they are composed as '#' plus the
 * part id plus a suffix, and the Get methods pass those tags to LocDB. Both the meta lookup and
 * the purchase check take UpgradeService from its static instance or from the injector, and give
 * null or false when it is missing.
 */
using DB.Meta;
using DI;

public static class UpgradeUtils
{
    public static string GetUpgradeNameTag(this UpgradeName upgradeName)
    {
        // This tag is per part category with no level: '#' + category name + '_name'.
        return "#" + InventoryUtils.GetCarPartCategoryName(upgradeName) + "_name";
    }

    public static string GetNameTag(UpgradeName upgradeName, int upgradeLevel)
    {
        var meta = FindUpgradeMeta(upgradeName, upgradeLevel);
        if (meta != null && !string.IsNullOrEmpty(meta.locName))
        {
            return meta.locName;
        }

        return "#" + InventoryUtils.GetCarPartStrinId(upgradeName, upgradeLevel) + "_name";
    }

    public static string GetDescriptionTag(UpgradeName upgradeName, int upgradeLevel)
    {
        var meta = FindUpgradeMeta(upgradeName, upgradeLevel);
        if (meta != null && !string.IsNullOrEmpty(meta.locDesc))
        {
            return meta.locDesc;
        }

        return "#" + InventoryUtils.GetCarPartStrinId(upgradeName, upgradeLevel) + "_description";
    }

    public static string GetUpgradeName(UpgradeName upgradeName)
    {
        return LocDB.Get(GetUpgradeNameTag(upgradeName));
    }

    public static string GetName(UpgradeName upgradeName, int upgradeLevel)
    {
        return LocDB.Get(GetNameTag(upgradeName, upgradeLevel));
    }

    public static string GetDescription(UpgradeName upgradeName, int upgradeLevel)
    {
        return LocDB.Get(GetDescriptionTag(upgradeName, upgradeLevel));
    }

    /// <summary>
    /// Есть ли у машины апгрейд, который можно купить прямо сейчас (открыт, хватает деталей и денег)
    /// </summary>
    public static bool HasNewUpgrades(int carId)
    {
        var upgradeService = UpgradeService.instance ?? DependencyInjector.Resolve<UpgradeService>();
        var moneyManager = DependencyInjector.Resolve<MoneyManager>();
        // If any service or the inventory is missing, no purchase can be confirmed, so the check
        // reports false.
        if (upgradeService == null || moneyManager == null || Inventory.instance == null)
        {
            return false;
        }

        foreach (var upgradeName in UpgradeMetaMivatro.currentlyAvailableUpgrades)
        {
            int maxLevel = upgradeService.GetMaxUpgradeLevel(carId, upgradeName);
            // Levels are walked from 1. Only the first level in the Unlocked state is tested,
            // because every path after that test either returns or breaks.
            for (int level = 1; level <= maxLevel; level++)
            {
                if (!upgradeService.IsUpgradeState(carId, upgradeName, level, CarUpgradeState.Unlocked))
                {
                    continue;
                }

                var upgrade = upgradeService.GetUpgradeByLevel<IUpgrade>(upgradeName, level, carId);
                if (upgrade == null)
                {
                    break;
                }

                var carPart = Inventory.instance.GetCarPart(upgradeName, level);
                var partsRequired = CarDrawingsAndPartsUtils.GetCarPartsRequiredCount(carId, upgradeName, level);

                // An upgrade counts as buyable when the part count is sufficient according to
                // CarDrawingsAndPartsUtils and total money is at least this car's cost for the
                // upgrade.
                if (CarDrawingsAndPartsUtils.IsUpgradeAvaliableForBuying(carPart, partsRequired, true)
                    && moneyManager.totalMoney >= upgradeService.GetUpgradeCost(upgrade, carId))
                {
                    return true;
                }

                // следующие уровни закрыты, пока не установлен этот
                break;
            }
        }

        return false;
    }

    private static UpgradeMetaMivatro FindUpgradeMeta(UpgradeName upgradeName, int upgradeLevel)
    {
        var upgradeService = UpgradeService.instance ?? DependencyInjector.Resolve<UpgradeService>();
        if (upgradeService == null)
        {
            return null;
        }

        var upgrades = upgradeService.GetAllUpgradesFromDB(upgradeName);
        if (upgrades == null)
        {
            return null;
        }

        // Returns the first DB entry whose base data matches the requested level; null entries and
        // entries without base data are skipped.
        foreach (var upgrade in upgrades)
        {
            var baseData = upgrade != null ? upgrade.baseUpgradeData : null;
            if (baseData != null && baseData.upgradeLevel == upgradeLevel)
            {
                return baseData;
            }
        }

        return null;
    }
}
