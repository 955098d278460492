/*
 * Installs an upgrade level on a car at once. When an inventory exists, it removes the parts that
 * level requires. It then fast-installs the level through UpgradeService. Unless forFree is set,
 * it charges gold equal to the skip cost of the setup time and money equal to the upgrade's cost
 * for this car.
 */
using UnityEngine;
using DB;
using DI;
using DB.Enums;
using DB.Meta;
using SelectTuning;
using Skips;
using DynamicModels;

namespace Command
{
    public static class InstallUpgradeCheatCommand
    {
        public static void Execute(int carId, UpgradeName upgradeType, int level = 1, bool forFree = false)
        {
            // find parts
            UpgradeService serv = DependencyInjector.Resolve<UpgradeService>();
            // Levels are 1-based: level 1 reads element 0 of the database list, and level 0 would
            // index -1.
            IUpgrade upg = serv.GetAllUpgradesFromDB(upgradeType)[level - 1];
            Inventory inv = Inventory.instance;
            if (inv != null)
            {
                int partsCountNeeded = CarDrawingsAndPartsUtils.GetCarPartsRequiredCount(carId, upgradeType, level);
                string partStringId = InventoryUtils.GetCarPartStrinId(upgradeType, level);
                InventoryItem part = InventoryUtils.Create(InventoryItemType.CarPart, partStringId, partsCountNeeded);
                inv.Remove(part, true, true);
            }
            serv.FastInstallUpgradeForCar(carId, upgradeType, level);

            // add payment
            if (!forFree)
            {
                MoneyManager mm = DependencyInjector.Resolve<MoneyManager>();
                int skipPrice = SkipFunction.CalculateSkipCost(upg.baseUpgradeData.actualSetupTime);
                mm.SubGold(skipPrice);
                mm.SubMoney(serv.GetUpgradeCost(upg, carId));
            }
        }
    }
}
