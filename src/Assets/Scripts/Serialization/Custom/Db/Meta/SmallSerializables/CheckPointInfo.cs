/*
 * Serializable checkpoint setup with a reward, a time limit that defaults to -1 and a distance
 * ratio; number is not serialized.
 */
using System;
using ZalviRel;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    [CustomType]
    public class CheckPointInfo
    {
        public DropReward reward;
        public float timeLimit = -1f;
        public float distanceRatio;

        [NonSerialized]
        public int number;
    }
}
