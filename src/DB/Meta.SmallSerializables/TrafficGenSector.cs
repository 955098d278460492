/*
 * Serializable traffic sector: a length and separate generation settings for the forward and
 * opposite sides.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class TrafficGenSector
    {
        public float sectorLength = 1000f;
        public TrafficGenParams forwardSide = new TrafficGenParams();
        public TrafficGenParams oppositeSide = new TrafficGenParams();

        public bool skipAndUseLegacy = false;

        /// <summary>
        /// Each side is copied through its own DeepCopy, so editing the copy's sides leaves this
        /// sector unchanged. A null side makes this throw.
        /// </summary>
        public TrafficGenSector DeepCopy()
        {
            TrafficGenSector result = new TrafficGenSector
            {
                skipAndUseLegacy = skipAndUseLegacy,
                sectorLength = sectorLength,
                forwardSide = forwardSide.DeepCopy(),
                oppositeSide = oppositeSide.DeepCopy(),
            };
            return result;
        }
    }
}
