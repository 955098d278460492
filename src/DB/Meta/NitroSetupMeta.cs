/*
 * Serializable record for one nitro setup: a from and to percent range, a power defaulting to 1, a
 * button color defaulting to white, a glow flag, and start and end clip indexes.
 */
using System;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class NitroSetupMeta : ZalviRel.IDbItem
    {
        /// <summary>
        /// The id is stored in a serialized private field and exposed through the IDbItem property.
        /// </summary>
        [SerializeField]
        private int m_id;
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string name;
        public float fromPercent;
        public float toPercent;
        public float nitroPower = 1f;
        public Color buttonColor = Color.white;
        public bool shouldGlow;
        public int startClipIndex;
        public int endClipIndex;

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }
    }
}
