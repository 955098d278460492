/*
 * Monologue kinds, declared as Ordinary and Tutorial.
 */
namespace DB.Meta
{
    public enum MonologueType
    {
        Ordinary,
        Tutorial
    }
}
