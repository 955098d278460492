/*
 * Represents a fuel stack with a fixed localized name and description. Activating it tries to turn
 * one fuel item from the inventory into one unit of fuel, and shows a dialog if the tank is
 * already full.
 */
using DB;
using DB.Enums;
using DB.Meta;
using DI;
using UnityEngine;

public class InventoryItemFuel : InventoryItem
{
    // Constructors
    // ---------------------------------------------------
    public InventoryItemFuel()
    {
        type = InventoryItemType.Fuel;
    }

    public InventoryItemFuel(string stringId, int count)
    {
        type = InventoryItemType.Fuel;
        this.count = count;
        this.stringId = stringId;
    }

    // Overrides
    // ---------------------------------------------------
    public override void Activate(ContextOwner owner)
    {
        InventoryUtils.TryRestoreFuelFromInventory(owner);
    }

    public override string GetName()
    {
        return LocDB.Get("#ui_gTopFuel");
    }

    public override string GetDescription()
    {
        return LocDB.Get("#ui_fuel_description");
    }
}
