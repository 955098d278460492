/*
 * Stores one serializable rivals behaviour model: a rubber-banding type, a base skill, a target
 * curve and a list of rubber-banding table rows. StageMetaMivatro.GetRivals resolves a stage's
 * rival references into records of this type by id. The reference type and database type beside it
 * add no members.
 */
using System;
using DB.Meta.SmallSerializables;
using DB.Meta;
using UnityEngine;
using System.Collections.Generic;
using DB.Enums;

namespace DB.Meta
{
    [Serializable]
    public class RivalsBehaviourModelMeta : ZalviRel.IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string name;
        public RubberBandingType rubberBanding;
        public float baseSkill;
        /// <summary>
        /// The curve is a Unity AnimationCurve serialized with the record.
        /// </summary>
        public AnimationCurve targetCurve;

        public List<RubberBandingTableData> table;

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }
    }

    [System.Serializable]
    public class RivalsBehaviourModelMetaTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class RivalsBehaviourModelMetaDatabase : ZalviRel.BaseSchema<RivalsBehaviourModelMeta>
    {
    }
}
