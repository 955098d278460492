/*
 * Numerically measures curves given as one smooth function of t per axis. Arc length over t in [0,
 * 1] is a midpoint sum of central-difference speeds. Curvature uses central first and second
 * differences computed in double, which limits precision loss from dividing by STEP squared. Both
 * curvature methods return 0 where the curve's speed is near zero.
 */
using UnityEngine;

namespace Finite
{
	public static class FiniteCurvature
	{
		private const float STEP = 0.01f;

		/// <summary>
		/// Length of the curve (X(t), Z(t)), t in [0, 1]
		/// </summary>
		public static float UnitLengthXZ(ISmoothFunction X, ISmoothFunction Z, float h, float dt)
		{
			// Example: dt = 0.03 gives CeilToInt(33.3) = 34 samples of width 1/34; any dt of 1 or
			// more still gives one sample.
			int count = Mathf.Max(1, Mathf.CeilToInt(1f / dt));
			float step = 1f / count;
			float length = 0f;
			for (int i = 0; i < count; i++)
			{
				float t = (i + 0.5f) * step;
				float dx = FiniteDifferences.UnitDiff(X, t, h);
				float dz = FiniteDifferences.UnitDiff(Z, t, h);
				length += Mathf.Sqrt(dx * dx + dz * dz) * step;
			}
			return length;
		}

		/// <summary>
		/// Signed curvature of the flat curve (X(t), Z(t))
		/// </summary>
		public static float CurvatureXZ(ISmoothFunction X, ISmoothFunction Z, float t)
		{
			double dx, ddx, dz, ddz;
			Diff(X, t, out dx, out ddx);
			Diff(Z, t, out dz, out ddz);

			double dl2 = dx * dx + dz * dz;
			if (dl2 < 1e-12)
				return 0f;

			// The sign follows the cross term x'z'' - z'x'', so turns in opposite directions in
			// the X-Z plane give opposite signs; the result is divided by speed cubed.
			return (float)((dx * ddz - dz * ddx) / (dl2 * System.Math.Sqrt(dl2)));
		}

		/// <summary>
		/// Curvature of the space curve (X(t), Y(t), Z(t))
		/// </summary>
		public static float Curvature(ISmoothFunction X, ISmoothFunction Y, ISmoothFunction Z, float t)
		{
			double dx, ddx, dy, ddy, dz, ddz;
			Diff(X, t, out dx, out ddx);
			Diff(Y, t, out dy, out ddy);
			Diff(Z, t, out dz, out ddz);

			double dl2 = dx * dx + dy * dy + dz * dz;
			if (dl2 < 1e-12)
				return 0f;

			double cx = dy * ddz - dz * ddy;
			double cy = dz * ddx - dx * ddz;
			double cz = dx * ddy - dy * ddx;

			// Magnitude of velocity cross acceleration over speed cubed, so the result is never
			// negative.
			return (float)(System.Math.Sqrt(cx * cx + cy * cy + cz * cz) / (dl2 * System.Math.Sqrt(dl2)));
		}

		private static void Diff(ISmoothFunction f, float t, out double d1, out double d2)
		{
			// Samples at t ± STEP; for example, t = 0 reads ExactValueAt(-0.01), outside [0, 1].
			double prev = f.ExactValueAt(t - STEP);
			double cur = f.ExactValueAt(t);
			double next = f.ExactValueAt(t + STEP);
			d1 = (next - prev) / (2.0 * STEP);
			d2 = (next - 2.0 * cur + prev) / ((double)STEP * STEP);
		}
	}
}
