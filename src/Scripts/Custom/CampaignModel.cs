/*
 * Answers progress questions about one campaign's chapters and stages, and writes its unlock and
 * reward saves. Chapter ids are the race chain ids that CampaignsIds maps to this campaign; they
 * are gathered from the meta model on first use, sorted and kept for the object's life. A
 * chapter's stages are queried again on each call and ordered by their order field. Lock state
 * comes from UnlockedStagesSaveData, completion from StageStatisticsSaveData, and reward state
 * from ChapterCompletionSaveData. The model and the saves are looked up through DependencyInjector
 * on every access.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using DB;
using DB.Meta;
using DB.Meta.NonStatic;
using DI;
using SaveData;

namespace Custom
{
    public class CampaignModel
    {
        /// <summary>
        /// The campaign whose chapters this model collects; fixed for the object's life.
        /// </summary>
        public readonly int campaignId;

        /// <summary>
        /// Sorted chapter ids, filled by the chapterIds getter and null until first read;
        /// m_readOnlyChapterIds wraps this same list and is set at the same moment.
        /// </summary>
        List<int> m_chapterIds;
        ReadOnlyCollection<int> m_readOnlyChapterIds;

        public CampaignModel(int campaignId)
        {
            this.campaignId = campaignId;
        }

        /// <summary>
        /// Looked up through the injector on each read and never stored, which lets the static
        /// FilterUnlockSaveData use it too.
        /// </summary>
        protected static BaseModel model
        {
            get { return DependencyInjector.Resolve<BaseModel>(); }
        }

        protected static SaveDataProxy saves
        {
            get { return DependencyInjector.Resolve<SaveDataProxy>(); }
        }

        List<int> chapterIds
        {
            get
            {
                // Built once, so chains added to the meta model later are not seen by this
                // instance; a campaign with no chains gets an empty list, never null.
                if (m_chapterIds == null)
                {
                    m_chapterIds = new List<int>();
                    List<RaceChainMetaMivatro> chains = model.QueryAll<RaceChainMetaMivatro>();
                    for (int i = 0; i < chains.Count; i++)
                    {
                        if (CampaignsIds.ChapterIdToCampaignId(chains[i].id) == campaignId)
                        {
                            m_chapterIds.Add(chains[i].id);
                        }
                    }
                    // Ascending order is what the first, last, previous and next lookups rely on;
                    // e.g. ids 301, 101, 201 become 101, 201, 301.
                    m_chapterIds.Sort();
                    m_readOnlyChapterIds = m_chapterIds.AsReadOnly();
                }
                return m_chapterIds;
            }
        }

        public int chaptersCount
        {
            get { return chapterIds.Count; }
        }

        public int firstChapterId
        {
            // -1 marks a campaign with no chapters; lastChapterId does the same.
            get { return chapterIds.Count > 0 ? chapterIds[0] : -1; }
        }

        public int lastChapterId
        {
            get { return chapterIds.Count > 0 ? chapterIds[chapterIds.Count - 1] : -1; }
        }

        public ReadOnlyCollection<int> GetChapterIdList()
        {
            // Reading chapterIds here forces the lazy fill, which also sets m_readOnlyChapterIds.
            return chapterIds != null ? m_readOnlyChapterIds : null;
        }

        public int GetPrevChapterId(int currentId)
        {
            // An unknown id gives index -1, so it returns -1, as it does for the first chapter.
            int index = chapterIds.IndexOf(currentId);
            return index > 0 ? chapterIds[index - 1] : -1;
        }

        public int GetNextChapterId(int currentId)
        {
            int index = chapterIds.IndexOf(currentId);
            // -1 for an unknown id or the last chapter; e.g. with 101, 201, 301, the next of 201
            // is 301 and the next of 301 is -1.
            return index >= 0 && index < chapterIds.Count - 1 ? chapterIds[index + 1] : -1;
        }

        public List<StageMetaMivatro> GetStages(int raceChainId)
        {
            // Every stage in the model is filtered on each call; a chain with no stages gives an
            // empty list.
            List<StageMetaMivatro> stages = model.QueryAll<StageMetaMivatro>().FindAll(stage => stage.raceChainId == raceChainId);
            // Sorting by order makes index 0 the chain's first stage and the last element its
            // final stage, as GetLastStage and IsChapterUnlocked expect.
            stages.Sort((a, b) => a.order.CompareTo(b.order));
            return stages;
        }

        public StageMetaMivatro GetLastStage(int raceChainId)
        {
            List<StageMetaMivatro> stages = GetStages(raceChainId);
            // null for a chain without stages, which makes IsLastStage false.
            return stages.Count > 0 ? stages[stages.Count - 1] : null;
        }

        public bool IsLastStage(int stageId, int chapterId)
        {
            StageMetaMivatro last = GetLastStage(chapterId);
            return last != null && last.id == stageId;
        }

        /// <summary>
        /// Overridable; here the lock is looked up by campaign id, the stage's order and its chain,
        /// not by the stage id.
        /// </summary>
        protected virtual bool IsStageLocked(StageMetaMivatro stage)
        {
            return saves.Get<UnlockedStagesSaveData>().IsStageLocked(campaignId, stage.order, stage.raceChainId);
        }

        public bool IsStageCompleted(int stageId)
        {
            // A stage counts as completed once it has at least one successful try; failed tries
            // don't count.
            return saves.Get<StageStatisticsSaveData>().GetNumberOfSuccessfullTries(stageId) > 0;
        }

        public int GetNumberOfCompletedStages(int raceChainId)
        {
            List<StageMetaMivatro> stages = GetStages(raceChainId);
            int completed = 0;
            for (int i = 0; i < stages.Count; i++)
            {
                if (IsStageCompleted(stages[i].id))
                {
                    completed++;
                }
            }
            return completed;
        }

        public int GetTotalStages(int raceChainId)
        {
            return GetStages(raceChainId).Count;
        }

        public string GetStagesProgressString(int raceChainId)
        {
            // e.g. 3 of 5 stages completed gives "3/5"; the stage list is queried once for each
            // number.
            return string.Format("{0}/{1}", GetNumberOfCompletedStages(raceChainId), GetTotalStages(raceChainId));
        }

        public string GetChaptersProgressString(int currentChapterId)
        {
            // The position is 1-based; an id outside this campaign gives IndexOf -1 and so "0/N".
            return string.Format("{0}/{1}", chapterIds.IndexOf(currentChapterId) + 1, chaptersCount);
        }

        public int GetRoundedRaceChainCompletionPercentage(int raceChainId)
        {
            int total = GetTotalStages(raceChainId);
            // Guards the division for a chain without stages.
            if (total == 0)
            {
                return 0;
            }
            // The float factor keeps this from integer division; e.g. 2 of 3 completed gives
            // 66.67, rounded to 67.
            return Mathf.RoundToInt(100f * GetNumberOfCompletedStages(raceChainId) / total);
        }

        /// <summary>
        /// Walks chapters in id order and stages in stage order, and returns the first stage that
        /// is open and not completed, or null when there is none.
        /// </summary>
        public StageMetaMivatro GetFirstAvaliableStage()
        {
            for (int i = 0; i < chapterIds.Count; i++)
            {
                List<StageMetaMivatro> stages = GetStages(chapterIds[i]);
                for (int j = 0; j < stages.Count; j++)
                {
                    if (!IsStageLocked(stages[j]) && !IsStageCompleted(stages[j].id))
                    {
                        return stages[j];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every open, uncompleted stage across all chapters in the same order that
        /// GetFirstAvaliableStage walks; its first element, if any, is that method's result.
        /// </summary>
        public List<StageMetaMivatro> GetLastUnlockedStages()
        {
            var result = new List<StageMetaMivatro>();
            for (int i = 0; i < chapterIds.Count; i++)
            {
                List<StageMetaMivatro> stages = GetStages(chapterIds[i]);
                for (int j = 0; j < stages.Count; j++)
                {
                    if (!IsStageLocked(stages[j]) && !IsStageCompleted(stages[j].id))
                    {
                        result.Add(stages[j]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Counts open stages that have never been tried; it checks all tries, not successes, so an
        /// open stage with only failed tries is not counted.
        /// </summary>
        public int GetNewStagesCount()
        {
            var stats = saves.Get<StageStatisticsSaveData>();
            int count = 0;
            for (int i = 0; i < chapterIds.Count; i++)
            {
                List<StageMetaMivatro> stages = GetStages(chapterIds[i]);
                for (int j = 0; j < stages.Count; j++)
                {
                    if (!IsStageLocked(stages[j]) && stats.GetNumberOfTries(stages[j].id) <= 0)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// A chapter is unlocked when its first stage by order is open; a chapter without stages
        /// never is.
        /// </summary>
        public virtual bool IsChapterUnlocked(int chapterId)
        {
            List<StageMetaMivatro> stages = GetStages(chapterId);
            return stages.Count > 0 && !IsStageLocked(stages[0]);
        }

        /// <summary>
        /// Scans from the highest chapter id down; if none is unlocked it falls back to
        /// firstChapterId, which is -1 for an empty campaign.
        /// </summary>
        public int GetLastUnlockedChapterId()
        {
            for (int i = chapterIds.Count - 1; i >= 0; i--)
            {
                if (IsChapterUnlocked(chapterIds[i]))
                {
                    return chapterIds[i];
                }
            }
            return firstChapterId;
        }

        public bool IsChapterCompleted(int chapterId)
        {
            int total = GetTotalStages(chapterId);
            // The total > 0 check keeps an empty chapter from counting as completed through 0 ==
            // 0.
            return total > 0 && GetNumberOfCompletedStages(chapterId) == total;
        }

        /// <summary>
        /// Takes a race chain id, which is also what this class uses as a chapter id.
        /// </summary>
        public bool IsChapterRewardClaimed(int raceChainId)
        {
            return saves.Get<ChapterCompletionSaveData>().IsChapterRewardCollected(raceChainId, model);
        }

        public bool IsChapterCompletedAndRewardNotClaimed(int chapterId)
        {
            return IsChapterCompleted(chapterId) && !IsChapterRewardClaimed(chapterId);
        }

        /// <summary>
        /// Only the highest completed chapter is checked; e.g. if 101 and 201 are completed and
        /// 201's reward is claimed, this is false even when 101's is not.
        /// </summary>
        public bool IsLastCompletedChapterRewardNotClaimed()
        {
            for (int i = chapterIds.Count - 1; i >= 0; i--)
            {
                if (IsChapterCompleted(chapterIds[i]))
                {
                    return !IsChapterRewardClaimed(chapterIds[i]);
                }
            }
            return false;
        }

        public void UnlockAllStages(int chapterId)
        {
            var unlockedStages = saves.Get<UnlockedStagesSaveData>();
            List<StageMetaMivatro> stages = GetStages(chapterId);
            for (int i = 0; i < stages.Count; i++)
            {
                unlockedStages.AddUnlockedStage(campaignId, StageUnlockData.Create(stages[i]));
            }
        }

        /// <summary>
        /// Records the reward, then unlocks the next chapter with an entry built from its chapter
        /// id; for the last chapter GetNextChapterId gives -1 and nothing more is unlocked.
        /// </summary>
        public void ClaimRewardForChapterAndClose(int chapterId)
        {
            saves.Get<ChapterCompletionSaveData>().SetRewardReceived(chapterId);

            int nextChapterId = GetNextChapterId(chapterId);
            if (nextChapterId >= 0)
            {
                saves.Get<UnlockedStagesSaveData>().AddUnlockedStage(campaignId, StageUnlockData.Create(nextChapterId));
            }
        }

        /// <summary>
        /// Opens every stage of the chapter, then claims its reward and opens the next chapter.
        /// </summary>
        public void FinishChapter(int chapterId)
        {
            UnlockAllStages(chapterId);
            ClaimRewardForChapterAndClose(chapterId);
        }

        public void OnShowChapter(int chapterOrder)
        {
            saves.Get<ChapterCompletionSaveData>().SetChapterShown(chapterOrder);
        }

        // убираем из сохранений открытые этапы глав, которых больше нет в базе
        public static void FilterUnlockSaveData()
        {
            BaseModel baseModel = model;
            var unlockedStages = saves.Get<UnlockedStagesSaveData>();
            // Only these two campaigns are cleaned; other campaigns' entries are left as they are.
            int[] campaignIds = { CampaignsIds.SURVIVAL_ID, CampaignsIds.STORY_ID };
            for (int c = 0; c < campaignIds.Length; c++)
            {
                // Iterating a copy keeps removals from the save from disturbing this loop.
                List<StageUnlockData> list = new List<StageUnlockData>(unlockedStages.GetUnlockedStages(campaignIds[c]));
                for (int i = 0; i < list.Count; i++)
                {
                    // An entry is dropped when the meta model no longer holds its race chain id.
                    if (baseModel.FindById<RaceChainMetaMivatro>(list[i].raceChainId) == null)
                    {
                        unlockedStages.RemoveUnlockedStage(campaignIds[c], list[i]);
                    }
                }
            }
        }
    }
}
