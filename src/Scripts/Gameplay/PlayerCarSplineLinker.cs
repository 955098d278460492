/*
 * After each car update, keeps two LaneEntry objects in step with the lanes left and right of the
 * car's current lane. An entry is added to a neighbour lane when a circle at the car's front or
 * rear point overlaps it, and is reset otherwise. Each lane and point pair has its own spline
 * sample cache. Entries and caches are cleared when the car is on no lane or the component is
 * disabled.
 */
using UnityEngine;

[RequireComponent(typeof(BaseCar))]
public class PlayerCarSplineLinker : MonoBehaviour
{
    private LaneEntry m_leftEntry;
    private LaneEntry m_rightEntry;
    private BaseCar m_baseCar;

    /// <summary>
    /// One cache per neighbour lane and car point, passed by ref into the spline sampling.
    /// </summary>
    private TrackSpline.SampleCache m_leftLaneFrontPointSampleCache = new TrackSpline.SampleCache();
    private TrackSpline.SampleCache m_rightLaneFrontPointSampleCache = new TrackSpline.SampleCache();
    private TrackSpline.SampleCache m_leftLaneRearPointSampleCache = new TrackSpline.SampleCache();
    private TrackSpline.SampleCache m_rightLaneRearPointSampleCache = new TrackSpline.SampleCache();



    /* Unity's messages */
    void Awake()
    {
        m_baseCar = GetComponent<BaseCar>();

        m_leftEntry = new LaneEntry(m_baseCar);
        m_rightEntry = new LaneEntry(m_baseCar);
    }
    void OnEnable()
    {
        m_baseCar.PostUpdateEvent += OnPostUpdate;
    }

    void OnDisable()
    {
        if (m_baseCar != null)
        {
            m_baseCar.PostUpdateEvent -= OnPostUpdate;
        }
        ClearEntries();
    }

    private void OnPostUpdate()
    {
        // With no current lane, both neighbour entries are cleared.
        var laneEntry = m_baseCar.positionOnTrack.laneEntry;
        var lane = laneEntry.lane;
        if(lane != null)
        {
            float rad;
            Vector3 frontPoint, rearPoint;
            GetCarPoints(m_baseCar, out frontPoint, out rearPoint, out rad);
            UpdateLaneEntry(m_leftEntry, lane.leftLane, frontPoint, rearPoint, rad, ref m_leftLaneFrontPointSampleCache, ref m_leftLaneRearPointSampleCache);
            UpdateLaneEntry(m_rightEntry, lane.rightLane, frontPoint, rearPoint, rad, ref m_rightLaneFrontPointSampleCache, ref m_rightLaneRearPointSampleCache);
        }
        else
        {
            ClearEntries();
        }
    }

    private void UpdateLaneEntry(LaneEntry entry, TrackLane lane, Vector3 frontPoint, Vector3 rearPoint, float pointRadius, ref TrackSpline.SampleCache frontSampleCache, ref TrackSpline.SampleCache rearSampleCache)
    {
        if (lane != null)
        {
            // The rear point is checked only when the front point misses.
            if (CheckPoint(lane, frontPoint, pointRadius, ref frontSampleCache) || CheckPoint(lane, rearPoint, pointRadius, ref rearSampleCache))
            {
                entry.TryAddToLane(lane, false);
                return;
            }
        }
        // Reached when the neighbour lane is null or neither point overlaps it.
        entry.ResetLane();
    }

    private bool CheckPoint(TrackLane lane, Vector3 point, float pointRadius, ref TrackSpline.SampleCache sampleCache)
    {
        float dist, floatIndex;
        // Points that project outside the spline's range never count as overlapping.
        if (lane.spline.ProjectPoint(point, out dist, out floatIndex) == TrackSpline.Projection.Inside)
        {
            Vector3 projectedPoint;
            lane.spline.SamplePoint(dist, ref sampleCache, out projectedPoint);

            // The threshold is 40% of lane width plus the point radius, compared squared. For
            // example, width 3.5 and radius 1.04 give 2.44.
            float rad = lane.width * 0.4f + pointRadius;

            var sqMagnitude = Vector3.SqrMagnitude(projectedPoint - point);

            return sqMagnitude < rad * rad;
        }
        return false;
    }

    private void ClearEntries()
    {
        m_leftEntry.ResetLane();
        m_rightEntry.ResetLane();
        m_leftLaneFrontPointSampleCache.Reset();
        m_rightLaneFrontPointSampleCache.Reset();
        m_leftLaneRearPointSampleCache.Reset();
        m_rightLaneRearPointSampleCache.Reset();
    }

    private void GetCarPoints (BaseCar car, out Vector3 frontPoint, out Vector3 rearPoint, out float pointRadius)
    {
        frontPoint = new Vector3();
        rearPoint = new Vector3();
        var state = car.state;

        var pos = state.position;
        var front = state.front;

        pointRadius = m_baseCar.width * 0.52f; // half of the radius -> 1/2 = 0.5, pointRadius(0.4) + heightOffset(0.12)

        // Points are pulled in from the car's ends by the radius so each circle stays within the
        // car's length. For example, lengthFront 2.2 and radius 1.04 put the front point 1.16
        // ahead of the car's position.
        float decrementFront = m_baseCar.lengthFront - pointRadius;
        float decrementRear = m_baseCar.lengthRear - pointRadius;

        frontPoint.x = pos.x + front.x * decrementFront;
        frontPoint.y = pos.y + front.y * decrementFront;
        frontPoint.z = pos.z + front.z * decrementFront;

        rearPoint.x = pos.x - front.x * decrementRear;
        rearPoint.y = pos.y - front.y * decrementRear;
        rearPoint.z = pos.z - front.z * decrementRear;
    }
}
