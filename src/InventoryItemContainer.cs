/*
 * Represents a container stack that opens in one of two ways. Open with an owner passes the ID to
 * ContainerUtils.OpenContainer. Open without an owner generates loot for the ID and adds it
 * straight to the inventory. The icon, name and description come from the ID that InventoryIDs
 * gives for containerType, not from stringId.
 */
using DB;
using DB.Enums;
using DB.Meta;
using UnityEngine;

public class InventoryItemContainer : InventoryItem
{
    public ContainerType containerType;

    // Constructors
    // ---------------------------------------------------
    public InventoryItemContainer()
    {
        type = InventoryItemType.Container;
    }

    public InventoryItemContainer(string stringId, ContainerType containerType, int count = 1)
    {
        type = InventoryItemType.Container;
        this.count = count;
        this.containerType = containerType;
        this.stringId = stringId;
    }

    public InventoryItemContainer(string stringId, int count = 1)
    {
        type = InventoryItemType.Container;
        this.count = count;
        // This constructor looks the type up from the ID; the one above takes it as given.
        containerType = ContainerUtils.GetContainerType(stringId);
        this.stringId = stringId;
    }
    // Overrides
    // ---------------------------------------------------
    public override Sprite GetIcon()
    {
        return InventoryItemIcons.GetSprite(InventoryIDs.GetContainerStringId(containerType));
    }

    public override string GetName()
    {
        // If InventoryIDs gives "x" for the type, the key is "#x_name".
        return LocDB.Get("#" + InventoryIDs.GetContainerStringId(containerType) + "_name");
    }

    public override string GetDescription()
    {
        return LocDB.Get("#" + InventoryIDs.GetContainerStringId(containerType) + "_description_full");
    }

    public override void Activate(ContextOwner owner)
    {
        Open(owner);
    }

    // Scripting API
    // ---------------------------------------------------
    public void Open()
    {
        Open(null);
    }

    public void SilentOpenAll()
    {
        // Each pass spends one unit of this stack and opens it silently. The loop stops once Spend
        // returns false, so a count of 3 gives three openings.
        while (Inventory.instance.Spend(this, 1))
        {
            Open(null);
        }
    }

    public void Open(ContextOwner owner)
    {
        if (owner == null)
        {
            GeneratedLoot loot = ContainerUtils.Generate(stringId);
            // Empty loot adds nothing to the inventory.
            if (!loot.IsEmpty())
            {
                Inventory.instance.AddItems(loot.GetItems());
            }
            return;
        }

        ContainerUtils.OpenContainer(owner, stringId);
    }
}
