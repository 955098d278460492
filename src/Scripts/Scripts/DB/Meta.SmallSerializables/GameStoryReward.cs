/*
 * Serializable story reward of currencies, experience, vip, a car preset name and a hidden-unlock
 * car id.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
	[Serializable]
	[CustomType]
	public class GameStoryReward
	{
		public int hard;
		public int soft;
		public int experience;
		public int vip;

		public string carPresetName;
        public int hiddenUnlockCarId = -1;

		/// <summary>
		/// The car preset and hidden unlock car do not count here.
		/// </summary>
		public bool IsEssential()
		{
            return hard > 0 || soft > 0 || experience > 0 || vip > 0;
		}
    }
}
