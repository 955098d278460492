/*
 * Defines a serializable rival-car record that names a prefab, a body type and a rating range,
 * stored under a settable id. The reference type and schema type beside it carry no members of
 * their own and only tie the record type to the table types.
 */
using System;
using DB.Meta;
using DB.Meta.SmallSerializables;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class RivalCarMetaMivatro : ZalviRel.IDbItem
    {
        public string name;

        [SerializeField]
        private int m_id;
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string prefabName;

        public CarBodyType carBodyType;

        /// <summary>
        /// minRating and maxRating are kept as two independent ints.
        /// </summary>
        public int minRating;
        public int maxRating;

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;

        public override string ToString()
        {
            return "#" + id + ": " + name;
        }
    }

    [System.Serializable]
    public class RivalCarMetaMivatroTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class RivalCarMetaZalviRel : ZalviRel.BaseSchema<RivalCarMetaMivatro>
    {
    }
}
