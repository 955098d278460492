/*
 * Builds a flat XZ curve from a cubic Bézier. Its control points are scaled by the average
 * curvature radius of L times a per-shape constant, and mirrored in X by the bend direction. After
 * X and Z are built, m_L is divided by the measured XZ length factor.
 */
using DB.Meta;
using Finite;
using UnityEngine;

namespace Curves
{
	public class BezierCubicXZCurveFn<CurveType> : FlatXZCurveFn<CurveType>
	{
		public BezierCubicXZCurveFn(float L, float precalculatedInvUnitLength, float angle, Vector2 P0, Vector2 P1, Vector2 P2, Vector2 P3)
			: base(L, -Mathf.Sign(angle))
		{
			// For example, L = π gives an average radius of 2, which is then multiplied by the
			// shape constant.
			var rc = CurvesTransformHelper.AvgCurvatureRadius(L) * precalculatedInvUnitLength;

			m_X = new X(rc, m_dir, P0, P1, P2, P3);
			m_Z = new Z(rc, P0, P1, P2, P3);

			float xzLength = GetUnitLengthXZ();
			// A zero length factor would cause a division by zero, so in that case m_L is kept as
			// it is.
			if (!Mathf.Approximately(xzLength, 0f))
			{
				m_L /= xzLength;
			}
		}

		private abstract class BezierCubicXZ : ISmoothFunction
		{
			protected Vector2 m_P0, m_P1, m_P2, m_P3;
			protected float m_rc;

			public BezierCubicXZ(float rc, Vector2 P0, Vector2 P1, Vector2 P2, Vector2 P3)
			{
				m_rc = rc;
				m_P0 = P0;
				m_P1 = P1;
				m_P2 = P2;
				m_P3 = P3;
			}

			protected static float Cubic(float t, float p0, float p1, float p2, float p3)
			{
				// The Bernstein weights run in reverse: t = 0 returns p3 and t = 1 returns p0, so
				// the curve starts at P3 and ends at P0.
				float inv = 1f - t;
				return t * t * t * p0 + 3f * inv * t * t * p1 + 3f * inv * inv * t * p2 + inv * inv * inv * (p3);
			}

			public abstract float ExactValueAt(float t);
		}

		private class X : BezierCubicXZ
		{
			float m_dir;

			public X(float rc, float dir, Vector2 P0, Vector2 P1, Vector2 P2, Vector2 P3)
				: base (rc, P0, P1, P2, P3)
			{ 
				m_dir = dir;
			}

			public override float ExactValueAt(float t)
			{
				// m_dir mirrors the X coordinate for left versus right bends.
				return m_dir * m_rc * Cubic(t, m_P0.x, m_P1.x, m_P2.x, m_P3.x);
			}
		}

		private class Z : BezierCubicXZ
		{
			public Z(float rc, Vector2 P0, Vector2 P1, Vector2 P2, Vector2 P3)
				: base (rc, P0, P1, P2, P3)
			{ }

			public override float ExactValueAt(float t)
			{ 
				return m_rc * Cubic(t, m_P0.y, m_P1.y, m_P2.y, m_P3.y);
			}
		}
	}
}
