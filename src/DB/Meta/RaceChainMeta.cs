/*
 * Holds one serializable race-chain record under a settable id: a name, a description, a rating
 * requirement, a boss id, a campaign id, a map country point, a maximum car class and a list of
 * unlock entries. The reference type and schema type below add no members of their own.
 */
using System;
using System.Collections.Generic;
using DB.Meta.SmallSerializables;
using DB.Meta;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class RaceChainMetaMivatro : ZalviRel.IDbItem
    {
        public string name;

        public int requiredRating;

        public string description;

        public string mapFoneName;

        public int bossId;

        [SerializeField]
        private int m_id;
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public List<RaceChainUnlockData> unlockedBy;

        public int campaignId;

        public DB.Enums.CountryPointType mapCountryPoint;

        public CarClass maxCarClass;

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        /// <summary>
        /// Gives text such as "#7: name" for id 7. A null name is rendered as empty by string
        /// concatenation.
        /// </summary>
        public override string ToString()
        {
            return "#" + id + ": " + name;
        }
    }

    [System.Serializable]
    public class RaceChainMetaMivatroTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class RaceChainMetaZalviRel : ZalviRel.BaseSchema<RaceChainMetaMivatro>
    {
    }
}
