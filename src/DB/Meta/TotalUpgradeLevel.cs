/*
 * Upgrade levels whose numeric values equal the level, None being zero.
 */
namespace DB.Meta
{
    public enum TotalUpgradeLevel
    {
        None = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5
    }
}
