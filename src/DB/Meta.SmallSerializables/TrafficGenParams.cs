/*
 * Serializable traffic generation settings for one road side: allowed vehicle groups, a free-lane
 * ignore percent and a density.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class TrafficGenParams
    {
        public bool smallCars = true;
        public bool fastCars = true;
        public bool lightTrucks = true;
        public bool heavyTrucks = true;
        public int freeLaneIgnorePercent = -1;

        public float trafficDensity;
        /// <summary>
        /// A memberwise copy is complete here because every field is a value type.
        /// </summary>
        public TrafficGenParams DeepCopy()
        {
            return (TrafficGenParams)MemberwiseClone();
        }
    }
}
