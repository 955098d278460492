/*
 * Provides range-percentage helpers for upgrades and two fixed lists of upgrade names.
 */
using DB.Enums;
using UnityEngine;

namespace DB.Meta
{
    public static class UpgradeExt
    {
        /// <summary>
        /// Returns only the percentage share of the span, without adding min: min 10, max 30 and 50
        /// percent gives 10. The upgrade argument is not used.
        /// </summary>
        public static float LerpPercentAdd(this IUpgrade upgr, float min, float max, int percent)
        {
            return (max - min) * percent / 100.0F;
        }

        public static int LerpPercentAdd(this IUpgrade upgr, int min, int max, int percent)
        {
            // Integer division truncates toward zero, so min 0, max 7 and 50 percent gives 3.
            return (max - min) * percent / 100;
        }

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
            UpgradeName.Bumper,
        };


        /// <summary>
        /// A subset of genuineUpgradeNames without Packers, Frame, Hood, Spoiler and Bumper.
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
            UpgradeName.AntiRoll,

            UpgradeName.Wheels,
        };
    }
}
