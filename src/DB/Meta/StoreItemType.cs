/*
 * Store item kinds; Money is the same value as Soft, and Gold as Hard.
 */
namespace DB.Meta
{
    public enum StoreItemType
    {
        Common,
        Soft,
        Hard,
        Fuel,
        VIP,
        Containers,
        Mechanics,
        CarUpgradesPack,
        FreeRaceStages,
        Special,
        Reward,
        Money = Soft,
        Gold = Hard
    }
}
