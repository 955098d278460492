/*
 * Player statistics save data: purchase counters per store item, unlock and tutorial records,
 * launch and race counts, and the launch numbers at which firsts happened. Most mutators end by
 * calling Save, which raises DataInvalidatedEvent so the SaveDataManager holding this object
 * persists it. Mutators that find nothing to change skip the save. The launch, race and
 * first-event numbers have private setters, so they change only through these methods, while the
 * collections are public fields.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace SaveData
{
    [System.Serializable]
    public class StatisticsSaveData : ISaveData
    {
        /// <summary>
        /// Not changed anywhere in this class; GetPurchaseSummary prints them as G, B and E.
        /// </summary>
        public int responsesGood = 0;
        public int responsesBad = 0;
        public int responsesExcept = 0;

        [System.Obsolete("Not for use, old data, will be deleted")]
        public List<int> completedStages = new List<int>();

        //==Тратиндг==// ID товара и кол-во попыток\успешных\неудачных покупок
        public Dictionary<string, int> purchasesRequested = new Dictionary<string, int>();
        /// <summary>
        /// Maps store item id to count; AddOneSuccessfulPurchase increments it for any cost type,
        /// and purchasesRealSuccessful only for real-money items.
        /// </summary>
        public Dictionary<string, int> purchasesSuccessful = new Dictionary<string, int>();
        public Dictionary<string, int> purchasesFailed = new Dictionary<string, int>();
        public Dictionary<string, int> purchasesRealSuccessful = new Dictionary<string, int>();

        //==ACHIEV
        public List<int> unlockedCarsIDs = new List<int>();
        /// <summary>
        /// One color per car id; setting a color again overwrites the previous one.
        /// </summary>
        public Dictionary<int, string> unlockedCustomizationCarColors = new Dictionary<int, string>();
        /// <summary>
        /// Keyed first by the UpgradeName enum value, then by car id, holding the installed level.
        /// </summary>
        public Dictionary<int, Dictionary<int, int>> installedUpgradeLevels = new Dictionary<int, Dictionary<int, int>>();
        public List<string> tutorialsStarted = new List<string>();
        public List<string> tutorialsFinished = new List<string>();
        public List<int> bugReportIDs = new List<int>();

        public event System.Action<ISaveData> DataInvalidatedEvent;// announces, that somebody modified saveData

        /// <summary>
        /// Set once, on the first counted launch, in local time.
        /// </summary>
        public System.DateTime? firstLauchTime { get; private set; }
        public int launches { get; private set; }
        /// <summary>
        /// Each launchesToFirst value follows launches while its collection is empty and freezes
        /// once the collection has an entry.
        /// </summary>
        public int launchesToFirstPurchase { get; private set; }
        public int launchesToFirstCarUnlock { get; private set; }
        public int launchesToFirstCustomization { get; private set; }
        public int launchesToFirstUpgrade { get; private set; }

        public int totalRacesPlayed { get; private set; }
        public int totalRacesFinished { get; private set; }
        public int totalRacesWon { get; private set; }
        public int totalStagesCompleted { get; private set; }

        public bool hadVIPAccount { get; private set; }

        public Tutors.TutorialsSkipType tutorialSkipType { get; private set; }
        public Tutors.IntroStageResult introStageResult { get; private set; }

        public void SetHadVIPAccount()
        {
            if (!hadVIPAccount)
            {
                hadVIPAccount = true;
                Save();
            }
        }

        /// <summary>
        /// Example for launchesToFirstPurchase: launches 1, 2 and 3 see no purchase, so it tracks
        /// 1, 2, 3. A purchase during launch 3 makes purchasesSuccessful non-empty, so launch 4
        /// leaves it at 3. The check counts entries, not their values.
        /// </summary>
        public void IncreaseNumberOfLaunches()
        {
            if (launches == 0)
            {
                // Keeps a time already present even while launches is still zero.
                if (!firstLauchTime.HasValue)
                {
                    firstLauchTime = System.DateTime.Now;
                }
            }
            launches++;
            launchesToFirstPurchase = (purchasesSuccessful.Count == 0 ? launches : launchesToFirstPurchase);
            launchesToFirstCarUnlock = (unlockedCarsIDs.Count == 0 ? launches : launchesToFirstCarUnlock);
            launchesToFirstCustomization = (unlockedCustomizationCarColors.Count == 0 ? launches : launchesToFirstCustomization);
            launchesToFirstUpgrade = (installedUpgradeLevels.Count == 0 ? launches : launchesToFirstUpgrade);
            Save();
        }

        public void IncreaseNumberOfRacesPlayed()
        {
            totalRacesPlayed++;
            Save();
        }

        public void IncreaseNumberOfRacesFinished()
        {
            totalRacesFinished++;
            Save();
        }

        /// <summary>
        /// Every win adds to totalRacesWon; totalStagesCompleted grows only when the caller reports
        /// a first win.
        /// </summary>
        public void AddOneSuccessfulStage(bool isFirstWin)
        {
            if (isFirstWin)
            {
                totalStagesCompleted++;
            }
            totalRacesWon++;
            Save();
        }

        public int GetNumberOfCompletedStages()
        {
            return totalStagesCompleted;
        }

        //====================================ACHIEV
        public void SetCarUnlocked(int id)
        {
            // Duplicates are ignored and do not trigger a save.
            if (!IsCarUnlocked(id))
            {
                unlockedCarsIDs.Add(id);
                Save();
            }
        }

        public bool IsCarUnlocked(int id)
        {
            return unlockedCarsIDs.Contains(id);
        }

        public void SetCustomizationCarColor(int carId, string color)
        {
            unlockedCustomizationCarColors[carId] = color;
            Save();
        }

        public void SetUpgradeInstalled(int carId, DB.Meta.UpgradeName upgradeName, int upgradeLevel)
        {
            int key = (int)upgradeName;
            // A missing upgrade gets a new inner dictionary, which is stored back below; an
            // existing one is updated in place.
            Dictionary<int, int> upgradedCars = (installedUpgradeLevels.ContainsKey(key) ? installedUpgradeLevels[key] : new Dictionary<int, int>());
            upgradedCars[carId] = upgradeLevel;
            installedUpgradeLevels[key] = upgradedCars;
            Save();
        }

        public Dictionary<int, int> GetInstalledUpgradeDictionary(DB.Meta.UpgradeName upgradeName)
        {
            int key = (int)upgradeName;
            // On a miss this returns a new empty dictionary that is not stored, so adding to it
            // records nothing.
            return installedUpgradeLevels.ContainsKey(key) ? installedUpgradeLevels[key] : new Dictionary<int, int>();
        }

        public void AddTutorialStarted(string id)
        {
            if (!tutorialsStarted.Contains(id))
            {
                tutorialsStarted.Add(id);
                Save();
            }
        }

        public void AddTutorialFinished(string id)
        {
            if (!tutorialsFinished.Contains(id))
            {
                tutorialsFinished.Add(id);
                Save();
            }
        }

        public void SetTutorialIntroStageResult(Tutors.IntroStageResult result)
        {
            introStageResult = result;
            Save();
        }

        public void SetTutorialsSkipped(Tutors.TutorialsSkipType when)
        {
            tutorialSkipType = when;
            Save();
        }

        /// <summary>
        /// Unlike GetNumberOfPurchasesSuccessful, this ignores entries whose count is not positive
        /// and stops at the first positive one.
        /// </summary>
        public bool HasSuccessfulPurchases()
        {
            if (purchasesSuccessful.Count > 0)
            {
                foreach (int value in purchasesSuccessful.Values)
                {
                    if (value > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public int GetNumberOfPurchasesSuccessful()
        {
            return GetSumValues(purchasesSuccessful);
        }

        public void AddOneRequestedPurchase(DB.Meta.StoreItemMetaMivatro storeItem)
        {
            int value = (purchasesRequested.ContainsKey(storeItem.storeItemId) ? purchasesRequested[storeItem.storeItemId] : 0);
            purchasesRequested[storeItem.storeItemId] = value + 1;
            Save();
        }

        public void AddOneSuccessfulPurchase(DB.Meta.StoreItemMetaMivatro storeItem)
        {
            int value = (purchasesSuccessful.ContainsKey(storeItem.storeItemId) ? purchasesSuccessful[storeItem.storeItemId] : 0);
            purchasesSuccessful[storeItem.storeItemId] = value + 1;

            if (storeItem.costType == DB.Meta.CostType.RealMoney)
            {
                AddOneForRealMoney(storeItem);
            }
            Save();
        }

        /// <summary>
        /// Does not save itself; AddOneSuccessfulPurchase saves after calling it.
        /// </summary>
        private void AddOneForRealMoney(DB.Meta.StoreItemMetaMivatro storeItem)
        {
            int realValue = (purchasesRealSuccessful.ContainsKey(storeItem.storeItemId) ? purchasesRealSuccessful[storeItem.storeItemId] : 0);
            purchasesRealSuccessful[storeItem.storeItemId] = realValue + 1;
        }

        public void AddOneFailedPurchase(DB.Meta.StoreItemMetaMivatro storeItem)
        {
            int value = (purchasesFailed.ContainsKey(storeItem.storeItemId) ? purchasesFailed[storeItem.storeItemId] : 0);
            purchasesFailed[storeItem.storeItemId] = value + 1;
            Save();
        }

        public int GetNumberOfPurchasesRequested(string storeItemId)
        {
            return purchasesRequested.ContainsKey(storeItemId) ? purchasesRequested[storeItemId] : 0;
        }

        private static int GetSumValues(Dictionary<string, int> dic)
        {
            int result = 0;

            foreach (int v in dic.Values)
            {
                result += v;
            }

            return result;
        }

        /// <summary>
        /// Example output: Requested:5 Successful:3 Real:1(1) Failed:2  [ G0 / B0 / E0 ]. The first
        /// Real number comes from IapStoreSaveData, the bracketed one from purchasesRealSuccessful.
        /// </summary>
        public string GetPurchaseSummary()
        {
            IapStoreSaveData iapData = SaveDataProxy.instance.Get<IapStoreSaveData>();
            return string.Format("Requested:{0} Successful:{1} Real:{2}({3}) Failed:{4}  [ G{5} / B{6} / E{7} ]", GetSumValues(purchasesRequested), GetSumValues(purchasesSuccessful), iapData != null ? iapData.realMoneySpendedTimes : 0, GetSumValues(purchasesRealSuccessful), GetSumValues(purchasesFailed), responsesGood, responsesBad, responsesExcept);
        }

        public int GetNumberOfPurchasesSuccessful(string storeItemId)
        {
            return purchasesSuccessful.ContainsKey(storeItemId) ? purchasesSuccessful[storeItemId] : 0;
        }

        public int GetNumberOfPurchasesFailed(string storeItemId)
        {
            return purchasesFailed.ContainsKey(storeItemId) ? purchasesFailed[storeItemId] : 0;
        }

        /// <summary>
        /// Changes made directly to the public fields raise nothing by themselves; Save must be
        /// called for them to be persisted.
        /// </summary>
        public void Save()
        {
            GeneralExtensions.Call<ISaveData>(DataInvalidatedEvent, this);
        }

        /// <summary>
        /// Fetches the object through SaveDataProxy, so it acts on the loaded statistics instance.
        /// </summary>
        public static void CleanUnusedData()
        {
            StatisticsSaveData statSave = SaveDataProxy.GetSaveData<StatisticsSaveData>();
            statSave.CleanOldData();
        }

        void CleanOldData()
        {
            if (completedStages.Count > 0)
            {
                // Example: four old entries and a total of 2 give 6. Clearing the list keeps a
                // second call from counting them again.
                totalStagesCompleted += completedStages.Count;
                completedStages.Clear();
            }
        }
    }
}
