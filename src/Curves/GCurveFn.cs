/*
 * Supplies the G shape's control points and scale constant to BezierCubicXZCurveFn. It keeps the
 * base end-heading check, which measures one unit before the end.
 */
using UnityEngine;

namespace Curves
{
	public class GCurveFn : BezierCubicXZCurveFn<GCurveFn>
	{
		const float PRECALCULATED_INV_UNIT_LENGTH = 0.09620394f;

		public GCurveFn(float L = 1f, float angle = 1f)
			: base (L, PRECALCULATED_INV_UNIT_LENGTH, angle, P0, P1, P2, P3)
		{ }

		private static readonly Vector2 P0 = new Vector2(8.3f, 10.3f);
		private static readonly Vector2 P1 = new Vector2(-1.4f, 9.4f);
		private static readonly Vector2 P2 = new Vector2(-0.04f, 7.9f);
		private static readonly Vector2 P3 = new Vector2(0f, 0f);
	}
}
