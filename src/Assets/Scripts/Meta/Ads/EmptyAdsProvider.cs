/*
 * No-op IAdsProvider: rewarded videos are never ready, and a requested interstitial is reported as
 * shown at once. This lets AdsManager clear its pending-ad flag without anything appearing.
 */
using Utils;
using System;

namespace Ads
{
    public class EmptyAdsProvider : IAdsProvider
    {
        public event Action InterstitialIsActuallyShownEvent;
        public event Action InterstitialIsFailedToLoadEvent;

        public bool IsRewardedVideoUnityAdReady()
        {
            return false;
        }

        public CustomAdsResult ShowRewardedVideoUnityAd(Action<CustomShowAdResult> callback)
        {
            return CustomAdsResult.NotReady;
        }

        public void PrepareInterstitial()
        {
        }

        public void ShowInterstitialWhenReady()
        {
            InterstitialIsActuallyShownEvent?.Invoke();
        }

        public void CancelWaitingForInterstitial()
        {
        }

    }
}
