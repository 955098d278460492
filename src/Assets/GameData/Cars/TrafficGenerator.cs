/*
 * Generates road traffic and police cars ahead of the player, sector by sector. Init builds the
 * sector list, the per-lane occupancy table and a sorted queue of police spawn points. Update is
 * then called with the advancing spawn distance: it rotates the free lanes, switches sectors,
 * rebuilds the two side quotas and spawns through CarsManager. Lane choice relies on
 * OnCarPositionUpdated filling each lane's occupied range during a frame, and OnFinishUpdate
 * clearing it afterwards. Sectors flagged skipAndUseLegacy get no traffic from here; only police
 * are placed while they last.
 */
using UnityEngine;
using System.Collections.Generic;
using DB.Enums;
using DB.Meta;
using DB.Meta.SmallSerializables;
using DB.Globals;
using System;

[System.Serializable]
public class TrafficGenerator
{
    // Все данные распределения сгруппированы внутри коллекции
    public List<TrafficGenSector> trafficSectors;
    /// <summary>
    /// Sector now being generated; null once the last sector is finished, which stops all further
    /// traffic generation.
    /// </summary>
    public TrafficGenSector currentSector;
    /// <summary>
    /// min is the spawn distance at which the current sector began and max is min plus
    /// sectorLength; only sectors without a forward quota switch by distance.
    /// </summary>
    public RangeF curSectorRange = new RangeF();

    /// <summary>
    /// Track distance of the spawn line, set on startup and on every Update; lane busy tests and
    /// police spawning compare against it.
    /// </summary>
    private float m_curSpawnDistance;
    // Для каждой стороны трафик генерится параллельно но независимо
    private RoadSideSector m_forwardSideSector;
    private RoadSideSector m_oppositeSideSector;
    // Ссылка на CarsManager для выполнения Spawn на CarsManager, так как по сути генератор не обладает
    // самостоятельностью, а выступает лишь сторонней системой
    private CarsManager m_carsManager;
    private TrafficData m_trafficData;
    // Объект - Занятый машиной диапазон трассы для лейна
    private LaneRange[] m_lanesOccupiedRanges;
    /// <summary>
    /// Opposite lanes have negative ids and forward lanes positive ids, so adding the opposite lane
    /// count turns a lane id into an array index. With 2 opposite and 3 forward lanes, ids -2..3
    /// map to indices 0..5.
    /// </summary>
    private int m_laneIdToIndexOffset;
    /// <summary>
    /// Same LaneRange objects as the array minus lane id 0, re-sorted before each spawn so the
    /// order reflects the latest ranges.
    /// </summary>
    private List<LaneRange> m_cachedSortedLaneRanges;

    public int forwardLanes { get; private set; }
    public int oppositeLanes { get; private set; }
    public int curForwardFreeLaneId { get; private set; }
    public int curOppositeFreeLaneId { get; private set; }
    public int prevForwardFreeLaneId { get; private set; }
    public int prevOppositeFreeLaneId { get; private set; }
    /// <summary>
    /// IndexOf is a linear search, so the index is found again on every read.
    /// </summary>
    public int currentSectorIndex { get { return (currentSector != null) ? trafficSectors.IndexOf(currentSector) : -1; } }
    public bool isCurrentSectorActive { get { return (currentSector != null) && !currentSector.skipAndUseLegacy; } }

    public float finishDistance;

    /// <summary>
    /// Spawn distance at which the current free lane moves to a neighbour.
    /// </summary>
    private float m_distToChangeForwardFreeLane;
    private float m_distToChangeOppositeFreeLane;
    /// <summary>
    /// Until the spawn line passes this distance, the lane that was free before the last change
    /// stays blocked.
    /// </summary>
    private float m_distToTakeFreePrevForwardFreeLane;
    private float m_distToTakeFreePrevOppositeFreeLane;

    private bool m_isInited;

    // Полицейские машины не могут спавниться одновременно, поэтому для каждой из них мы добавляем уникальную задержку
    private List<PoliceSpawnPoint> m_policeSpawnPoints;

