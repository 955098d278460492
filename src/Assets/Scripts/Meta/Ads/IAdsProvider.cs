/*
 * Ad service contract: rewarded video readiness and display with a result callback, plus
 * interstitial preparation, deferred showing, cancellation and events.
 */
using System;

namespace Ads
{
    public interface IAdsProvider
    {
        event Action InterstitialIsActuallyShownEvent;
        event Action InterstitialIsFailedToLoadEvent;

        bool IsRewardedVideoUnityAdReady();

        CustomAdsResult ShowRewardedVideoUnityAd(Action<CustomShowAdResult> callback);

        void PrepareInterstitial();

        void ShowInterstitialWhenReady();

        void CancelWaitingForInterstitial();
    }
}
