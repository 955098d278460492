/*
 * Base upgrade record holding localization names, icon, level, credit cost, category, rating and
 * setup time, plus static lists of upgrade categories. It serves as its own base data, while
 * category records such as wheels point to one of these by id and read these fields through it.
 */
using System;
using ZalviRel;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class UpgradeMetaMivatro : IDbItem, IUpgrade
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
        public string locName;
        public string locDesc;
        public string icon;
        public int upgradeLevel;
        public int creditsCost;
        public UpgradeName upgradeName;
        public int rating;
        public int setupTime;

        /// <summary>
        /// A constant 5; nothing in this class compares upgradeLevel against it.
        /// </summary>
        public const int MAX_UPGRADE_LEVEL = 5;

        /// <summary>
        /// Sixteen categories; readonly fixes the array reference, but its elements can still be
        /// reassigned.
        /// </summary>
        public static readonly UpgradeName[] genuineUpgradeNames = new UpgradeName[]
            {
                UpgradeName.Turbo,
                UpgradeName.Ecu,
                UpgradeName.PistonBlock,
                UpgradeName.Exhaust,
                UpgradeName.Crankshaft,
                UpgradeName.Clutch,
                UpgradeName.Differential,
                UpgradeName.Gearbox,
                UpgradeName.Dampers,
                UpgradeName.AntiRoll,
                UpgradeName.Packers,
                UpgradeName.Wheels,
                UpgradeName.Frame,
                UpgradeName.Hood,
                UpgradeName.Spoiler,
                UpgradeName.Bumper
            };

        /// <summary>
        /// The first ten entries of genuineUpgradeNames, Turbo through AntiRoll; Packers, Wheels,
        /// Frame, Hood, Spoiler and Bumper are left out.
        /// </summary>
        public static readonly UpgradeName[] currentlyAvailableUpgrades = new UpgradeName[]
            {
                UpgradeName.Turbo,
                UpgradeName.Ecu,
                UpgradeName.PistonBlock,
                UpgradeName.Exhaust,
                UpgradeName.Crankshaft,
                UpgradeName.Clutch,
                UpgradeName.Differential,
                UpgradeName.Gearbox,
                UpgradeName.Dampers,
                UpgradeName.AntiRoll
            };

        public override string ToString()
        {
            return $"#{id}: {name}";
        }

        public int upgradeLevelInterfaceGetter => upgradeLevel;
        public int creditsCostInterfaceGetter => creditsCost;

        /// <summary>
        /// Returns this record, whereas WheelsUpgradeMetaMivatro looks up its base through baseRef.
        /// </summary>
        public UpgradeMetaMivatro baseUpgradeData => this;

        /// <summary>
        /// The raw setupTime goes through UpgradeService.GetActualSetupTime on every read, so the
        /// result is never stored.
        /// </summary>
        public int actualSetupTime => UpgradeService.GetActualSetupTime( setupTime );

        public void Apply( CarUpgradeInfo.UpgradeDesc target, CarUpgradeInfo upgradeInfo )
        {
        }
    }
}
