/*
 * Caches one float per curve length. Negative values, such as the -1 that the default and Reset
 * use, never count as current.
 */
using UnityEngine;

namespace Curves
{
	public class CurveCachedValue
	{
		private float m_lastL;
		private float m_value = -1f;

		public CurveCachedValue() { }

		public float Value => m_value;
		public bool IsActual(float L) => Mathf.Approximately(L, m_lastL) && m_value >= 0f;

		public void Set(float L, float value)
		{
			m_lastL = L;
			m_value = value;
		}
		public void Reset()
		{
			m_lastL = 0f;
			m_value = -1f;
		}
	}
}
