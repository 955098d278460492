// Stand-in for the Google Mobile Ads Unity plugin before v6 (GoogleMobileAds.Api): AdRequest, InterstitialAd, BannerView,
// RewardBasedVideoAd and their event arguments. An ad loads at once (OnAdLoaded is raised by LoadAd) and a rewarded video
// shown is watched to the end (OnAdRewarded is raised by Show).
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        private AdRequest()
        {
        }

        /// <summary>
        /// Build takes no options here, so every request is the same. The plugin's builder can also
        /// add test devices, keywords and extras.
        /// </summary>
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);

        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public enum AdPosition
    {
        Top = 0,
        Bottom = 1,
        TopLeft = 2,
        TopRight = 3,
        BottomLeft = 4,
        BottomRight = 5,
        Center = 6
    }

    public class InterstitialAd
    {
        private bool m_loaded;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public string adUnitId { get; private set; }

        public void LoadAd(AdRequest request)
        {
            m_loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded()
        {
            return m_loaded;
        }

        public void Show()
        {
            if (m_loaded)
            {
                m_loaded = false;
                UnityEngine.Debug.Log("[AdMob] interstitial shown: " + adUnitId);
            }
        }
    }

    public class BannerView
    {
        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            this.adUnitId = adUnitId;
            this.adSize = adSize;
            this.position = position;
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public string adUnitId { get; private set; }
        public AdSize adSize { get; private set; }
        public AdPosition position { get; private set; }
        public bool isShown { get; private set; }

        /// <summary>
        /// Loading leaves the banner hidden until Show is called, and there is no Hide or Destroy.
        /// The plugin's banner appears as soon as it loads.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Show()
        {
            isShown = true;
        }
    }

    public class RewardBasedVideoAd
    {
        private static RewardBasedVideoAd s_instance;
        private string m_loadedAdUnitId;

        private RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance
        {
            get { return s_instance ?? (s_instance = new RewardBasedVideoAd()); }
        }

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            m_loadedAdUnitId = adUnitId;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded()
        {
            return m_loadedAdUnitId != null;
        }

        public void Show()
        {
            if (m_loadedAdUnitId == null)
            {
                return;
            }
            UnityEngine.Debug.Log("[AdMob] rewarded video shown: " + m_loadedAdUnitId);
            m_loadedAdUnitId = null;
            // The reward is fixed at type reward and amount 1, where the plugin reports the reward
            // configured for the ad unit.
            OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
        }
    }
}