    /// <summary>
    /// Call once before GenerateTrafficOnStartup and Update; the lane tables and police queue made
    /// here are used by both.
    /// </summary>
    public void Init(CarsManager carsManager, StageMetaMivatro stageMeta)
    {
        var ctx = RaceGameCtx.instance;

        m_isInited = true;
        m_carsManager = carsManager;
        m_trafficData = m_carsManager.trafficData;
        
        trafficSectors = GetTrafficSectors(ctx);
        finishDistance = stageMeta.finishDistance;
        
        m_maxCarDensityForward = 0f;
        trafficSectors.ForEach(s => m_maxCarDensityForward = Mathf.Max(m_maxCarDensityForward, s.forwardSide.trafficDensity));
        
        m_maxCarDensityOpposite = 0f;
        trafficSectors.ForEach(s => m_maxCarDensityOpposite = Mathf.Max(m_maxCarDensityOpposite, s.oppositeSide.trafficDensity));

        forwardLanes = ctx.trackBuilder.GetLanesCount(true);
        oppositeLanes = ctx.trackBuilder.GetLanesCount(false);

        // Free lanes are picked at random: forward ids run 1..forwardLanes and opposite ids run
        // -1..-oppositeLanes.
        curForwardFreeLaneId = UnityEngine.Random.Range(0, forwardLanes) + 1;
        curOppositeFreeLaneId = -(UnityEngine.Random.Range(0, oppositeLanes) + 1);
        // The change distances start at zero, so a positive front spawn distance rotates the free
        // lanes at once. The previous ids are then reset to 0 so no lane starts blocked as a
        // previous free lane.
        UpdateCurrentFreeLanes(carsManager.frontSpawnDistance);
        prevForwardFreeLaneId = 0;
        prevOppositeFreeLaneId = 0;

        // Инициализируем параметры простановки
        currentSector = trafficSectors?[0]; // Выбираем сначала первый доступный сектор
        // The first sector starts at distance 0, so its range is 0..sectorLength.
        UpdateSectorRange(0f);

        // Place police cars
        InitPoliceSpawnPoints(stageMeta.policeSpawnPoints);

        // Built after the lane counts are known, because the array size and index offset come from
        // the track builder.
        InitLanesOccupiedRanges();
    }

    private static List<TrafficGenSector> GetTrafficSectors(RaceGameCtx ctx)
    {
        return DB.Meta.SoloStagesDifficultyModsMetaExt.GetModifiedTrafficSectors(ctx);
    }

    /// <summary>
    /// Expands each source point into one entry per police car and sorts the result by distance.
    /// SpawnPoliceCars can then consume entries from the front.
    /// </summary>
    private void InitPoliceSpawnPoints(List<TrafficPoliceSpawnPoint> sourceSpawnList)
    {
        m_policeSpawnPoints = new List<PoliceSpawnPoint>();

        if (sourceSpawnList == null || sourceSpawnList.Count == 0)
        {
            return;
        }

        // Points beyond the front spawn line are pulled back by this distance. The intent is that
        // a slower police car, spawned earlier, ends up near the configured spot.
        float distToCompensateSpawnPos = GetDistanceToSpawnCopCorrection();
        float borderDist = m_carsManager.frontSpawnDistance + distToCompensateSpawnPos;

        for (int i = 0; i < sourceSpawnList.Count; i++)
        {
            TrafficPoliceSpawnPoint spawn = sourceSpawnList[i];
            // Points at zero or negative distance are dropped.
            if (spawn.distance <= 0)
            {
                continue;
            }

            float distanceOffset = 0f;
            for (int j = 0; j < spawn.policeCars; j++)
            {
                PoliceSpawnPoint policeSpawnPoint = new PoliceSpawnPoint();
                policeSpawnPoint.distance = spawn.distance;
                policeSpawnPoint.behaviourType = spawn.behaviourType;

                // Points inside the initial spawn range keep their distance, since they are placed
                // during prewarm.
                if (policeSpawnPoint.distance > borderDist)
                {
                    policeSpawnPoint.distance -= distToCompensateSpawnPos;
                }
                policeSpawnPoint.distance += distanceOffset;
                // Each extra car from one point adds 50–100% of the configured offset. With
                // distance 1000 and offset 20, the second car lands between 1010 and 1020, and the
                // third adds another 10–20.
                distanceOffset += spawn.offset * UnityEngine.Random.Range(0.5f, 1f);
                m_policeSpawnPoints.Add(policeSpawnPoint);
            }
        }
        m_policeSpawnPoints.Sort((a, b) => a.distance.CompareTo(b.distance));
    }


    /// <summary>
    /// The range length comes from the sector itself; with a null sector only min moves.
    /// </summary>
    private void UpdateSectorRange(float newStart)
    {
        curSectorRange.min = newStart;
        if (currentSector != null)
        {
            curSectorRange.max = curSectorRange.min + currentSector.sectorLength;
        }
    }

    public void InitNewSector()
    {
        if (currentSector == null)
        {
            return;
        }

        m_forwardSideSector = InitSideSector(true);
        m_oppositeSideSector = InitSideSector(false);
    }

    private static TrafficData.CarGroup GetCarGroupMask(TrafficGenParams genParams)
    {
        TrafficData.CarGroup mask = 0;
        if (genParams.smallCars) mask |= TrafficData.CarGroup.SmallCars;
        if (genParams.fastCars) mask |= TrafficData.CarGroup.FastCars;
        if (genParams.lightTrucks) mask |= TrafficData.CarGroup.LightTrucks;
        if (genParams.heavyTrucks) mask |= TrafficData.CarGroup.HeavyTrucks;
        return mask;
    }

