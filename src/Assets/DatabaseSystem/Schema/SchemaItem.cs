/*
 * Serializable base row whose id is kept in a Unity-serialized private field, plus a public flag
 * marking generated rows.
 */
using System;
using UnityEngine;

namespace ZalviRel
{
    [Serializable]
    public class SchemaItem : IDbItem
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public bool isGenerated;
    }
}
