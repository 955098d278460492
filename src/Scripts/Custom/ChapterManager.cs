/*
 * Keeps one campaign model per campaign id and answers chapter and stage questions by forwarding
 * each public call to the model the private indexer picks. The map of models is built once, when
 * first needed, from fixed ids, the x-race car ids, every visible car's mono id and a pvp id.
 * Check runs on Start and again whenever server player data is applied. It queues missing
 * chapter-complete events for classic campaigns and then prunes save data. Winning a stage either
 * queues a chapter-complete event or unlocks the next stage in the same chain, unless the chain's
 * reward event is already recorded as done.
 */
namespace Custom
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using UnityEngine;

    using DI;
    using Utils;
    using Utils.CustomEvents;
    using GlobalEventSystem;

    using DB;
    using DynamicModels;
    using SaveData;
    using static Statistics;
    using DB.Meta;

    public class ChapterManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake through InitInstance and handed back through ReleaseInstance in
        /// OnDestroy.
        /// </summary>
        public static ChapterManager instance { get; private set; }

        /// <summary>
        /// Maps campaign id to model. It stays null until PrepareCampaignModels first runs, which
        /// both the indexer and Start trigger.
        /// </summary>
        Dictionary<int, CampaignModel> m_campaigns;

        /// <summary>
        /// Meta database resolved in Start. FindChapterChain and OnWinStage read stage and chain
        /// records from it, so they need Start to have run.
        /// </summary>
        protected BaseModel m_model;


        /// <summary>
        /// Builds the map on demand, so callers need not wait for Start. An unknown id logs an
        /// error and returns null instead of throwing.
        /// </summary>
        CampaignModel this[int campId]
        {
            get
            {
                PrepareCampaignModels();

                if (!m_campaigns.ContainsKey(campId))
                {
                    Trace.LogErrorFormat("No campaign model for id={0} found", campId);
                    return null;
                }

                var model = m_campaigns[campId];

                return model;
            }
        }

        void Awake()
        {
            instance = this.InitInstance(instance);
        }

        void Start()
        {
            m_model = DependencyInjector.Resolve<BaseModel>();
            // The map must be filled before Check, because FixChapterRewardsState walks
            // m_campaigns.Values directly without preparing it first.
            PrepareCampaignModels();
            // Re-runs Check after each server data application, so reward repair and save-data
            // pruning follow the newly applied progress. The handler is removed again in
            // OnDestroy.
            GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened += OnSynchronized;
            Check();
        }

        void AddStdCampaignModel(int campaignId)
        {
            // Dictionary.Add throws on a key that is already present, so every id produced during
            // preparation must be distinct.
            m_campaigns.Add(campaignId, new CampaignModel(campaignId));
        }

        void PrepareCampaignModels()
        {
            // This guard makes preparation run once; later calls keep the existing map.
            if (m_campaigns != null) {
                return;
            }

            // The capacity of 50 only presizes the dictionary; more entries still fit.
            m_campaigns = new Dictionary<int, CampaignModel>(50);
            AddStdCampaignModel(5000);
            AddStdCampaignModel(0);
            // Id 3000 gets a RandomCampaignModel instead of the standard model, and
            // IsNewRandomStagesAvailable reads this entry.
            m_campaigns.Add(3000, new RandomCampaignModel());

            //x race campaigns
            var xRace = DependencyInjector.Resolve<XRace>();
            // The car id list is fetched from XRace again on every iteration. Each car id is
            // turned into its campaign id by CampaignsIds.X_ID.
            for (int i = 0; i < xRace.GetXRaceCarIds().Count; i++)
            {
                int carId = xRace.GetXRaceCarIds()[i];
                int campaignId = CampaignsIds.X_ID(carId);
                AddStdCampaignModel(campaignId);
            }

            //mono race campaigns
            for (int i = 0; i < CarServiceManager.allVisibleCars.Count; i++) 
            {
                // Every visible car gets its own mono campaign whether or not it is owned.
                // GetNewMonoStagesCount filters by purchase later.
                PlayerCarMetaMivatro carMeta = CarServiceManager.allVisibleCars[i];
                int campaignId = CampaignsIds.MONO_ID(carMeta.id);
                AddStdCampaignModel(campaignId);
            }

            //pvp
            AddStdCampaignModel(9000);
        }

        void OnDestroy()
        {
            // Unsubscribing stops the static event from keeping a reference to this destroyed
            // component.
            instance = this.ReleaseInstance(instance);
            GlobalEventSystem<PlayerDataHasAppliedFromServerEvent>.EventHappened -= OnSynchronized;
        }

        void OnSynchronized(PlayerDataHasAppliedFromServerEvent playerDataDownloadedFromServerEvent)
        {
            Check();
        }

        /// <summary>
        /// Reads the chain straight from the meta database by id, without going through any
        /// campaign model.
        /// </summary>
        public RaceChainMetaMivatro FindChapterChain(int chapterId)
        {
            return m_model.GetById<RaceChainMetaMivatro>(chapterId);
        }

        void FixChapterRewardsState()
        {
            // Only classic campaigns are repaired; every other id in the map is skipped.
            foreach (CampaignModel campaign in m_campaigns.Values)
            {
                if ( CampaignsIds.IsClassicCampaign(campaign.campaignId) )
                {
                    FixChapterRewardForCampaign(campaign.campaignId);
                }
            }
        }

        void FixChapterRewardForCampaign(int campaignId)
        {
            // Only the last unlocked chapter is examined, so an earlier chapter with an unclaimed
            // reward gets no event here.
            int chapterId = GetLastUnlockedChapterId(campaignId);
            if ( IsChapterCompletedAndRewardNotClaimed(campaignId, chapterId) )
            {
                // An already queued ChapterComplete event for this chapter id ends the repair.
                // This keeps repeated Check runs, such as one per server sync, from queuing
                // duplicates.
                if ( GameNotifyManager.instance.ContansEvent<GameEvent_ChapterComplete>( (GameEvent_ChapterComplete ev) => ev.chapterId == chapterId ) )
                {
                    return;
                }

                StageMetaMivatro lastStage = GetLastStage(campaignId, chapterId);
                // A chapter without a last stage produces no event, because the event needs a
                // stage id.
                if ( lastStage != null )
                {
                    // Queued with priority true, whereas the event raised from OnWinStage passes
                    // false.
                    CreateCompleteChapterGameEvent(chapterId, lastStage.id, true);
                }
            }
        }

        static void CreateCompleteChapterGameEvent(int chapterId, int stageId, bool priority)
        {
            // Negative chapter ids create no event.
            if ( chapterId >= 0 )
            {
                var evChapterComplete = new GameEvent_ChapterComplete();
                evChapterComplete.Init(chapterId, stageId, priority);
                GameNotifyManager.instance.AddGameEvent(evChapterComplete);
            }
        }

        /// <summary>
        /// Survival campaigns count a duel with exactly one rival as a boss stage. Story campaigns
        /// count any stage whose bossId is not -1. Every other campaign returns false.
        /// </summary>
        static bool IsBossStage(int campaignId, StageMetaMivatro stage)
        {
            if ( CampaignsIds.IsSurvivalCampaign(campaignId) )
            {
                return stage.stageType == StageType.Duel && stage.GetRivalsCount() == 1;
            }

            if ( CampaignsIds.IsStoryCampaign(campaignId) )
            {
                return stage.bossId != -1;
            }

            return false;
        }

        void Check()
        {
            FixChapterRewardsState();

            StageStatisticsSaveData.CleanUnusedData();
            StatisticsSaveData.CleanUnusedData();
            CampaignModel.FilterUnlockSaveData();
        }

        public void GetChapterProgress(int campaignId, int raceChainId, out int completed, out int total)
        {
            // Both counts come from the same campaign model, keyed by race chain id.
            var model = this[campaignId];
            completed = model.GetNumberOfCompletedStages(raceChainId);
            total = model.GetTotalStages(raceChainId);
        }

        /// <summary>
        /// Gets progress for the current chapter divided into races
        /// </summary>
        public string GetStagesProgressString(int campaignId, int raceChainId)
        {
            return this[campaignId].GetStagesProgressString(raceChainId);
        }
            

        /// <summary>
        /// Gets progress for the entire classic campaign divided into chapters
        /// </summary>
        public string GetChaptersProgressString(int campaignId, int currentChapterId)
        {
            return this[campaignId].GetChaptersProgressString(currentChapterId);
        }

        public int GetRoundedRaceChainCompletionPercentage(int campaignId, int raceChainId)
        {
            return this[campaignId].GetRoundedRaceChainCompletionPercentage(raceChainId);
        }

        public bool IsStageCompleted(int campaignId, int stageId)
        {
            return this[campaignId].IsStageCompleted(stageId);
        }

        /// <summary>
        /// Return first startable stage in campaign
        /// </summary>
        public StageMetaMivatro GetFirstAvaliableStage(int campaignId)
        {
            return this[campaignId].GetFirstAvaliableStage();
        }

        /// <summary>
        /// Return last unlocked chapter
        /// </summary>
        public int GetLastUnlockedChapterId(int campaignId)
        {
            return this[campaignId].GetLastUnlockedChapterId();
        }

        /// <summary>
        /// Return list of stages in chapter
        /// </summary>
        public List<StageMetaMivatro> GetStages(int campaignId, int raceChainId)
        {
            return this[campaignId].GetStages(raceChainId);
        }

        /// <summary>
        /// Returns last stage in chapter
        /// </summary>
        public StageMetaMivatro GetLastStage(int campaignId, int raceChainId)
        {
            return this[campaignId].GetLastStage(raceChainId);
        }

        public bool IsLastStage()
        {
            // Reads the stage remembered in RaceContextData and returns false when none is
            // recorded. Otherwise it defers to the three-argument overload with the remembered
            // chain and campaign.
            return RaceContextData.lastStage != null && IsLastStage(RaceContextData.lastStage.id,
                RaceContextData.lastStage.raceChainId, RaceContextData.lastCampaignId);
        }

        public bool IsLastStage(int stageId, int chapterId, int campaignId)
        {
            return this[campaignId].IsLastStage(stageId, chapterId);
        }

        public List<StageMetaMivatro> GetLastUnlockedStages(int campaignId)
        {
            return this[campaignId].GetLastUnlockedStages();
        }

        public bool IsChapterUnlocked(int campaignId, int chapterId)
        {
            return this[campaignId].IsChapterUnlocked(chapterId);
        }

        public bool IsChapterCompleted(int campaignId, int chapterId)
        {
            return this[campaignId].IsChapterCompleted(chapterId);
        }

        public bool IsChapterCompletedAndRewardNotClaimed(int campaignId, int chapterId)
        {
            return this[campaignId].IsChapterCompletedAndRewardNotClaimed(chapterId);
        }

        public bool IsLastCompletedChapterRewardNotClaimed(int campaignId)
        {
            return this[campaignId].IsLastCompletedChapterRewardNotClaimed();
        }

        public bool IsChapterRewardClaimed(int campaignId, int raceChainId)
        {
            return this[campaignId].IsChapterRewardClaimed(raceChainId);
        }

        public void UnlockAllStages(int campaignId, int chapterId)
        {
            this[campaignId].UnlockAllStages(chapterId);
        }

        /// <summary>
        /// Mark chapter rewards claimed and close chapter (series of stages)
        /// </summary>
        public void ForceClaimRewardForChapterAndClose(int campaignId, int chapterId)
        {
            // Calls FinishChapter only. Unlike ClaimRewardForChapterAndClose, it does not mark the
            // reward event completed in ChapterCompletionSaveData.
            this[campaignId].FinishChapter(chapterId);
        }

        /// <summary>
        /// Mark chapter rewards claimed
        /// </summary>
        public void ClaimRewardForChapterAndClose(int campaignId, int chapterId)
        {
            this[campaignId].ClaimRewardForChapterAndClose(chapterId);

            // Recording the reward event as completed makes OnWinStage return early for every
            // later win in this chapter, so it adds no further chapter-complete event or stage
            // unlock.
            var saveDataProxy = DependencyInjector.Resolve<SaveDataProxy>();
            var chapterCompletion = saveDataProxy.Get<ChapterCompletionSaveData>();
            chapterCompletion.SetRewardEventCompleted(chapterId);
        }

        /// <summary>
        /// Return chapters count in campaign
        /// </summary>
        public int GetChaptersCount(int campaignId)
        {
            return this[campaignId].chaptersCount;
        }

        /// <summary>
        /// Return first chapter id in campaign
        /// </summary>
        public int GetFirstChapterId(int campaignId)
        {
            return this[campaignId].firstChapterId;
        }

        /// <summary>
        /// Return last chapter id in campaign
        /// </summary>
        public int GetLastChapterId(int campaignId)
        {
            return this[campaignId].lastChapterId;
        }

        /// <summary>
        /// Return previous chapter
        /// </summary>
        public int GetPrevChapterId(int campaignId, int currentId)
        {
            return this[campaignId].GetPrevChapterId(currentId);
        }

        /// <summary>
        /// Return next chapter
        /// </summary>
        public int GetNextChapterId(int campaignId, int currentId)
        {
            return this[campaignId].GetNextChapterId(currentId);
        }

        /// <summary>
        /// Return all chapter ids
        /// </summary>
        public ReadOnlyCollection<int> GetChapterIds(int campaignId)
        {
            return this[campaignId].GetChapterIdList();
        }

        /// <summary>
        /// Applies a win on the stage as if it had been raced. It records the race context, ranks
        /// the stage first, runs the normal win path and pays out the reward. It then updates try
        /// statistics and raises StageCompletedEvent.
        /// </summary>
        public void CheatStageCompleteWithRewarding(int campaignId, StageMetaMivatro stage)
        {
            RaceContextData.RememberRace(stage, campaignId, RaceType.Race);

            int stageId = stage.id;
            UpdateFinishRank(1, stageId);
            OnWinStage(campaignId, stageId);

            var reward = RewardManager.GetRewardByResult(true, RaceType.Race, true, campaignId);
            var playerManager = DependencyInjector.Resolve<PlayerManager>();
            // Experience is added only when positive, after being rounded up through
            // CeilingExperience.
            if ( reward.actualExperience > 0 )
            {
                int experience = RaceScores.CeilingExperience(reward.actualExperience);
                playerManager.AddExperience(experience);
            }
            var moneyManager = DependencyInjector.Resolve<MoneyManager>();
            moneyManager.AddGold(reward.actualGold);
            moneyManager.AddMoney(reward.actualCoins);
            List<InventoryItem> inventoryItems = reward.GetInventoryItems(false);
            // A null item list means no items; gold and coins are still added above.
            if (inventoryItems != null)
            {
                Inventory.instance.AddItems(inventoryItems);
            }

            var saveDataProxy = DependencyInjector.Resolve<SaveDataProxy>();
            var statisticsSaveData = saveDataProxy.Get<StageStatisticsSaveData>();
            // Counts one try and one success, so the stage statistics show a single winning
            // attempt.
            statisticsSaveData.AddOneTry(stageId);
            statisticsSaveData.AddOneSuccessfullTry(stageId);
            statisticsSaveData.SetFinishRankOnStage(stageId, 1);
            GlobalEventSystem<StageCompletedEvent>.Raise(new StageCompletedEvent()
            {
                stageId = stageId,
                result = StageResultType.Win
            });
        }

        /// <summary>
        /// Lower ranks are better. The stored rank is replaced when the new one is smaller or when
        /// the stored value is zero or below. For example, a stored 3 and a new 1 store 1, and a
        /// stored 1 and a new 2 keep 1. A negative new rank changes nothing.
        /// </summary>
        public static void UpdateFinishRank(int currentFinishRank, int stageId)
        {
            int bestFinishRank;

            if (currentFinishRank >= 0)
            {
                var statisticsSaveData = DependencyInjector.Resolve<SaveDataProxy>().Get<StageStatisticsSaveData>();
                bestFinishRank = statisticsSaveData.GetFinishRankOnStage(stageId);

                if (currentFinishRank < bestFinishRank || bestFinishRank <= 0)
                {
                    statisticsSaveData.SetFinishRankOnStage(stageId, currentFinishRank);
                }
            }
        }

        public bool IsNewRandomStagesAvailable()
        {
            // Uses the id 3000 entry, the RandomCampaignModel, and reports whether it has at least
            // one new stage.
            return this[3000].GetNewStagesCount() > 0;
        }

        public int GetNewMonoStagesCount(PlayerCarsSaveData cars)
        {
            int total = 0;

            // Walks the whole inclusive mono id range. Ids without a model, or whose car is not
            // purchased, add nothing. For example, three purchased cars with 2, 0 and 1 new stages
            // give 3.
            for (int id = CampaignsIds.MONO_ID_MIN; id <= CampaignsIds.MONO_ID_MAX; id++)
            {
                if (
                  m_campaigns.ContainsKey(id) &&
                  cars.IsCarPurchased(CampaignsIds.CarIdFromMonoId(id))
                ) {
                    total += this[id].GetNewStagesCount();
                }
            }

            return total;
        }

        /// <summary>
        /// Only story campaigns react. The map is read directly, so an unknown id is ignored
        /// without the error the indexer would log.
        /// </summary>
        public void OnShowChapter(int campaignId, int chapterOrder)
        {
            if ( CampaignsIds.IsStoryCampaign(campaignId) )
            {
                if ( m_campaigns.ContainsKey(campaignId) )
                {
                    var campaignModel = m_campaigns[campaignId];
                    if ( campaignModel != null )
                    {
                        campaignModel.OnShowChapter(chapterOrder);
                    }
                }
            }
        }

        public void OnWinStage(int campaignId, int stageId)
        {
            // The stage's raceChainId is the chapter used for every check below.
            StageMetaMivatro stage = m_model.GetById<StageMetaMivatro>(stageId);
            int raceChainId = stage.raceChainId;

            var saveDataProxy = DependencyInjector.Resolve<SaveDataProxy>();

            var chapterCompletion = saveDataProxy.Get<ChapterCompletionSaveData>();
            // Once the chain's reward event is recorded as done, a win in it changes nothing here.
            if ( chapterCompletion.IsRewardEventCompleted(raceChainId, m_model) )
            {
                return;
            }

            // Winning the last stage queues a non-priority chapter-complete event instead of
            // unlocking anything.
            if ( IsLastStage(stageId, raceChainId, campaignId) )
            {
                CreateCompleteChapterGameEvent(raceChainId, stageId, false);
            }
            else
            {
                var unlockedStages = saveDataProxy.Get<UnlockedStagesSaveData>();
                // Unlocks the stage with the next order in the same chain. For example, winning
                // order 2 of chain 7 unlocks order 3 of chain 7.
                unlockedStages.AddUnlockedStage(campaignId, DB.Meta.NonStatic.StageUnlockData.Create(stage.order + 1, stage.raceChainId));
            }
        }
    }
}
