/*
 * Maps the points of a straight section onto a flat XZ curve. An optional height transform first
 * sets the height and tilts the normal. The point is then placed at X(t), Z(t), offset sideways by
 * p.x, and the normal is turned to the tangent's heading.
 */
using System;
using UnityEngine;

namespace Curves
{
	public class FlatXZCurveFn<CurveType> : BaseCurveFn<CurveType>
	{
		protected IHeightTransform m_heightTransform;

		public FlatXZCurveFn(float L, float dir)
			: this(L, dir, null, null)
		{ }

		public FlatXZCurveFn(float L, float dir, Finite.ISmoothFunction X, Finite.ISmoothFunction Z)
			: base(L, dir, X, Z)
		{ }

		public void PrependHeightTransform(IHeightTransform h)
		{
			// Replaces any earlier transform. m_Y becomes its height function, so curvature
			// queries take the height into account.
			m_heightTransform = h;
			m_Y = m_heightTransform.GetHeightFunction( this);
		}

		public override void Transform(Vector3 p, Vector3 n, out Vector3 p2, out Vector3 n2)
		{
			p2 = p;
			n2 = n;

			// Points within the first unit of length are returned unchanged, including by the
			// height transform.
			if (p.z < 1f)
				return;

			float t = p.z / m_L;

			if (m_heightTransform != null)
			{
				m_heightTransform.Transform(this, p, n, out p2, out n2);
			}

			float dx = Finite.FiniteDifferences.UnitDiff(m_X, t);
			float dz = Finite.FiniteDifferences.UnitDiff(m_Z, t);
			float dl = Mathf.Sqrt(dx * dx + dz * dz);

			if (Mathf.Approximately(dl, 0f))
				return;

			float sina = dx / dl;
			float cosa = dz / dl;

			// The offset runs along the unit perpendicular (cos, -sin) to the tangent, and p2.y
			// keeps the value set by the height transform.
			p2.x = m_X.ExactValueAt(t) + p.x * cosa;
			p2.z = m_Z.ExactValueAt(t) - p.x * sina;

			float cross  = Mathf.Sign(0f * cosa - sina * 1f);
			// This is the signed heading of the tangent from +Z. A tangent along +X gives -π/2,
			// and RotateXZ then turns a forward normal (0, 0, 1) into (1, 0, 0).
			float angle = cross * Mathf.Acos(sina * 0f + cosa * 1f);

			CurvesTransformHelper.RotateXZ(ref n2, angle);
			n2.Normalize();
		}
	}
}
