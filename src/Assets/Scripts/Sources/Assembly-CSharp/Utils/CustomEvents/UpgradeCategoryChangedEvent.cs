/*
 * Event payload naming the upgrade category now selected.
 */
using DB.Meta;

namespace Utils.CustomEvents
{
	public struct UpgradeCategoryChangedEvent
	{
		public UpgradeName upgradeName;
	}
}
