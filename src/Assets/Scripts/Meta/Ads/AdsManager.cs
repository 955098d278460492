/*
 * Decides when to show interstitial ads between races and runs rewarded videos. Ads are suppressed
 * during a no-ads period after real-money purchases and, optionally, for VIP players.
 * ConditionalAdsFSM counts race wins against thresholds from the global ads params and raises a
 * desired-ad flag. AdsManager feeds it wins and fuel changes, asks the IAdsProvider to preload an
 * interstitial when the flag goes up, and shows it on entering the world map. The flag is cleared
 * when the provider reports the ad shown or failed. Rewarded videos go straight to the provider,
 * and their outcome is relayed through two events. The no-ads period is a named timer in the
 * injected TimeTracker.
 */
using Ads;
using Command;
using Utils.CustomEvents;
using DB;
using DI;
using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Works in three stages. AthWin waits for admobAthWin wins, then BthWin waits for admobBthWin more
/// wins, then EveryCthWin fires on every admobCthWin-th win from then on. Both providers default to
/// global params and save data; the setters replace them.
/// </summary>
public class ConditionalAdsFSM
{
    public interface IAdsParamsProvider
    {
        DB.Globals.GlobalParams.AdsParams ads { get; }
    }
    public interface IChapterInfoProvider
    {
        bool IsStageCompleted(int stageId);
    }
    public AdShowingCondition adCondition { get; private set; }

    public void SetAdsParamsProvider(IAdsParamsProvider provider)
    {
        m_adsParams = provider;
    }
    public void SetChapterInfoProvider(IChapterInfoProvider provider)
    {
        m_chapterInfoProvider = provider;
    }

    public bool IsVIPCanSkipAds()
    {
        return ads.admobSkipForVIP;
    }

    /// <summary>
    /// Returns to the first stage, clears the counter and drops any pending ad request.
    /// </summary>
    public void Reset()
    {
        m_showAd = false;
        m_winsCounter = 0;
        adCondition = AdShowingCondition.AthWin;
    }

    public bool IsDesiredToShowAd()
    {
        return m_showAd;
    }

    public void ProcessAdShown()
    {
        m_showAd = false;
    }

    private DB.Globals.GlobalParams.AdsParams ads => m_adsParams.ads;

    public ConditionalAdsFSM()
    {
        Reset();
    }

    /// <summary>
    /// A full tank with admobResetOnRefuel set restarts the sequence from AthWin. For example,
    /// current 5 of max 5 resets.
    /// </summary>
    public void ProcessFuelStateChange(int current, int max)
    {
        if (current >= max && ads.admobResetOnRefuel)
        {
            Reset();
        }
    }

    public void ProcessRaceWin()
    {
        // A pending ad not yet shown is dropped at each win, so the flag is only true right after
        // the win that raised it.
        m_showAd = false;

        var stageIdWithAds = ads.admobStageIdWithAds;
        // A negative admobStageIdWithAds turns the gate off. Otherwise wins count only once that
        // stage has at least one successful try.
        if (stageIdWithAds < 0 || m_chapterInfoProvider.IsStageCompleted(stageIdWithAds))
        {
            switch (adCondition)
            {
                case AdShowingCondition.AthWin:
                    ++m_winsCounter;
                    // The counter is at least 1 after the increment, so a threshold below 1 never
                    // matches and this stage never advances.
                    if (m_winsCounter == ads.admobAthWin)
                    {
                        m_winsCounter = 0;
                        m_showAd = true;
                        adCondition = AdShowingCondition.BthWin;
                    }
                    break;

                case AdShowingCondition.BthWin:
                    ++m_winsCounter;
                    if (m_winsCounter == ads.admobBthWin)
                    {
                        m_winsCounter = 0;
                        m_showAd = true;
                        adCondition = AdShowingCondition.EveryCthWin;
                    }
                    break;

                // Example with admobAthWin 3, admobBthWin 2 and admobCthWin 4: ads follow wins 3
                // and 5. This stage then counts from 0 again, giving ads after wins 9, 13, 17 and
                // so on.
                case AdShowingCondition.EveryCthWin:
                    ++m_winsCounter;
                    if (m_winsCounter % ads.admobCthWin == 0)
                    {
                        m_showAd = true;
                    }
                    break;
            }
        }
    }

    private bool m_showAd;
    private int m_winsCounter = 0;

