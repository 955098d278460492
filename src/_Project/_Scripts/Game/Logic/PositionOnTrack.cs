/*
 * Tracks where one car sits relative to the track, and is refreshed by Update. The car's world
 * position is projected onto the track spline, which gives its distance from start, a local basis,
 * a lateral offset and its velocity split into across and along components. The car is then
 * registered with its nearest lane and reported to the cars manager. Outside a race context, a
 * fallback builds the basis from three downward raycasts instead. The valid flag marks whether the
 * track-derived fields come from the latest Update, and GetHeightAboveTrack depends on it.
 */
using UnityEngine;

public sealed class PositionOnTrack
{
    // --------------------------------------------------------------------------------
    // Public data fields
    // --------------------------------------------------------------------------------

    public LaneEntry laneEntry = null;
    /// <summary>
    /// Absolute distance along the track: the item's own start distance plus alongTrackSpline.
    /// </summary>
    public float distanceFromStart = 0f;

    public float alongTrackSpline = 0f;
    public float acrossTrackSpline = 0f;

    /// <summary>
    /// pos2dX is the signed lateral offset along basisRight, and pos2dZ repeats distanceFromStart,
    /// so the pair forms a flattened track-space coordinate.
    /// </summary>
    public float pos2dX = 0f;
    public float pos2dZ = 0f;

    /// <summary>
    /// Car velocity projected onto basisRight and basisFront respectively.
    /// </summary>
    public float speed2dX = 0f;
    public float speed2dZ = 0f;

    /// <summary>
    /// Passed by ref into TrackBuilder.GetPositionOnTrack, so the item found on the previous Update
    /// is handed back in and may be replaced.
    /// </summary>
    public TrackBuilder.TrackItemInfo trackItem = null;

    public Vector3 basisOrigin = Vector3.zero;
    public Vector3 basisNormal = Vector3.zero;
    public Vector3 basisFront = Vector3.zero;
    public Vector3 basisRight = Vector3.zero;

    public bool valid = false;

    // --------------------------------------------------------------------------------
    // Internal data
    // --------------------------------------------------------------------------------

    private BaseCar m_car = null;
    /// <summary>
    /// Sample cache reused across GetBasisVectors calls for this car; Reset clears it.
    /// </summary>
    private TrackSpline.SampleCache m_basisCache = default(TrackSpline.SampleCache);

    // --------------------------------------------------------------------------------
    // On Create
    // --------------------------------------------------------------------------------

    public PositionOnTrack(BaseCar car)
    {
        m_car = car;
        // Each car owns one LaneEntry for its whole lifetime; Reset only detaches it from its lane
        // rather than replacing it.
        laneEntry = new LaneEntry(m_car);
        m_basisCache = new TrackSpline.SampleCache();
    }

    public BaseCar car
    {
        get { return m_car; }
    }

    public bool isInOppositeWay
    {
        get { return laneEntry.lane.isInverseMove; }
    }

    // --------------------------------------------------------------------------------
    // Public methods
    // --------------------------------------------------------------------------------

    public void Reset()
    {
        distanceFromStart = 0f;

        alongTrackSpline = 0f;
        acrossTrackSpline = 0f;

        pos2dX = 0f;
        pos2dZ = 0f;

        speed2dX = 0f;
        speed2dZ = 0f;

        laneEntry.ResetLane();

        trackItem = null;

        valid = false;
        m_basisCache.Reset();
    }

    public float GetHeightAboveTrack()
    {
        if (valid)
        {
            // Signed distance of the car from the basis origin along the track normal; e.g. normal
            // (0,1,0), origin y 2 and car y 2.5 give 0.5. A negative result means the car is below
            // the surface.
            return Vector3.Dot(basisNormal, m_car.state.position) - Vector3.Dot(basisNormal, basisOrigin);
        }

        // Also returned after the raycast fallback, since that path never sets valid.
        return 0f;
    }

