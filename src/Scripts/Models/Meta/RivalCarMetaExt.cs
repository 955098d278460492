/*
 * Wraps a rival's minRating and maxRating into a Range value.
 */
using Races;

namespace DB.Meta
{
	public static class RivalCarMetaExt
	{
		public static Range GetRatingRange(this RivalCarMetaMivatro rival)
		{
			return new Range(rival.minRating, rival.maxRating);
		}
	}
}
