/*
 * Picks a nitro setup for a ratio. Entry 0 is the fallback and is never range-checked, a later
 * matching entry overrides an earlier one, and an empty list throws.
 */
using System.Collections.Generic;

namespace DB.Meta
{
	public static class NitroSetupMetaExtensions
	{
		public static NitroSetupMeta GetMaxSetupForRatio(this List<NitroSetupMeta> nitroParams, float ratio)
		{
			var res = nitroParams[0];

			for (int i = 1, c = nitroParams.Count; i < c; i++)
			{
				var n = nitroParams[i];
				if (n.fromPercent <= ratio && n.toPercent >= ratio)
				{
					res = n;
				}
			}

			return res;
		}
	}
}
