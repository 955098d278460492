/*
 * Keeps race statistics per stage id in a dictionary, plus one fixed statistics object each for X,
 * mono and random special races. Regular-stage mutators fetch or create the stage's entry, change
 * one value and write it back with UpdateSavedStageProgress, which notifies subscribers. Getters
 * pass false, so reading an unknown stage returns 0 and adds nothing. Special-race calls pick
 * their object by race type through GetSpecialRaceStatictics and UpdateSpecialSavedStageProgress,
 * and CleanUnusedData prunes entries that report themselves empty.
 */
using System;
using System.Collections.Generic;
using DB.Meta.NonStatic;
using GeneralExtension;

namespace SaveData
{
    [Serializable]
    public class StageStatisticsSaveData : ISaveData
    {
        public event Action<ISaveData> DataInvalidatedEvent;

        /// <summary>
        /// Maps a stage id to its statistics; an entry appears on the first mutating call for that
        /// stage.
        /// </summary>
        public Dictionary<int, StageStatistics> stageProgressData = new Dictionary<int, StageStatistics>();

        public StageStatistics xRaceStatistics = new StageStatistics();
        public StageStatistics monoRaceStatistics = new StageStatistics();
        public StageStatistics randomRaceStatistics = new StageStatistics();


        public StageStatisticsSaveData()
        {
        }

        /// <summary>
        /// Overwrites the finish rank rather than keeping the best one.
        /// </summary>
        public void SetFinishRankOnStage(int stageId, int finiskRank)
        {
            var stageProgress = GetOrCreateSavedStageProgress(stageId, true);
            stageProgress.finishRank = finiskRank;

            UpdateSavedStageProgress(stageId, stageProgress);
        }

        public int GetFinishRankOnStage(int stageId)
        {
            var stageProgress = GetOrCreateSavedStageProgress(stageId, false);
            return stageProgress != null ? stageProgress.finishRank : 0;
        }

        public void AddOneTry(int stageId)
        {
            var stageProgress = GetOrCreateSavedStageProgress(stageId, true);
            ++stageProgress.numberOfTries;

            UpdateSavedStageProgress(stageId, stageProgress);
        }

        /// <summary>
        /// Returns the new count, so the first success on a stage returns 1.
        /// </summary>
        public int AddOneSuccessfullTry(int stageId)
        {
            var stageProgress = GetOrCreateSavedStageProgress(stageId, true);
            ++stageProgress.numberOfSuccessfullTries;

            UpdateSavedStageProgress(stageId, stageProgress);

            return stageProgress.numberOfSuccessfullTries;
        }

        public void AddOneFailedTry(int stageId)
        {
            var stageProgress = GetOrCreateSavedStageProgress(stageId, true);
            ++stageProgress.numberOfFailedTries;

            UpdateSavedStageProgress(stageId, stageProgress);
        }

        public void AddOneLeftTry(int stageId)
        {
            var stageProgress = GetOrCreateSavedStageProgress(stageId, true);
            ++stageProgress.numberOfLeftTries;

            UpdateSavedStageProgress(stageId, stageProgress);
        }

        public int GetNumberOfTries(int stageId)
        {
            var stageProgress = GetOrCreateSavedStageProgress(stageId, false);
            return stageProgress != null ? stageProgress.numberOfTries : 0;
        }

        /// <summary>
        /// Removing an id that is not present still raises a notification.
        /// </summary>
        public void ClearEntry(int stageId)
        {
            stageProgressData.Remove(stageId);

            DataInvalidatedEvent.Call(this);
        }

        public bool IsExist(int stageId)
        {
            return stageProgressData.ContainsKey(stageId);
        }

        public int GetNumberOfSuccessfullTries(int stageId)
        {
            var stageProgress = GetOrCreateSavedStageProgress(stageId, false);
            return stageProgress != null ? stageProgress.numberOfSuccessfullTries : 0;
        }

        public int GetNumberOfFailedTries(int stageId)
        {
            var stageProgress = GetOrCreateSavedStageProgress(stageId, false);
            return stageProgress != null ? stageProgress.numberOfFailedTries : 0;
        }

        public int GetNumberOfLeftTries(int stageId)
        {
            var stageProgress = GetOrCreateSavedStageProgress(stageId, false);
            return stageProgress != null ? stageProgress.numberOfLeftTries : 0;
        }

        /// <summary>
        /// An existing entry is returned as stored. A missing one is created and stored only when
        /// createIfNotExist is true; otherwise null is returned, which every getter turns into 0.
        /// </summary>
        private StageStatistics GetOrCreateSavedStageProgress(int stageId, bool createIfNotExist)
        {
            if (stageProgressData.ContainsKey(stageId))
                return stageProgressData[stageId];

            StageStatistics stageProgress = null;
            if (createIfNotExist)
            {
                stageProgress = new StageStatistics();
                stageProgressData[stageId] = stageProgress;
            }

            return stageProgress;
        }