    /// <summary>
    /// Builds the per-side quota for the current sector; needs currentSector set and
    /// InitLanesOccupiedRanges-independent data only.
    /// </summary>
    private RoadSideSector InitSideSector(bool isForward)
    {
        RoadSideSector roadSideSector = new RoadSideSector();
        roadSideSector.isForward = isForward;
        roadSideSector.spawnParams = isForward ? currentSector.forwardSide : currentSector.oppositeSide;
        roadSideSector.lanesCount = RaceGameCtx.instance.trackBuilder.GetLanesCount(isForward);
        // One lane is kept out of the length budget when there are more than two lanes: 4 lanes
        // give 3, while 2 lanes and 1 lane give 1.
        roadSideSector.lanesToGenerate = roadSideSector.lanesCount > 2 ? roadSideSector.lanesCount - 1 : 1;
        // Gap that keeps the longest allowed car plus the configured margin clear of the previous
        // car in the same lane.
        roadSideSector.safeDistanceBetweenCars = m_carsManager.GetMaxCarLength(roadSideSector.spawnParams) + m_trafficData.betweenCarsDist;

        // Legacy sectors leave carsToGenerate at 0. With no forward quota, the sector then ends by
        // distance.
        if (!currentSector.skipAndUseLegacy)
        {
            CalcSectorCarsCount(roadSideSector);
        }
        roadSideSector.carsGenerated = 0;
        roadSideSector.carsMask = GetCarGroupMask(roadSideSector.spawnParams);

        int freeLanePercent = GetFreeLaneIgnorePercent(roadSideSector.spawnParams, roadSideSector.lanesCount);
        roadSideSector.freeLaneGeneratedWeight = 0f;
        // At 0% everyCarWeight stays 0, so the free lane is never given a car. At 25%, every
        // fourth car gains the right to use it once.
        if (freeLanePercent > 0)
        {
            roadSideSector.everyCarWeight = freeLanePercent / 100f;
        }
        return roadSideSector;
    }

    /// <summary>
    /// A value of -1 means the global percentage for the lane count is used. Two and three lanes
    /// have their own setting, and any other count uses the four-lane one. The result is clamped to
    /// 0..100.
    /// </summary>
    private int GetFreeLaneIgnorePercent(TrafficGenParams spawnParams, int lanesCount)
    {
        var result = spawnParams.freeLaneIgnorePercent;
        if (result == -1)
        {
            var calibGlobalParams = GlobalParams.instance.trafficSpawnParams;
            switch (lanesCount)
            {
                case 2:
                    result = calibGlobalParams.freeLanes2SpawnPercent;
                    break;
                case 3:
                    result = calibGlobalParams.freeLanes3SpawnPercent;
                    break;
                default:
                    result = calibGlobalParams.freeLanes4SpawnPercent;
                    break;
            }
        }
        result = Mathf.Clamp(result, 0, 100);
        return result;
    }

    float GetDistanceToSpawnCopCorrection()
    {
        // The player's top speed is converted to km/h and scaled by copSpawnDistFactor. The police
        // speed is the midpoint of the configured range.
        float defPlayerCarSpeed = CarUtils.MPS2KPH(m_carsManager.playerCar.baseCar.dynoParams.topSpeedMPS);
        defPlayerCarSpeed *= m_trafficData.copSpawnDistFactor;
        float defPoliceCarSpeed = Mathf.Lerp(m_trafficData.policeCarsSpeed.min, m_trafficData.policeCarsSpeed.max, 0.5f);
        return CalcDistCompensateForSpawnAtCertainPos(defPlayerCarSpeed, defPoliceCarSpeed, m_carsManager.frontSpawnDistance);
    }

    /// <summary>
    /// With ratio r = speed2/speed1 the result is spawnDistance·r/(1−r). With spawnDistance 300 and
    /// r 0.5 it gives 300, and with r 0.75 it gives 900.
    /// </summary>
    static float CalcDistCompensateForSpawnAtCertainPos(float speed1, float speed2, float spawnDistance)
    {
        float ratio = speed2 / speed1;
        float safetyDistance = spawnDistance * ratio / (1f - ratio);
        return safetyDistance;
    }

    /// <summary>
    /// Builds the first sector's side quotas here, because Update rebuilds them only when the
    /// sector changes. Police in the prewarm window are placed right away.
    /// </summary>
    public void GenerateTrafficOnStartup()
    {
        m_curSpawnDistance = m_carsManager.frontSpawnDistance;

        if (currentSector == null)
        {
            return;
        }

        InitNewSector();
        PrewarmPoliceCars();
    }

    void PrewarmPoliceCars()
    {
        float fromDistance, toDistance;
        m_carsManager.GetPrewarmDistances(out fromDistance, out toDistance);
        SpawnPoliceCars(fromDistance, toDistance);
    }

