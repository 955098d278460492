/*
 * Produces a repeating sequence of hit-or-miss results with exactly the requested number of hits
 * per cycle of attempts, spread out rather than clustered. Init sizes the cycle. TryChance reads
 * the next result and generates a fresh cycle once every result has been used.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Utils
{
    [Serializable]
    public class ChanceGenerator
    {
        private int m_wins;
        private bool[] m_hits = new bool[0];
        private int m_index;

        public void Init(int wins, int attempts)
        {
            attempts = Mathf.Max(attempts, 0);
            m_wins = Mathf.Clamp(wins, 0, attempts);
            m_hits = new bool[attempts];
            Generate();
        }

        public bool[] GetHitsArray()
        {
            return m_hits;
        }

        public bool TryChance()
        {
            // Before Init, or with zero attempts, every try misses.
            if (m_hits.Length == 0)
            {
                return false;
            }

            if (m_index >= m_hits.Length)
            {
                Generate();
            }

            return m_hits[m_index++];
        }

        // каждый выигрыш попадает в случайное место своего отрезка попыток
        private void Generate()
        {
            int attempts = m_hits.Length;
            Array.Clear(m_hits, 0, attempts);

            for (int i = 0; i < m_wins; i++)
            {
                // Each win gets its own slice: 3 wins in 10 attempts use [0,3), [3,6) and [6,10).
                // Because wins never exceed attempts, every slice is non-empty.
                int from = i * attempts / m_wins;
                int to = (i + 1) * attempts / m_wins;
                m_hits[Random.Range(from, to)] = true;
            }

            m_index = 0;
        }
    }
}
