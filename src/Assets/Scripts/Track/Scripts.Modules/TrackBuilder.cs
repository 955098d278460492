/*
 * Turns a generated track, a list of item data with positions, into pooled scene instances and
 * keeps a window of them around the player. BuildTrack seeds the random source, clears the old
 * track, sets up the segment generator and the level generator, and has the generator fill
 * GeneratedTrack. CreateInitialTrack then spawns the start item and items behind it. In endless
 * mode UpdateEndless runs once a second to append items ahead and recycle items behind; in limited
 * mode the whole front is spawned once. Lookups project points onto the visible splines, trying a
 * cached item and its neighbours before a full scan.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DI;
using DB;
using DB.Globals;
using DB.Meta;
using Object = UnityEngine.Object;

/// <summary>
/// Формирует сегменты трека в дорожное полотно: каждая деталь трека (сегмент
/// или фрагмент сегмента) получает своё место на треке и добавляется в дорожное полотно.
/// </summary>
[AddComponentMenu("Scripts/Track/Endless/TrackBuilder")]
[RequireComponent(typeof(TrackBuilderData))]
public class TrackBuilder : MonoBehaviour, ITransientDependency
{
    /// <summary>
    /// Chosen once per BuildTrack: EndlessTrack keeps resizing the window every second, while
    /// LimitedLength spawns the track up front and later updates do nothing.
    /// </summary>
    public enum WorkMode
    {
        EndlessTrack = 0,    // generate track around player
        LimitedLength = 1    // generate track for limited finish distance
    }

    /// <summary>
    /// Pairs generated item data with its spawned instance; nextVisible and prevVisible chain the
    /// visible items in queue order, and both sides are cut when an item leaves the window.
    /// </summary>
    public class TrackItemInfo
    {
        public GeneratedTrack.TrackItemData data;
        public TrackItem instance;

        public TrackItemInfo nextVisible, prevVisible;
        /// <summary>
        /// Replaced in CreateInstance with a list sized for the prefab's shared prefabs, and
        /// emptied by DestroyInstance after its entries go back to the shared pool.
        /// </summary>
        public List<TrackItemSharedObject> sharedObjects = new List<TrackItemSharedObject>(2);

        /// <summary>
        /// These give null at either end of the chain, so UnlinkLanes receives null for a missing
        /// neighbour.
        /// </summary>
        public TrackItem nextVisibleItem { get { return nextVisible != null ? nextVisible.instance : null; } }
        public TrackItem prevVisibleItem { get { return prevVisible != null ? prevVisible.instance : null; } }
    }

    /// <summary>
    /// An object tied to a distance from the start; isPlaced makes OnPlaceObject fire once on
    /// entering the visible span and OnRemoveObject once on leaving it.
    /// </summary>
    class TrackObjectInfo
    {
        public GameObject instance;
        public float distanceFromStart;
        public bool isPlaced;
        public Action<TrackItemInfo, TrackObjectInfo> OnPlaceObject;
        public Action<TrackObjectInfo> OnRemoveObject;
    }

    /// <summary>
    /// Track length kept spawned ahead of the player in endless mode; LimitedLength overwrites it
    /// with the total level length.
    /// </summary>
    public float frontTrackLength = 1000;
    /// <summary>
    /// Track length kept behind the player; CreateInitialTrack fills at least this much backwards
    /// unless the track data starts first.
    /// </summary>
    public float backTrackLength = 150f;
    public float backResetLength = 50f;

    private TrackBuilderData m_staticData;
    private MemSegmentGenerator m_memSegmentGenerator;
    private LevelData m_levelData;
    private StageMetaMivatro m_stageMeta;

    private Transform m_trackRoot;
    private List<TrackObjectInfo> m_trackObjects = new List<TrackObjectInfo>(8);
    /// <summary>
    /// Item data indices rise by one from head to tail, since items are only pushed at the head
    /// with index - 1, pushed at the tail with index + 1 and popped at the head; the code treats
    /// position 0 as the head.
    /// </summary>
    private FastQueue<TrackItemInfo> m_visibleItems = new FastQueue<TrackItemInfo>(100);
    private Dictionary<TrackItem, ItemPool<TrackItem>> m_prefab2pool = new Dictionary<TrackItem, ItemPool<TrackItem>>();
    /// <summary>
    /// Inactive shared objects freed by DestroyInstance, reused by GetSharedFromPool when type,
    /// mirror, tilt and source prefab all match.
    /// </summary>
    private List<TrackItemSharedObject> m_sharedObjectsPool = new List<TrackItemSharedObject>(16);
    private System.Random m_random;
    private GeneratedTrack m_track;
    private WorkMode m_mode;
    /// <summary>
    /// Cached reciprocal so progress needs one multiply: a finish distance of 2000 gives 0.0005,
    /// and a distance of 500 gives ratio 0.25.
    /// </summary>
    private float m_finishDistanceInv;
    /// <summary>
    /// Counted from the lanes of the first visible item in CreateInitialTrack; both stay 0 until a
    /// track is built.
    /// </summary>
    private int m_forwardLinesCount;
    private int m_oppositeLinesCount;

    public GeneratedTrack track { get { return m_track; } }
    public FastQueue<TrackItemInfo> visibleItems { get { return m_visibleItems; } }
    public LevelData levelData { get { return m_levelData; } }
    public StageMetaMivatro stageMeta { get { return m_stageMeta; } }
    public float finishDistance { get { return m_stageMeta.finishDistance; } }

    /// <summary>
    /// Order matters: ClearTrack empties m_track before the generator refills it, the segment
    /// generator is initialised before being handed to the generator, and CreateInitialTrack reads
    /// m_track.startItemIndex, which exists only after generator.BuildTrack.
    /// </summary>
    public void BuildTrack(WorkMode mode, int initialSeed, LevelTrackGenerator generator)
    {
        m_mode = mode;
        // A seed of zero or below gives an unseeded random source, so only positive seeds repeat
        // the same track.
        m_random = initialSeed > 0 ? new System.Random(initialSeed) : new System.Random();
        m_levelData = generator.levelData;
        m_stageMeta = generator.stageMeta;
        m_finishDistanceInv = 1f / m_stageMeta.finishDistance;

        ClearTrack();

        // generate track segments and objects
        var segmentParams = m_stageMeta.segmentsParams.Clone(m_levelData.reversed);
        m_memSegmentGenerator.Init(m_stageMeta.turn1Radius, m_stageMeta.turn2Radius, m_stageMeta.turn3Radius, 
            m_stageMeta.verticalRadius, m_stageMeta.verticalRadius2, segmentParams);

        // manager initialization
        generator.Init(m_memSegmentGenerator, m_staticData, m_random, m_prefab2pool);

        generator.BuildTrack(m_track);

        CreateInitialTrack();

        UpdateTrack();

        if (m_mode == WorkMode.LimitedLength)
        {
            // Passing 0 as the current length makes UpdateFrontTrack keep appending from the tail
            // until the summed spline lengths reach the full level length or the track data runs
            // out.
            frontTrackLength = RaceGameCtx.instance.totalLevelLength;

            UpdateFrontTrack(0);
        }

        // UpdateTrack is invoked by name, so renaming it stops updates without any compile error;
        // ClearTrack cancels this invoke, so rebuilding does not stack repeats.
        InvokeRepeating("UpdateTrack", 1f, 1f);
    }

    /// <summary>
    /// Empties the window from the tail. Each item's lanes are unlinked while its neighbour links
    /// still exist, then the links are cut on both sides and the instance goes back to its pool.
    /// </summary>
    public void ClearTrack()
    {
        CancelInvoke("UpdateTrack");

        // destroy instances
        while (m_visibleItems.count > 0)
        {
            var trackItem = m_visibleItems.PopTail();
            // The neighbours are read here before the links below are nulled, as UnlinkLanes needs
            // them.
            trackItem.instance.UnlinkLanes(trackItem.prevVisibleItem, trackItem.nextVisibleItem);

            if( trackItem.prevVisible != null )
            {
                trackItem.prevVisible.nextVisible = null;
                trackItem.prevVisible = null;
            }
            if( trackItem.nextVisible != null )
            {
                trackItem.nextVisible.prevVisible = null;
                trackItem.nextVisible = null;
            }
            DestroyInstance(trackItem);
        }
        m_visibleItems.Clear();
        m_track.Clear();
     
        foreach (var objInfo in m_trackObjects)
        {
            Destroy(objInfo.instance);
        }
        m_trackObjects.Clear();
    }

    /// <summary>
    /// Expects a non-empty window; returns the head, the item farthest behind.
    /// </summary>
    public TrackItemInfo GetFirstTrackItem()
    {
        return m_visibleItems[0];
    }

    public TrackItemInfo GetLastTrackItem()
    {
        return m_visibleItems[m_visibleItems.count - 1];
    }

    /// <summary>
    /// Projects the point onto every visible spline, skips those where it lies past the end, and
    /// keeps the smallest absolute across offset while returning it signed. For across values of -3
    /// and 5 it picks -3. It returns null when the window is empty or every projection falls after.
    /// </summary>
    public TrackItemInfo GetNearestVisibleTrackItem(Vector3 pnt, out float along, out float across)
    {
        along = 0;
        across = 0;

        float smallestAcross = float.MaxValue;
        TrackItemInfo nearestTrackItem = null;
        TrackItemInfo checkTrackItem = null;
        for (int i = 0, iEnd = m_visibleItems.count; i < iEnd; ++i)
        {
            checkTrackItem = m_visibleItems[i];
            float alongSpline;
            float acrossSpline;
            TrackSpline.Projection proj = checkTrackItem.instance.trackSpline.ProjectPoint(pnt, out alongSpline, out acrossSpline);
            if( proj == TrackSpline.Projection.After )
            {
                continue;
            }
            float absolutAcross = Mathf.Abs(acrossSpline);
            if( absolutAcross < smallestAcross )
            {
                smallestAcross = absolutAcross;
                nearestTrackItem = checkTrackItem;
                along = alongSpline;
                across = acrossSpline;
            }
        }

        return nearestTrackItem;
    }

    public TrackItemInfo GetNearestVisibleTrackItem(float positionFromStart)
    {
        return GetNearestVisibleTrackItem(positionFromStart, null);
    }

    public TrackItemInfo GetNearestVisibleTrackItem(float positionFromStart, TrackItemInfo startTrackItem)
    {
        // Because indices are contiguous, the start item's offset in the queue is its index minus
        // the head's: head 40 and start 43 give 3. Max with 0 covers a start item already dropped
        // from the head.
        int startIndex = startTrackItem != null && m_visibleItems.count > 0 ? Mathf.Max(0, startTrackItem.data.index - m_visibleItems[0].data.index) : 0;
        for (int i = startIndex, iEnd = m_visibleItems.count; i < iEnd; ++i)
        {
            var trackItem = m_visibleItems[i];
            float distance = trackItem.data.distanceFromStart;
            // The span includes both ends, so a position exactly on a boundary matches the earlier
            // item; positions outside the window return null.
            if (positionFromStart >= distance && positionFromStart <= distance + trackItem.instance.trackSpline.length)
                return trackItem;
        }

        return null;
    }

    /// <summary>
    /// The cache is passed by ref, and FindTrackItem moves it to whichever item the point was found
    /// on.
    /// </summary>
    public bool GetPositionOnTrack(ref TrackItemInfo trackItemCache, Vector3 worldPosition, out float along, out float across)
    {
        along = across = 0;
        return FindTrackItem(ref trackItemCache, worldPosition, out along, out across);
    }

    public float GetTrackProgressRatio()
    {
        return GetTrackProgressRatio(RaceGameCtx.instance.playerCar.baseCar);
    }

    public float GetTrackProgressRatio(BaseCar baseCar)
    {
        return GetTrackProgressRatio(baseCar.positionOnTrack.distanceFromStart);
    }

    public float GetTrackProgressRatio(float distanceFromStart)
    {
        // Clamped, so positions before the start give 0 and positions past the finish give 1.
        return Mathf.Clamp01(distanceFromStart * m_finishDistanceInv);
    }

    public TrackSpawnPoint GetRandomSpawnPoint(TrackItemInfo trackItem, float curDistanceFromStart, bool isForwardDir, ref int prevRandomLaneIndex)
    {
        // Fraction of this item already passed, clamped to 0..1 for distances outside the item.
        var progr = (curDistanceFromStart - trackItem.data.distanceFromStart) / trackItem.instance.trackSpline.length;
        progr = Mathf.Clamp01(progr);

        // lanes from 1 to laneCountIn
        int lanes = trackItem.instance.laneCountIn;
        var randomLaneIndex = UnityEngine.Random.Range(0, lanes);
        var probabilitySpawnOnSameLane = GlobalParams.instance.trafficSpawnParams.probabilitySpawnOnSameLane;
        // probabilitySpawnOnSameLane is compared with a roll of 0..99: at 30, about 70 percent of
        // repeats of the previous lane are moved to another lane.
        var hitSpawnOnSanmeLane = UnityEngine.Random.Range(0, 100) >= probabilitySpawnOnSameLane;
        if (randomLaneIndex == prevRandomLaneIndex && hitSpawnOnSanmeLane)
        {
            // Shifting by 1..lanes-1 and wrapping always yields a different lane when there are
            // two or more: with 3 lanes, lane 2 shifted by 2 becomes 4 and wraps to 1.
            randomLaneIndex = (randomLaneIndex + UnityEngine.Random.Range(1, lanes));
            if (randomLaneIndex > lanes - 1)
                randomLaneIndex -= lanes;
        }
        prevRandomLaneIndex = randomLaneIndex;

        var laneIndex = randomLaneIndex + 1;
        // Lanes are addressed from 1, positive for forward travel and negative for the opposite
        // direction.
        TrackLane lane = trackItem.instance.GetLane(isForwardDir ? laneIndex : -laneIndex);
        // Inverse lanes run against the item's spline, so the same track point lies at 1 -
        // progress along them.
        var progressOnLane = lane.isInverseMove ? 1f - progr : progr;
        var dist = progressOnLane * lane.spline.length;
        return new TrackSpawnPoint(){lane = lane, distance = dist};
    }

    /// <summary>
    /// Finds the gizmo's distance from the start by projection. It returns true if any category
    /// entry with the same name covers that distance, where 0 for enabledFrom or enabledTo means no
    /// bound on that side. With bounds 0..500, a distance of 620 fails that entry, but later
    /// entries with the same name are still checked.
    /// </summary>
    public bool CanSpawnObject(TrackItem itemInstance, LevelObjectCategory categoryInfo, Vector3 gizmoPosition)
    {
        var categoryCount = m_levelData.categories.Count;
        if (categoryCount == 0 || itemInstance == null)
        {
            return false;
        }

        float alongSpline;
        float acrossSpline;
        TrackSpline.Projection proj = itemInstance.trackSpline.ProjectPoint(gizmoPosition, out alongSpline, out acrossSpline);
        if( proj == TrackSpline.Projection.After )
        {
            return false;
        }

        var posDist = itemInstance.data.distanceFromStart + alongSpline;

        for (int i = 0; i < categoryCount; ++i)
        {
            var cat = m_levelData.categories[i];
            if (cat.name != categoryInfo.category)
                continue;

            if( cat.enabledFrom == 0 || posDist >= cat.enabledFrom )
            {
                if( cat.enabledTo == 0 || posDist <= cat.enabledTo )
                {
                    return true;
                }
            }
        }

        return false;                
    }

    public int GetLanesCount(bool forward)
    {
        return forward ? m_forwardLinesCount : m_oppositeLinesCount;
    }

    // ------------------------------------------------------------------------
    // private

    private void Awake()
    {
        // GeneratedTrack is added if missing, while TrackBuilderData and MemSegmentGenerator must
        // already be on the object.
        DependencyInjector.MakeDependenciesInjected(this);

        m_track = this.GetOrAddComponent<GeneratedTrack>();
        m_staticData = this.GetExistingComponent<TrackBuilderData>();
        m_memSegmentGenerator = gameObject.GetExistingComponent<MemSegmentGenerator>();
    }

    //=================================================================================================
    #region TRACK UPDATE
    private void UpdateTrack()
    {
        switch (m_mode)
        {
            case WorkMode.EndlessTrack:
                UpdateEndless();
                break;

            case WorkMode.LimitedLength:
                // nothing to do, all is ready
                break;

            default:
                Trace.LogError("Unknown mode: " + m_mode);
                break;
        }
    }

    /// <summary>
    /// Measures track spawned behind and ahead of the player. Back starts at the player's along
    /// distance and adds every item before the player's item; forward starts with the rest of the
    /// current item and adds every item after it, reusing the same enumerator. With items of 100,
    /// 80 and 120 and the player 30 into the middle one, back is 130 and forward 170.
    /// </summary>
    private void UpdateEndless()
    {
        PositionOnTrack playerPosition = RaceGameCtx.instance.playerCar.baseCar.positionOnTrack;

        var playerTrackItem = playerPosition.trackItem;
        float remainingForward = playerTrackItem.instance.trackSpline.length - playerPosition.alongTrackSpline;   // remaining distance on this track item

        float remainingBack = playerPosition.alongTrackSpline;
        // search from the front of queue - first
        var itemEnumer = m_visibleItems.GetEnumerator();
        while( itemEnumer.MoveNext() )
        {
            if( itemEnumer.Current == playerTrackItem )
            {
                break;
            }
            remainingBack += itemEnumer.Current.instance.trackSpline.length;
        }
        // search from the back of queue - second
        while( itemEnumer.MoveNext() )
        {
            remainingForward += itemEnumer.Current.instance.trackSpline.length;
        }

        bool firstChanged = UpdateFrontTrack(remainingForward);
        // The compound assignment always evaluates UpdateBackTrack, so both ends are updated even
        // when the front already changed.
        firstChanged |= UpdateBackTrack(remainingBack);

        // Track objects are only re-evaluated when the window's ends moved.
        if (firstChanged) UpdateTrackObjects();
    }
    #endregion

    //=================================================================================================
    #region INITIAL TRACK CREATION
    private void CreateInitialTrack()
    {
        // The start item goes in first; items before it are then pushed at the head. Each is
        // linked both ways by visible links and lanes, until backTrackLength is covered or index 0
        // is reached.
        var startItemInfo = m_track.track[m_track.startItemIndex];
        var startItem = CreateInstance(startItemInfo);

        m_visibleItems.PushTail(startItem);
        // The transform update runs before the spawned notification for every new item, in all
        // three places items are created.
        startItem.instance.OnUpdateTransform();
        startItem.instance.OnAfterInstanceSpawned();

        TrackItemInfo prevItem = m_visibleItems.PeekHead();
        float remainingBack = 0;
        while (remainingBack < backTrackLength)
        {
            int prevIndex = prevItem.data.index - 1;
            if (prevIndex < 0)
                break;

            var prevItemData = m_track.track[prevIndex];
            var createdItem = CreateInstance(prevItemData);

            m_visibleItems.PushHead(createdItem);
            createdItem.instance.OnUpdateTransform();
            createdItem.instance.OnAfterInstanceSpawned();
            createdItem.nextVisible = prevItem;
            prevItem.prevVisible = createdItem;

            createdItem.instance.LinkNexts(prevItem.instance);
            prevItem.instance.LinkPrevs(createdItem.instance);

            remainingBack += createdItem.instance.trackSpline.length;
            prevItem = createdItem;
        }

        m_oppositeLinesCount = 0;
        m_forwardLinesCount = 0;
        // The lane split is read from the head item only and applied to the whole track.
        TrackLane[] lanes = GetFirstTrackItem().instance.lanes;
        for (int i = 0; i < lanes.Length; i++)
        {
            if (lanes[i].isInverseMove)
            {
                ++m_oppositeLinesCount;
            }
            else
            {
                ++m_forwardLinesCount;
            }
        }
    }
    #endregion
    //=================================================================================================

    //=================================================================================================
    #region VISIBLE TRACK UPDATE
    private bool UpdateFrontTrack(float currentLength)
    {
        // Appends items at the tail until the length ahead reaches frontTrackLength or the data
        // ends. It returns true if anything was added.
        var lastItem = m_visibleItems.PeekTail();
        bool firstChanged = false;
        while (currentLength < frontTrackLength)
        {
            int nextIndex = lastItem.data.index + 1;
            if (nextIndex >= m_track.track.Count)
                break;

            GeneratedTrack.TrackItemData nextItemData = m_track.track[nextIndex];
            var createdItem = CreateInstance(nextItemData);

            m_visibleItems.PushTail(createdItem);
            createdItem.instance.OnUpdateTransform();
            createdItem.instance.OnAfterInstanceSpawned();
            lastItem.nextVisible = createdItem;
            createdItem.prevVisible = lastItem;

            lastItem.instance.LinkNexts(createdItem.instance);
            createdItem.instance.LinkPrevs(lastItem.instance);

            currentLength += createdItem.instance.trackSpline.length;
            lastItem = createdItem;

            firstChanged = true;
        }

        return firstChanged;
    }

    private bool UpdateBackTrack(float currentLength)
    {
        bool firstChanged = false;
        // The head is dropped only if, without it, more than backTrackLength would still remain
        // behind. With a limit of 150, 300 behind and a head of 100, the head goes and 200
        // remains; a next head of 80 would leave 120, so it stays.
        while (currentLength - m_visibleItems.PeekHead().instance.trackSpline.length > backTrackLength)
        {
            var removedItem = m_visibleItems.PopHead();
            removedItem.instance.UnlinkLanes(removedItem.prevVisibleItem, removedItem.nextVisibleItem);
            if( removedItem.nextVisible != null )
            {
                removedItem.nextVisible.prevVisible = null;
                removedItem.nextVisible = null;
            }
            if( removedItem.prevVisible != null )
            {
                removedItem.prevVisible.nextVisible = null;
                removedItem.prevVisible = null;
            }

            currentLength -= removedItem.instance.trackSpline.length;

            DestroyInstance(removedItem);
            firstChanged = true;
        }

        return firstChanged;
    }

    /// <summary>
    /// A null cache goes straight to a full scan. Otherwise it tries the cached item, then the
    /// next, then the previous item, and only then scans all visible items. along and across come
    /// from the last projection made.
    /// </summary>
    private bool FindTrackItem(ref TrackItemInfo trackItem, Vector3 worldPosition, out float along, out float across)
    {
        along = 0f;
        across = 0f;

        if (trackItem == null)
        {
            trackItem = GetNearestVisibleTrackItem(worldPosition, out along, out across);
            return trackItem != null;
        }

        var checkPointResult = trackItem.instance.trackSpline.ProjectPoint(worldPosition, out along, out across);
        if (checkPointResult == TrackSpline.Projection.Inside)
        {
            return true;
        }

        var forward = trackItem.nextVisible;
        if (forward != null)
        {
            checkPointResult = forward.instance.trackSpline.ProjectPoint(worldPosition, out along, out across);
            if (checkPointResult == TrackSpline.Projection.Inside)
            {
                trackItem = forward;
                return true;
            }
        }

        var backward = trackItem.prevVisible;
        if (backward != null)
        {
            checkPointResult = backward.instance.trackSpline.ProjectPoint(worldPosition, out along, out across);
            if (checkPointResult == TrackSpline.Projection.Inside)
            {
                trackItem = backward;
                return true;
            }
        }

        trackItem = GetNearestVisibleTrackItem(worldPosition, out along, out across);
        return trackItem != null;
    }

    private void UpdateTrackObjects()
    {
        if (m_visibleItems.count == 0)
            return;

        var firstTrackItem = m_visibleItems[0];
        var lastTrackItem = m_visibleItems[m_visibleItems.count - 1];
        for (int i = 0; i < m_trackObjects.Count; ++i)
        {
            TrackObjectInfo trackObjInfo = m_trackObjects[i];
            // Visible span runs from the head item's start to the tail item's end.
            if( firstTrackItem.data.distanceFromStart <= trackObjInfo.distanceFromStart
                && lastTrackItem.data.distanceFromStart + lastTrackItem.instance.trackSpline.length >= trackObjInfo.distanceFromStart )
            {
                if( !trackObjInfo.isPlaced )
                {
                    // Marked placed even when no item covers the distance or no callback is set,
                    // so placement is not retried until the object leaves and re-enters.
                    trackObjInfo.isPlaced = true;
                    var trackItem = GetNearestVisibleTrackItem(trackObjInfo.distanceFromStart);
                    if( trackItem != null && trackObjInfo.OnPlaceObject != null )
                    {
                        trackObjInfo.OnPlaceObject(trackItem, trackObjInfo);
                    }
                }
            }
            else if( trackObjInfo.isPlaced )
            {
                trackObjInfo.isPlaced = false;
                if( trackObjInfo.OnRemoveObject != null )
                {
                    trackObjInfo.OnRemoveObject(trackObjInfo);
                }
            }
        }
    }
    #endregion
    //=================================================================================================

    //=================================================================================================
    #region OBJECT POOLING
    private TrackItemInfo CreateInstance(GeneratedTrack.TrackItemData itemInfo)
    {
        // Takes an instance from the data's pool and links it back to its data. Each shared prefab
        // then gets a pooled or new shared object, aligned to the item and activated; prefabs with
        // no shared resource are skipped.
        TrackItemInfo trackItem = new TrackItemInfo();
        trackItem.data = itemInfo;
        trackItem.instance = itemInfo.pool.Instantiate(itemInfo.position, itemInfo.rotation);
        trackItem.instance.data = itemInfo;
        Transform tr = trackItem.instance.getTransform;
        tr.position = itemInfo.position;
        tr.rotation = itemInfo.rotation;

        int sameSharedCount = trackItem.instance.trackItemGenParams.sharedPrefabs.Length;
        if (sameSharedCount > 0)
        {
            trackItem.sharedObjects = new List<TrackItemSharedObject>(sameSharedCount);
            foreach (var sharedPref in trackItem.instance.trackItemGenParams.sharedPrefabs)
            {
                var sharedObj = GetSharedFromPool(trackItem.instance.segmentType, trackItem.instance.mirrorType, trackItem.instance.tiltAngle, sharedPref);
                if (sharedObj != null)
                {
                    sharedObj.gameObject.AlignAs(trackItem.instance.gameObject);
                    sharedObj.gameObject.SetActive(true);
                    trackItem.sharedObjects.Add(sharedObj);
                }
            }
        }
        // The instance receives an array copy, so later changes to the list do not reach it.
        trackItem.instance.sharedObjects = trackItem.sharedObjects.ToArray();
        return trackItem;
    }

    /// <summary>
    /// A linear search removes and returns the first pooled object matching all four keys.
    /// Otherwise a new one is instantiated from the generator's shared prefab, or null is returned
    /// if none exists. Objects come back still inactive, and the caller activates them.
    /// </summary>
    private TrackItemSharedObject GetSharedFromPool(LevelData.SegmentType type, LevelData.MirrorType mirror, int tiltAngle, GameObject srcItemPrefab)
    {
        int poolCount = m_sharedObjectsPool.Count;
        for (int i = 0; i < poolCount; ++i)
        {
            var obj = m_sharedObjectsPool[i];
            if (obj.type == type && obj.mirror == mirror && obj.tiltAngle == tiltAngle && obj.sourcePrefab == srcItemPrefab)
            {
                m_sharedObjectsPool.RemoveAt(i);
                return obj;
            }
        }

        var sharedRes = m_memSegmentGenerator.GetSharedPrefab(type, mirror, tiltAngle, srcItemPrefab);
        if (sharedRes == null)
            return null;

        // Раз новый - инстанциируем.
        GameObject go = Object.Instantiate(sharedRes.gameObject);
        var component = go.GetExistingComponent<TrackItemSharedObject>();
        return component;
    }

    /// <summary>
    /// OnBeforeInstanceHidden runs before data and shared objects are cleared, so the item can
    /// still read them. Shared objects are deactivated and pooled after the instance is recycled.
    /// </summary>
    private void DestroyInstance(TrackItemInfo itemInfo)
    {
        itemInfo.instance.OnBeforeInstanceHidden();
        itemInfo.instance.sharedObjects = null;
        itemInfo.instance.data = null;
        itemInfo.data.pool.Recycle(itemInfo.instance);
        itemInfo.instance = null;
        if (itemInfo.sharedObjects != null)
        {
            int sameSharedCount = itemInfo.sharedObjects.Count;
            for (int i = 0; i < sameSharedCount; ++i)
            {
                var sharedObj = itemInfo.sharedObjects[i];
                if (sharedObj != null)
                {
                    sharedObj.gameObject.SetActive(false);
                    m_sharedObjectsPool.Add(sharedObj);
                }
            }

            itemInfo.sharedObjects.Clear();
        }
    }
    #endregion
    //=================================================================================================

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    void CreateTrackRoot()
    {
        // Calls to these two methods are removed at compile time outside editor builds because of
        // the Conditional attribute.
        m_trackRoot = new GameObject("_TrackRoot").transform;
    }

    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    void AddTrackRootChild( Transform child )
    {
        // Passing true keeps the child's world position while reparenting it under the root.
        child.SetParent(m_trackRoot, true);
    }
}
