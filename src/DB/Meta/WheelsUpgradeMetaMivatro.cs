/*
 * Wheel upgrade record that holds tyre settings and a baseRef id into the upgrade table. Shared
 * upgrade fields such as localization names, level, cost and rating are not stored here; they are
 * read from that base record on each access. Apply copies the tyre settings onto both the front
 * and rear tyres of a car description.
 */
using System;
using ZalviRel;
using UnityEngine;
using PelvaLixTuning;
using DB.Enums;

namespace DB.Meta
{
    [Serializable]
    public class WheelsUpgradeMetaMivatro : IDbItem, IUpgrade
    {
        [SerializeField]
        private int m_id;
        public int id
        {
            get => m_id;
            set => m_id = value;
        }

        public string name;
        /// <summary>
        /// Id of an UpgradeMetaMivatro record; every delegating property below depends on it.
        /// </summary>
        [SerializeField]
        public int baseRef;
        public int tyreWidth;
        public int tyreProfile;
        public int diskDiameter;
        public int pressure;
        public PelvaLixTyreType tyreType;
        public float frictionMultiplier;
        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;

        /// <summary>
        /// Lets a caller check that baseRef exists in the table before the delegating properties
        /// look it up.
        /// </summary>
        public bool HasBaseRef(UpgradeMetaZalviRel db = null)
        {
            if( db == null ) db = m_DBAccessorRef.dbUpgradeMetaMivatro;
            return db.ContainsElementById<UpgradeMetaMivatro>( baseRef );
        }

        public UpgradeMetaMivatro GetBaseRef( UpgradeMetaZalviRel db = null )
        {
            if( db == null ) db = m_DBAccessorRef.dbUpgradeMetaMivatro;
            return db.GetElementById<UpgradeMetaMivatro>( baseRef );
        }

        public override string ToString()
        {
            return $"#{id}: {name}";
        }

        public int upgradeLevelInterfaceGetter => upgradeLevel;
        public int creditsCostInterfaceGetter => creditsCost;

        public UpgradeMetaMivatro baseUpgradeData => GetBaseRef();

        /// <summary>
        /// Each read does a table lookup, and the empty setter accepts assignments and discards
        /// them.
        /// </summary>
        public string locName { get => GetBaseRef().locName; set {} } 
        public string locDesc { get => GetBaseRef().locDesc; set {} } 
        public string icon { get => GetBaseRef().icon; set {} } 
        public int upgradeLevel { get => GetBaseRef().upgradeLevel; set {} } 
        public int creditsCost { get => GetBaseRef().creditsCost; set {} } 
        public UpgradeName upgradeName { get => GetBaseRef().upgradeName; set {} } 
        public int rating { get => GetBaseRef().rating; set {} } 

        /// <summary>
        /// The front and rear tyres receive identical values from this record.
        /// </summary>
        public void Apply( CarUpgradeInfo.UpgradeDesc target, CarUpgradeInfo upgradeInfo )
        {
            var newDesc = target.baseDesc.pelvaLixDesc;
            ModifyTyres(newDesc.frontTyre);
            ModifyTyres(newDesc.rearTyre);
        }

        /// <summary>
        /// Overwrites width, pressure, profile, disc diameter, friction multiplier and tyre type;
        /// any other tyre settings are left as they were.
        /// </summary>
        private void ModifyTyres(PelvaLix.CarDesc.Tyre target)
        {
            target.width = tyreWidth;
            target.pressure = pressure;
            target.profile = tyreProfile;
            target.discDiam = diskDiameter;
            target.frictionMultiplier = frictionMultiplier;
            target.tyreType = tyreType;
        }
    }
}
