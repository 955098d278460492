/*
 * UI targets a story hint can highlight, from screen areas to specific buttons; None is the zero
 * default.
 */
namespace DB.Enums
{
    public enum GameStoryHintHighlightType
    {
        None,
        Back,
        Shop,
        VIP,
        Campaign,
        ChapterReward,
        XRace,
        MonoRace,
        RandomRace,
        Garage,
        CarTiles,
        CarDelivery,
        CarDeliveryConfirmation,
        Upgrades,
        UpgradeFirst,
        UpgradeSkipWithGoldButton,
        Inventory
    }
}
