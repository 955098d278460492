/*
 * U-shaped turn. The centerline follows a circular arc of radius L / ang, turning by ang across
 * the section, while the height climbs smoothly to L·sin(raise). Transform rebuilds X and Z with
 * the point's lateral offset, so offset points follow concentric arcs. It then reuses the cosine
 * and sine those functions store to turn the normal.
 */
using Finite;
using UnityEngine;

namespace Curves
{
	public class ULCurve : BaseCurveFn<ULCurve>
	{
		private float m_ang; //angle in rad
		private float m_raise; //vertical up angle in rad

		public ULCurve(float L, float ang, float raise) : base(L, -Mathf.Sign(ang))
		{
			m_X = new X(m_L, ang);
			m_Z = new Z(m_L, ang);
			m_Y = new Y(m_L, raise);

			m_ang = ang;
			m_raise = raise;
		}

		public override float GetCurvature(float z)
		{
			float t = z / m_L;
			return FiniteCurvature.Curvature(BasicFunctions.Zero, m_Y, BasicFunctions.Scale(m_L), t);
		}

		public override void Transform(Vector3 p, Vector3 n, out Vector3 p2, out Vector3 n2)
		{
			float t = p.z / m_L;

			var XX = new X(m_L, m_ang, p.x);
			var YY = new Y(m_L, m_raise);
			var ZZ = new Z(m_L, m_ang, p.x);

			p2.x = XX.ExactValueAt(t);
			p2.z = ZZ.ExactValueAt(t);
			// Y is added on top of the incoming height; at t = 0 the added height is 0.
			p2.y = p.y + m_Y.ExactValueAt(t);

			n2 = n;

			var angleH = CurvesTransformHelper.CalcHeightTransformNormalRotation(YY, t, this);
			
			CurvesTransformHelper.RotateYZ(ref n2, angleH);
			// Valid only after the ExactValueAt calls above, which store sina and cosa for the
			// angle ang·t.
			CurvesTransformHelper.RotateXZ(ref n2, ZZ.sina, XX.cosa);
			n2.Normalize();
		}

		private abstract class T : ISmoothFunction
		{
			protected float m_L, m_ang, m_rc, m_x;

			public T(float L, float ang, float x = 0f)
			{
				m_L = L;
				m_ang = ang;
				// ang must be nonzero. The arc length rc·ang then equals L.
				m_rc = m_L / m_ang;
				m_x = x;
			}

			public abstract float ExactValueAt(float t);
		}

		private class X : T
		{
			public float cosa;

			public X(float L, float ang, float x = 0f) : base(L, ang, x) { }

			public override float ExactValueAt(float t)
			{
				var a = m_ang * t;
				cosa = Mathf.Cos(a);
				// At t = 0 this gives x, so the section starts in place, and an offset x widens
				// the radius to rc + x.
				return (m_rc + m_x) * cosa - m_rc;
			}
		}

		private class Z : T
		{
			public float sina;
			private float m_raize;

			public Z(float L, float ang, float x = 0f) : base(L, ang, x) { }

			public override float ExactValueAt(float t)
			{ 
				var a = m_ang * t;
				sina = Mathf.Sin(a);
				return (m_rc + m_x) * sina;
			}
		}

		public class Y : ISmoothFunction
		{
			private float m_h; //inverse height = L * sin(raize)

			public Y(float L, float raise)
			{
				m_h = L * Mathf.Sin(raise);
			}

			public float ExactValueAt(float t)
			{
				// ExpBump evaluated at t/2 rises from 0 at t = 0 to 1 at t = 1. For example, L 10
				// and raise π/6 give m_h 5, and the height at t = 0.5 is about 3.6.
				return m_h * BumpFunctions.ExpBumb.ExactValueAt(t * 0.5f);
			}
		}
	}
}
