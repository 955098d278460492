/*
 * Previews a car part drop. It hides itself for an empty item; otherwise it shows the upgrade type
 * image and, as stars, the level parsed from the item's string id.
 */
using DB.Meta.SmallSerializables;
using UnityEngine;

namespace UI.SmallComponents
{
    public class StageCarPartRewardPreview : MonoBehaviour
    {
        public StarsBar starsBar;
        public UpgradeTypeSpriteArray upgradeType;

        public void Link(DropItem item)
        {
            gameObject.SetActive(!item.isEmpty);
            if (!item.isEmpty)
            {
                var upgradeName = InventoryUtils.GetCarUpgradeType(item.stringId);
                upgradeType.SetUpgradeTypeImage(upgradeName);

                var rank = InventoryUtils.ExtractItem_Level(item.stringId);
                starsBar.Set(rank);
            }
        }
    }
}
