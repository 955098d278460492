/*
 * Pairs a car id with an upgrade record. name and level read through to that record on each
 * access, and ToString reports the pair as an installed upgrade.
 */
using DB.Meta;

public class ClearedUpgrade
{
    public ClearedUpgrade(int carId, CarServiceUpgradeInfo upgradeInfo)
    {
        this.carId = carId;
        this.upgradeInfo = upgradeInfo;
    }

    public int carId { get; private set; }
    public CarServiceUpgradeInfo upgradeInfo { get; private set; }

    public UpgradeName name { get { return upgradeInfo.upgradeName; } }
    public int level { get { return upgradeInfo.upgradeLevel; } }

    public override string ToString()
    {
        string export = string.Format(">> UpgradeMetaMivatro for car[{0}]: upgrade name '{1}', upgrade level '{2}' is installed!", carId, name, level);
        return export;
    }
}
