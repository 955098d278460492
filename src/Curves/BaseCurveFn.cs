/*
 * Base for track curves given as X(t), Y(t) and Z(t), where t = z / L and z is the distance along
 * the untransformed section. From these functions it derives curvature, normalized curvature, an
 * XZ length factor and the end heading. Subclasses supply Transform, which maps points and normals
 * of a straight section onto the curve. The caches are static, so every instance of the same
 * CurveType shares one cache of each kind, keyed only by length.
 */
using Finite;
using System;
using UnityEngine;

namespace Curves
{
	public abstract class BaseCurveFn<CurveType> : ICurveFn
	{
		protected float m_L; // length
		protected float m_dir;

		/// <summary>
		/// point 2d (x(t), z(t)) is at curve with t = z / length
		/// </summary>
		protected ISmoothFunction m_X;
		protected ISmoothFunction m_Y;
		protected ISmoothFunction m_Z;

		private static CurveCachedValue s_lengthFactorXZ = new CurveCachedValue();
		private static CurveCachedValue s_maxCurvatureAbs = new CurveCachedValue();
		private static CurveCachedValue s_maxCurvatureXZAbs = new CurveCachedValue();

		public abstract void Transform(Vector3 p, Vector3 n, out Vector3 p2, out Vector3 n2);

		public BaseCurveFn(float L, float dir)
			: this(L, dir, null, null)
		{ }
		public BaseCurveFn(float L, float dir, ISmoothFunction X, ISmoothFunction Z)
			: this(L, dir, X, null, Z)
		{ }
		public BaseCurveFn(float L, float dir, ISmoothFunction X, ISmoothFunction Y, ISmoothFunction Z)
		{
			m_L = L;
			m_dir = dir;
			// Missing components become the shared zero function, so later evaluation never meets
			// null.
			m_X = X ?? BasicFunctions.Zero;
			m_Y = Y ?? BasicFunctions.Zero;
			m_Z = Z ?? BasicFunctions.Zero;
		}

		public float GetBendDirection() => m_dir;
		public float GetLength() => m_L;

		public float GetUnitLengthXZ()
		{
			// The factor is recomputed only when the cached length differs from m_L. A cache still
			// holding its -1 default never counts as current.
			if (!s_lengthFactorXZ.IsActual(m_L))
			{
				float actualLength = FiniteCurvature.UnitLengthXZ(m_X, m_Z, 0.001f, 0.01f);
				float factor = actualLength / m_L;

				s_lengthFactorXZ.Set(m_L, factor);
			}
			return s_lengthFactorXZ.Value;
		}
		/// <summary>
		/// Pushes a forward normal through Transform at z = L - stepBack and drops its vertical
		/// part. It returns the unsigned angle from +Z in degrees, as Vector3.Angle gives it.
		/// </summary>
		public virtual float GetConnectionAngleXZ(float stepBack = 1f)
		{
			var p = new Vector3(0f, 0f, m_L - stepBack);
			var n = Vector3.forward;
			Vector3 p2, n2;
			Transform(p, n, out p2, out n2);

			n2.y = 0f;

			var angle = Vector3.Angle(n, n2);
			return angle;
		}
		public virtual bool IsConstantCurvature() => false;

		public float GetNormalizedCurvatureXZ(float z)
		{
			float max = GetSampledMaxCurvatureXZAbs(0.5f);
			if (max < Mathf.Epsilon)
				return 0f;

			float curvature = GetCurvatureXZ(z);

			// Dividing by the larger of the sampled maximum and |curvature| keeps the result
			// within [-1, 1] even where sampling missed the peak. For example, max 0.2 and
			// curvature -0.1 give -0.5.
			return curvature / Mathf.Max(max, Mathf.Abs(curvature));
		}
		public float GetNormalizedCurvature(float z)
		{
			float max = GetSampledMaxCurvatureAbs(0.5f);
			if (max < Mathf.Epsilon)
				return 0f;

			float curvature = GetCurvature(z);

			return curvature / Mathf.Max(max, Mathf.Abs(curvature));
		}

		private float GetSampledMaxCurvatureAbs(float sampleStep = 0.5f) => GetSampledMaxCurvatureFn(s_maxCurvatureAbs, GetCurvature, sampleStep);
		private float GetSampledMaxCurvatureXZAbs(float sampleStep = 0.5f) => GetSampledMaxCurvatureFn(s_maxCurvatureXZAbs, GetCurvatureXZ, sampleStep);

		private float GetSampledMaxCurvatureFn(CurveCachedValue c, Func<float, float> curvatureFn, float sampleStep)
		{
			if (!c.IsActual(m_L))
			{
				float max = 0f;
				// The extra half step makes the loop include z = L despite float drift. With L = 2
				// and step 0.5 it samples 0, 0.5, 1, 1.5 and 2.
				float end = m_L + sampleStep * 0.5f;
				for (float z = 0f; z < end; z += sampleStep)
				{
					float curvature = Mathf.Abs(curvatureFn(z));
					if (max < curvature)
					{
						max = curvature;
					}
				}
				c.Set(m_L, max);
			}
			return c.Value;
		}

		public virtual float GetCurvature(float z)
		{
			float t = z / m_L;
			return FiniteCurvature.Curvature(m_X, m_Z, m_Y, t);
		}

		public virtual float GetCurvatureXZ(float z)
		{
			float t = z / m_L;
			return FiniteCurvature.CurvatureXZ(m_X, m_Z, t);
		}
	}
}
