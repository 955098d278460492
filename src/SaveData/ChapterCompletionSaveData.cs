/*
 * Records which chapters had their reward collected, which had their reward event completed, and
 * the highest chapter order already shown. Setters add ids without duplicates and raise
 * DataInvalidatedEvent. Entries in the chapterCompletion map are moved into
 * rewardCollectedChapters on the first reward read or write. Chapters of campaign 3000 are checked
 * as a whole section range through RandomRace instead of by their exact id.
 */
using System;
using System.Collections.Generic;
using DB;
using DB.Meta;
using DI;
using SaveData.DataObjects;

namespace SaveData
{
    public class ChapterCompletionSaveData : ISaveData
    {
        #region Serialized fields
        /// <summary>
        /// Per-chapter records that MigrateOldData moves into rewardCollectedChapters and then
        /// clears.
        /// </summary>
        public Dictionary<int, CompletedChapterData> chapterCompletion = new Dictionary<int, CompletedChapterData>();
        public List<int> rewardCollectedChapters = new List<int>();
        public List<int> rewardEventCompletedChapters = new List<int>();
        /// <summary>
        /// Highest chapter order marked shown; every order at or below it counts as shown.
        /// </summary>
        public int lastShowedChapterOrder = 0;
        #endregion

        #region ISaveData implementation

        public event Action<ISaveData> DataInvalidatedEvent;
        #endregion

        #region private functions

        /// <summary>
        /// Does work only while the map is non-empty, so after the first call clears it and saves,
        /// later calls do nothing.
        /// </summary>
        void MigrateOldData()
        {
            if (chapterCompletion != null && chapterCompletion.Count > 0)
            {
                foreach (var pair in chapterCompletion)
                {
                    if (pair.Value.isRewardCollected)
                        AddRewardCollectedChapter(pair.Key);
                }
                chapterCompletion.Clear();
                Save();
            }
        }

        void Save()
        {
            DataInvalidatedEvent?.Invoke(this);
        }

        void AddRewardCollectedChapter(int chapterId)
        {
            // Keeps the list free of duplicates, so a single Remove in
            // ClearEventsForRandomRaceSection drops an id fully.
            if (rewardCollectedChapters.IndexOf(chapterId) == -1)
                rewardCollectedChapters.Add(chapterId);
        }
        #endregion

        #region public functions

        public bool IsChapterRewardCollected(int chapterId, BaseModel model)
        {
            // Migration runs first so flags still held in the map are counted.
            MigrateOldData();

            if (FindIdInRandomAccessCampaigns(chapterId, rewardCollectedChapters, model))
                return true;
            return rewardCollectedChapters.IndexOf(chapterId) != -1;
        }

        public bool IsRewardEventCompleted(int chapterId, BaseModel model)
        {
            if (FindIdInRandomAccessCampaigns(chapterId, rewardEventCompletedChapters, model))
                return true;
            return rewardEventCompletedChapters.IndexOf(chapterId) != -1;
        }

        public void SetRewardReceived(int chapterId)
        {
            MigrateOldData();

            AddRewardCollectedChapter(chapterId);
            Save();
        }

        public bool IsChapterShown(int chapterOrder)
        {
            return chapterOrder <= lastShowedChapterOrder;
        }

        public void SetChapterShown(int chapterOrder)
        {
            // The value only rises: with 5 stored, 3 is ignored without saving, while 7 is stored
            // and saved.
            if (chapterOrder <= lastShowedChapterOrder)
                return;

            lastShowedChapterOrder = chapterOrder;

            Save();
        }

        void AddRewardEventCompletedChapter(int chapterId)
        {
            if (rewardEventCompletedChapters.IndexOf(chapterId) == -1)
                rewardEventCompletedChapters.Add(chapterId);
        }

        public void SetRewardEventCompleted(int chapterId)
        {
            AddRewardEventCompletedChapter(chapterId);
            Save();
        }

        public void ClearEventsForRandomRaceSection(int sectionId)
        {
            var randomRace = DependencyInjector.Resolve<RandomRace>();
            var rangeOfSectionRaceChainIds = randomRace.GetSectionRaceChainIdsRange(sectionId);

            // The range is inclusive at both ends, and Save runs even when nothing was removed.
            for (var raceChainId = rangeOfSectionRaceChainIds.min; raceChainId <= rangeOfSectionRaceChainIds.max; raceChainId++)
            {
                rewardCollectedChapters.Remove(raceChainId);
                rewardEventCompletedChapters.Remove(raceChainId);
            }

            Save();
        }

        /// <summary>
        /// For a chain with campaignId 3000, a mark on any chain id in the same section range
        /// counts, so a range 10..14 holding 12 makes a query for 10 true. Negative ids return
        /// false before any model lookup, and other campaigns leave the exact-id check to the
        /// caller.
        /// </summary>
        private static bool FindIdInRandomAccessCampaigns(int chapterId, List<int> searchIn, BaseModel model)
        {
            if (chapterId < 0)
                return false;

            var chainMeta = model.GetById<RaceChainMetaMivatro>(chapterId);

            if (chainMeta != null && chainMeta.campaignId == 3000)
            {
                var randomRace = DependencyInjector.Resolve<RandomRace>();
                var rangeOfSectionRaceChainIds = randomRace.GetSectionRaceChainIdsRangeByRaceChainId(chapterId);

                for (var raceChainId = rangeOfSectionRaceChainIds.min; raceChainId <= rangeOfSectionRaceChainIds.max; raceChainId++)
                {
                    if (searchIn.IndexOf(raceChainId) != -1)
                        return true;
                }
            }

            return false;
        }

        #endregion
    }
}
