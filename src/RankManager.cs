/*
 * Tracks the player's rank from rank metadata and unlocked chapters, along with the next rank and
 * the fractional progress toward it. It queues a rank-up notification for any reached rank that is
 * not yet rewarded. Awake must run before Start because it resolves the model and save data. Start
 * runs Load to pick ranks from unlocked chapters, UpdateRank to compute progress and possibly
 * promote, and CheckRewarding to notify. After a server sync only Load and CheckRewarding run, and
 * entering the world map reruns UpdateRank.
 */
using UI.Helpers;
using GlobalEventSystem;
using System;
using System.Collections.Generic;
using DB;
using DB.Globals;
using DB.Meta;
using DI;
using SaveData;
using Utils.CustomEvents;
using UnityEngine;

public class RankManager : MonoBehaviour
{
    #region Events

    /// <summary>
    /// Raised at the end of UpdateRank with the progress value, which is 0 right after a promotion,
    /// and never raised once the top rank is reached.
    /// </summary>
    public event Action<float> NextRankProgressEvent;
    public event Action<RankSurvivalMetaMivatro> RankUpEvent;

    #endregion // Events

    #region Interface

    public RankSurvivalMetaMivatro currentRank { get; private set; }
    public RankSurvivalMetaMivatro nextRank { get; private set; }
    public float nextRankProgress { get; private set; }

    #endregion

    #region Unity lifecycle

    private void Awake()
    {
        SaveDataProxy savesProxy = DependencyInjector.Resolve<SaveDataProxy>();

        m_model = DependencyInjector.Resolve<BaseModel>();
        m_unlockedStagesData = savesProxy.Get<UnlockedStagesSaveData>();
        m_rankSaveData = savesProxy.Get<RankSaveData>();

        // Later code treats the list order as ascending chapterMin and the last element as the top
        // rank.
        m_rankSurvivalMetaGroms = m_model.QueryAll<RankSurvivalMetaMivatro>();

        GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened += OnSynchronized;
        States.onEnterToNewState += OnEnterToNewState;
    }

    private void OnDestroy()
    {
        GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened -= OnSynchronized;
        States.onEnterToNewState -= OnEnterToNewState;
    }

    private void OnSynchronized(PlayerDataHasAppliedFromServerEvent playerDataDownloadedFromServerEvent)
    {
        // Ranks are picked again from the applied chapter data. UpdateRank is not called here, so
        // progress and its event keep their earlier values.
        Load();
        CheckRewarding();
    }

    private void OnEnterToNewState(BaseState baseState)
    {
        if (baseState is WorldMapState)
            UpdateRank();
    }

    private void Start()
    {
        Load();
        UpdateRank();
        // when player is Rank 0, rank will be 0, while nextRank will be 1
        CheckRewarding();
    }

    #endregion

    #region Private members

    private void Load()
    {
        int lastRankId = m_rankSurvivalMetaGroms.Last().id + 1;
        int currentRankId = GetCurrentRankIdByChapters();

        currentRank = m_rankSurvivalMetaGroms.Find(target => target.id == currentRankId);
        // The clamp lets the id run one past the top rank: currentRankId 0 gives 1, and with ids
        // 1..5 a current id of 5 gives 6, which List.Find cannot match, so it returns null.
        int nextRankId = Mathf.Clamp(currentRankId + 1, 1, lastRankId);
        nextRank = m_rankSurvivalMetaGroms.Find(target => target.id == nextRankId);
    }

    private void CheckRewarding()
    {
        // A null currentRank, as when Load finds no rank with the chosen id, skips rewarding.
        if (currentRank != null && !m_rankSaveData.IsRankRewarded(currentRank.id))
        {
            RankUp(currentRank);
        }
    }

    /// <summary>
    /// Walks ranks in list order, keeping the id of each one whose chapterMin is unlocked, and
    /// stops at the first locked one. For example, chapterMins 1, 4, 7 with chapters 1 and 4
    /// unlocked give the second rank's id. An empty list or a locked first rank returns 0.
    /// </summary>
    private int GetCurrentRankIdByChapters()
    {
        int currentRankId = 0;
        SaveDataProxy savesProxy = DependencyInjector.Resolve<SaveDataProxy>();
        // Fetched again from the proxy rather than reusing the field, so the check reads the save
        // data the proxy holds now, as after a server sync.
        m_unlockedStagesData = savesProxy.Get<UnlockedStagesSaveData>();
        foreach (var rank in m_rankSurvivalMetaGroms)
        {
            if (m_unlockedStagesData.IsChapterUnlocked(0, rank.chapterMin))
            {
                currentRankId = rank.id;
            }
            else
            {
                break;
            }
        }

        return currentRankId;
    }