    /// <summary>
    /// Consumes sorted spawn points from the front. Points behind fromDistance are discarded, the
    /// loop stops at the first point beyond toDistance, and a failed spawn leaves the point queued
    /// for a later call. Returns how many police cars appeared.
    /// </summary>
    int SpawnPoliceCars(float fromDistance, float toDistance)
    {
        int spawnedPoliceCarsCount = 0;
        while (m_policeSpawnPoints.Count > 0)
        {
            var policeSpawnPoint = m_policeSpawnPoints[0];

            // Remove from list police cars that are too close at the start
            if (policeSpawnPoint.distance < fromDistance)
            {
                m_policeSpawnPoints.RemoveAt(0);
                continue;
            }

            if (policeSpawnPoint.distance > toDistance)
            {
                break;
            }

            // Police always go on the forward side and bypass the free lane block distance checks
            // in lane selection only partially, see FindLaneToSpawnAndCorrectDistance.
            var spawnedPoliceCar = SpawnCarAt(true, policeSpawnPoint.distance, TrafficData.CarGroup.PoliceCars);
            if (spawnedPoliceCar != null)
            {
                var copCar = spawnedPoliceCar.cachedCopCar;
                copCar.behaviourType = policeSpawnPoint.behaviourType;

                m_policeSpawnPoints.RemoveAt(0);
                // The police flag means the forward quota and free lane weight are left unchanged.
                OnSpawnedCar(m_forwardSideSector, true);
                spawnedPoliceCarsCount++;
            }
            else
            {
                break;
            }
        }
        return spawnedPoliceCarsCount;
    }

    /// <summary>
    /// Order matters: free lanes rotate first, then the sector may switch, then fresh side quotas
    /// are built before spawning. Returns true only when an active sector generated traffic this
    /// call.
    /// </summary>
    public bool Update(float currentSpawnDistance)
    {
        m_curSpawnDistance = currentSpawnDistance;

        var oldSector = currentSector;
        UpdateCurrentFreeLanes(m_curSpawnDistance);
        UpdateCurrentSector();
        if (currentSector != null)
        {
            if (currentSector != oldSector)
            {
                InitNewSector();
            }
            if (!currentSector.skipAndUseLegacy)
            {
                GenerateTraffic();
                return true;
            }
            else
            {
                SpawnCopsForLegacyMode();
            }
        }

        return false;
    }

    void SpawnCopsForLegacyMode()
    {
        if (m_policeSpawnPoints.Count > 0)
        {
            TrySpawnPolice(m_forwardSideSector);
        }
    }

    /// <summary>
    /// Legacy sectors end when the spawn line passes the range end; other sectors end as
    /// IsReadyForNextSector decides.
    /// </summary>
    void UpdateCurrentSector()
    {
        if (currentSector == null)
        {
            return;
        }

        if (currentSector.skipAndUseLegacy)
        {
            if (m_curSpawnDistance > curSectorRange.max)
            {
                SwitchToNextSector();
            }
        }
        else
        {
            if (IsReadyForNextSector())
            {
                SwitchToNextSector();
            }
        }
    }

    /// <summary>
    /// Only the forward side decides. With a forward quota, the sector ends as soon as all forward
    /// cars are spawned, whatever the distance; without one it ends by distance. With no side
    /// sectors yet it never ends.
    /// </summary>
    bool IsReadyForNextSector()
    {
        if (m_forwardSideSector != null)
        {
            if (m_forwardSideSector.carsToGenerate > 0)
            {
                return !m_forwardSideSector.hasCars;
            }
            else
            {
                return m_curSpawnDistance > curSectorRange.max;
            }
        }
        return false;
    }

    bool IsHaveCarsToGenerate()
    {
        if (m_forwardSideSector != null)
        {
            return m_forwardSideSector.hasCars;
        }
        return false;
    }
    /// <summary>
    /// Past the last sector, currentSector becomes null and generation stops. Otherwise the new
    /// range starts at the current spawn distance rather than the old range end.
    /// </summary>
    void SwitchToNextSector()
    {
        int nextSectorId = (currentSectorIndex + 1);
        if (nextSectorId < 0 || nextSectorId >= trafficSectors.Count)
        {
            currentSector = null;
        }
        else
        {
            currentSector = trafficSectors[nextSectorId];
            UpdateSectorRange(m_curSpawnDistance);
        }
    }

    /// <summary>
    /// Widens the car's lane range to cover its distance. Ghosts and AI cars that are not traffic
    /// are ignored, while cars without an AI agent are counted.
    /// </summary>
    public void OnCarPositionUpdated(BaseCar car)
    {
        if (!m_isInited)
        {
            return;
        }

        if (car.isGhost)
        {
            return;
        }

        if (car.aiAgent != null && car.aiAgent.aiType != CarXAIApi.CarType.Traffic)
        {
            return;
        }

        PositionOnTrack posOnTrack = car.positionOnTrack;
        // laneIdDirected plus the offset gives the array index, e.g. lane -2 with 2 opposite lanes
        // is index 0.
        m_lanesOccupiedRanges[posOnTrack.laneEntry.lane.laneIdDirected + m_laneIdToIndexOffset].range.Add(posOnTrack.distanceFromStart);
    }

