/*
 * Static geometry helpers: converting a length to a radius, finding the pitch angle of a height
 * profile, rotating a vector in place within one coordinate plane, and measuring horizontal
 * distance.
 */
using Finite;
using UnityEngine;

namespace Curves
{
	public class CurvesTransformHelper
	{
		/// <summary>
		/// Lenth must be in unity units
		/// </summary>
		/// <returns>The average curvature radius</returns>
		/// <param name="L">length</param>
		public static float AvgCurvatureRadius(float L)
		{
			// This is the radius of a quarter circle with arc length L; for example, L = π gives
			// 2.
			return L * 2f / Mathf.PI;
		}

		/// <summary>
		/// Y = Y(t), where t is interpolation to the next point.
		/// </summary>
		public static float CalcHeightTransformNormalRotation(ISmoothFunction Y, float t, ICurveFn curve)
		{
			float onUnit = 1f / curve.GetLength();

			// Multiplying the derivative with respect to t by 1/L gives the height change per unit
			// of z. A slope of 1 yields an angle of -π/4.
			float dy = FiniteDifferences.UnitDiff(Y, t, 0.001f) * onUnit;
			//atan(tan(a)) = a
			//atan(cot(a)) = pi/2 - a
			var  angle = - Mathf.Atan(dy);
			return angle;
		}


		public static void RotateXY(ref Vector3 v, float angleRad)
		{
			var cosa = Mathf.Cos(angleRad);
			var sina = Mathf.Sin(angleRad);
			RotateXY(ref v, sina, cosa);
		}

		public static void RotateXY(ref Vector3 v, float sina, float cosa)
		{
			Vector3 p = v;
			// Turns +X toward +Y by the angle and leaves z as it is.
			v.x = p.x * cosa - p.y * sina;
			v.y = p.y * cosa + p.x * sina;
		}

		public static void RotateXZ(ref Vector3 v, float angleRad)
		{
			var cosa = Mathf.Cos(angleRad);
			var sina = Mathf.Sin(angleRad);
			RotateXZ(ref v, sina, cosa);
		}

		public static void RotateXZ(ref Vector3 v, float sina, float cosa)
		{
			Vector3 p = v;
			// Turns +X toward +Z; an angle of π/2 maps (1, 0, 0) to (0, 0, 1).
			v.x = p.x * cosa - p.z * sina;
			v.z = p.z * cosa + p.x * sina;
		}

		public static void RotateYZ(ref Vector3 v, float angleRad)
		{
			var cosa = Mathf.Cos(angleRad);
			var sina = Mathf.Sin(angleRad);
			RotateYZ(ref v, sina, cosa);
		}
		public static void RotateYZ(ref Vector3 v, float sina, float cosa)
		{
			Vector3 p = v;
			// Turns +Y toward +Z and leaves x as it is.
			v.y = p.y * cosa - p.z * sina;
			v.z = p.z * cosa + p.y * sina;
		}

		public static float FlatDistanceXZ(Vector3 v0, Vector3 v1)
		{
			// The y components are ignored.
			return Mathf.Sqrt((v0.x - v1.x) * (v0.x - v1.x) + (v0.z - v1.z) * (v0.z - v1.z));
		}
	}
}
