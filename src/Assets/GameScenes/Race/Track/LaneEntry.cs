/*
 * Tracks one car on a track lane as along/across distances and as a node in the next/prev list
 * that TrackLane keeps through AddLaneEntry and RemoveLaneEntry. TryAddToClosestLane picks a lane
 * of a track item, and TryAddToLane takes a named lane. Both pass through AddToLane, which
 * re-inserts the entry only when the lane changes or the new along distance breaks order with its
 * neighbours. ResetLane detaches the car from any lane.
 */
using UnityEngine;

public sealed class LaneEntry
{
	public BaseCar owner;

	public TrackLane lane;
	public float alongLane;
	public float acrossLane;

	public LaneEntry next;
	public LaneEntry prev;

	public LaneEntry(BaseCar owner)
	{
		this.owner = owner;
		prev = null;
		next = null;
		lane = null;
	}

	public void TryAddToClosestLane(TrackItem trackItem)
	{
		// try to reuse the same lane, to make lane changes easier to determine
		Vector3 carPos = owner.state.position;

		if (lane != null && lane.parent == trackItem)
		{
			int curveIndex;
			float curveParam;
			float sqrDist;

			lane.spline.ProjectPointImpl(carPos, out curveIndex, out curveParam, out sqrDist);

			// an epsilon is added to prevent car from losing its target point,
			// when it changes its heading towards the end of lane with narrow lanes
			float radDist = lane.width * 0.4f;

			if (sqrDist < radDist * radDist)
			{
				float along, across;
				lane.spline.GetAlongAcrossDistances(carPos, curveIndex, curveParam, sqrDist, out along, out across);

				AddToLane(lane, along, across);
				return;
			}
		}

		// Reached when there is no current lane, the lane belongs to another track item, or the
		// car is outside the radius.
		TrackLane[] lanes = trackItem.lanes;
		int lanesLength = lanes.Length;

		// With no lanes, the entry is left as it was, still in its old lane.
		if (lanesLength > 0)
		{
			int curveIndex0 = 0;
			int curveIndex1 = 0;
			float curveParam0 = 0.0f;
			float curveParam1 = 0.0f;
			float sqrDist0 = 0.0f;
			float sqrDist1 = 0.0f;

			TrackLane lane0 = lanes[0];
			lane0.spline.ProjectPointImpl(carPos, out curveIndex0, out curveParam0, out sqrDist0);

			// A linear scan keeps the lane with the smallest squared distance; on a tie the
			// earlier lane wins.
			for (int i = 1; i < lanesLength; i++)
			{
				TrackLane lane1 = lanes[i];
				lane1.spline.ProjectPointImpl(carPos, out curveIndex1, out curveParam1, out sqrDist1);

				if (sqrDist1 < sqrDist0)
				{
					sqrDist0 = sqrDist1;
					curveIndex0 = curveIndex1;
					curveParam0 = curveParam1;
					lane0 = lane1;
				}
			}

			if (lane0 != null)
			{
				float along, across;
				lane0.spline.GetAlongAcrossDistances(carPos, curveIndex0, curveParam0, sqrDist0, out along, out across);

				AddToLane(lane0, along, across);
			}
		}
	}

	public void ResetLane()
	{
		ChangeLane(null);
	}

	public void TryAddToLane(TrackLane lane, bool force = false)
	{
		if (lane != null)
		{
			float along = 0.0f;
			float across = 0.0f;
			TrackSpline.Projection projectionResult = lane.spline.ProjectPoint(owner.state.position, out along, out across);
			// A car projected past the lane's end is rejected unless force is set.
			if ((projectionResult != TrackSpline.Projection.After) || force)
			{
				AddToLane(lane, along, across);
			}
		}
	}

	private void AddToLane(TrackLane newLane, float along, float across)
	{
		// The distances are stored before the check, so the comparisons below use the new values.
		alongLane = along;
		acrossLane = across;

		// For example, if next.alongLane is 10 and the car is now at 12, the entry is removed and
		// re-added even on the same lane.
		if (lane != newLane ||
			(next != null && alongLane > next.alongLane) ||
			(prev != null && alongLane < prev.alongLane))
		{
			ChangeLane(newLane);
		}
	}

	private void ChangeLane(TrackLane newLane)
	{
		if (lane != null)
		{
			lane.RemoveLaneEntry(this);
		}

		lane = newLane;

		if (lane != null)
		{
			lane.AddLaneEntry(this);
		}
	}
}
