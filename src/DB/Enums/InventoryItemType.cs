/*
 * Inventory item categories such as currencies, fuel, boosters and parts; None is zero.
 */
namespace DB.Enums
{
    public enum InventoryItemType
    {
        None,
        Soft,
        Hard,
        Fuel,
        Booster,
        CarDrawing,
        CarPart,
        Container
    }
}
