/*
 * Implements IAdsProvider with Unity Ads for rewarded videos and AdMob for interstitials. A
 * rewarded show stores the caller's callback. The Unity Ads result handler maps the result to
 * CustomShowAdResult, invokes the callback and clears it. PrepareInterstitial loads an
 * interstitial and ShowInterstitialWhenReady shows it. If the ad has not loaded yet,
 * m_waitingForInterstitial makes the load handler show it on arrival. CancelWaitingForInterstitial
 * or a failed load clears that flag.
 */
using Utils;
using GoogleMobileAds.Api;
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

namespace Ads
{
    public class DeviceAdsProvider : IAdsProvider
    {


        private const string REWARDED_UNITY_ADS_VIDEO_PLACEMENT_ID = "rewardedVideo";
        public const string ADMOB_INTERSTITIAL_ID = "ca-app-pub-0000000000000000/1111111111";

        public event Action InterstitialIsFailedToLoadEvent;
        public event Action InterstitialIsActuallyShownEvent;

        private Action<CustomShowAdResult> m_callback;

        private InterstitialAd m_interstitial;
        /// <summary>
        /// True between a show request that found no loaded ad and the next load, failure, cancel
        /// or prepare.
        /// </summary>
        private bool m_waitingForInterstitial;

        public bool IsRewardedVideoUnityAdReady()
        {
            return Advertisement.IsReady(REWARDED_UNITY_ADS_VIDEO_PLACEMENT_ID);
        }

        public CustomAdsResult ShowRewardedVideoUnityAd(Action<CustomShowAdResult> callback)
        {
            if (!IsRewardedVideoUnityAdReady())
            {
                return CustomAdsResult.NotReady;
            }

            // Only one callback is held, so a second show before the first result replaces it.
            m_callback = callback;

            ShowOptions options = new ShowOptions();
            options.resultCallback = RewarderVideoUnityAdCallback;
            Advertisement.Show(REWARDED_UNITY_ADS_VIDEO_PLACEMENT_ID, options);
            return CustomAdsResult.OK;
        }

        //This is a callback from rewarde UnityAds vidoe landing 
        private void RewarderVideoUnityAdCallback(ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Failed:
                    m_callback.Call(CustomShowAdResult.Failed);
                    break;

                case ShowResult.Finished:
                    m_callback.Call(CustomShowAdResult.Shown);
                    break;

                case ShowResult.Skipped:
                    m_callback.Call(CustomShowAdResult.Skipped);
                    break;
            }

            // Cleared after every result so an earlier callback is not invoked again.
            m_callback = null;
        }

        public void PrepareInterstitial()
        {

            // A new ad object replaces any previous one. Handlers on the old object are not
            // removed here.
            m_waitingForInterstitial = false;
            m_interstitial = new InterstitialAd(ADMOB_INTERSTITIAL_ID);
            AdRequest request = new AdRequest.Builder().Build();
            m_interstitial.OnAdLoaded += OnInterstitialLoaded;
            m_interstitial.OnAdFailedToLoad += OnInterstitialFailedToLoad;
            m_interstitial.LoadAd(request);
        }

        public void CancelWaitingForInterstitial()
        {
            m_waitingForInterstitial = false;
        }

        public void ShowInterstitialWhenReady()
        {
            if (m_interstitial != null && m_interstitial.IsLoaded())
            {
                m_waitingForInterstitial = false;
                m_interstitial.Show();
                // Raised right after Show is called, not on an AdMob display event.
                InterstitialIsActuallyShownEvent?.Invoke();
            }
            else
            {
                // With no earlier PrepareInterstitial, m_interstitial is null and this flag stays
                // set until the next prepare resets it.
                m_waitingForInterstitial = true;
            }
        }

        private void OnInterstitialLoaded(object sender, EventArgs args)
        {
            m_interstitial.OnAdLoaded -= OnInterstitialLoaded;
            m_interstitial.OnAdFailedToLoad -= OnInterstitialFailedToLoad;
            // A loaded ad with no pending request stays unshown until ShowInterstitialWhenReady is
            // called.
            if (m_waitingForInterstitial)
            {
                m_waitingForInterstitial = false;
                ShowInterstitialWhenReady();
            }

        }

        private void OnInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
        {
            m_interstitial.OnAdLoaded -= OnInterstitialLoaded;
            m_interstitial.OnAdFailedToLoad -= OnInterstitialFailedToLoad;
            m_waitingForInterstitial = false;
            InterstitialIsFailedToLoadEvent?.Invoke();
        }
    }
}
