/*
 * A track piece of an endless road built from child splines and lanes. CreateFromGenParams reads
 * lane counts, collects obstacles and name-sorted lanes, finds the centre and border splines,
 * groups lanes into forward and inverse slots and gives them ids and left/right neighbours.
 * LinkNexts, LinkPrevs and UnlinkLanes join or cut lanes across neighbouring pieces by slot index.
 * OnGenerationFinished builds the splines and caches per-point basis vectors, which
 * GetBasisVectors then interpolates. OnAfterInstanceSpawned and OnBeforeInstanceHidden create and
 * dispose the renderer as a pair, and the cached transform from Awake is used throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rendering;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

[AddComponentMenu("Scripts/Track/Endless/TrackItem")]
public sealed class TrackItem : FloatingObject
{
    public enum TurnAngle
    {
        None = 0,
        Turn1 = 15,
        Turn2 = 30,
        Turn3 = 40,

        TurnA1 = 20,
        TurnA2 = 35,
        TurnA3 = 45
    }

    public enum TurnDirection
    {
        None = 0,
        Left = -1,
        Right = 1
    }

    public enum RaiseAngle
    {
        None = 0,
        Raise1 = 5,
        Lower1 = -5,
        Raise2 = 6,
        Lower2 = -6,

        RaiseA1 = 3,
        RaiseA2 = -3,
        RaiseA3 = 4
    }

    [Serializable]
    public class LaneSlot
    {
        public TrackLane[] lanes;
    }

    [SerializeField] private Transform   m_connectPoint;
    [SerializeField] private TrackSpline m_trackSpline;
    [SerializeField] private TrackSpline m_fwdLeftBorder;
    [SerializeField] private TrackSpline m_fwdRightBorder;
    [SerializeField] private TrackSpline m_invLeftBorder;
    [SerializeField] private TrackSpline m_invRightBorder;

    [SerializeField] private TurnAngle     m_angle;
    [SerializeField] private TurnDirection m_direction;
    [SerializeField] private RaiseAngle    m_raise;

    [SerializeField] private int m_laneCountIn;
    [SerializeField] private int m_laneCountOut;

    /// <summary>
    /// In and out arrays are separate arrays holding the same LaneSlot objects, so each lane
    /// appears in both. The inverse pair works the same way.
    /// </summary>
    [SerializeField] private LaneSlot[]   m_slotsIn;
    [SerializeField] private LaneSlot[]   m_slotsOut;
    [SerializeField] private LaneSlot[]   m_slotsInvIn;
    [SerializeField] private LaneSlot[]   m_slotsInvOut;
    [SerializeField] private TrackLane[]  m_lanes;

    [SerializeField] private bool m_mirrorX;
    [SerializeField] private bool m_mirrorZ;

    [SerializeField] private float              m_turnAngleDeg;
    [SerializeField] private int                m_tiltAngle;
    [SerializeField] private LevelData.SegmentType    m_segmentType;
    [SerializeField] private LevelData.MirrorType     m_mirrorType;
    
    [SerializeField] private TrackItemGenParams m_trackItemGenParams;

    [SerializeField] private ObjectRandomView[] m_objects;
    [SerializeField] private GeneratedTrack.TrackItemData m_data;

    [SerializeField] private AiObstacle[] m_obstacles;

    [SerializeField] private float m_turnRadius;
    [SerializeField] private float m_turnRadiusInv;

    /// <summary>
    /// One entry per track spline point, filled by CalcBasisVectors and interpolated by
    /// GetBasisVectors; all three arrays have the same length.
    /// </summary>
    [SerializeField] private Vector3[] m_normalVectors;
    [SerializeField] private Vector3[] m_rightVectors;
    [SerializeField] private Vector3[] m_frontVectors;

    /// <summary>
    /// Cached in Awake. FindSplines, GetBasisVectors and OnChangeWorldOrigin use it, so they need
    /// Awake to have run.
    /// </summary>
    private Transform m_transform;
    private TrackItemRenderer m_trackItemRenderer;

    #region Properties
    public Transform getTransform => m_transform;

    public TrackLane[] lanes       => m_lanes;
    public Transform   connectPoint => m_connectPoint;
    public TrackSpline trackSpline    => m_trackSpline;
    public TrackSpline fwdLeftBorder  => m_fwdLeftBorder;
    public TrackSpline fwdRightBorder => m_fwdRightBorder;
    public TrackSpline invLeftBorder  => m_invLeftBorder;
    public TrackSpline invRightBorder => m_invRightBorder;

    public TurnAngle     angle     { get => m_angle;     set => m_angle = value; }
    public TurnDirection direction { get => m_direction; set => m_direction = value; }
    public RaiseAngle    raise     { get => m_raise;     set => m_raise = value; }

    public int laneCountIn  => m_laneCountIn;
    public int laneCountOut => m_laneCountOut;

    public bool mirrorX { get => m_mirrorX; set => m_mirrorX = value; }
    public bool mirrorZ {  get => m_mirrorZ; set => m_mirrorZ = value; }

    public float turnAngleDeg { get => m_turnAngleDeg; set => m_turnAngleDeg = value; }
    public int   tiltAngle    { get => m_tiltAngle;    set => m_tiltAngle = value; }

    public LevelData.SegmentType segmentType { get => m_segmentType; set => m_segmentType = value; }
    public LevelData.MirrorType  mirrorType  { get => m_mirrorType; set => m_mirrorType = value; }

    public TrackItemGenParams trackItemGenParams { get => m_trackItemGenParams; set => m_trackItemGenParams = value; }

    public ObjectRandomView[] objects { get => m_objects; set => m_objects = value; }
    public GeneratedTrack.TrackItemData data { get => m_data; set => m_data = value; }

    public float turnRadius    { get => m_turnRadius;    set => m_turnRadius = value; }
    public float turnRadiusInv { get => m_turnRadiusInv; set => m_turnRadiusInv = value; }

    public AiObstacle[] obstacles => m_obstacles;

    public TrackItemSharedObject[] sharedObjects { get; set; }
    #endregion

    /// <summary>
    /// The order matters: PopulateSlotsData reads the m_lanes filled by CollectLanes, and
    /// SetupAllLanes works on the slots that PopulateSlotsData creates.
    /// </summary>
    public void CreateFromGenParams()
    {
        trackItemGenParams = gameObject.GetExistingComponent<TrackItemGenParams>();

        m_laneCountIn  = trackItemGenParams.laneCountIn;
        m_laneCountOut = trackItemGenParams.laneCountOut;

        m_angle     = TurnAngle.None;
        m_direction = TurnDirection.None;
        m_raise     = RaiseAngle.None;

        mirrorType  = LevelData.MirrorType.None;
        segmentType = LevelData.SegmentType.Direct;
        

        CollectObstacles();
        CollectLanes();
        FindSplines();
        PopulateSlotsData();
        SetupAllLanes();
    }

    /// <summary>
    /// Each out slot i is linked to the next piece's in slot i, so the next piece needs at least as
    /// many in slots. Inverse traffic runs the other way: the next piece's inverse-out lanes get
    /// this piece's inverse-in lanes as next.
    /// </summary>
    public void LinkNexts(TrackItem nextTrackItem)
    {
        for (int i = 0, iMax = m_slotsOut.Length; i < iMax; i++)
        {
            LaneSlot outSlot = m_slotsOut [i];
            LaneSlot inSlot  = nextTrackItem.m_slotsIn [i];
            for (int j = 0, jMax = outSlot.lanes.Length; j < jMax; j++)
                outSlot.lanes [j].next = inSlot.lanes [0];
        }

        for (int i = 0, iMax = nextTrackItem.m_slotsInvOut.Length; i < iMax; i++)
        {
            LaneSlot outSlot = m_slotsInvIn [i];
            LaneSlot inSlot  = nextTrackItem.m_slotsInvOut [i];
            for (int j = 0, jMax = inSlot.lanes.Length; j < jMax; j++)
                inSlot.lanes [j].next = outSlot.lanes [0];
        }
    }
    /// <summary>
    /// Mirror of LinkNexts. The inverse loop sets prev on the previous piece's inverse-in lanes to
    /// point at this piece's inverse-out lanes.
    /// </summary>
    public void LinkPrevs(TrackItem prevTrackItem)
    {
        for (int i = 0, iMax = m_slotsIn.Length; i < iMax; i++)
        {
            LaneSlot inSlot  = m_slotsIn [i];
            LaneSlot outSlot = prevTrackItem.m_slotsOut [i];
            for (int j = 0, jMax = inSlot.lanes.Length; j < jMax; j++)
                inSlot.lanes [j].prev = outSlot.lanes [0];
        }

        for (int i = 0, iMax = prevTrackItem.m_slotsInvIn.Length; i < iMax; i++)
        {
            LaneSlot inSlot  = m_slotsInvOut [i];
            LaneSlot outSlot = prevTrackItem.m_slotsInvIn [i];
            for (int j = 0, jMax = outSlot.lanes.Length; j < jMax; j++)
                outSlot.lanes [j].prev = inSlot.lanes [0];
        }
    }
    /// <summary>
    /// Clears prev and next on every lane of this piece. It also clears only those neighbour links
    /// that point into this piece, so the neighbours' other links stay in place. A null or
    /// destroyed neighbour is skipped.
    /// </summary>
    public void UnlinkLanes(TrackItem prevItem, TrackItem nextItem)
    {
        for (int i = 0, iMax = m_lanes.Length; i < iMax; i++)
        {
            var lane = m_lanes [i];
            lane.next = null;
            lane.prev = null;
        }

        if (prevItem)
        {
            for (int i = 0, iMax = prevItem.m_slotsOut.Length; i < iMax; i++)
            {
                var inSlot = prevItem.m_slotsOut [i];
                for (int j = 0, jMax = inSlot.lanes.Length; j < jMax; j++)
                    inSlot.lanes [j].next = null;
            }

            for (int i = 0, iMax = prevItem.m_slotsInvIn.Length; i < iMax; i++)
            {
                var outSlot = prevItem.m_slotsInvIn [i];
                for (int j = 0, jMax = outSlot.lanes.Length; j < jMax; j++)
                    outSlot.lanes [j].prev = null;
            }
        }

        if (nextItem)
        {
            for (int i = 0, iMax = nextItem.m_slotsIn.Length; i < iMax; i++)
            {
                var inSlot = nextItem.m_slotsIn [i];
                for (int j = 0, jMax = inSlot.lanes.Length; j < jMax; j++)
                    inSlot.lanes [j].prev = null;
            }

            for (int i = 0, iMax = nextItem.m_slotsInvOut.Length; i < iMax; i++)
            {
                var outSlot = nextItem.m_slotsInvOut [i];
                for (int j = 0, jMax = outSlot.lanes.Length; j < jMax; j++)
                    outSlot.lanes [j].next = null;
            }
        }
    }

    /// <summary>
    /// Concatenates the lanes of all out slots in slot order; m_laneCountOut only sets the initial
    /// capacity.
    /// </summary>
    public List<TrackLane> GetLanesOut()
    {
        var result = new List<TrackLane>(m_laneCountOut);
        for (int i = 0, iMax = m_slotsOut.Length; i < iMax; i++)
            result.AddRange(m_slotsOut [i].lanes);
        return result;
    }

    /// <summary>
    /// A negative id selects an inverse lane, matching TrackLane.laneIdDirected: -2 finds the
    /// inverse lane with laneId 2. It returns null if no lane matches.
    /// </summary>
    public TrackLane GetLane(int laneId)
    {
        var isInverse = laneId < 0;
        laneId = Mathf.Abs(laneId);
        for (int i = 0, iMax = m_lanes.Length; i < iMax; i++)
        {
            var lane = m_lanes [i];
            if (lane.isInverseMove == isInverse && lane.laneId == laneId)
                return lane;
        }
        return null;
    }

    #region Vector calculations
    /// <summary>
    /// Uses a fresh sample cache, so nothing is reused between calls; the ref overload lets callers
    /// keep the cache across nearby samples.
    /// </summary>
    public void GetBasisVectors(float distance, out Vector3 origin, out Vector3 normal, out Vector3 front, out Vector3 right)
    {
        var cache = new TrackSpline.SampleCache();
        GetBasisVectors(distance, ref cache, out origin, out normal, out front, out right);
    }

    public void GetBasisVectors(float distance, ref TrackSpline.SampleCache sampleCache, out Vector3 origin, out Vector3 normal, out Vector3 front, out Vector3 right)
    {
        m_trackSpline.SamplePoint(distance, ref sampleCache, out origin);
        int   index = sampleCache.index;
        // d is the scaled position between spline points index-1 and index. For example, with
        // point index-1 at 10, distance 11 and dInv 0.25, d is 0.25 and each vector is 75% from
        // point index-1 and 25% from point index.
        float d     = (distance - m_trackSpline.GetDistanceAt(index - 1)) * sampleCache.dInv;

        // Clamping keeps the blend between the two stored vectors when distance falls outside that
        // span.
        if (d < 0) d = 0;
        if (d > 1) d = 1;
        var dInv = 1f - d;

        var normal1 = m_normalVectors [index];
        var normal0 = m_normalVectors [index - 1];
        normal.x = normal1.x * d + normal0.x * dInv;
        normal.y = normal1.y * d + normal0.y * dInv;
        normal.z = normal1.z * d + normal0.z * dInv;

        var front1 = m_frontVectors [index];
        var front0 = m_frontVectors [index - 1];
        front.x = front1.x * d + front0.x * dInv;
        front.y = front1.y * d + front0.y * dInv;
        front.z = front1.z * d + front0.z * dInv;

        var right1 = m_rightVectors [index];
        var right0 = m_rightVectors [index - 1];
        right.x = right1.x * d + right0.x * dInv;
        right.y = right1.y * d + right0.y * dInv;
        right.z = right1.z * d + right0.z * dInv;

        // Blending two unit vectors shortens the result, so all three vectors are normalised
        // again.
        Optimizations.FastNormalize(ref normal);
        Optimizations.FastNormalize(ref front);
        Optimizations.FastNormalize(ref right);

        // The blended vectors are rotated by the piece's current rotation.
        var rot = m_transform.rotation;
        normal = rot * normal;
        front = rot * front;
        right = rot * right;
    }

    /// <summary>
    /// Widths are measured in local x at the first spline point. Forward width runs from the centre
    /// spline to the forward right border, and reverse width runs from the centre to the inverse
    /// left border.
    /// </summary>
    public TrackSegmentMetrics GetTrackMetrics()
    {
        var invLeftBorder = m_invLeftBorder.GetLocalPoint(0);
        var fwdRigthBorder = m_fwdRightBorder.GetLocalPoint(0);
        var trackPoint = m_trackSpline.GetLocalPoint(0);
        float segmentLaneLeft = Mathf.Abs(trackPoint.x - fwdRigthBorder.x);
        float segmentLaneRight = Mathf.Abs(trackPoint.x - invLeftBorder.x);

        var segmentMetrics = new TrackSegmentMetrics
        {
            length = trackSpline.length,
            fwdLanesWidth = segmentLaneLeft,
            revLanesWidth = segmentLaneRight,
        };
        return segmentMetrics;
    }

    /// <summary>
    /// Full width at the first point, from the inverse left border to the forward right border.
    /// </summary>
    public float GetRoadWidth()
    {
        var left = m_invLeftBorder.GetLocalPoint(0);
        var fwdR = m_fwdRightBorder.GetLocalPoint(0);
        return fwdR.x - left.x;
    }

    /// <summary>
    /// The left side spans the inverse borders and the right side spans the forward borders, and
    /// each offset is that side's midpoint x. For example, with inverse borders at -7 and -0.2,
    /// leftWidth is 6.8 and leftCenterOffset is -3.6.
    /// </summary>
    public void GetRoadWidth(out float leftWidth, out float leftCenterOffset, out float rightWidth, out float rightCenterOffset)
    {
        float leftSideMin = m_invLeftBorder.GetLocalPoint(0).x;
        float leftSideMax = m_invRightBorder.GetLocalPoint(0).x;
        float rightSideMin = m_fwdLeftBorder.GetLocalPoint(0).x;
        float rightSideMax = m_fwdRightBorder.GetLocalPoint(0).x;

        leftWidth = leftSideMax - leftSideMin;
        rightWidth = rightSideMax - rightSideMin;

        leftCenterOffset = leftSideMax - leftWidth * 0.5f;
        rightCenterOffset = rightSideMin + rightWidth * 0.5f;
    }

    /// <summary>
    /// Reads world points, so the splines must already be built; OnGenerationFinished calls Build
    /// first. Right points from the inverse left border to the forward right border, and front is
    /// the centre spline's velocity.
    /// </summary>
    private void CalcBasisVectors()
    {
        int count = m_trackSpline.pointCount;
        m_normalVectors = new Vector3 [count];
        m_rightVectors  = new Vector3 [count];
        m_frontVectors  = new Vector3 [count];
        for (int i = 0; i < count; i++)
        {
            var right = m_fwdRightBorder.GetWorldPoint(i) - m_invLeftBorder.GetWorldPoint(i);
            Optimizations.FastNormalize(ref right);

            m_rightVectors [i] = right;

            var front = m_trackSpline.GetWorldVelocity(i);
            Optimizations.FastNormalize(ref front);

            m_frontVectors [i] = front;

            // In Unity's left-handed cross product, forward × right gives up, so on a flat piece
            // the normal points upward.
            var normal = Vector3.Cross(front, right);
            Optimizations.FastNormalize(ref normal);

            m_normalVectors [i] = normal;
        }
    }

    #endregion
    private void CollectObstacles()
    {
        m_obstacles = GetComponentsInChildren<AiObstacle>();
    }

    private void CollectLanes()
    {
        var list = new List<TrackLane>();
        // Sorting by name fixes the slot order and the ids that SetupLanes assigns later.
        foreach (var lane in GetComponentsInChildren<TrackLane>().OrderBy(x => x.name)) list.Add(lane);
        m_lanes = list.ToArray();
    }

    /// <summary>
    /// Missing children throw at once, naming the piece and the child, so a prefab with broken
    /// naming cannot be half set up.
    /// </summary>
    private void FindSplines()
    {
        m_connectPoint = m_transform.Find("connect_point");
        if (m_connectPoint == null)
            throw new Exception("Object not found: " + name + "/connect_point");

        m_trackSpline     = FindSpline("trackspline");
        m_fwdLeftBorder   = FindSpline("fwd_left_border");
        m_fwdRightBorder  = FindSpline("fwd_right_border");
        m_invLeftBorder   = FindSpline("inv_left_border");
        m_invRightBorder  = FindSpline("inv_right_border");
    }

    private TrackSpline FindSpline(string name)
    {
        var tr     = m_transform.Find(name);
        var spline = tr != null ? tr.gameObject.GetComponent<TrackSpline>() : null;
        if (spline == null)
            throw new Exception("Spline not found: " + this.name + "/" + name);
        return spline;
    }

    private void PopulateSlotsData()
    {
        var listOut = new List<LaneSlot>();
        var listInvOut = new List<LaneSlot>();

        // Lane names are split on '_', and the second part decides the direction: "f" means
        // forward, and anything else means inverse. A name with fewer than three parts throws at
        // parts[2].
        for (int i = 0, iMax = m_lanes.Length; i < iMax; i++)
        {
            var lane   = m_lanes [i];
            var name   = lane.name;
            var parts  = name.Split(new [] { '_' }, StringSplitOptions.RemoveEmptyEntries);
            int laneId = 0;
            bool parsed = int.TryParse(parts [2], out laneId);
            bool isForward = parts [1] == "f";
            var list = isForward ? listOut : listInvOut;
            list.Add(new LaneSlot { lanes = new [] { lane } });
        }

        m_slotsIn  = listOut.ToArray();
        m_slotsOut = listOut.ToArray();
        m_slotsInvIn  = listInvOut.ToArray();
        m_slotsInvOut = listInvOut.ToArray();
    }

    /// <summary>
    /// Because in and out slots share their LaneSlot objects, each lane is set up twice with the
    /// same result. Ids are kept on the second pass because they are no longer 0.
    /// </summary>
    private void SetupAllLanes()
    {
        SetupLanes(m_slotsIn, false);
        SetupLanes(m_slotsOut, false);
        SetupLanes(m_slotsInvIn, true);
        SetupLanes(m_slotsInvOut, true);
    }

    /// <summary>
    /// Ids count from 1 in slot order, and the counter advances even when a lane keeps a preset id.
    /// Lanes are chained left to right: with slots [A],[B],[C], A gets 1, B gets 2 with leftLane A,
    /// and C gets 3 with leftLane B.
    /// </summary>
    private void SetupLanes(LaneSlot[] slots, bool isInverse)
    {
        int idCounter        = 1;
        int slotsCount       = slots.Length;
        TrackLane fromTrackLane = null;
        for (int i = 0; i < slotsCount; i++)
        {
            var carSlot   = slots [i];
            int lanesCount = carSlot.lanes.Length;
            for (int j = 0; j < lanesCount; j++)
            {
                var lane = carSlot.lanes [j];
                if (lane.laneId == 0)
                    lane.laneId = idCounter;
                ++idCounter;

                lane.parent         = this;
                lane.isInverseMove = isInverse;

                if (fromTrackLane != null)
                {
                    lane.leftLane = fromTrackLane;
                    fromTrackLane.rightLane = lane;
                }
                fromTrackLane = lane;
            }
        }
    }

    #region utils

    private void Awake()
    {
        m_transform = transform;
    }

    /// <summary>
    /// Shifts the piece back by the offset and tells every lane and border spline, so their cached
    /// world data follows the move.
    /// </summary>
    public override void OnChangeWorldOrigin(Vector3 originOffset)
    {
        m_transform.position -= originOffset;

        for (int i = 0, iMax = m_lanes.Length; i < iMax; i++)
            m_lanes [i].spline.OnChangeWorldOrigin(originOffset);
        m_trackSpline.OnChangeWorldOrigin(originOffset);
        m_fwdLeftBorder.OnChangeWorldOrigin(originOffset);
        m_fwdRightBorder.OnChangeWorldOrigin(originOffset);
        m_invLeftBorder.OnChangeWorldOrigin(originOffset);
        m_invRightBorder.OnChangeWorldOrigin(originOffset);
    }

    /// <summary>
    /// Refreshes the cached world data of every spline after the transform has changed.
    /// </summary>
    public void OnUpdateTransform()
    {
        for (int i = 0, iMax = m_lanes.Length; i < iMax; i++)
            m_lanes [i].spline.OnUpdateWorldTransform();
        m_trackSpline.OnUpdateWorldTransform();
        m_fwdLeftBorder.OnUpdateWorldTransform();
        m_fwdRightBorder.OnUpdateWorldTransform();
        m_invLeftBorder.OnUpdateWorldTransform();
        m_invRightBorder.OnUpdateWorldTransform();
    }

    /// <summary>
    /// Every child spline is built before CalcBasisVectors reads their world points, and obstacles
    /// are initialised only after that; null obstacle entries are skipped.
    /// </summary>
    public void OnGenerationFinished()
    {
        var splines = GetComponentsInChildren<TrackSpline>();
        foreach (var spline in splines) spline.Build();

        CalcBasisVectors();

        for (int i = 0; i < m_obstacles.Length; i++)
            if (m_obstacles [i] != null)
                m_obstacles [i].Init(this);
    }

    /// <summary>
    /// Shows one random tree variant and hides the rest. It then gathers random views and mesh
    /// renderers from the piece and from sharedObjects, which must be assigned before this call.
    /// The new renderer starts hidden.
    /// </summary>
    public void OnAfterInstanceSpawned()
    {
        if (trackItemGenParams.treeVariants != null && trackItemGenParams.treeVariants.Length > 0)
        {
            int index = trackItemGenParams.treeVariants.RandomIndex();
            for (int i = 0; i < trackItemGenParams.treeVariants.Length; i++)
            {
                if (trackItemGenParams.treeVariants [i] == null)
                    continue;

                if (i == index)
                    trackItemGenParams.treeVariants [i].gameObject.SetActive(i == index);
                else
                    trackItemGenParams.treeVariants [i].gameObject.SetActive(false);
            }
        }

        var randomViews = new List<ObjectRandomView>(GetComponentsInChildren<ObjectRandomView>());
        var meshRenderers = new List<MeshRenderer>(GetComponentsInChildren<MeshRenderer>());

        for (int i = 0; i < sharedObjects.Length; i++)
        {
            var shObj = sharedObjects [i];
            randomViews.AddRange(shObj.GetComponentsInChildren<ObjectRandomView>());
            meshRenderers.AddRange(shObj.GetComponentsInChildren<MeshRenderer>());
        }

        for (int i = 0; i < randomViews.Count; i++)
        {
            if (randomViews [i] != null)
                randomViews [i].Show(this, false);
        }

        m_trackItemRenderer = new TrackItemRenderer();
        m_trackItemRenderer.Init(meshRenderers.ToArray(), randomViews.ToArray());
        m_trackItemRenderer.cullingObject.SetVisibility(false, false);

        var meshColliders = GetComponentsInChildren<MeshCollider>();
        foreach (var collider in meshColliders)
        {
            if (collider == null)
                continue;

            var name = collider.name.ToLowerInvariant();
            // Collider names are compared in lower case, so "Road_Col" gets the "Road" tag as
            // well.
            if (name == "road_col" || name == "roadside_col")
                collider.tag = "Road";
        }
    }

    /// <summary>
    /// Pairs with OnAfterInstanceSpawned; calling it without that call first fails on the null
    /// renderer.
    /// </summary>
    public void OnBeforeInstanceHidden()
    {
        m_trackItemRenderer.cullingObject.SetVisibility(false, false);
        m_trackItemRenderer.Dispose();
        m_trackItemRenderer = null;
    }

    #endregion
}