    public void UpdateRank()
    {
        RankSurvivalMetaMivatro lastRank = m_rankSurvivalMetaGroms.Last();
        // When the chapter just before the top rank's chapterMin is unlocked, both fields become
        // the top rank, which makes IsMax true. The return skips saving, rewarding and the
        // progress event.
        if (IsChapterUnlocked(lastRank.chapterMin - 1))
        {
            currentRank = nextRank = lastRank;
            return;
        }

        // A value of 1 or more means the next rank is reached, and each call promotes by at most
        // one rank.
        nextRankProgress = GetNextRankProgress();
        if (nextRankProgress >= 1)
        {
            currentRank = nextRank;

            m_rankSaveData.SetRank(currentRank.id);

            int lastRankId = m_rankSurvivalMetaGroms.Last().id + 1;
            int nextRankId = Mathf.Clamp(currentRank.id + 1, 1, lastRankId);
            nextRank = m_rankSurvivalMetaGroms.Find(target => target.id == nextRankId);

            if (!m_rankSaveData.IsRankRewarded(currentRank.id))
            {
                RankUp(currentRank);
            }
            
            //at the moment of progress growth when the new rank just been reached nextRank is temporal duplication of current rank.
            //so we can right computate nextRankProgress here to prevent its unnecessary growth & call progress UI with new data.
            if (nextRank.id > currentRank.id)
            {
                nextRankProgress = 0;
            }
        }

        NextRankProgressEvent?.Invoke(nextRankProgress);
    }
    
    public bool IsMax()
    {
        return currentRank == nextRank;
    }

    /// <summary>
    /// Counts stages whose raceChainId lies in [currentRank.chapterMin, nextRank.chapterMin) and
    /// returns (unlocked - 1) / total, so 3 of 4 unlocked gives 2/4 = 0.5. With no stages in range,
    /// 0f/0f gives NaN, which fails the &gt;= 1 test in UpdateRank.
    /// </summary>
    private float GetNextRankProgress()
    {
        var chainsToNextRankStages = m_model.QueryAll<StageMetaMivatro>().FindAll(target => target.raceChainId >= currentRank.chapterMin && target.raceChainId < nextRank.chapterMin);
        var unlockedChainsStages = chainsToNextRankStages.FindAll(target => !StagesAvailability.IsLocked(target));
        int totalLevels = chainsToNextRankStages.Count;
        int levelsCompletedWithPlaceAvaliableForNextRank = unlockedChainsStages.Count <= 0 ? 0 : unlockedChainsStages.Count - 1; // unlocked - 1 - means that we are on the last unlocked raceChain on path to next rank
        if (unlockedChainsStages.Count > 0 && unlockedChainsStages.Count == totalLevels) // if all raceChains is unlocked then use latestly unlocked chain finish rank
        {
            var latestChainStage = unlockedChainsStages[unlockedChainsStages.Count - 1];
            if (latestChainStage != null)
            {
                var stageDataSaveData = DependencyInjector.Resolve<SaveDataProxy>().Get<StageStatisticsSaveData>();
                var lastRaceFinishRank = stageDataSaveData.GetFinishRankOnStage(latestChainStage.id);
                // Only a place from 1 to raceMaxSuccessPosition on the last unlocked stage lifts
                // progress to 1; otherwise 4 fully unlocked stages give 3/4 = 0.75.
                if (lastRaceFinishRank > 0 && lastRaceFinishRank <= GlobalParams.instance.general.raceMaxSuccessPosition)
                    levelsCompletedWithPlaceAvaliableForNextRank = totalLevels;
            }
        }
        float progress = (float)levelsCompletedWithPlaceAvaliableForNextRank / (float)totalLevels;
        return progress;
    }

    /// <summary>
    /// Queues a GameEvent_RankUp with the notification manager, then raises RankUpEvent; it does
    /// not mark the rank rewarded.
    /// </summary>
    private void RankUp(RankSurvivalMetaMivatro rank)
    {
        var rankInboxEvent = new GameEvent_RankUp();
        rankInboxEvent.Init(rank);
        GameNotifyManager.instance.AddGameEvent(rankInboxEvent);
        RankUpEvent?.Invoke(rank);
    }

    private bool IsChapterUnlocked(int chapterId)
    {
        var savesProxy = DependencyInjector.Resolve<SaveDataProxy>();
        m_unlockedStagesData = savesProxy.Get<UnlockedStagesSaveData>();
        return m_unlockedStagesData.IsChapterUnlocked(0, chapterId);
    }

    #endregion

    #region Fields

    private List<RankSurvivalMetaMivatro> m_rankSurvivalMetaGroms;
    private BaseModel m_model;
    private UnlockedStagesSaveData m_unlockedStagesData;
    private RankSaveData m_rankSaveData;
    #endregion
    
}
