/*
 * Shared bump profiles that are 0 at t = 0 and t = 1 and reach 1 at t = 0.5.
 */
using Finite;
using UnityEngine;

namespace Curves
{
	public static class BumpFunctions
	{
		private static ISmoothFunction s_sinBump = new SinBumpFn();
		private static ISmoothFunction s_expBump = new ExpBumpFn();

		public static ISmoothFunction SinBumb => s_sinBump;
		public static ISmoothFunction ExpBumb => s_expBump;

		private class SinBumpFn : ISmoothFunction
		{
			public float ExactValueAt(float t)
			{
				//t = 0 => 0
				//t = 0.5 => 1
				//t = 1 => 0
				return 0.5f * (1f + Mathf.Cos((Mathf.PI) * (2f * t - 1f)));
			}
		}

		private class ExpBumpFn : ISmoothFunction
		{
			public float ExactValueAt(float t)
			{
				float c = 2f * t - 1f;
				// Outside 0 < t < 1 this is exactly 0, whereas SinBump keeps repeating; for
				// example, SinBump gives 1 at t = 1.5.
				return Mathf.Abs(c) < 1f ? Mathf.Exp(1f - 1f / (1f - c * c)) : 0f;
			}
		}
	}
}
