/*
 * Monologue character record holding a name and an avatar string under an integer id; ToString
 * prints them as "#id: name".
 */
using System;
using ZalviRel;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class MonologueCharacterMetaMivatro : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;
        public string name;
        public string avatar;

        public override string ToString()
        {
            return $"#{id}: {name}";
        }
    }
}
