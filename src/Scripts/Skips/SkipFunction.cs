using UnityEngine;

using SkipNode = DB.Globals.GlobalParams.AdsParams.SkipNode;

namespace Skips
{
	public static class SkipFunction
	{
		/// <summary>
		/// Calculate cost of time skip
		/// </summary>
		/// <param name="skipTimeSec">Reduced time (in seconds)</param>
		/// <returns>Price of the skip, 0 for zero or negative required time</returns>
		public static int CalculateSkipCost(float skipTimeSec)
		{
			if(skipTimeSec <= 0f)
				return 0;

			var ptr = DB.Globals.GlobalParams.instance.ads.skipFunctionTable;
			// At least two points are needed to interpolate. Otherwise the skip is free.
			if (ptr.Length <= 1)
				return 0;

			// Defaults to the last segment, so times beyond the table extrapolate along it.
			float time0 = ptr[ptr.Length - 2].time, time1 = ptr[ptr.Length - 1].time;
			float cost0 = ptr[ptr.Length - 2].cost, cost1 = ptr[ptr.Length - 1].cost;

			var skipTimeHrs = skipTimeSec;
			for (int i = 1, n = ptr.Length; i < n; i++)
			{
				if (skipTimeHrs <= ptr[i].time)
				{
					time0 = ptr[i-1].time; cost0 = ptr[i-1].cost;
					time1 = ptr[i  ].time; cost1 = ptr[i  ].cost;

					break;
				}
			}

			// Linear interpolation rounded up. For points (60, 1) and (600, 5), 300 gives 1 + 240
			// × 4 / 540 ≈ 2.78, so 3. A segment with non-increasing times gives 0.
			return time1 > time0 ? 
				Mathf.CeilToInt(cost0 + (skipTimeHrs - time0) * (cost1 - cost0) / (time1 - time0)) : 0;
		}
	}
}