        /// <summary>
        /// Writes the entry back under its id and notifies subscribers; every regular-stage mutator
        /// ends here.
        /// </summary>
        private void UpdateSavedStageProgress(int stageId, StageStatistics stageStatistics)
        {
            stageProgressData[stageId] = stageStatistics;

            DataInvalidatedEvent.Call(this);
        }

        /// <summary>
        /// Fetches the instance from SaveDataProxy and prunes it, without raising a notification.
        /// </summary>
        public static void CleanUnusedData()
        {
            var save = SaveDataProxy.GetSaveData<StageStatisticsSaveData>();
            save.FilterEmptyStagesProgressData();
        }

        /// <summary>
        /// Keys are gathered first and removed after the loop, since changing a Dictionary during
        /// foreach can throw. Null values and non-empty entries are kept.
        /// </summary>
        private void FilterEmptyStagesProgressData()
        {
            var keysToRemove = new List<int>(stageProgressData.Count);
            foreach (var val in stageProgressData)
            {
                if (val.Value != null && val.Value.IsEmpty())
                {
                    keysToRemove.Add(val.Key);
                }
            }

            foreach (var key in keysToRemove)
            {
                stageProgressData.Remove(key);
            }
        }

        public void SetSpecialFinishRankOnStage(DB.Meta.RaceType raceType, int finiskRank)
        {
            var stageProgress = GetSpecialRaceStatictics(raceType);
            stageProgress.finishRank = finiskRank;

            UpdateSpecialSavedStageProgress(raceType, stageProgress);
        }

        public void AddSpecialOneTry(DB.Meta.RaceType raceType)
        {
            var stageProgress = GetSpecialRaceStatictics(raceType);
            ++stageProgress.numberOfTries;

            UpdateSpecialSavedStageProgress(raceType, stageProgress);
        }

        /// <summary>
        /// An unknown race type logs an error and gets a new StageStatistics that is not stored, so
        /// changes made to it are lost.
        /// </summary>
        public StageStatistics GetSpecialRaceStatictics(DB.Meta.RaceType raceType)
        {
            switch (raceType)
            {
                case DB.Meta.RaceType.XRace: return xRaceStatistics;
                case DB.Meta.RaceType.MonoRace: return monoRaceStatistics;
                case DB.Meta.RaceType.RandomRace: return randomRaceStatistics;
            }

            Trace.LogError($"Unsupported special race type: {raceType}");
            return new StageStatistics();
        }

        public void SetNumberOfSuccessfullSpecialTries(DB.Meta.RaceType raceType, int newValue)
        {
            var stageProgress = GetSpecialRaceStatictics(raceType);
            stageProgress.numberOfSuccessfullTries = newValue;

            UpdateSpecialSavedStageProgress(raceType, stageProgress);
        }
    
        public void SetNumberOfWinsWithoutBoost(DB.Meta.RaceType raceType, int newValue)
        {
            var stageProgress = GetSpecialRaceStatictics(raceType);
            stageProgress.winsNoBoosters = newValue;

            UpdateSpecialSavedStageProgress(raceType, stageProgress);
        }

        public void SetNumberOfWinsFromFirstAttempt(DB.Meta.RaceType raceType, int newValue)
        {
            var stageProgress = GetSpecialRaceStatictics(raceType);
            stageProgress.winsFirstAttempt = newValue;

            UpdateSpecialSavedStageProgress(raceType, stageProgress);
        }

        /// <summary>
        /// Stores the object back into the field for its race type. Subscribers are notified even
        /// when the type was unsupported and only an error was logged.
        /// </summary>
        private void UpdateSpecialSavedStageProgress(DB.Meta.RaceType raceType, StageStatistics stageProgress)
        {
            switch (raceType)
            {
                case DB.Meta.RaceType.XRace: xRaceStatistics = stageProgress; break;
                case DB.Meta.RaceType.MonoRace: monoRaceStatistics = stageProgress; break;
                case DB.Meta.RaceType.RandomRace: randomRaceStatistics = stageProgress; break;
                default:
                {
                    Trace.LogError($"Unsupported special race type: {raceType}");
                    break;
                }
            }

            DataInvalidatedEvent.Call(this);
        }

        public int GetUsedVIPBoosters(int stageId)
        {
            // Reads without creating an entry, so an unknown stage reports 0.
            var stageProgress = GetOrCreateSavedStageProgress(stageId, false);
            return stageProgress != null ? stageProgress.usedVIPBoosters : 0;
        }

        public void AddUsedVIPBoosters(int stageId, int count = 1)
        {
            var stageProgress = GetOrCreateSavedStageProgress(stageId, true);
            // The count may be negative, and the result is clamped at zero: with 2 used, a count
            // of -5 gives -3, so 0 is stored.
            var newVal = stageProgress.usedVIPBoosters + count;
            stageProgress.usedVIPBoosters = newVal < 0 ? 0 : newVal;

            UpdateSavedStageProgress(stageId, stageProgress);
        }

        public void RemoveUsedVIPBoosters(int stageId, int value = 1)
        {
            // Removal adds the negated value, so it shares the zero clamp.
            AddUsedVIPBoosters(stageId, -value);
        }
    }
}
