/*
 * Defines a serializable special-offer record that links a shop item id to an offer category and a
 * list of open conditions, under a settable id. The reference type and database type below add no
 * members and tie the record into the table types.
 */
using System;
using System.Collections.Generic;
using DB.Meta.SmallSerializables;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class SpecialOfferMeta : ZalviRel.IDbItem
    {
        [SerializeField] private int m_id;

        public string name;

        /// <summary>
        /// The shop item is stored only as an int id, with no lookup helper here.
        /// </summary>
        public int shopItemId;

        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public DB.Enums.SpecialOfferCategory category;
        public List<SpecialOfferStateCondition> openConditions;

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }
    }

    [System.Serializable]
    public class SpecialOfferMetaTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class SpecialOfferMetaDatabase : ZalviRel.BaseSchema<SpecialOfferMeta>
    {
    }
}
