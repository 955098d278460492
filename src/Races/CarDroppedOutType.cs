/*
 * Reasons recorded when a car drops out, Neutralized being zero.
 */
namespace Races
{
    public enum CarDroppedOutType
    {
        Neutralized,
        Damaged
    }
}