    IAdsParamsProvider m_adsParams = new AdsParamsProvider();
    IChapterInfoProvider m_chapterInfoProvider = new ChapterInfoProvider();

    /// <summary>
    /// Treats a stage as completed once its save statistics record at least one successful try.
    /// </summary>
    class ChapterInfoProvider : ConditionalAdsFSM.IChapterInfoProvider
    {
        public bool IsStageCompleted(int stageId)
        {
            SaveData.StageStatisticsSaveData statisticsProvider
                = SaveData.SaveDataProxy.instance.saveDataManager.Get<
                    SaveData.StageStatisticsSaveData>();
            return statisticsProvider.GetNumberOfSuccessfullTries(stageId) > 0;
        }
    }

    class AdsParamsProvider : IAdsParamsProvider
    {
        public DB.Globals.GlobalParams.AdsParams ads => DB.Globals.GlobalParams.instance.ads;

    }
}

namespace Ads
{
    public class AdsManager : MonoBehaviour
    {
        private const int IOS_GAMEID = 1000001;
        private const int ANDROID_GAMEID = 1000002;

        public const string NO_ADS_TIMER_NAME = "NoAdsTimer";

        //===============EVENTS==============
        public event Action<CustomShowAdResult> RewardedAdResultEvent;
        public event Action<CustomAdsResult> ShowRewardedAdEvent;
        //===============EVENTS END==============


        public bool isRewardedAdActive { get; private set; }

        private IAdsProvider m_adsProvider;
        private ConditionalAdsFSM m_fsm;

        private TimeTracker m_timeTracker;

        //===================================================================================================
        //                                    Initialization
        //===================================================================================================

        void Awake()
        {
            m_fsm = new ConditionalAdsFSM();
            m_adsProvider = new DeviceAdsProvider();

            // A failed load clears the desired flag just as a shown ad does, via
            // OnInterstitialIsFailed.
            m_adsProvider.InterstitialIsActuallyShownEvent += OnInterstitialIsActuallyShown;
            m_adsProvider.InterstitialIsFailedToLoadEvent += OnInterstitialIsFailed;

            CheckGameId();

            GlobalEventSystem.GlobalEventSystem<PurchaseSuccessfulEvent>.EventHappened += OnPurchaseSuccessful;
        }


        void Start()
        {
            // m_timeTracker is only set here, so GetNoAdsTimeLeft and IsShowingNotAllowed depend
            // on Start having run.
            m_timeTracker = DependencyInjector.Resolve<TimeTracker>();

            // Если у игрока уже есть NoAdTime, то не запускаем таймер
            if (GetNoAdsTimeLeft() == -1L)
            {
                SaveData.IapStoreSaveData iapStore = SaveData.SaveDataProxy.instance.Get<SaveData.IapStoreSaveData>();
                // A player with past real-money spending but no timer gets a fresh no-ads period
                // at launch.
                if (iapStore != null && iapStore.realMoneySpendedTimes > 0)
                {
                    StartNoAdsTimer();
                }
            }
            
        }

        private void OnDestroy()
        {
            m_adsProvider.InterstitialIsActuallyShownEvent -= OnInterstitialIsActuallyShown;
            m_adsProvider.InterstitialIsFailedToLoadEvent -= OnInterstitialIsFailed;
            GlobalEventSystem.GlobalEventSystem<PurchaseSuccessfulEvent>.EventHappened -= OnPurchaseSuccessful;
        }

        /// <summary>
        /// Quits the application when the Unity Ads game id, compared as a string, differs from
        /// ANDROID_GAMEID.
        /// </summary>
        private void CheckGameId()
        {
            Debug.Log("[ADS] GID: " + Advertisement.gameId);
            int gameId = 0;

            // Unity Ads gameID: https://docs.unity3d.com/ru/current/Manual/UnityAdsSettings.html
            gameId = ANDROID_GAMEID;
            if (Advertisement.gameId != gameId.ToString())
            {
                Debug.LogError("Wrong platform gameId: " + Advertisement.gameId + " need: " + gameId);
                Application.Quit();
            }
        }

        private void OnEnable()
        {
            // The fuel subscription follows the component's enabled state. Each call resolves
            // FuelService from the injector.
            DependencyInjector.Resolve<FuelService>().FuelStateUpdatedEvent += OnFuelStateChange;
        }

        private void OnDisable()
        {
            DependencyInjector.Resolve<FuelService>().FuelStateUpdatedEvent -= OnFuelStateChange;
        }

