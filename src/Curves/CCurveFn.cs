/*
 * Quarter-circle bend. X and Z trace a quarter arc that starts at the origin, and the XZ curvature
 * is a stored constant. The overridden GetCurvature measures only the bending of the height
 * profile added by a height transform.
 */
using Finite;
using UnityEngine;

namespace Curves
{
	public class CCurveFn : FlatXZCurveFn<CCurveFn>
	{
		private float m_curvature;

		public CCurveFn(float L = 1f, float angle = 1f)
			: base(L, -Mathf.Sign(angle))
		{
			var rc = CurvesTransformHelper.AvgCurvatureRadius(L);

			// The stored value has the opposite sign to m_dir.
			m_curvature = -m_dir / rc;

			m_X = new X(rc, m_dir);
			m_Z = new Z(rc);
		}

		public override bool IsConstantCurvature()
		{
			return m_heightTransform == null;
		}

		public override float GetConnectionAngleXZ(float stepBack = 1f)
		{
			var a = base.GetConnectionAngleXZ(0f);
			return a;
		}

		public override float GetCurvature(float z)
		{
			float t = z / m_L;
			// Pairs m_Y with the straight line L·t and a zero X, so only the height profile's
			// bending is counted.
			return FiniteCurvature.Curvature(BasicFunctions.Zero, m_Y, BasicFunctions.Scale(m_L), t);
		}

		public override float GetCurvatureXZ(float z)
		{
			return m_curvature;
		}

		private class X : Finite.ISmoothFunction
		{
			float m_dir, m_rc;

			public X(float rc, float dir) 
			{ 
				m_rc = rc;
				m_dir = dir;
			}

			public float ExactValueAt(float t)
			{
				// Since rc·π/2 = L, this equals dir·L·(1 - cos(πt/2)), which is 0 at t = 0 and
				// dir·L at t = 1.
				return m_dir * m_rc * 0.5f * Mathf.PI * (1f - Mathf.Sin(Mathf.PI / 2f * (1f - t)));
			}
		}

		private class Z : Finite.ISmoothFunction
		{
			float m_rc;

			public Z(float rc)
			{ 
				m_rc = rc;
			}

			public float ExactValueAt(float t)
			{
				return m_rc * 0.5f * Mathf.PI * Mathf.Cos(Mathf.PI / 2f * (1f - t));
			}
		}
	}
}
