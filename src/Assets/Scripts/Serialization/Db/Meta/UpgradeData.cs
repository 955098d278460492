/*
 * Gives typed access to the upgrade lists of UpgradeDataMivatro, keyed by upgrade name. Get caches
 * each name's list in a static dictionary, and the id and level lookups both start from Get.
 * Wheels by level are resolved through UpgradeService using the car, and are read directly from
 * the wheel list.
 */
using System.Collections.Generic;
using DB.Enums;
using UnityEngine;

namespace DB.Meta
{
    public static class UpgradeDataExt
    {
	    /// <summary>
	    /// The cache is static and keyed only by name, so whichever UpgradeDataMivatro is queried
	    /// first for a name fixes the list that all later calls get.
	    /// </summary>
	    private static Dictionary<UpgradeName, List<IUpgrade>> m_upgradeCache = new Dictionary<UpgradeName, List<IUpgrade>>();

        public static List<IUpgrade> Get(this UpgradeDataMivatro udata, UpgradeName n)
        {            
	        List<IUpgrade> value;

	        if (!m_upgradeCache.TryGetValue(n, out value))
	        {
		        value = udata.GetTyped<IUpgrade>(n);

		        // Null results are stored too, so a name with no list is never fetched again.
		        m_upgradeCache[n] = value;
            }

            return value;
        }

        public static List<T> GetTyped<T>(this UpgradeDataMivatro udata, UpgradeName n) where T : class, IUpgrade
        {
            switch (n)
            {
            case UpgradeName.Turbo:
                // The `as T` cast turns entries of another type into null elements and keeps the
                // list length.
                return udata.GetTurbo().ConvertAll(x => x as T);              
            case UpgradeName.Ecu:
                return udata.GetEcu().ConvertAll(x => x as T);
            case UpgradeName.PistonBlock:
                return udata.GetPistonBlock().ConvertAll(x => x as T);             
            case UpgradeName.Exhaust:
                return udata.GetExhaust().ConvertAll(x => x as T);             
            case UpgradeName.Crankshaft:
                return udata.GetCrankshaft().ConvertAll(x => x as T);              
            case UpgradeName.Clutch:
                return udata.GetClutch().ConvertAll(x => x as T);              
            case UpgradeName.Differential:
                return udata.GetDifferential().ConvertAll(x => x as T);             
            case UpgradeName.Gearbox:
                return udata.GetGearbox().ConvertAll(x => x as T);              
            case UpgradeName.Dampers:
                return udata.GetDampers().ConvertAll(x => x as T);             
            case UpgradeName.AntiRoll:
                return udata.GetAntiRoll().ConvertAll(x => x as T);             
            case UpgradeName.Packers:
                return udata.GetPackers().ConvertAll(x => x as T);              
            case UpgradeName.Wheels:
                return udata.GetWheels().ConvertAll(x => x as T);
            }

            // Names without a case, such as Frame, Hood, Spoiler or Bumper, yield null.
            return null;
        }

        public static T Get<T>(this UpgradeDataMivatro udata, UpgradeName upgradeName, int id) where T : class, IUpgrade
        {
	        var upgrades = udata.Get(upgradeName);

	        if (upgrades == null)
		        return null;
	        
	        var upgrade = upgrades.Find(x => x.id == id);

            // Returns null when no id matches or when the match is not of type T.
            return upgrade as T;
        }

        public static T GetByLevel<T>(this UpgradeDataMivatro udata, UpgradeName upgradeName, int level, int carId) where T : class, IUpgrade
        {
            var upgrades = udata.Get(upgradeName);
            
            if(upgrades == null)
                return null;

            if (upgradeName == UpgradeName.Wheels)
            {
                // Wheels are looked up per car and level, and the id is then searched in GetWheels
                // directly, not in the cached list.
                int wheelId = UpgradeService.instance.GetWheelUpgradeIdByCarAndLevel(carId, level);
                
                WheelsUpgradeMetaMivatro wheel = udata.GetWheels().Find(x => x.id == wheelId);

                if (wheel == null)
                    return null;

                return wheel.GetBaseRef() as T;
            }
            else
            {
                // For every other upgrade, level is matched against upgradeLevelInterfaceGetter
                // and carId is unused.
                return upgrades.Find(x => x.upgradeLevelInterfaceGetter == level) as T;
            }
        }
    }
}
