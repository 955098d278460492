/*
 * Records which stages are unlocked in each campaign and raises DataInvalidatedEvent whenever the
 * record changes. A private indexer maps a campaign id to its backing list, growing the lists and
 * seeding first entries on first access. Add and remove calls edit those lists and then call Save.
 * Lock queries go through ResolveStaticallyUnlockedOrCheatOpenedStages. That method either builds
 * a list of every stage when UserSettings.ignoreStageLock is set, or first merges the campaign's
 * initially unlocked stage metadata into the saved list. Campaign 3000 bypasses all lists.
 */
using System;
using System.Collections.Generic;
using DB;
using DB.Globals;
using DB.Meta;
using DB.Meta.NonStatic;
using DI;

namespace SaveData
{
    public class UnlockedStagesSaveData : ISaveData
    {
        //Statically unlocked
        public List<StageUnlockData>                 unlockedStages = new List<StageUnlockData>();
        public List<StageUnlockData>                 storyStages = new List<StageUnlockData>();
        public List<List<StageUnlockData>>           xCampaigns = new List<List<StageUnlockData>>();
        public List<List<StageUnlockData>>           monoCampaigns = new List<List<StageUnlockData>>();
        public List<StageUnlockData>                 freeRaceStages = new List<StageUnlockData>();

        public event Action<ISaveData> DataInvalidatedEvent;

        /// <summary>
        /// Every stage of campaign 3000 counts as unlocked, so lock checks return false and edits
        /// are ignored for it.
        /// </summary>
        static bool IsAlwaysUnlocked(int campaignId)
        {
            return campaignId == 3000;
        }

        static void LogErrorForAlwaysUnlockedStageRequest(int campaignId)
        {
            Trace.LogErrorFormat("One should not request for an always-unlocked stage save data! All the stages with campaignId={0} are initially unlocked! Check the call stack!", campaignId);
        }

        /// <summary>
        /// One shared static list is returned for always-unlocked requests, so all such callers
        /// receive the same instance.
        /// </summary>
        static List<StageUnlockData> s_emptyUnlockData = new List<StageUnlockData>();

        /// <summary>
        /// Routing: 0 maps to unlockedStages, 5000 to storyStages, any free-race id to the single
        /// freeRaceStages list, and X and mono ids to per-campaign lists indexed from their minimum
        /// id. Any other id logs an error and returns null.
        /// </summary>
        List<StageUnlockData> this[int campaignId]
        {
            get
            {
                if(IsAlwaysUnlocked(campaignId))
                {
                    LogErrorForAlwaysUnlockedStageRequest(campaignId);
                    return s_emptyUnlockData;
                }

                if(campaignId == 0)
                    return unlockedStages;
                else if(campaignId == 5000)
                {
                    // The story list is seeded with the entry for 5000 the first time it is read
                    // empty.
                    if(storyStages.Count == 0)
                        storyStages.Add(StageUnlockData.Create(5000));

                    return storyStages;
                }
                else if(CampaignsIds.IsFreeRace(campaignId))
                {
                    //все фри-гонки - это один эпизод
                    if(freeRaceStages.Count == 0)
                        freeRaceStages.Add(StageUnlockData.Create(9000));

                    // Every free-race id returns this same list, which is seeded with the entry
                    // for 9000.
                    return freeRaceStages;
                }
                else if(CampaignsIds.IsValidXId(campaignId))
                {
                    // The outer list grows with empty lists until the index exists. For example,
                    // index 3 with 1 entry adds three lists.
                    int xindex = campaignId - CampaignsIds.X_ID_MIN;
                    while(xindex >= xCampaigns.Count)
                    {
                        xCampaigns.Add(new List<StageUnlockData>());
                    }

                    XRace xRace = DependencyInjector.Resolve<XRace>();
                    // Only the first id in XRace's ordered chain ids gets its own entry, passed to
                    // AddOnce on every access to that campaign.
                    int firstRaceChainIdInCampaign = xRace.GetOrderedChainIds()[0];
                    if (campaignId == firstRaceChainIdInCampaign)
                    {
                        List<StageUnlockData> unlockDataList = xCampaigns[xindex];
                        unlockDataList.AddOnce(StageUnlockData.Create(firstRaceChainIdInCampaign));
                    }

                    return xCampaigns[xindex];
                }
                else if(CampaignsIds.IsValidMonoId(campaignId))
                {
                    int mindex = campaignId - CampaignsIds.MONO_ID_MIN;
                    while(mindex >= monoCampaigns.Count)
                    {
                        // Each added list is seeded with the first entry of its own campaign. For
                        // example, with 1 list and campaignId MONO_ID_MIN+2, this adds lists
                        // seeded with MONO_ID_MIN+1 and MONO_ID_MIN+2.
                        monoCampaigns.Add(new List<StageUnlockData>{StageUnlockData.Create(CampaignsIds.MONO_ID_MIN + monoCampaigns.Count) });
                    }
                    return monoCampaigns[mindex];
                }

                Trace.LogError("Campaign state saves are not supported: " + campaignId);
                return null;
            }
        }

