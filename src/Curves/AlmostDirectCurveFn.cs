/*
 * Supplies four fixed control points and a precalculated scale constant to BezierCubicXZCurveFn,
 * which builds the XZ Bézier curve from them.
 */
using UnityEngine;

namespace Curves
{
	public class AlmostDirectCurveFn : BezierCubicXZCurveFn<AlmostDirectCurveFn>
	{
		const float PRECALCULATED_INV_UNIT_LENGTH = 0.17629977f;

		public AlmostDirectCurveFn(float L = 1f, float angle = 1f)
			: base (L, PRECALCULATED_INV_UNIT_LENGTH, angle, P0, P1, P2, P3)
		{ }

		/// <summary>
		/// Ignores stepBack and measures the heading at the very end of the curve, z = L.
		/// </summary>
		public override float GetConnectionAngleXZ(float stepBack = 1f)
		{
			return base.GetConnectionAngleXZ(0f);
		}

		private static readonly Vector2 P0 = new Vector2(2.9f, 8.23f);
		private static readonly Vector2 P1 = new Vector2(0.95f, 6f);
		private static readonly Vector2 P2 = new Vector2(0f, 2.9f);
		private static readonly Vector2 P3 = new Vector2(0f, 0f);
	}
}
