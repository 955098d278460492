/*
 * A single lane of a track piece, with its spline and links to neighbour lanes. It keeps a doubly
 * linked list of LaneEntry objects sorted by alongLane, and vehiclesCount counts the entries added
 * and removed. TrackItem fills parent, ids, direction and neighbours when the piece is set up.
 * Disabling the lane drops the list and the links.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[AddComponentMenu("Scripts/Track/Endless/TrackLane")]
[RequireComponent(typeof(TrackSpline))]
public sealed class TrackLane : MonoBehaviour
{
    public float width = 3.6f;

    [HideInInspector]
    [EnumFlag]
    public TrafficData.CarGroup carGroups = (TrafficData.CarGroup)(-1);

    [HideInInspector] public TrackItem parent;
    [HideInInspector] public TrackLane leftLane, rightLane;
    [HideInInspector] public int       laneId;
    [HideInInspector] public bool      isInverseMove;

    [NonSerialized] public TrackSpline spline;
    [NonSerialized] public LaneEntry   firstEntry, lastEntry;
    [NonSerialized] public int         vehiclesCount;
    [NonSerialized] public TrackLane   prev;
    [NonSerialized] public TrackLane   next;

    /// <summary>
    /// Negative for inverse lanes, which is the form TrackItem.GetLane accepts.
    /// </summary>
    public int laneIdDirected => isInverseMove ? -laneId : laneId;

    /// <summary>
    /// Keeps the list ascending by alongLane. A smaller value than the head is prepended; otherwise
    /// the scan from the second entry stops at the first entry not less than the new one. With
    /// 2,5,9, adding 5 goes before the existing 5, and adding 10 is appended.
    /// </summary>
    public void AddLaneEntry(LaneEntry entry)
    {
        if (firstEntry == null)
        {
            firstEntry = entry;
            lastEntry  = entry;
            entry.prev = null;
            entry.next = null;
        }
        else
        {
            if (entry.alongLane < firstEntry.alongLane)
            {
                entry.prev = null;
                entry.next = firstEntry;
                firstEntry.prev = entry;
                firstEntry = entry;
            }
            else
            {
                var pos = firstEntry.next;
                while (pos != null && pos.alongLane < entry.alongLane) pos = pos.next;
                if (pos == null)
                {
                    entry.prev = lastEntry;
                    entry.next = null;
                    lastEntry.next = entry;
                    lastEntry = entry;
                }
                else
                {
                    entry.prev = pos.prev;
                    entry.next = pos;
                    entry.prev.next = entry;
                    entry.next.prev = entry;
                }
            }
        }
        ++vehiclesCount;
    }

    /// <summary>
    /// Handles the only, last, first and middle positions. An entry not found in the list leaves
    /// the count unchanged, but its own links are always cleared.
    /// </summary>
    public void RemoveLaneEntry(LaneEntry entry)
    {
        bool removed = false;
        if (firstEntry == entry && lastEntry == entry)
        {
            firstEntry = null;
            lastEntry  = null;
            removed    = true;
        }
        else if (lastEntry == entry)
        {
            lastEntry = lastEntry.prev;
            lastEntry.next = null;
            removed = true;
        }
        else if (firstEntry == entry)
        {
            firstEntry = firstEntry.next;
            firstEntry.prev = null;
            removed = true;
        }
        else if (firstEntry != null)
        {
            var ent = firstEntry.next;
            while (ent != null && ent != entry) ent = ent.next;
            if (ent != null)
            {
                ent.prev.next = ent.next;
                ent.next.prev = ent.prev;
                removed = true;
            }
        }
        entry.prev = null;
        entry.next = null;

        if (removed) --vehiclesCount;
    }

    /// <summary>
    /// Scans every entry, not just the neighbourhood. An entry exactly at along counts as before:
    /// with entries 2,5,9 and along 5, before is 5 and after is 9. Either result is null if there
    /// is none.
    /// </summary>
    public void GetClosestEntries(float along, out LaneEntry before, out LaneEntry after)
    {
        before = after = null;
        var e = firstEntry;
        while (e != null)
        {
            if (e.alongLane > along)
            {
                if (after == null || e.alongLane < after.alongLane) after = e;
            }
            else
            {
                if (before == null || e.alongLane > before.alongLane) before = e;
            }
            e = e.next;
        }
    }

    void Awake()
    {
        spline = GetComponent<TrackSpline>();
    }

    void OnDisable()
    {
        Clear();
    }

    private void OnDrawGizmosSelected()
    {
        if (spline == null || spline.length == 0) return;
        var sampleCache = new TrackSpline.SampleCache();
        Gizmos.color = Color.green;
        Vector3 a, b;
        for (int i = 0, iMax = spline.pointCount; i < iMax; i++)
        {
            float dist = spline.GetDistanceAt(i);
            spline.SamplePoint(dist, ref sampleCache, out a);

            // The last point samples backwards because there is no spline beyond it. The flipped
            // direction only reverses the normal, and the drawn line is symmetric.
            float diff = i == spline.pointCount - 1 ? -0.05f : 0.05f;
            spline.SamplePoint(dist + diff, ref sampleCache, out b);
            var normal = Vector3.Cross(Vector3.up, (b - a).normalized).normalized;

            Gizmos.DrawLine(a - normal * (width * 0.5f), a + normal * (width * 0.5f));
        }
    }

    /// <summary>
    /// Drops the list ends and the lane links without clearing the entries' own prev and next.
    /// </summary>
    private void Clear()
    {
        firstEntry = null;
        lastEntry = null;
        vehiclesCount = 0;
        next = null;
        prev = null;
    }
}

[Serializable]
public struct TrackSpawnPoint
{
    public TrackLane lane;
    public float     distance;

    /// <summary>
    /// Samples the lane spline at the stored distance and normalises the direction it returns.
    /// </summary>
    public void GetWorldPosition(out Vector3 position, out Vector3 direction)
    {
        lane.spline.SamplePoint(distance, out position, out direction);
        direction.Normalize();
    }
}
