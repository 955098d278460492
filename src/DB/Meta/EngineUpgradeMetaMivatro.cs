/*
 * Engine upgrade record in the upgrade database. It stores its own id, name, a baseRef id and
 * three percentages, and takes every shared upgrade field (names, icon, level, cost, upgrade name,
 * rating) from the UpgradeMetaMivatro record that baseRef points to. Apply adds to a target
 * upgrade's engine torque, rpm at max torque and rev limiter values derived from the min and max
 * upgrades through LerpPercentAdd with the matching percentage.
 */
using System;
using DB.Meta;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class EngineUpgradeMetaMivatro : ZalviRel.IDbItem, IUpgrade
    {
        [SerializeField] private int m_id;
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }


        public string name;

        [SerializeField] public int baseRef;

        public int maxTorquePercent;
        public int rpmAtMaxTorquePercent;
        public int revLimiterPercent;


        /// <summary>
        /// Read from DatabasesAccessor.Instance when the object is constructed, and used as the
        /// default database when no db argument is given.
        /// </summary>
        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;

        /// <summary>
        /// True when the given schema, or the default upgrade database, holds an element with id
        /// baseRef; lets callers test for the base record before reading the properties below,
        /// which all go through GetBaseRef.
        /// </summary>
        public bool HasBaseRef(UpgradeMetaZalviRel db = null)
        {
            if (db == null)
            {
                db = m_DBAccessorRef.dbUpgradeMetaMivatro;
            }
            return db.ContainsElementById<UpgradeMetaMivatro>(baseRef);
        }

        public UpgradeMetaMivatro GetBaseRef(UpgradeMetaZalviRel db = null)
        {
            if (db == null)
            {
                db = m_DBAccessorRef.dbUpgradeMetaMivatro;
            }
            return db.GetElementById<UpgradeMetaMivatro>(baseRef);
        }


        public override string ToString()
        {
            return "#" + id + ": " + name;
        }


        public int upgradeLevelInterfaceGetter => upgradeLevel;
        public int creditsCostInterfaceGetter => creditsCost;

        public UpgradeMetaMivatro baseUpgradeData => GetBaseRef();
        
        #region IUpgrade
        /// <summary>
        /// Each getter looks up the base record again on every read; the setters are empty, so
        /// assignments through IUpgrade are discarded and the values stay those of the base record.
        /// </summary>
        public string locName
        {
            get => GetBaseRef().locName;
            set { }
        }

        public string locDesc
        {
            get => GetBaseRef().locDesc;
            set { }
        }

        public string icon
        {
            get => GetBaseRef().icon;
            set { }
        }

        public int upgradeLevel
        {
            get => GetBaseRef().upgradeLevel;
            set { }
        }

        public int creditsCost
        {
            get => GetBaseRef().creditsCost;
            set { }
        }

        public UpgradeName upgradeName
        {
            get => GetBaseRef().upgradeName;
            set { }
        }

        public int rating
        {
            get => GetBaseRef().rating;
            set { }
        }
        #endregion

        /// <summary>
        /// For each of the three engine values, adds LerpPercentAdd of the min and max upgrades'
        /// value with this record's percentage, so a second call adds the amount again.
        /// </summary>
        public void Apply(CarUpgradeInfo.UpgradeDesc target, CarUpgradeInfo upgradeInfo)
        {
            var targetValues = target.baseDesc.pelvaLixDesc;
            var minValues = upgradeInfo.minUpgrade.baseDesc.pelvaLixDesc;
            var maxValues = upgradeInfo.maxUpgrade.baseDesc.pelvaLixDesc;

            targetValues.engine.maxTorque += (this).LerpPercentAdd(minValues.engine.maxTorque, maxValues.engine.maxTorque, maxTorquePercent);
            targetValues.engine.rpmAtMaxTorque += (this).LerpPercentAdd(minValues.engine.rpmAtMaxTorque, maxValues.engine.rpmAtMaxTorque, rpmAtMaxTorquePercent);
            targetValues.engine.revLimiter += (this).LerpPercentAdd(minValues.engine.revLimiter, maxValues.engine.revLimiter, revLimiterPercent);
        }
    }
}
