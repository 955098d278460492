/*
 * Describes one booster record: its type, numeric value and gold cost, plus keys built from its
 * name that are looked up in LocDB for display text.
 */
using System;
using ZalviRel;
using UnityEngine;
using DB.Meta.SmallSerializables;
using DB.Enums;

namespace DB.Meta
{
    [Serializable]
    public class BoosterMetaMivatro : IDbItem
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
        public BoosterType      type;
        public float            value;
        public int              goldCost;
        public string           descriptionLocalizationKey;

        public override string ToString()
        {
            return $"#{id}: {name}";
        }

        /// <summary>
        /// The key comes from name alone, so two boosters with the same name get the same localized
        /// text.
        /// </summary>
        public string GetNameTag()
        {
            return $"#ui_wm_{name}_booster";
        }
        public string GetName()
        {
            return LocDB.Get( GetNameTag() );
        }
        public string GetDescriptionTag()
        {
            return $"#ui_wm_{name}_booster_description";
        }
        public string GetDescription()
        {
            var res = LocDB.Get( GetDescriptionTag() );
            if( type == BoosterType.IncreasedDamageToRivals )
            {
                // value acts as a multiplier here: 1.25 gives (0.25 × 100) = 25, and the int cast
                // drops any fraction toward zero.
                var percent = (int)((value - 1.0f) * 100.0f);
                // The localized text is used as the format string, and the percentage fills its
                // index-0 placeholder; other booster types return the text unchanged.
                res = string.Format( res, percent);
            }
            return res;
        }
    }
}
