using System;

namespace DB.Meta.SmallSerializables
{
    [Serializable]
    public class RaceChainUnlockData
    {
        public int raceChainId;
        public int stageOrder;
    }
}
