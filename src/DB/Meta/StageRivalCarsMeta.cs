using System;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class StageRivalCarsMetaMivatro : ZalviRel.IDbItem
    {
        public int rivalCarId = -1;
        public string name;

        public int order;

        public int raceChainId;

        /// <summary>
        /// Shares the stage id scheme, order + raceChainId * 100, so a row here matches the stage
        /// with the same order and chain. Writes are ignored.
        /// </summary>
        public int id
        {
            get { return StageMetaMivatro.OrderAndRaceChainIdToStageId(order, raceChainId); }
            set { }
        }

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }
    }

    [System.Serializable]
    public class StageRivalCarsMetaMivatroTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class StageRivalCarsMetaZalviRel : ZalviRel.BaseSchema<StageRivalCarsMetaMivatro>
    {
    }
}
