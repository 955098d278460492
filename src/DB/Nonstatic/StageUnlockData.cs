/*
 * Serializable value that identifies a stage by race chain and order within the chain.
 */
using System;

namespace DB.Meta.NonStatic
{
    [Serializable]
    public struct StageUnlockData
    {
        public int stageOrder;
        public int raceChainId;

        public int stageId
        {
            get
            {
                // Combines chain and order into one id: chain 3, order 5 gives 305.
                return stageOrder + raceChainId * 100;
            }
        }

        public static StageUnlockData Create(int raceChainId)
        {
            // A chain alone means its first stage, order 1.
            return Create(1, raceChainId);
        }

        public static StageUnlockData Create(int stageOrder, int raceChainId)
        {
            return new StageUnlockData() { stageOrder = stageOrder, raceChainId = raceChainId };
        }

        public static StageUnlockData Create(StageMetaMivatro stage)
        {
            return Create(stage.order, stage.raceChainId);
        }

        public override string ToString()
        {
            return string.Format("[StageUnlockData: stageId={0}]", stageId);
        }

    }

}
