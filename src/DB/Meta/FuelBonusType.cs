/*
 * Four fuel bonus kinds; AddFuel is the zero default.
 */
namespace DB.Meta
{
    public enum FuelBonusType
    {
        AddFuel,
        AddFuelToMax,
        RefuelToMax,
        UpgradeMax
    }
}
