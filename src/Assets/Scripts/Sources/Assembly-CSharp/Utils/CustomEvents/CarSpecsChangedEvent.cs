/*
 * Event payload with car specs, an upgrade meta and an isMax flag.
 */
using DB.Meta;
using DynamicModels.Details;

namespace Utils.CustomEvents
{
	public struct CarSpecsChangedEvent
	{
		public CarSpecs specs;

		public UpgradeMetaMivatro upgrade;

		public bool isMax;
	}
}
