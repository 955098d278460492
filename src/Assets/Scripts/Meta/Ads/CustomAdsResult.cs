/*
 * Result of asking for a rewarded ad: OK, or the ad is not ready.
 */
namespace Ads
{
    public enum CustomAdsResult
    {
        OK,
        NotReady
    }
}
