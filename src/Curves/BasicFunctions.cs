/*
 * Composable ISmoothFunction building blocks. There are shared zero and identity instances, plus
 * wrappers that scale, negate, square, cube or raise an inner function to a power, each evaluating
 * that inner function at the same t.
 */
using Finite;
using UnityEngine;

namespace Curves
{
	public static class BasicFunctions
	{
		/// <summary>
		/// Both are stateless, so a single instance serves every caller.
		/// </summary>
		private static ISmoothFunction s_zero = new ZeroFn();
		private static ISmoothFunction s_identity = new IdentityFn();

		public static ISmoothFunction Zero => s_zero;
		public static ISmoothFunction Identity => s_identity;

		/// <summary>
		/// With no inner function the identity is scaled, so Scale(3) gives 3t and Negate() gives
		/// -t.
		/// </summary>
		public static ISmoothFunction Scale(float s, ISmoothFunction fn = null) => new ScaleFn(s, fn);
		public static ISmoothFunction Negate(ISmoothFunction fn = null) => Scale(-1f, fn);
		public static ISmoothFunction Square(ISmoothFunction fn) => new SquareFn(fn);
		public static ISmoothFunction Cube(ISmoothFunction fn) => new CubeFn(fn);
		public static ISmoothFunction Pow(float pow, ISmoothFunction fn) => new PowFn(pow, fn);

		private class ZeroFn : ISmoothFunction
		{
			public float ExactValueAt(float t)
			{
				return 0f;
			}
		}

		private class IdentityFn : ISmoothFunction
		{
			public float ExactValueAt(float t)
			{
				return t;
			}
		}

		private class ScaleFn : ISmoothFunction
		{
			private float m_s;
			private ISmoothFunction m_fn;

			public ScaleFn(float s, ISmoothFunction fn = null)
			{
				m_s = s;
				m_fn = fn ?? Identity;
			}

			public float ExactValueAt(float t)
			{
				return m_s * m_fn.ExactValueAt(t);
			}
		}

		private class SquareFn : ISmoothFunction
		{
			private ISmoothFunction m_fn;

			public SquareFn(ISmoothFunction fn)
			{
				m_fn = fn;
			}

			public float ExactValueAt(float t)
			{
				var value = m_fn.ExactValueAt(t);
				// The result is never negative, so the sign of the inner value is lost.
				return value * value;
			}
		}

		private class CubeFn : ISmoothFunction
		{
			private ISmoothFunction m_fn;

			public CubeFn(ISmoothFunction fn)
			{
				m_fn = fn;
			}

			public float ExactValueAt(float t)
			{
				var value = m_fn.ExactValueAt(t);
				// Cubing keeps the sign: an inner value of -2 gives -8.
				return value * value * value;
			}
		}

		private class PowFn : ISmoothFunction
		{
			private ISmoothFunction m_fn;
			private float m_pow;

			public PowFn(float pow, ISmoothFunction fn)
			{
				m_fn = fn;
				m_pow = pow;
			}

			public float ExactValueAt(float t)
			{
				// A negative inner value with a fractional power yields NaN, as Mathf.Pow does.
				return Mathf.Pow(m_fn.ExactValueAt(t), m_pow);
			}
		}
	}
}
