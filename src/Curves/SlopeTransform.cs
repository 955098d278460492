/*
 * Raises a section smoothly by a signed height. The profile SinBump(t/2)² goes from 0 at the start
 * to 1 at the end, and Transform adds it times m_signedHeight to each point and pitches the
 * normal.
 */
using UnityEngine;
using Finite;

namespace Curves
{
	/// <summary>
	/// Height function: Y(t) = m_signedHeight * f(t), where f(0) = 0, f(1) = 1
	/// </summary>
	public class SlopeTransform : IHeightTransform
	{
		private static SlopeFn s_slope = new SlopeFn();
		private float m_signedHeight;

		public SlopeTransform(float signedHeight)
		{
			m_signedHeight = signedHeight;
		}

		public ISmoothFunction GetHeightFunction(ICurveFn curve)
		{
			// Returns the shared, unscaled profile, which is the same for every curve.
			return s_slope;
		}

		public void Transform(ICurveFn curve, Vector3 p, Vector3 n, out Vector3 p2, out Vector3 n2)
		{
			p2 = p;
			n2 = n;

			float t = p.z / curve.GetLength();
			p2.y = p.y + m_signedHeight * s_slope.ExactValueAt(t);

			var angle = CurvesTransformHelper.CalcHeightTransformNormalRotation(s_slope, t, curve);
			CurvesTransformHelper.RotateYZ(ref n2, angle);

			n2.Normalize();
		}

		private class SlopeFn : ISmoothFunction
		{
			public float ExactValueAt(float t)
			{
				float value = BumpFunctions.SinBumb.ExactValueAt(t * 0.5f);
				// For example, at t = 0.5 the bump gives 0.5, so the profile is 0.25.
				float slope = value * value;
				return slope;
			}
		}
	}
}
