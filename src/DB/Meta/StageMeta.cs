/*
 * Describes one stage of a race chain: its requirements, car rules, traffic and police setup,
 * track radii, monologues, level path and scoring setups. A stage's id is not stored. It is
 * computed from order and raceChainId, and the static helpers convert between the two. The drop
 * and rival-car records in this namespace use the same formula, so their ids match stage ids.
 * Rivals are stored as table references and are resolved on demand by GetRivals against the rivals
 * behaviour table. isInitiallyUnlocked decides from the chain and the order alone whether a stage
 * starts open.
 */
using System;
using System.Collections.Generic;
using DB.Meta.SmallSerializables;
using DB.Meta;
using UnityEngine;

namespace DB.Meta
{
    [Serializable]
    public class StageMetaMivatro : ZalviRel.IDbItem
    {
        public string name;
        public int order;
        public int raceChainId;
        /// <summary>
        /// Computed on each read, and the setter discards its value. Assigning id has no effect;
        /// only changing order or raceChainId moves the stage.
        /// </summary>
        public int id
        {
            get { return OrderAndRaceChainIdToStageId(order, raceChainId); }
            set { }
        }

        /// <summary>
        /// requiredRating, bossId and aiForceCarId start at -1 in a new record, while the other
        /// ints start at 0.
        /// </summary>
        public int requiredRating = -1;

        public int bossId = -1;

        public StageType stageType;
        public List<string> lightPresets;

        public DB.Enums.CarClassAcceptance carClassAcceptance;
        public List<CarBodyType> acceptedCarBodyTypes;
        public List<CarBodyType> acceptedRivalCarBodyTypes;

        public int hardcodedCarId;
        public int finishDistance;

        public bool spawnTraffic = true;
        public bool smallCars = true;
        public bool fastCars = true;
        public bool lightTrucks = true;
        public bool heavyTrucks = true;
        public bool policeCars = true;

        public int aiForceCarId = -1;
        public float aiCopyRatio = 1f;

        public int trafficBlockLen;
        public int trafficCarCount;
        public int trafficOppoCarCount;
        public List<TrafficGenSector> trafficSectors;

        public List<RacePointLocation> racePoints;
        public List<TrafficPoliceSpawnPoint> policeSpawnPoints;

        /// <summary>
        /// Scratch list reused by GetRivals. It is private with no SerializeField attribute, so
        /// Unity does not store it.
        /// </summary>
        private List<RivalsBehaviourModelMeta> m_rivals__localList;

        [SerializeField]
        public List<RivalsBehaviourModelMetaTableRef> rivals;

        public PoliceModeData policeMode;

        public float turn1Radius;
        public float turn2Radius;
        public float turn3Radius;
        public float verticalRadius;
        public float verticalRadius2;

        public AdvancedTrackSegmentsParams segmentsParams;

        public int startMonologueId;
        public int endMonologueId;

        public string levelResourcePath;

        public float startingNitro;

        public SoloRaceTimeSetup raceTimeSetup;
        public DriftRaceScoresSetup driftScoreSetup;

        private DatabasesAccessor m_DBAccessorRef = DatabasesAccessor.Instance;


        /// <summary>
        /// Resolves each entry of rivals by its recordId, in the same order as rivals. It uses the
        /// given table, or the accessor's table when db is null. The same list instance is cleared
        /// and refilled on every call, so a list returned earlier changes with the next call; a
        /// caller that keeps the result should copy it.
        /// </summary>
        public List<RivalsBehaviourModelMeta> GetRivals(RivalsBehaviourModelMetaDatabase db = null)
        {
            if (db == null)
            {
                db = m_DBAccessorRef.dbRivalsBehaviourModelMeta;
            }
            // The capacity comes from rivals.Count only when the list is first created.
            m_rivals__localList = m_rivals__localList ?? new List<RivalsBehaviourModelMeta>(rivals.Count);
            m_rivals__localList.Clear();
            foreach (var x in rivals)
            {
                m_rivals__localList.Add(db.GetElementById<RivalsBehaviourModelMeta>(x.recordId));
            }
            return m_rivals__localList;
        }

        public override string ToString()
        {
            return "#" + id + ": " + name;
        }

        public int GetPlayerCarID()
        {
            // Returns hardcodedCarId only when carClassAcceptance is HardcodedCar, and -1
            // otherwise, so a stored hardcodedCarId is ignored under any other acceptance mode.
            return carClassAcceptance == DB.Enums.CarClassAcceptance.HardcodedCar ? hardcodedCarId : -1;
        }

        /// <summary>
        /// Packs order into the two lowest decimal digits: order 3 in chain 5 gives 3 + 5 * 100 =
        /// 503. Stage ids stay distinct only while order stays between 0 and 99.
        /// </summary>
        public static int OrderAndRaceChainIdToStageId(int order, int raceChainId)
        {
            return order + raceChainId * 100;
        }

        /// <summary>
        /// Inverts the packing when the order is known: order 3 with stageId 503 gives (503 - 3) /
        /// 100 = 5, using integer division.
        /// </summary>
        public static int StageIdToRaceChainId(int order, int stageId)
        {
            return (stageId - order) / 100;
        }

        public bool isInitiallyUnlocked
        {
            get
            {
                // The first stage of chain 0 is open from the start.
                if (raceChainId == 0 && order == 1)
                    return true;

                // Every stage is open, whatever its order, when the campaign derived from the
                // chain id counts as random.
                if (CampaignsIds.IsRandomCampaign(CampaignsIds.ChapterIdToCampaignIdFast(raceChainId)))
                    return true;

                // Otherwise only order 1 can be open, and only when its campaign id passes
                // IsValidMonoId. Every remaining case returns false.
                if (order == 1 && CampaignsIds.IsValidMonoId(CampaignsIds.ChapterIdToCampaignIdFast(raceChainId)))
                    return true;

                return false;
            }
        }
    }

    [System.Serializable]
    public class StageMetaMivatroTableRef : ZalviRel.TableRecordRefBase
    {
    }

    [System.Serializable]
    public class StageMetaZalviRel : ZalviRel.BaseSchema<StageMetaMivatro>
    {
    }
}
