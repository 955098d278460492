namespace Finite
{
	public static class FiniteDifferences
	{
		/// <summary>
		/// df/dt at t, t in [0, 1]
		/// </summary>
		public static float UnitDiff(ISmoothFunction f, float t, float h = 0.001f)
		{
			return (f.ExactValueAt(t + h) - f.ExactValueAt(t - h)) / (2f * h);
		}
	}
}
