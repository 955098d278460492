/*
 * Defines a suspension upgrade record that holds percentage fields and the id of a base upgrade
 * record, and applies those percentages to a car description. The IUpgrade members read through to
 * the base record found by GetBaseRef, so the name, icon, level, cost and rating come from the
 * upgrade table and not from this record. Apply walks the target's front and rear suspension, aero
 * downforce and base widths. To each value it adds the LerpPercentAdd result computed from the
 * matching minimum and maximum upgrade values and one of this record's percentages.
 */
using System;
using DB.Meta;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class SuspensionUpgradeMetaMivatro : ZalviRel.IDbItem, IUpgrade
    {
        [SerializeField] private int m_id;
        public int id
        {
            get { return m_id; }
            set { m_id = value; }
        }


        public string name;

        /// <summary>
        /// Id of a record in the upgrade table. Every IUpgrade getter below depends on this id
        /// resolving.
        /// </summary>
        [SerializeField] public int baseRef;

        /// <summary>
        /// dampers drives most values: spring length, stiffness, bump and rebound, camber, caster,
        /// ackerman and front lock. antiroll drives only the stabilizer, and packers drives only
        /// the two base widths.
        /// </summary>
        public int dampers;
        public int antiroll;
        public int packers;
        public int frontDownforce;
        public int rearDownforce;


        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;

        /// <summary>
        /// Tests whether baseRef exists in the given table, or in the accessor's upgrade table when
        /// db is null. The getters below call GetBaseRef directly, without this check.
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

        /// <summary>
        /// Looked up again on every read; the result is not cached.
        /// </summary>
        public UpgradeMetaMivatro baseUpgradeData => GetBaseRef();
        
        #region IUpgrade
        /// <summary>
        /// Each getter in this region does a fresh GetBaseRef lookup, and each setter discards its
        /// value, so these members act as read-only views of the base record.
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
        /// Adds to the target instead of setting it, so applying the same upgrade twice to one
        /// target doubles the change. Every increment is computed from the min and max
        /// descriptions, never from the target's current value, so the order of the steps does not
        /// affect the result.
        /// </summary>
        public void Apply(CarUpgradeInfo.UpgradeDesc target, CarUpgradeInfo upgradeInfo)
        {
            var targetValues = target.baseDesc.pelvaLixDesc;
            var minValues = upgradeInfo.minUpgrade.baseDesc.pelvaLixDesc;
            var maxValues = upgradeInfo.maxUpgrade.baseDesc.pelvaLixDesc;

            // Front and rear suspension get the same percentages, each measured against its own
            // min and max pair.
            ModifySuspension(targetValues.frontSuspension, minValues.frontSuspension, maxValues.frontSuspension);
            ModifySuspension(targetValues.rearSuspension, minValues.rearSuspension, maxValues.rearSuspension);

            // Caster, ackerman and front lock exist only at the front, and they scale with dampers
            // like the shared suspension values.
            targetValues.frontSuspension.caster += (this).LerpPercentAdd(minValues.frontSuspension.caster, maxValues.frontSuspension.caster, dampers);
            targetValues.aero.frontDownforce += (this).LerpPercentAdd(minValues.aero.frontDownforce, maxValues.aero.frontDownforce, frontDownforce);
            targetValues.aero.rearDownforce += (this).LerpPercentAdd(minValues.aero.rearDownforce, maxValues.aero.rearDownforce, rearDownforce);
            targetValues.frontSuspension.ackerman += (this).LerpPercentAdd(minValues.frontSuspension.ackerman, maxValues.frontSuspension.ackerman, dampers);
            targetValues.frontSuspension.frontLock += (this).LerpPercentAdd(minValues.frontSuspension.frontLock, maxValues.frontSuspension.frontLock, dampers);

            var targetBase = target.baseDesc;
            var minBase = upgradeInfo.minUpgrade.baseDesc;
            var maxBase = upgradeInfo.maxUpgrade.baseDesc;
            // The base widths sit on baseDesc itself, not on pelvaLixDesc, and both scale with
            // packers.
            targetBase.frontBaseWidth += (this).LerpPercentAdd(minBase.frontBaseWidth, maxBase.frontBaseWidth, packers);
            targetBase.rearBaseWidth += (this).LerpPercentAdd(minBase.rearBaseWidth, maxBase.rearBaseWidth, packers);

        }

        /// <summary>
        /// Applies dampers to seven values of one axle and antiroll to its stabilizer, adding each
        /// LerpPercentAdd result to the target axle.
        /// </summary>
        void ModifySuspension(PelvaLix.CarDesc.Suspension target, PelvaLix.CarDesc.Suspension minValues, PelvaLix.CarDesc.Suspension maxValues)
        {
            target.springLength += (this).LerpPercentAdd(minValues.springLength, maxValues.springLength, dampers);
            target.stiffness += (this).LerpPercentAdd(minValues.stiffness, maxValues.stiffness, dampers);
            target.slowBump += (this).LerpPercentAdd(minValues.slowBump, maxValues.slowBump, dampers);
            target.slowRebound += (this).LerpPercentAdd(minValues.slowRebound, maxValues.slowRebound, dampers);
            target.fastBump += (this).LerpPercentAdd(minValues.fastBump, maxValues.fastBump, dampers);
            target.fastRebound += (this).LerpPercentAdd(minValues.fastRebound, maxValues.fastRebound, dampers);
            target.camber += (this).LerpPercentAdd(minValues.camber, maxValues.camber, dampers);
            target.stabilizer += (this).LerpPercentAdd(minValues.stabilizer, maxValues.stabilizer, antiroll);
        }
    }

    [System.Serializable]
    public class SuspensionUpgradeMetaMivatroTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class SuspensionUpgradeMetaZalviRel : ZalviRel.BaseSchema<SuspensionUpgradeMetaMivatro>
    {
    }
}