    public void Update()
    {
        // Cleared first so that a failed projection leaves the fields marked stale rather than
        // looking current.
        valid = false;

        if (RaceGameCtx.instance != null)
        {
            TrackBuilder trackBuilder = RaceGameCtx.instance.trackBuilder;
            if (trackBuilder.GetPositionOnTrack(ref trackItem, m_car.state.position, out alongTrackSpline, out acrossTrackSpline))
            {
                distanceFromStart = trackItem.data.distanceFromStart + alongTrackSpline;

                // Runs after trackItem is updated, so the lane search uses the item the car is now
                // on.
                laneEntry.TryAddToClosestLane(trackItem.instance);

                trackItem.instance.GetBasisVectors(alongTrackSpline, ref m_basisCache, out basisOrigin, out basisNormal, out basisFront, out basisRight);

                Vector3 relPos = m_car.state.position - basisOrigin;
                // Dot product of the offset with basisRight, written out per component.
                pos2dX = relPos.x * basisRight.x + relPos.y * basisRight.y + relPos.z * basisRight.z;
                pos2dZ = distanceFromStart;

                Vector3 speed = m_car.state.velocity;
                speed2dX = speed.x * basisRight.x + speed.y * basisRight.y + speed.z * basisRight.z;
                speed2dZ = speed.x * basisFront.x + speed.y * basisFront.y + speed.z * basisFront.z;

                valid = true;
                // Called only after valid is set, so the cars manager sees fresh values.
                RaceGameCtx.instance.carsManager.OnCarPositionUpdated(m_car);
            }
        }
        else
        {
            // Fills the public basis fields but leaves valid false and the distance fields
            // unchanged.
            GetBasisVectorsByRaycast(out basisOrigin, out basisNormal, out basisFront, out basisRight);
        }
    }

    public void GetClosesEntries(out LaneEntry before, out LaneEntry after)
    {
        // Looks up the neighbouring entries on the car's current lane at its along-lane position;
        // laneEntry.lane is dereferenced, so the car must already be on a lane.
        laneEntry.lane.GetClosestEntries(laneEntry.alongLane, out before, out after);
    }

    // --------------------------------------------------------------------------------
    // Private methods
    // --------------------------------------------------------------------------------

    private void GetBasisVectorsByRaycast(out Vector3 basisOrigin, out Vector3 basisNormal, out Vector3 basisFront, out Vector3 basisRight)
    {
        // Starts from the car's own orientation; these vectors are kept if any of the three rays
        // misses.
        BaseCar.State state = m_car.state;

        basisOrigin = state.position;
        basisNormal = state.up;
        basisFront = state.front;
        basisRight = state.right;

        RaycastHit midFrontHit, frontHit, rightHit;
        Vector3 down = Vector3.down;
        // All three rays start 2 units above the car and cast 20 units down against layer 20 only.
        // They sample a point lengthRear behind the car, a point lengthFront ahead, and the rear
        // point shifted half the width to the right.
        Vector3 midFrontPoint = state.position + 2f * Vector3.up;
        if (Physics.Raycast(midFrontPoint - state.front * m_car.lengthRear, down, out midFrontHit, 20f, 1 << 20))
        {
            if (Physics.Raycast(midFrontPoint + state.front * m_car.lengthFront, down, out frontHit, 20f, 1 << 20))
            {
                if (Physics.Raycast(midFrontPoint - state.front * m_car.lengthRear + state.right * m_car.width * 0.5f, down, out rightHit, 20f, 1 << 20))
                {
                    basisOrigin = midFrontHit.point;
                    basisFront = (frontHit.point - midFrontHit.point).normalized;
                    basisRight = (rightHit.point - midFrontHit.point).normalized;
                    // Crossing front with right gives an upward normal in Unity's left-handed
                    // space; e.g. front (0,0,1) and right (1,0,0) give (0,1,0).
                    basisNormal = Vector3.Cross(basisFront, basisRight).normalized;
                }
            }
        }
    }
}
