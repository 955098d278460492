/*
 * Serializable record that holds a named float modifier for one stage type, along with float
 * change constraints.
 */
using System;
using ZalviRel;
using UnityEngine;
using DB.Meta.SmallSerializables;

namespace DB.Meta
{
    [Serializable]
    public class CompensatorCoeffMetaMivatro : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }
        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        public string      name;
        /// <summary>
        /// Starts at 1.0 for newly created records until the data sets it.
        /// </summary>
        public float       modifier = 1.0f;
        public StageType    stageType;

        public FloatValueChangeConstraints constraints;
        
        public override string ToString()
        {
            return $"#{id}: {name}";
        }
    }
}
