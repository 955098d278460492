/*
 * Fits a box to an axis-aligned bounds as seen along a look direction, then applies it to an
 * orthographic camera or to a transform's position, rotation and scale. Align moves the eight
 * corners into a frame centred on the bounds and facing the look direction, takes the 2D convex
 * hull of their x/y projection, and tries each hull edge as a rectangle side to find the
 * smallest-area enclosing rectangle; the z range of the corners gives the depth. The static
 * buffers Points and ConvexHullPoints are reused by every call, so calls must not run at the same
 * time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rendering.Utils
{
	public static class AlignToBounds
	{
		private struct AlignParams
		{
			public Vector3 position;
			public Quaternion rotation;
			public float width;
			public float height;
			public float minZ;
			public float maxZ;
		}

		private static readonly Vector3[]	   Points				 = new Vector3[PointsCount];
		private static readonly List<Vector2>  ConvexHullPoints		 = new List<Vector2>(DefaultConvexHullPointsCount);
		private static readonly Vector3		   rotationAxis			 = Vector3.back;

		private const			int			   PointsCount			 = 8;
		private const			int			   DefaultConvexHullPointsCount		 = 12;

		public static void		AlignCamera(Camera orthoCamera, Transform cameraTransform, Vector3 lookDirection, 
											Bounds bounds, float backShift = 0.0f, Matrix4x4? boundsMatrix = null)
		{
			if(orthoCamera == null || !orthoCamera.orthographic || cameraTransform == null)
			{
				return;
			}

			var alignParams					 = Align(lookDirection, bounds, boundsMatrix);	   

			orthoCamera.orthographicSize	 = alignParams.height * 0.5f;
			orthoCamera.aspect				 = alignParams.width / alignParams.height;

			orthoCamera.nearClipPlane		 = 0.0f;
			orthoCamera.farClipPlane		 = alignParams.maxZ - alignParams.minZ + backShift;

			// minZ is measured from the bounds centre along the look axis, so with a unit look
			// direction the camera sits on the near face pulled back by backShift; e.g. a unit
			// cube at the origin seen along (0,0,1) with backShift 1 gives minZ -0.5, position
			// (0,0,-1.5) and a far plane of 2 that reaches z 0.5.
			cameraTransform.position		 = alignParams.position + lookDirection * (alignParams.minZ - backShift);
		

			// The rotation is left as is when it lies within 0.1 degrees of a half-turn from the
			// target.
			if(Mathf.Abs(Quaternion.Angle(cameraTransform.rotation, alignParams.rotation) - 180.0f) > 0.1f)
			{
				cameraTransform.rotation	= alignParams.rotation;			// Force rotation only if it's not just our of descreption
			}
		}

		public static void AlignObject(Transform objectTransform, Vector3 lookDirection, Bounds bounds, Matrix4x4? boundsMatrix = null)
		{
			if(objectTransform == null)
			{
				return;
			}

			var alignParams		 = Align(lookDirection, bounds, boundsMatrix);	   

			var parent			 = objectTransform.parent;

			// Detaching first makes position, rotation and localScale world values, so the scale
			// equals the rectangle width, height and depth; reparenting afterwards keeps that
			// world pose.
			objectTransform.parent		 = null;

			objectTransform.position	 = alignParams.position;
			objectTransform.rotation	 = alignParams.rotation;
			objectTransform.localScale	 = new Vector3(alignParams.width, alignParams.height, 
														alignParams.maxZ - alignParams.minZ);

			objectTransform.parent		 = parent;
		}

		private static	AlignParams		Align(Vector3 lookDirection, Bounds bounds, Matrix4x4? boundsMatrix)
		{
			// Our camera and transformation matrices
			var			rotation			 = Quaternion.LookRotation(lookDirection);
		   
			var			boundsCenter		 = bounds.center;

			Matrix4x4	renderTransformMtx;

			// Transformation and projection matrix

			if(boundsMatrix == null)
			{
				// Maps world space into a frame whose origin is the bounds centre and whose z axis
				// follows the look direction.
				renderTransformMtx			 = Matrix4x4.TRS(boundsCenter, rotation, Vector3.one).inverse;	// aligner transform
			}
			else
			{
				renderTransformMtx			 = boundsMatrix.Value;

				// With a matrix the bounds are taken to be in the matrix's source space: the
				// centre is moved through it, and the corners pass through it before entering the
				// look frame.
				boundsCenter				 = renderTransformMtx.MultiplyPoint3x4(boundsCenter);

				renderTransformMtx			 = (Matrix4x4.TRS(boundsCenter, rotation, Vector3.one).inverse * renderTransformMtx);
			}

			Fill8PointsArray(Points, bounds, renderTransformMtx); // here points stored in aligner local space

			// Both branches map the bounds centre to the frame origin, so this pivot is (0,0,0) up
			// to float error.
			var	aligntTransChartCenter		 = renderTransformMtx.MultiplyPoint3x4(bounds.center);

			ConvexHull2D(Points, PointsCount, ConvexHullPoints);

			float minZ;
			float maxZ;
			GetBoundsMinMaxZ(Points, PointsCount, out minZ, out maxZ);

			float minAreaWidth;
			float minAreaHeight;
			float minAreaAngle;

			FindMinimalArea(ConvexHullPoints, ConvexHullPoints.Count, aligntTransChartCenter, out minAreaWidth, 
							out minAreaHeight, out minAreaAngle);

			// Turning the look rotation about the back axis by the chosen angle lines the x/y axes
			// up with the minimal rectangle.
			var	rotDelta				 = Quaternion.AngleAxis(minAreaAngle * Mathf.Rad2Deg, rotationAxis);

			return new AlignParams()
		   {
				position				 = boundsCenter,
				rotation				 = rotation * rotDelta,
				width					 = minAreaWidth,
				height					 = minAreaHeight,
				minZ					 = minZ,
				maxZ					 = maxZ
			};
		}

		private static	void	GetBoundsMinMaxZ(Vector3[] points, int pointsCount, out float minZ, out float maxZ)
		{
			minZ					 = float.MaxValue;
			maxZ					 = float.MinValue;

			for(int pointIndex = 0; pointIndex < pointsCount; ++pointIndex)
			{
				var point			 = points[pointIndex];

				if(point.z < minZ)
				{
					minZ			 = point.z;
				}

				if(point.z > maxZ)
				{
					maxZ			 = point.z;
				}
			}
		}

		private static	float	GetRectAreaOfRotatedPoints(List<Vector2> points, int pointsCount, Vector2 pivot, float rotationAngle, 
														   out float width, out float height)
		{
			var	sinA				 = Mathf.Sin(rotationAngle);
			var	cosA				 = Mathf.Cos(rotationAngle);

			// find bounds after rotating points
			var	minX				 = float.MaxValue;
			var	minY				 = float.MaxValue;

			var	maxX				 = float.MinValue;
			var	maxY				 = float.MinValue;

			for(int pointIndex = 0; pointIndex < pointsCount; ++pointIndex)
			{
				var point			 = points[pointIndex];

				point.x				-= pivot.x;
				point.y				-= pivot.y;

				// Counter-clockwise rotation about the pivot; e.g. point (1,0), pivot at the
				// origin and a 90 degree angle give (0,1).
				var	newX			 = point.x * cosA - point.y * sinA + pivot.x;
				var	newY			 = point.x * sinA + point.y * cosA + pivot.y;

				if(newX < minX)
				{
					minX			 = newX;
				}

				if(newX > maxX)
				{
					maxX			 = newX;
				}

				if(newY < minY)
				{
					minY			 = newY;
				}

				if(newY > maxY)
				{
					maxY			 = newY;
				}
			}

			width					 = maxX - minX;
			height					 = maxY - minY;

			// Area of the axis-aligned box around the rotated points; e.g. points (0,0) and (2,1)
			// at angle 0 give width 2, height 1, area 2.
			return width * height;
		}

		private static	void	FindMinimalArea(List<Vector2> convexHullPoints, int pointsCount, Vector2 pivot, out float minAreaWidth, 
												out float minAreaHeight, out float minAreaRotationAngle)
		{
			var	minArea				 = float.MaxValue;

			minAreaWidth			 = 0.0f;
			minAreaHeight			 = 0.0f;
			minAreaRotationAngle	 = 0.0f;

			// Starting from the last point makes the first edge the zero-length pair of equal end
			// points, whose Atan2 is 0, so the unrotated rectangle is tried first.
			var	previousPoint		 = convexHullPoints[pointsCount - 1]; // last point == first point in ConvexHullPoints list

			for(int pointIndex = 0; pointIndex < pointsCount; ++pointIndex)
			{
				var	point			 = convexHullPoints[pointIndex];

				// Rotating by the negated edge angle turns that edge parallel to the x axis, so
				// each hull edge in turn lies flush with a side of the tested rectangle; ties keep
				// the earliest edge.
				var	rotationAngle	 = -Mathf.Atan2(point.y - previousPoint.y, point.x - previousPoint.x);	// not sure why? but -Atan2 works better then just Atan2

				float currentWidth;
				float currentHeight;

				var	currentArea		 = GetRectAreaOfRotatedPoints(convexHullPoints, pointsCount, pivot, rotationAngle, out currentWidth, 
																  out currentHeight);

				if(currentArea < minArea)
				{
					minArea				 = currentArea;

					minAreaWidth		 = currentWidth;
					minAreaHeight		 = currentHeight;
					minAreaRotationAngle = rotationAngle;
				}

				previousPoint			 = point;
			}
		}

		private static	void			ConvexHull2D(Vector3[] points, int pointsCount, List<Vector2> convexHullPoints)
		{
			// The sort below reorders the caller's array in place, by x and then by y where x
			// ties.
			convexHullPoints.Clear();

			// Sort the point according to the xy-coordinates
			Array.Sort(points, (a, b) => 
					   						a.x == b.x 
						   						? a.y.CompareTo(b.y) 
						   						: (a.x > b.x 
										   			? 1 
										   			: -1));

			// Incremental method to construct the upper half of the convex hull
			var	k				 = 0;

			// The list is padded with 2 * pointsCount zero entries because both passes write
			// through the indexer, which cannot append; k counts the entries in use.
			Vector2 m0           = Vector2.zero;

			for(int i = 0; i < pointsCount; ++i) 
			{
				convexHullPoints.Add(m0);
				convexHullPoints.Add(m0);
			}

			var pt				 = default(Vector2);

			for(int i = 0; i < pointsCount; ++i)
			{
		        var point0		 = points[i];

				pt.x			 = point0.x;
				pt.y			 = point0.y;

		        // A clockwise or straight turn (cross <= 0) drops the last hull point, so
		        // collinear points are left out.
		        while(k >= 2 && Cross(convexHullPoints[k - 2], convexHullPoints[k - 1], pt) <= 0.0f) 
				{
					k--;
				}

				convexHullPoints[k++] = pt;
			}

			// Incremental method to construct the lower half of the convex hull

			var	t				 = k + 1;

			// t is one past the first pass's size, so this pass never pops points the first pass
			// kept; it walks back from the second-to-last sorted point.
			for(int i	 		 = pointsCount - 2; i >= 0 ; --i)
			{
		        var point		 = points[i];

		        pt.x			 = point.x;
		        pt.y			 = point.y;

		        while(k >= t && Cross(convexHullPoints[k - 2], convexHullPoints[k - 1], pt) <= 0.0f)
				{
					k--;
				}

				convexHullPoints[k++] = pt;
			}

		    // Trims the unused padding; the kept list ends with the first sorted point repeated,
		    // since that point is never popped and is added again last.
		    convexHullPoints.RemoveRange(k, convexHullPoints.Count - k);
		}
	
		// Create points array in space ov aligProj transform
		private	static	void	Fill8PointsArray(Vector3[] points, Bounds bounds, Matrix4x4 transformMatrix)
		{
			var	boundsMin		 = bounds.min;
			var	boundsMax		 = bounds.max;

			// There is no reason to calculate all eight point but just 4 is enough, but here and there is some anoying float precision with 
			// boundsMax that leads to random triangle thickness

			points[0].x			 = boundsMin.x;
			points[0].y			 = boundsMin.y;
			points[0].z			 = boundsMin.z;

			points[1].x			 = boundsMax.x;
			points[1].y			 = boundsMax.y;
			points[1].z			 = boundsMax.z;

			points[2].x			 = boundsMin.x;
			points[2].y			 = boundsMin.y;
			points[2].z			 = boundsMax.z;

			points[3].x			 = boundsMin.x;
			points[3].y			 = boundsMax.y;
			points[3].z			 = boundsMin.z;

			points[4].x			 = boundsMax.x;
			points[4].y			 = boundsMin.y;
			points[4].z			 = boundsMin.z;

			points[5].x			 = boundsMin.x;
			points[5].y			 = boundsMax.y;
			points[5].z			 = boundsMax.z;

			points[6].x			 = boundsMax.x;
			points[6].y			 = boundsMin.y;
			points[6].z			 = boundsMax.z;

			points[7].x			 = boundsMax.x;
			points[7].y			 = boundsMax.y;
			points[7].z			 = boundsMin.z;

			for(int i = 0, count = points.Length; i < count; ++i)
			{
				points [i]		 = transformMatrix.MultiplyPoint3x4(points [i]);
		   }
		}

		private static	float	Cross(Vector2 o, Vector2 a, Vector2 b)
		{
			// z part of (a - o) x (b - o): positive when o, a, b turn counter-clockwise and zero
			// when collinear; e.g. o (0,0), a (1,0), b (0,1) gives 1.
			return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
		}
	}
}
