/*
 * Serializable item entry with a count and a win/attempt ratio, which chancePercent turns into a
 * percentage.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
	[Serializable]
	[CustomType]
	public class ItemChance
	{
		public string itemStringId;
		public int count = 1;
		public int wins = 1;
		public int attempts = 1;

		/// <summary>
		/// Example: wins 1 and attempts 4 give 25. The division is in float, so attempts 0 gives
		/// infinity or NaN.
		/// </summary>
		public float chancePercent => 100f * wins / attempts;

		public override string ToString()
		{
			return string.Format("ItemChance: {0}: count {1}, wins {2}, attempts {3}, chance {4}%", itemStringId, count, wins, attempts, chancePercent);
		}

		/// <summary>
		/// Copies all four fields into a new instance.
		/// </summary>
		public ItemChance Clone()
		{
			return new ItemChance
			{
				itemStringId = itemStringId,
				count = count,
				wins = wins,
				attempts = attempts
			};
		}
	}
}
