/*
 * Event payload naming the car, upgrade and level just installed.
 */
using DB.Meta;

namespace Utils.CustomEvents
{
	public struct UpgradeInstalledEvent
	{
		public int carId;

		public UpgradeName upgradeName;

		public int upgradeLevel;
	}
}
