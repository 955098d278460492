/*
 * Defines a serializable table record that stores an id, a name and a gflops value, and gives
 * "#id: name" as its text form. The reference type and schema type beside it add no members and
 * tie the record into the table types.
 */
using System;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class QualityMetaMivatro : ZalviRel.IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string name;

        /// <summary>
        /// A new record starts at 1 unless stored data sets another value.
        /// </summary>
        public float gflops = 1;

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }
    }

    [System.Serializable]
    public class QualityMetaMivatroTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class QualityMetaZalviRel : ZalviRel.BaseSchema<QualityMetaMivatro>
    {
    }
}