        public void AddUnlockedStage(int campaignId, StageUnlockData stageUnlockData)
        {
            if(IsAlwaysUnlocked(campaignId))
                return;

            // For these campaigns the stage's raceChainId replaces the given id as the key.
            if (CampaignsIds.IsCampaignIdAlwaysEqualsChainId(campaignId))
                campaignId = stageUnlockData.raceChainId;

            // An entry already present is skipped, and Save runs only when something was added.
            if(!this[campaignId].Contains(stageUnlockData))
            {
                this[campaignId].Add(stageUnlockData);
                Save();
            }
        }

        public void RemoveUnlockedStage(int campaignId, StageUnlockData stageUnlockData)
        {
            if(!IsAlwaysUnlocked(campaignId))
            {
                // Save runs even when the entry was not present.
                this[campaignId].Remove(stageUnlockData);
                Save();
            }
        }

        public bool IsStageLocked(int campaignId, int stageOrder, int highwayId)
        {
            // Builds a key from order and highway, which the lookup matches against the stored
            // entries with IndexOf.
            var data = StageUnlockData.Create(stageOrder, highwayId);
            return IsStageLocked(campaignId, data);
        }

        public bool IsStageLocked(int campaignId, StageUnlockData stageUnlockData)
        {
            if(IsAlwaysUnlocked(campaignId))
                return false;

            List<StageUnlockData> unlockDataList = ResolveStaticallyUnlockedOrCheatOpenedStages(campaignId);
            int stageIndex = unlockDataList.IndexOf(stageUnlockData);
            // A stage is locked exactly when its key is absent from the resolved list.
            return stageIndex == -1;
        }

        public bool IsChapterUnlocked(int campaignId, int chapterId)
        {
            var data = StageUnlockData.Create(chapterId);
            return !IsStageLocked(campaignId, data);
        }

        public List<StageUnlockData> GetUnlockedStages(int campaignId)
        {
            return ResolveStaticallyUnlockedOrCheatOpenedStages(campaignId);
        }

        /// <summary>
        /// Shared by the lock checks and GetUnlockedStages, so both see the same merged data.
        /// </summary>
        List<StageUnlockData> ResolveStaticallyUnlockedOrCheatOpenedStages(int campaignId)
        {
            if(IsAlwaysUnlocked(campaignId))
            {
                LogErrorForAlwaysUnlockedStageRequest(campaignId);
                return s_emptyUnlockData;
            }

            BaseModel model = DependencyInjector.Resolve<BaseModel>();
            List<StageMetaMivatro> stagesMetaMivatro = model.QueryAll<StageMetaMivatro>();

            if(UserSettings.ignoreStageLock)
            {
                //для артиста разблокируем все эпизоды
                List<StageUnlockData> list = new List<StageUnlockData>(stagesMetaMivatro.Count);
                // In this mode the returned list is built anew on each call from every stage in
                // the metadata, without filtering by campaign, and nothing is saved.
                for(int i = 0; i < stagesMetaMivatro.Count; ++i)
                {
                    list.Add(StageUnlockData.Create(stagesMetaMivatro[i]));
                }
                return list;
            }
            else
            {
                for(int i = 0; i < stagesMetaMivatro.Count; ++i)
                {
                    StageMetaMivatro stageMeta = stagesMetaMivatro[i];
                    // Only initially unlocked stages whose chain maps to the requested campaign
                    // are merged. AddUnlockedStage skips duplicates, so Save fires only when a new
                    // entry appears.
                    if(!stageMeta.isInitiallyUnlocked)
                        continue;

                    int toCampaignId = CampaignsIds.ChapterIdToCampaignIdFast(stageMeta.raceChainId);
                    if(toCampaignId == campaignId)
                    {
                        //При запуске игры сразу грузит все, что может быть из метаданных. Чтобы не писать с нуля метод получения открытых, но не загрузленных мета-данных
                        AddUnlockedStage(campaignId, StageUnlockData.Create(stageMeta));
                    }
                }
                // Returns the live backing list, so later edits through AddUnlockedStage show up
                // in what callers hold.
                return this[campaignId];
            }
        }

        public void Save()
        {
            // Saving consists only of raising DataInvalidatedEvent; listeners decide what to
            // persist.
            DataInvalidatedEvent?.Call(this);
        }
    }
}
