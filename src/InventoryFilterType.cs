/// <summary>
/// Inventory filters; 1 to 5 are car part levels, the others begin at 10.
/// </summary>
public enum InventoryFilterType
{
    All = 0,
    CarPartsLevel1 = 1,
    CarPartsLevel2 = 2,
    CarPartsLevel3 = 3,
    CarPartsLevel4 = 4,
    CarPartsLevel5 = 5,
    Fuel = 10,
    CarDrawings = 11,
    Boosters = 12
}
