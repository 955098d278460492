/*
 * Defines a serializable drop record for a stage, with a reward and a name. Its id is computed
 * from order and raceChainId by the same formula as stage ids, so a drop record and a stage share
 * an id.
 */
using System;
using DB.Meta.SmallSerializables;

namespace DB.Meta
{
    [Serializable]
    public class StageDropMetaMivatro : ZalviRel.IDbItem, IDBMeta
    {
        public string name;

        public int order;

        public int raceChainId;
        /// <summary>
        /// The value is computed on every read, and the setter discards what is assigned; order 2
        /// in chain 4 gives id 402.
        /// </summary>
        public int id
        {
            get { return StageMetaMivatro.OrderAndRaceChainIdToStageId(order, raceChainId); }
            set { }
        }

        public DropReward reward;

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }
    }

    [System.Serializable]
    public class StageDropMetaMivatroTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class StageDropMetaZalviRel : ZalviRel.BaseSchema<StageDropMetaMivatro>
    {
    }
}
