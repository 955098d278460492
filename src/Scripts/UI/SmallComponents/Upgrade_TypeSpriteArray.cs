/*
 * Picks the image for an upgrade type from a sprite array and tints it with an active or inactive
 * colour.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DB.Meta;

namespace UI.SmallComponents
{
    public class UpgradeTypeSpriteArray : SpriteArrayComponent
    {
        /// <summary>
        /// Fixed index of each upgrade type in the sprite array, 0 to 10; the sprites must be
        /// assigned in this order for each type to show its own image. A type missing from the map
        /// makes SetUpgradeTypeImage throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<UpgradeName, int> m_map = new Dictionary<UpgradeName, int >
        {
            { UpgradeName.Turbo        , 0 },
            { UpgradeName.Ecu          , 1 },
            { UpgradeName.PistonBlock  , 2 },
            { UpgradeName.Exhaust      , 3 },
            { UpgradeName.Crankshaft   , 4 },
            { UpgradeName.Clutch       , 5 },
            { UpgradeName.Differential , 6 },
            { UpgradeName.Gearbox      , 7 },
            { UpgradeName.Dampers      , 8 },
            { UpgradeName.AntiRoll     , 9 },
            { UpgradeName.Wheels       , 10},
        };

        public Color activeColor = Color.yellow;
        public Color inactiveColor = Color.gray;

        public void SetUpgradeTypeImage(UpgradeName type)
        {
            // The one-argument form shows the type in the inactive colour.
            SetUpgradeTypeImage(type, false);
        }

        public void SetUpgradeTypeImage(UpgradeName type, bool active)
        {
            SetImageByIndex(m_map[type]);
            SetActiveState(active);
        }

        public void SetActiveState(bool active)
        {
            // Only the colour changes here; the sprite stays as last set.
            m_image.color = active ? activeColor : inactiveColor;
        }
    }
}
