/*
 * Banks a curve sideways by raising one side of the road by the tangent of a tilt angle, then
 * pitching and rolling the normal to match. The tilt fades in and out through a bump function
 * along the section, and is scaled by either the normalized XZ curvature or the bend sign.
 * Transform builds a fresh HeightTransform for each point because the height depends on the
 * point's lateral position.
 */
using Finite;
using UnityEngine;

namespace Curves
{
	public class BankingTransform : IHeightTransform
	{
		private float m_theta0;
		private TrackSegmentMetrics m_metrics;
		private ISmoothFunction m_bumpFunction;
		private bool m_ignoreFlatCurvature;

		public BankingTransform(float bankingAngleRad, TrackSegmentMetrics metrics, ISmoothFunction bumpFunction, bool ignoreFlatCurvature = false)
		{
			m_theta0 = bankingAngleRad;
			m_metrics = metrics;
			m_bumpFunction = bumpFunction;
			m_ignoreFlatCurvature = ignoreFlatCurvature;
		}

		public ISmoothFunction GetHeightFunction(ICurveFn curve)
		{
			return new HeightTransform(curve, m_bumpFunction, m_theta0, m_ignoreFlatCurvature, m_metrics);
		}

		public void Transform(ICurveFn curve, Vector3 p, Vector3 n, out Vector3 p2, out Vector3 n2)
		{
			p2 = p;
			n2 = n;

			// A zero banking angle, which ChooseBanking returns for unlisted segment types, leaves
			// both the point and the normal unchanged.
			if (Mathf.Approximately(m_theta0, 0f))
				return;

			var transformHeightFn = (HeightTransform)GetHeightFunction(curve);
			// The height depends on p.x and p.y, so p must be set before ExactValueAt is called.
			transformHeightFn.p = p;

			float t = p.z / curve.GetLength();
			p2.y = transformHeightFn.ExactValueAt(t);

			if (Mathf.Approximately(p.y, p2.y))
				return;

			// The normal is first pitched by the height slope along z and then rolled by the tilt
			// at this t.
			var angle = CurvesTransformHelper.CalcHeightTransformNormalRotation(transformHeightFn, t, curve);

			CurvesTransformHelper.RotateYZ(ref n2, angle);

			CurvesTransformHelper.RotateXY(ref n2, transformHeightFn.GetTilt(t));

			n2.Normalize();
		}

		private class HeightTransform : ISmoothFunction
		{
			public Vector3 p; //public!
			private float m_L;
			private float m_theta;
			private ICurveFn m_curve;
			private ISmoothFunction m_bumpFunction;
			private bool m_ignoreFlatCurvature;
			private TrackSegmentMetrics m_metrics;

			public HeightTransform(ICurveFn curve, ISmoothFunction bumpFunction, float theta, bool ignoreFlatCurvature, TrackSegmentMetrics metrics)
			{
				m_theta = theta;
				m_curve = curve;
				m_bumpFunction = bumpFunction;
				m_ignoreFlatCurvature = ignoreFlatCurvature;
				m_L = curve.GetLength();
				m_metrics = metrics;
			}

			public float GetTilt(float t)
			{
				float a = m_theta * m_bumpFunction.ExactValueAt(t);
				if (m_ignoreFlatCurvature)
				{
					// With this flag only the bend sign is used, so the tilt is theta times the
					// bump and is not reduced where the curvature is small.
					a *= -m_curve.GetBendDirection();
				}
				else
				{
					a *= m_curve.GetNormalizedCurvatureXZ(t * m_L);
				}
				return a;
			}

			public float ExactValueAt(float t)
			{
				float tilt = GetTilt(t);
				if (Mathf.Approximately(tilt, 0))
				{
					return p.y;
				}
				float revSide = m_metrics.revLanesWidth + 5f;
				float fwdSide = m_metrics.fwdLanesWidth + 5f;
				// Points more than 5 units beyond either lane edge are not banked.
				if (p.x < -revSide || p.x > fwdSide)
				{
					return p.y;
				}
				float t_sin = Mathf.Sin(tilt);
				float t_cos = Mathf.Cos(tilt);
				float tan = t_sin / t_cos;

				if (tan > 0)
				{
					// A positive tilt pins the reverse edge. For example, revLanesWidth 5 gives
					// revSide 10, so a point at p.x 0 with tan 0.1 rises by 1.
					return p.y + (revSide + p.x) * (tan);
				}
				else
				{
					// A negative tilt pins the forward edge. Because tan is negative, the
					// subtraction still raises the point by its distance from that edge times
					// |tan|.
					return p.y - (fwdSide - p.x) * (tan);
				}
			}
		}
	}
}
