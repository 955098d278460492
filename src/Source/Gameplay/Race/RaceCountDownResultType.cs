/*
 * Lists the results a race countdown can be rated with.
 */
namespace Gameplay.Race
{
    public enum RaceCountDownResultType
    {
        Slow,
        False,
        Success,
        Normal
    }
}
