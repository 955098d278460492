/*
 * Serializable container record with a string id, display name, description, type and an ordered
 * list of cell generators.
 */
using System;
using System.Collections.Generic;
using ZalviRel;
using UnityEngine;
using DB.Enums;
using DB.Meta.SmallSerializables;

namespace DB.Meta
{
    [Serializable]
    public class ContainerMetaMivatro : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }
        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        /// <summary>
        /// ToString shows stringId rather than name, so log output identifies containers by it.
        /// </summary>
        public string       stringId;
        public string       name;
        public string       description;
        public ContainerType type;
        public List<GeneratorCell>  cellGenerators;

        public override string ToString()
        {
            return $"#{id}: {stringId}";
        }
    }
}
