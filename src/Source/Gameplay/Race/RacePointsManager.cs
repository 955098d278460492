/*
 * Spawns race points along the track from the stage meta, counts how many have been touched, and
 * points a marker at the nearest untouched point ahead of the player. Each point's touch event
 * increments the count, moves the marker and reports the remaining and total counts through
 * RacePointsCountChangeEvent. UpdateAndCheckMissedRacePoints is polled with the player's distance,
 * and a boost turns the first missed point into a touch. Init needs the track builder, injected in
 * Awake, and an existing player car.
 */
using DB;
using System;
using System.Collections.Generic;
using UnityEngine;

using DB.Meta;
using DB.Meta.SmallSerializables;
using DI;

public sealed class RacePointsManager : MonoBehaviour, ITransientDependency
{
    [SerializeField]
    RacePoint m_racePointPrefab;
    [SerializeField]
    RacePointMarker m_racePointMarkerReference;

    [Dependency]
    TrackBuilder m_trackBuilder;

    List<RacePoint> m_points;
    /// <summary>
    /// Counts touches only; missed points never increase it.
    /// </summary>
    int m_numTouched;
    RacePointMarker m_racePointMarker;

    public event Action RacePointTouchEvent;
    public event Action<int> RacePointBoostedEvent;
    public event Action<int, int> RacePointsCountChangeEvent;

    void Awake()
    {
        m_points = new List<RacePoint>(10);
        m_numTouched = 0;

        DependencyInjector.MakeDependenciesInjected(this);
    }

    void OnDestroy()
    {
        foreach (var rp in m_points)
        {
            rp.RacePointTouchEvent -= OnRacePointTouch;
        }
        m_points.Clear();

        Destroy(m_racePointMarker);
    }

    private void OnRacePointTouch()
    {
        m_numTouched++;
        m_racePointMarker.Attach(FindNearestRacePoint(RaceGameCtx.instance.playerCar.baseCar.positionOnTrack.distanceFromStart));
        RacePointTouchEvent.Call();
        QueryRacePointsCount();
    }

    public void Init(StageMetaMivatro stageMeta)
    {
        foreach (var location in stageMeta.racePoints)
        {
            var rp = MakeRacePoint(location);
            rp.RacePointTouchEvent += OnRacePointTouch;
            m_points.Add(rp);
        }

        m_racePointMarker = Instantiate(m_racePointMarkerReference, transform);
        m_racePointMarker.Attach(FindNearestRacePoint(RaceGameCtx.instance.playerCar.baseCar.positionOnTrack.distanceFromStart));

        QueryRacePointsCount();
    }

    RacePoint FindNearestRacePoint(float distanceFromStart)
    {
        RacePoint result = null;
        float minDistance = float.MaxValue;
        
        for (int i = 0, c = m_points.Count; i < c; i++)
        {
            RacePoint rp = m_points[i];
            if (!rp.isTouched)
            {
                // Only points at or ahead of the given distance qualify; when none are ahead, the
                // result is null.
                float distance = rp.location.distance - distanceFromStart;
                if (distance >= 0f && distance < minDistance)
                {
                    result = rp;
                    minDistance = distance;
                }
            }
        }

        return result;
    }

    public bool IsAllRacePointsTouched()
    {
        // This is true when there are no points at all.
        return m_numTouched >= m_points.Count;
    }

    public bool UpdateAndCheckMissedRacePoints(float distanceFromStart, float missDistance, bool isBoosted)
    {
        if (IsAllRacePointsTouched())
            return false;

        // The boost flag is used up by the first missed point it converts. Example: if two points
        // have just been passed while boosted, the first becomes touched and raises
        // RacePointBoostedEvent, and the second is then a plain miss, so the method returns true.
        bool hasNew = false;
        foreach (RacePoint rp in m_points)
        {
            if (rp.CheckIfMissed(distanceFromStart, missDistance, isBoosted))
            {
                QueryRacePointsCount();
                // An unboosted miss returns at once, leaving any later points unchecked until the
                // next call.
                if (isBoosted == false)
                    return true;

                RacePointBoostedEvent.Call(0);
                isBoosted = false;
                hasNew = true;
            }
        }

        return hasNew;
    }

    public Vector2 GetDistanceToNearestRacePoint(PositionOnTrack carPos)
    {
        RacePoint rp = FindNearestRacePoint(carPos.distanceFromStart);
        if (rp != null)
        {
            GetRoadWidth(carPos.trackItem, out float leftWidth, out float rightWidth);
            // The car's lateral offset is divided by the width of the side it is on, which gives
            // the same width-relative scale as horzDistance in MakeRacePoint. The result's x is
            // the lateral gap, and its y is the distance ahead along the track.
            var roadWidth = (carPos.acrossTrackSpline > 0 ? rightWidth : leftWidth);
            var carAcrossTrack = carPos.acrossTrackSpline / roadWidth;

            return new Vector2(rp.location.horzDistance - carAcrossTrack, rp.location.distance - carPos.distanceFromStart);
        }
        return Vector2.zero;
    }

    public void QueryRacePointsCount()
    {
        RacePointsCountChangeEvent.Call(m_points.Count - m_numTouched, m_points.Count);
    }

    private static void GetRoadWidth(TrackBuilder.TrackItemInfo item, out float leftWidth, out float rightWidth)
    {
        // Only the first and third widths are kept; the other two are discarded.
        item.instance.GetRoadWidth(out leftWidth, out _, out rightWidth, out _);
    }

    private RacePoint MakeRacePoint(RacePointLocation location)
    {
        var racePoint = Instantiate(m_racePointPrefab);
        racePoint.transform.SetParent(transform);

        var item = m_trackBuilder.GetNearestVisibleTrackItem(location.distance);
        // Converts the track-wide distance into one local to the track item. Example: a point at
        // 520 on an item starting at 500 is 20 into that item.
        var localDistance = location.distance - item.data.distanceFromStart;
        item.instance.GetBasisVectors(localDistance, out Vector3 localStart, out Vector3 localUp, out Vector3 localForward, out Vector3 localRight);

        GetRoadWidth(item, out float leftWidth, out float rightWidth);
        float roadWidth = location.horzDistance < 0f ? leftWidth : rightWidth;
        // horzDistance is a fraction of the width of its own side. Example: -0.5 with a left width
        // of 4 puts the point 2 units to the left of the centre line.
        racePoint.transform.position = localStart + localRight * roadWidth * location.horzDistance;
        racePoint.transform.rotation = Quaternion.LookRotation(localForward, localUp);

        racePoint.Setup(location);

        return racePoint;
    }
}