    /// <summary>
    /// Resets every lane to min MaxValue and max MinValue, so the next frame's Add calls rebuild
    /// the ranges from scratch. An empty lane then sorts first and looks far from the spawn line.
    /// </summary>
    public void OnFinishUpdate()
    {
        if (m_lanesOccupiedRanges != null)
        {
            var initRange = new RangeF();
            initRange.min = float.MaxValue;
            initRange.max = float.MinValue;
            for (int i = 0; i < m_lanesOccupiedRanges.Length; i++)
            {
                m_lanesOccupiedRanges[i].range = initRange;
            }
        }
    }

    /// <summary>
    /// Only in active sectors: a car is despawned once it is further along the track than the spawn
    /// line plus the despawn margin.
    /// </summary>
    public void TryDespawnTrafficCar(float spawnDistance, BaseCar car)
    {
        if (isCurrentSectorActive)
        {
            float despawnDistance = spawnDistance + m_trafficData.despawnDistanceFromSpawnLine;
            if (car.positionOnTrack.distanceFromStart > despawnDistance)
            {
                m_carsManager.DespawnTrafficCar(car);
            }
        }
    }

    private void GenerateTraffic()
    {
        if (isCurrentSectorActive == false)
        {
            return;
        }

        GenerateForSide(m_forwardSideSector);
        GenerateForSide(m_oppositeSideSector);
    }

    /// <summary>
    /// Returns 0 outside active sectors. No lane has id 0 in the sorted cache, so the free lane
    /// test then never matches.
    /// </summary>
    public int GetCurrentFreeLaneId(bool isForward)
    {
        if (isCurrentSectorActive == false)
        {
            return 0;
        }
        return isForward ? curForwardFreeLaneId : curOppositeFreeLaneId;
    }

    public int GetPreviousFreeLaneId(bool isForward)
    {
        if (isCurrentSectorActive == false)
        {
            return 0;
        }
        return isForward ? prevForwardFreeLaneId : prevOppositeFreeLaneId;
    }

    /// <summary>
    /// Without a current sector every car group is allowed.
    /// </summary>
    public TrafficData.CarGroup GetCarsMask(bool forwardDirection)
    {
        RoadSideSector roadSideSector = GetRoadSideSector(forwardDirection);
        if (roadSideSector != null)
        {
            return roadSideSector.carsMask;
        }
        return TrafficData.CarGroup.Any;
    }

    public RoadSideSector GetRoadSideSector(bool isForward)
    {
        if (currentSector != null)
        {
            return isForward ? m_forwardSideSector : m_oppositeSideSector;
        }
        return null;
    }

    /// <summary>
    /// Spawn quota and spacing for one road side within the current sector, rebuilt on each sector
    /// change.
    /// </summary>
    [System.Serializable]
    public class RoadSideSector
    {
        public TrafficGenParams spawnParams;
        public bool isForward;

        public int lanesCount;
        public int lanesToGenerate;
        public int carsToGenerate;
        public int carsGenerated;
        /// <summary>
        /// Free lane weight added per non-police car, from the free lane percentage divided by 100.
        /// </summary>
        public float everyCarWeight;
        /// <summary>
        /// Once this reaches 1, the free lane may be chosen. Using it costs 1.
        /// </summary>
        public float freeLaneGeneratedWeight;

        public int carsLeft { get { return carsToGenerate - carsGenerated; } }
        public bool hasCars { get { return carsToGenerate > carsGenerated; } }

        public float safeDistanceBetweenCars;
        /// <summary>
        /// Minimum gap between the spawn line and a lane's furthest car before that lane can take
        /// another car.
        /// </summary>
        public float laneDistToSpawnNextCar;
        /// <summary>
        /// Minimum gap between the spawn point and the furthest car on the whole side before any
        /// spawn.
        /// </summary>
        public float spawnBlockDistance;

        public TrafficData.CarGroup carsMask;
    }

    /// <summary>
    /// Police are tried on the forward side only. The forward side stops when its quota is used up.
    /// </summary>
    private void GenerateForSide(RoadSideSector sideSector)
    {
        if (sideSector.isForward && m_policeSpawnPoints.Count > 0)
        {
            TrySpawnPolice(sideSector);
        }
        if (sideSector.hasCars == false)
        {
            if (sideSector.isForward || sideSector.carsToGenerate == 0)
            {
                return;
            }
            else
            {
                // The opposite side refills its quota and keeps spawning, because only the forward
                // side ends the sector.
                sideSector.carsGenerated = 0;
            }
        }
        if (sideSector.hasCars)
        {
            TrySpawnTraffic(sideSector);
        }
    }

