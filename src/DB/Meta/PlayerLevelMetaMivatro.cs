/*
 * Player level record holding only requiredExp under its id; ToString prints both, so id 2 with
 * 500 gives "#2: 500".
 */
using System;
using ZalviRel;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class PlayerLevelMetaMivatro : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        public int requiredExp;

        public override string ToString()
        {
            return $"#{id}: {requiredExp}";
        }
    }
}
