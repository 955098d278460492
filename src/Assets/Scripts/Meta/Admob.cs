/*
 * Requests three kinds of AdMob ads: a rewarded video, an interstitial and a bottom banner. Each
 * is displayed as soon as it finishes loading. Each RequestAndShow method creates or fetches the
 * ad object, attaches load and failure handlers and starts the load. The loaded handler detaches
 * itself and calls the matching Show method, which guards against a missing ad. Failure handlers
 * only detach themselves, so a failed load shows nothing. The ad objects stay in fields, so the
 * Show methods can be called again later.
 */
using UnityEngine;
using System;
using GoogleMobileAds.Api;


public class AdmobDemo : MonoBehaviour
{
    public const string INTERSTITIAL_ID = "ca-app-pub-0000000000000000/1111111111";
    public const string BANNER_ID = "ca-app-pub-0000000000000000/2222222222";
    public const string REWARDED_ID = "ca-app-pub-0000000000000000/3333333333";

    private InterstitialAd interstitial;
    private BannerView bannerView;
    private RewardBasedVideoAd rewardBasedVideo;

    public void RequestAndShowRewardBasedVideo()
    {
        // The rewarded ad is the shared RewardBasedVideoAd.Instance, so handlers added here stack
        // up on that one object across calls. Each handler removes itself the first time it fires.
        this.rewardBasedVideo = RewardBasedVideoAd.Instance;
        // Called when an ad request has successfully loaded.
        this.rewardBasedVideo.OnAdLoaded += OnRewardedLoaded;
        // Called when an ad request failed to load.
        this.rewardBasedVideo.OnAdFailedToLoad += OnRewardedFailedToLoad;
        // Called when the user should be rewarded for watching a video.
        this.rewardBasedVideo.OnAdRewarded += OnRewardBasedVideoRewarded;

        AdRequest request = new AdRequest.Builder().Build();
        // Unlike the interstitial and banner, the rewarded load takes the unit id as a LoadAd
        // argument rather than in a constructor.
        rewardBasedVideo.LoadAd(request, REWARDED_ID);
    }

    // Show reward based asset
    public void ShowRewardBasedVideo()
    {
        if (rewardBasedVideo != null && rewardBasedVideo.IsLoaded())
        {
            rewardBasedVideo.Show();
        }
    }



    private void OnRewardedLoaded(object sender, EventArgs args)
    {
        rewardBasedVideo.OnAdLoaded -= OnRewardedLoaded;
        // Show is reached only through the null and IsLoaded checks in ShowRewardBasedVideo.
        ShowRewardBasedVideo();
    }

    private void OnRewardedFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        rewardBasedVideo.OnAdFailedToLoad -= OnRewardedFailedToLoad;
    }

    private void OnRewardBasedVideoRewarded(object sender, Reward args)
    {
        rewardBasedVideo.OnAdRewarded -= OnRewardBasedVideoRewarded; // stop listening to this event

        string type = args.Type;
        double amount = args.Amount;
    }

    // Usage of interstitial
    public void RequestAndShowInterstitial()
    {
        this.interstitial = new InterstitialAd(INTERSTITIAL_ID);

        AdRequest request = new AdRequest.Builder().Build();

        interstitial.OnAdLoaded += OnInterstitialLoaded;
        interstitial.OnAdFailedToLoad += OnInterstitialFailedToLoad;

        interstitial.LoadAd(request);
    }

    public void ShowInterstitial()
    {
        if (interstitial != null && interstitial.IsLoaded())
        {
            interstitial.Show();
        }
    }

    private void OnInterstitialLoaded(object sender, EventArgs args)
    {
        interstitial.OnAdLoaded -= OnInterstitialLoaded; // stop listening to this event
        ShowInterstitial();
    }

    private void OnInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        interstitial.OnAdFailedToLoad -= OnInterstitialFailedToLoad; // stop listening to this event
    }

    // Usage of banner
    public void RequestAndShowBanner()
    {
        this.bannerView = new BannerView(BANNER_ID, AdSize.Banner, AdPosition.Bottom);

        AdRequest request = new AdRequest.Builder().Build();

        bannerView.OnAdLoaded += OnBannerLoaded;
        bannerView.OnAdFailedToLoad += OnBannerFailedToLoad;

        bannerView.LoadAd(request);
    }

    public void ShowBanner()
    {
        // The banner is checked only for null, not for load state, so ShowBanner can run before
        // the banner has loaded.
        if (bannerView != null)
        {
            bannerView.Show();
        }
    }

    private void OnBannerLoaded(object sender, EventArgs args)
    {
        bannerView.OnAdLoaded -= OnBannerLoaded; // stop listening to this event
        ShowBanner();
    }

    private void OnBannerFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        bannerView.OnAdFailedToLoad -= OnBannerFailedToLoad; // stop listening to this event
    }

}
