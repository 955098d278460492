/*
 * Represents a car part stack whose upgrade type and level are parsed from an ID such as
 * "car_part_turbo_3". The name, description and Activate all use that type and level. Activate
 * pushes a navigator context linked to the matching part.
 */
using DB;
using DB.Enums;
using DB.Meta;
using UnityEngine;

public class InventoryItemCarPart : InventoryItem
{
    public UpgradeName upgradeType;
    public int upgradeLevel;
    public bool isRandom;

    public InventoryItemCarPart()
    {
        type = InventoryItemType.CarPart;
    }

    public InventoryItemCarPart(string stringId, int count)
    {
        type = InventoryItemType.CarPart;
        this.count = count;
        this.stringId = stringId;
        upgradeType = InventoryUtils.GetCarUpgradeType(stringId);
        upgradeLevel = InventoryUtils.ExtractItem_Level(stringId);
        isRandom = InventoryUtils.IsCartPartRandomId(stringId);
    }

    public override Sprite GetIcon()
    {
        // Drops the last two characters, turning "car_part_turbo_3" into "car_part_turbo". The ID
        // must have at least two characters, or Substring throws.
        var inventoryItemIconId = stringId.Substring(0, stringId.Length - 2);
        return InventoryItemIcons.GetSprite(inventoryItemIconId);
    }

    public override string GetName()
    {
        return UpgradeUtils.GetName(upgradeType, upgradeLevel);
    }

    public override string GetDescription()
    {
        return UpgradeUtils.GetDescription(upgradeType, upgradeLevel);
    }

    public override void Activate(ContextOwner owner)
    {
        CarPartsNavigationInfo navigationInfo = ItemNavigation.FindCarPart(upgradeType, upgradeLevel);
        UINavigatorContext context = owner.Push<UINavigatorContext>();
        context.Link(navigationInfo);
    }

    public void GenerateIfRandom()
    {
        if (isRandom)
        {
            // isRandom is cleared first, so later calls keep the ID chosen here.
            isRandom = false;
            stringId = InventoryUtils.GenerateRandomIfNeed(stringId);
            upgradeType = InventoryUtils.GetCarUpgradeType(stringId);
        }
    }
}