    /// <summary>
    /// Allocates one slot per lane id, including the unused id 0. The list used for sorting
    /// excludes lane 0.
    /// </summary>
    private void InitLanesOccupiedRanges()
    {
        var curTrackBuilder = RaceGameCtx.instance.trackBuilder;
        int oppositeLaneCount = curTrackBuilder.GetLanesCount(false);
        int forwardLaneCount = curTrackBuilder.GetLanesCount(true);
        m_laneIdToIndexOffset = oppositeLaneCount;
        int totalLaneCount = oppositeLaneCount + forwardLaneCount + 1;
        m_lanesOccupiedRanges = new LaneRange[totalLaneCount];
        for (int i = 0; i < m_lanesOccupiedRanges.Length; i++)
        {
            m_lanesOccupiedRanges[i] = new LaneRange();
            m_lanesOccupiedRanges[i].laneId = i - m_laneIdToIndexOffset;
        }

        m_cachedSortedLaneRanges = new List<LaneRange>(m_lanesOccupiedRanges);
        m_cachedSortedLaneRanges.RemoveAll((r) => r.laneId == 0);
    }

    /// <summary>
    /// Each side changes its free lane independently once the spawn line passes its change
    /// distance. The next change and the prev-lane release are set a random length ahead.
    /// </summary>
    private void UpdateCurrentFreeLanes(float currentSpawnDistance)
    {
        if (currentSpawnDistance > m_distToChangeForwardFreeLane)
        {
            int prevForwardFreeLaneId_ = prevForwardFreeLaneId;
            prevForwardFreeLaneId = curForwardFreeLaneId;
            curForwardFreeLaneId = ChangeNextFreeLane(curForwardFreeLaneId, prevForwardFreeLaneId_, forwardLanes);
            m_distToChangeForwardFreeLane = currentSpawnDistance + m_trafficData.freeLaneLength.GetRandom();
            m_distToTakeFreePrevForwardFreeLane = currentSpawnDistance + m_trafficData.prevFreeLaneLength.GetRandom();
        }

        if (currentSpawnDistance > m_distToChangeOppositeFreeLane)
        {
            int prevOppositeFreeLaneId_ = prevOppositeFreeLaneId;
            prevOppositeFreeLaneId = curOppositeFreeLaneId;
            // Opposite ids are negated so the 1..n stepping logic can be reused, then negated
            // back.
            curOppositeFreeLaneId = -ChangeNextFreeLane(-curOppositeFreeLaneId, -prevOppositeFreeLaneId_, oppositeLanes);
            m_distToChangeOppositeFreeLane = currentSpawnDistance + m_trafficData.freeLaneLength.GetRandom();
            m_distToTakeFreePrevOppositeFreeLane = currentSpawnDistance + m_trafficData.prevFreeLaneLength.GetRandom();
        }
    }

    /// <summary>
    /// Moves one lane left or right at random, rerolling once if that returns to the previous free
    /// lane. If the step leaves 1..maxLaneId it goes the other way. With cur 1, max 3 and a step of
    /// -1 it returns 2, and on a single lane it returns cur.
    /// </summary>
    private int ChangeNextFreeLane(int curLaneId, int prevLaneId, int maxLaneId)
    {
        int dir = (UnityEngine.Random.value > 0.5f) ? 1 : -1;
        int nextLaneId = curLaneId + dir;
        if (nextLaneId == prevLaneId)
        {
            dir = (UnityEngine.Random.value > 0.5f) ? 1 : -1;
            nextLaneId = curLaneId + dir;
        }
        if (nextLaneId < 1 || nextLaneId > maxLaneId)
        {
            nextLaneId = curLaneId - dir;
        }
        if (nextLaneId < 1 || nextLaneId > maxLaneId)
        {
            return curLaneId;
        }
        return nextLaneId;
    }


    // Пробуем перезапустить спавн полиции если необходимо всегда!
    private void TrySpawnPolice(RoadSideSector sideSector)
    {
        // Any queued point up to the spawn line is spawned; later points wait.
        SpawnPoliceCars(0f, m_curSpawnDistance);
    }

    /// <summary>
    /// Only regular traffic counts toward the quota and the free lane weight.
    /// </summary>
    private void OnSpawnedCar(RoadSideSector sideSector, bool isPolice)
    {
        if (isPolice == false)
        {
            sideSector.carsGenerated++;
            sideSector.freeLaneGeneratedWeight += sideSector.everyCarWeight;
        }
    }

    private BaseCar SpawnCarAt(bool isForward, float trackDistance, TrafficData.CarGroup carGroupMask)
    {
        int spawnLaneId = FindLaneToSpawnAndCorrectDistance(isForward, ref trackDistance, (carGroupMask & TrafficData.CarGroup.PoliceCars) != 0);
        // Lane 0 means no lane passed the checks, so nothing is spawned.
        if (spawnLaneId == 0)
        {
            return null;
        }

        TrackSpawnPoint trackSpawnPoint = new TrackSpawnPoint();
        trackSpawnPoint.distance = trackDistance;
        BaseCar car = m_carsManager.SpawnLegacyTrafficCar(trackDistance, spawnLaneId, carGroupMask);
        return car;
    }

