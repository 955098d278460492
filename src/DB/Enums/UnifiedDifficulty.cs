/*
 * Difficulty tiers with explicit values 0 to 3, from Easy to VeryHard.
 */
namespace DB.Enums
{
    public enum UnifiedDifficulty
    {
        Easy = 0,
        Normal = 1,
        Hard = 2,
        VeryHard = 3
    }
}
