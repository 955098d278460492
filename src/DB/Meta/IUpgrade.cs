/*
 * Contract for an upgrade: id, level and credits cost getters, base data, and an Apply step.
 */
namespace DB.Meta
{
    public interface IUpgrade
    {
        int id { get; }

        int upgradeLevelInterfaceGetter { get; }
        int creditsCostInterfaceGetter { get; }

        UpgradeMetaMivatro baseUpgradeData { get; }

        void Apply(CarUpgradeInfo.UpgradeDesc target, CarUpgradeInfo upgradeInfo);
    }
}