    /// <summary>
    /// Sorts all lanes of both sides by their furthest car; the isForward argument does not affect
    /// it.
    /// </summary>
    private void SortLaneRanges(bool isForward)
    {
        m_cachedSortedLaneRanges.Sort((r1, r2) => r1.range.max.CompareTo(r2.range.max));
    }

    /// <summary>
    /// After sorting, the last lane of the side is the one whose car is furthest along.
    /// </summary>
    private LaneRange GetFarDirectedLane(bool isForward)
    {
        return m_cachedSortedLaneRanges.FindLast((lr) => lr.IsDirectedAs(isForward));
    }

    /// <summary>
    /// Advances index past the returned lane, so repeated calls walk the side's lanes from emptiest
    /// to fullest.
    /// </summary>
    private LaneRange GetFirstDirectedLane(bool isForward, ref int index)
    {
        while (index < m_cachedSortedLaneRanges.Count)
        {
            var curLaneRange = m_cachedSortedLaneRanges[index];
            if (curLaneRange.IsDirectedAs(isForward))
            {
                index++;
                return curLaneRange;
            }
            index++;
        }
        return null;
    }

    /// <summary>
    /// Picks the least occupied allowed lane on the side and may push trackDistance forward.
    /// Returns the lane id, or 0 when no lane fits.
    /// </summary>
    private int FindLaneToSpawnAndCorrectDistance(bool isForward, ref float trackDistance, bool isCop)
    {
        SortLaneRanges(isForward);

        var sideSector = isForward ? m_forwardSideSector : m_oppositeSideSector;

        var farLane = GetFarDirectedLane(isForward);
        // Regular cars are refused while the side's furthest car is within spawnBlockDistance of
        // the spawn point; police skip this check.
        if (farLane != null && isCop == false)
        {
            // не спавнимся, если дистанция до самой дальней машины меньше, чем минимальная дистанция для сектора
            float distThToNextCar = trackDistance - farLane.range.max;
            if (distThToNextCar < sideSector.spawnBlockDistance)
            {
                return 0;
            }
        }

        // Up to three lanes are tried in order, starting with the lane whose last car is furthest
        // back. If all three are busy, or there are fewer lanes, nothing spawns.
        int index = 0;
        var firstDirLane = GetFirstDirectedLane(isForward, ref index);
        // Enough free lane weight lifts the free lane ban for this pick.
        bool skipFreeLineTest = sideSector.freeLaneGeneratedWeight >= 1f;
        if (IsLaneIsBusy(firstDirLane, isForward, isCop, skipFreeLineTest))
        {
            firstDirLane = GetFirstDirectedLane(isForward, ref index);
        }
        if (IsLaneIsBusy(firstDirLane, isForward, isCop, skipFreeLineTest))
        {
            firstDirLane = GetFirstDirectedLane(isForward, ref index);
        }
        if (IsLaneIsBusy(firstDirLane, isForward, isCop, skipFreeLineTest))
        {
            return 0;
        }

        // A lane whose range reports isZero is used at the requested distance with no spacing
        // correction.
        if (firstDirLane.range.isZero)
        {
            return firstDirLane.laneId;
        }

        // Keeps the safe gap behind the lane's last car: with trackDistance 500, last car at 490
        // and a safe gap of 25, the car is moved to 515.
        float distToNextCar = trackDistance - firstDirLane.range.max;
        if (distToNextCar < sideSector.safeDistanceBetweenCars)
        {
            trackDistance = firstDirLane.range.max + sideSector.safeDistanceBetweenCars;
        }

        // One unit of weight is spent only when the free lane was actually chosen.
        if (skipFreeLineTest && firstDirLane.laneId == GetCurrentFreeLaneId(isForward))
        {
            sideSector.freeLaneGeneratedWeight -= 1f;
        }

        return firstDirLane.laneId;
    }


