/*
 * Serializable rubber-banding row keyed by fromPercent and fromSeconds, with throttle cap, nitro
 * fill rate and nitro switch.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
	[Serializable]
	[CustomType]
	public class RubberBandingTableData
	{
		public float fromPercent;
		public float fromSeconds;
		public float maxThrottle = 1f;
		public float nitroFillrate = 1f;
		public bool useNitro = true;
    }
}