        private void OnFuelStateChange(int current, int max)
        {
            m_fsm.ProcessFuelStateChange(current, max);
        }

        private void OnPurchaseSuccessful(PurchaseSuccessfulEvent e)
        {
            // Only real-money store items start the timer. Each such purchase calls SetupTimer
            // again.
            if (e.info.storeItem != null && e.info.storeItem.costType == DB.Meta.CostType.RealMoney)
            {
                StartNoAdsTimer();
            }
        }

        /// <summary>
        /// True only when timed Reward store items are available and a live AdsManager is
        /// registered. Unity's bool conversion on the resolved component treats a destroyed object
        /// as absent.
        /// </summary>
        public static bool IsRewardVideoAvailable()
        {
            if (ShopManager.IsTimedStoreItemsAvailable(DB.Meta.StoreItemType.Reward))
            {
                var adsManager = DependencyInjector.Resolve<AdsManager>();
                if (adsManager)
                {
                    return adsManager.IsRewardedVideoAdReady();
                }
            }
            return false;
        }

        private void StartNoAdsTimer()
        {
            // Hours become whole seconds, truncated. For example, 1.5 hours gives 5400 seconds,
            // and 0.0001 hours gives 0.36, which truncates to 0.
            int secondsNoAds = (int)(3600f * DB.Globals.GlobalParams.instance.ads.noAdsDurationHoursAfterPurchase);
            m_timeTracker.SetupTimer(NO_ADS_TIMER_NAME, secondsNoAds);
        }

        public void CheatReset()
        {
        }

        //===================================================================================================
        //                                    Rewarded ads
        //===================================================================================================
        public bool IsRewardedVideoAdReady()
        {
            return m_adsProvider.IsRewardedVideoUnityAdReady();
        }

        public bool ShowRewardedVideoAd()
        {
            var result = m_adsProvider.ShowRewardedVideoUnityAd(OnRewardedVideoAdShown);
            // isRewardedAdActive stays true from a successful start until the provider's callback
            // reaches OnRewardedVideoAdShown.
            isRewardedAdActive = result == CustomAdsResult.OK;

            ShowRewardedAdEvent.Call(result);

            return isRewardedAdActive;
        }

        private void OnRewardedVideoAdShown(CustomShowAdResult result)
        {
            RewardedAdResultEvent.Call(result);
            isRewardedAdActive = false;
        }


        //===================================================================================================
        //                                    Interstitial ads
        //===================================================================================================

        public void ProcessRaceWin()
        {
            // Returning before the FSM means wins during a no-ads or VIP period do not count
            // toward the thresholds.
            if (IsShowingNotAllowed())
            {
                return;
            }

            m_fsm.ProcessRaceWin();
            if (m_fsm.IsDesiredToShowAd())
            {
                // This only preloads; the show waits for ProcessEnterWorldMap.
                m_adsProvider.PrepareInterstitial();
            }
        }

        public void ProcessEnterWorldMap()
        {
            if (IsShowingNotAllowed())
            {
                return;
            }

            if (m_fsm.IsDesiredToShowAd())
            {
                m_adsProvider.ShowInterstitialWhenReady();
            }
        }

        public void ProcessExitWorldMap()
        {
            // Keeps an interstitial that is still loading from appearing after the player has left
            // the map.
            m_adsProvider.CancelWaitingForInterstitial();
        }

        private void OnInterstitialIsActuallyShown()
        {
            m_fsm.ProcessAdShown();
        }

        private void OnInterstitialIsFailed()
        {
            m_fsm.ProcessAdShown();
        }

        public bool IsShowingNotAllowed()
        {
            // A timer with 0 left, or no timer at all (-1), does not block ads.
            if (GetNoAdsTimeLeft() > 0L)
            {
                return true;
            }

            if (m_fsm.IsVIPCanSkipAds())
            {
                // The VIP exemption applies only when the params allow it and the VIP level is
                // above 0.
                var vipService = DependencyInjector.Resolve<VIPService>();
                if (vipService.currentVIPLevel > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public long GetNoAdsTimeLeft()
        {
            if (m_timeTracker.DoesTimerExist(NO_ADS_TIMER_NAME))
            {
                // Returns -1 when no timer exists, otherwise the tracker's remaining time.
                return m_timeTracker.GetTimeLeft(NO_ADS_TIMER_NAME, true);
            }

            return -1L;
        }
    }

}
