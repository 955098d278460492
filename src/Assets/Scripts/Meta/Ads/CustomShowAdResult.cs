/*
 * Outcome of an ad show; Finished has the same value as Shown.
 */
namespace Ads
{
    public enum CustomShowAdResult
    {
        Failed,
        Skipped,
        Shown,
        Finished = Shown
    }
}
