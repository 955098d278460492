/*
 * Rebuilds a spline's local points for advanced segment types whose curvature varies along their
 * length. Points are placed in a straight line along z, close together where the curve bends
 * sharply and far apart where it is nearly straight.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;


using S = DB.Meta.SmallSerializables;

namespace Curves
{
	public static class SplinePointsTessellator
	{
		//------------------------------------------------------------------
		public static void Tessellate(LevelData.SegmentType type, TrackSpline spline, TrackSegmentMetrics metrics, S.AdvancedTrackSegmentsParams advParams)
		{
			if (!CurvesFactory.IsAdvancedCurve(type))
				return;

			ICurveFn curveFn = CurvesFactory.CreateCurve(type, metrics, advParams, 1f, 1f);
			if (curveFn.IsConstantCurvature())
				return;

			Vector3[] origPoints;
			spline.GetLocalPoints(out origPoints);
			if (origPoints.Length < 2)
				return;

			// The new points are built with z increasing, so a spline stored from end to start is
			// detected here and reversed at the end.
			bool invertedZ = origPoints[0].z > origPoints[origPoints.Length - 1].z;
			int distanceInterval = 32;
			int pointsCountEstimate = Mathf.FloorToInt(2.0f * metrics.length / distanceInterval);
			List<Vector3> newPoints = new List<Vector3>(pointsCountEstimate);

			float x = origPoints[0].x;
			float y = origPoints[0].y;
			newPoints.Add(new Vector3(x, y, 0));

			// The curve is sampled every 2 units, and each sample uses up 2 to 30 of this budget.
			// At zero curvature the first point lands at z 28 and later points every 30 units. At
			// full curvature a point is added every 2 units.
			float probablyDistanceLeft = distanceInterval - 4;
			for (float z = metrics.length - 4, localZ = 2; localZ < z; localZ += 2)
			{
				float normalizedCurvature = curveFn.GetNormalizedCurvature(localZ);
				float fullPart = Mathf.Lerp(2, 30, normalizedCurvature);
				probablyDistanceLeft -= fullPart;
				if (probablyDistanceLeft <= 0)
				{
					newPoints.Add(new Vector3(x, y, localZ));
					probablyDistanceLeft = distanceInterval - 2;
				}
			}

			newPoints.Add(new Vector3(x, y, metrics.length));

			spline.SetLocalPoints(newPoints.ToArray());
			if (invertedZ)
				spline.Reverse();
		}
	}
}
