/*
 * Serializable upgrade name paired with its highest allowed level.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
	[Serializable]
	[CustomType]
	public class PlayerCarAvailableUpgrade
	{
		public UpgradeName name;
		public int maxLevel;
    }
}