    /// <summary>
    /// A lane is busy if missing, if it is the current free lane without permission, if a regular
    /// car would come too close, or while it is a recently freed lane.
    /// </summary>
    private bool IsLaneIsBusy(LaneRange laneRange, bool isForward, bool isCop, bool skipFreeLineTest)
    {
        if (laneRange == null)
        {
            return true;
        }

        if (skipFreeLineTest == false && laneRange.laneId == GetCurrentFreeLaneId(isForward))
        {
            return true;
        }

        // Measured from the spawn line; after a reset, max is MinValue, so an empty lane is never
        // too close.
        float distThToNextCar = (m_curSpawnDistance - laneRange.range.max);
        float laneDistToSpawnNextCar = isForward ? m_forwardSideSector.laneDistToSpawnNextCar : m_oppositeSideSector.laneDistToSpawnNextCar;
        if (isCop == false && distThToNextCar < laneDistToSpawnNextCar)
        {
            return true;
        }

        // This applies to police as well: the previous free lane stays closed until its release
        // distance is passed.
        if (laneRange.laneId == GetPreviousFreeLaneId(isForward))
        {
            float distToTakeFreePrevFreeLane = isForward ? m_distToTakeFreePrevForwardFreeLane : m_distToTakeFreePrevOppositeFreeLane;
            if (m_curSpawnDistance < distToTakeFreePrevFreeLane)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Spawns at the spawn line until the quota is met or a placement fails. A failure ends the
    /// attempt for this update.
    /// </summary>
    private void TrySpawnTraffic(RoadSideSector sideSector)
    {
        while (sideSector.hasCars)
        {
            var spawnedCar = SpawnCarAt(sideSector.isForward, m_curSpawnDistance, sideSector.carsMask);
            if (spawnedCar != null)
            {
                OnSpawnedCar(sideSector, false);
            }
            else
            {
                break;
            }
        }
    }

    private float m_maxCarDensityForward;
    private float m_maxCarDensityOpposite;
    
    /// <summary>
    /// Without the limit the density is unchanged. In clamp mode each value is capped. In normalize
    /// mode all sectors are scaled by limit/max only when the stage's highest density exceeds the
    /// limit, e.g. a limit of 0.4 and max of 0.8 turn 0.6 into 0.3.
    /// </summary>
    private float GetCurrentDensity(float trafficDensity)
    {
        var calibGlobalParams = DB.Globals.GlobalParams.instance.trafficSpawnParams;
        if (!calibGlobalParams.useDensityLimit)
        {
            return trafficDensity;
        }

        if (!calibGlobalParams.limitNoramlizeOthers)
        {
            return Mathf.Min(trafficDensity, calibGlobalParams.limitMaxDensity);
        }

        // Uses the maxima of both sides over every sector, collected in Init.
        float maxDensity = Mathf.Max(m_maxCarDensityForward, m_maxCarDensityOpposite);
        if (maxDensity <= calibGlobalParams.limitMaxDensity)
        {
            return trafficDensity;
        }

        var normalizeMulti = calibGlobalParams.limitMaxDensity / maxDensity;
        return trafficDensity * normalizeMulti;
    }

    /// <summary>
    /// Count = round(lanesToGenerate·sectorLength / safeDistance · density). For 3 lanes, length
    /// 1000, safe gap 20 and density 0.2, that is 3000/20·0.2 = 30 cars.
    /// </summary>
    private void CalcSectorCarsCount(RoadSideSector roadSideSector)
    {
        float totalLaneLen = (roadSideSector.lanesToGenerate) * currentSector.sectorLength;
        float trafficDensity = GetCurrentDensity(roadSideSector.spawnParams.trafficDensity);
        if (trafficDensity != roadSideSector.spawnParams.trafficDensity)
        {
            Debug.LogWarning("[TrafficGen] Сorrection of traffic density: " + roadSideSector.spawnParams.trafficDensity + " to " + trafficDensity);
        }
        int carCount = Mathf.RoundToInt((totalLaneLen / (roadSideSector.safeDistanceBetweenCars) * trafficDensity));
        roadSideSector.carsToGenerate = carCount;
        if (carCount > 0)
        {
            // For the example, the per-lane gap is 3000/30 = 100 and the block distance is 1000/31
            // ≈ 32. The gap is capped at 1000/3 ≈ 333, so it stays 100.
            roadSideSector.laneDistToSpawnNextCar = totalLaneLen / carCount;
            // With zero cars both spacing fields keep their previous values from object creation.
            roadSideSector.spawnBlockDistance = currentSector.sectorLength / (carCount + 1);

            float minClampDist = currentSector.sectorLength / roadSideSector.lanesToGenerate;
            if (roadSideSector.laneDistToSpawnNextCar > minClampDist)
            {
                roadSideSector.laneDistToSpawnNextCar = minClampDist;
            }
        }
    }

    private class LaneRange
    {
        public int laneId;
        public RangeF range = new RangeF();

        /// <summary>
        /// Positive ids are forward. Zero and negative ids count as opposite, but id 0 is removed
        /// from the sorted cache.
        /// </summary>
        public bool IsDirectedAs(bool isForward)
        {
            return isForward == (laneId > 0);
        }

        public override string ToString()
        {
            return "id:" + laneId + " " + range.ToString();
        }
    }

    /// <summary>
    /// One police car to place at a track distance, with the behaviour it gets once spawned.
    /// </summary>
    private class PoliceSpawnPoint
    {
        public float distance;
        public CopBehaviourType behaviourType;

        public override string ToString()
        {
            return string.Format("[PoliceSpawnPoint] at {0}m - {1}", distance, behaviourType.ToString());
        }
    }
}
