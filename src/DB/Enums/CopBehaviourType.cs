/*
 * Three cop behaviour levels; Passive is zero, so it is the default.
 */
namespace DB.Enums
{
    public enum CopBehaviourType
    {
        Passive,
        Normal,
        Agressive
    }
}
