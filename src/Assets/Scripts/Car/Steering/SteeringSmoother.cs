/*
 * Smooths raw steer by spreading each frame's gap between raw and smoothed steer over a few later
 * frames. UpdateValue turns the gap into a pooled pulse, adds each live pulse's share for this
 * frame, then recycles the finished pulses. Larger gaps get longer pulses.
 */
using System.Collections.Generic;
using UnityEngine;

public class SteeringSmoother
{
    private const int MAX_OSCILLATIONS  = 32;

    /// <summary>
    /// Each table sums to 1, so at constant dt a pulse adds delta × 10 × dt in total. Tables are
    /// read from the last entry back, so the largest share comes first.
    /// </summary>
    private static readonly float[] Amps1 = { 1.0f };
    private static readonly float[] Amps2 = { 0.25f, 0.75f };
    private static readonly float[] Amps3 = { 0.1f, 0.3f, 0.6f };
    private static readonly float[] Amps4 = { 0.05f, 0.1f, 0.3f, 0.55f };

    /// <summary>
    /// Static, so every smoother shares one pool.
    /// </summary>
    private static ObjectPool<DampedOscillation> s_pool = new ObjectPool<DampedOscillation>(MAX_OSCILLATIONS);

    private readonly List<DampedOscillation> m_oscillations = new List<DampedOscillation>(MAX_OSCILLATIONS);
    private DampedOscillation[] m_toRemove = new DampedOscillation[MAX_OSCILLATIONS];

    private float? m_smoothedSteer;
    private BaseCar m_baseCar;

    public SteeringSmoother(BaseCar baseCar)
    {
        m_baseCar = baseCar;
    }

    public void Cleanup()
    {
        foreach (DampedOscillation osc in m_oscillations)
        {
            s_pool.Recycle(osc);
        }

        // m_smoothedSteer is kept, so the next update resumes from the last smoothed value.
        System.Array.Clear(m_toRemove, 0, m_toRemove.Length);
        m_oscillations.Clear();
    }

    public float GetSteer()
    {
        return m_baseCar.pelvaLix.GetSteer();
    }

    public float GetSmoothSteer()
    {
        return m_smoothedSteer ?? GetSteer();
    }

    public void UpdateValue(float dt)
    {
        if (dt > 0.0f)
        {
            float steerValue = GetSteer();

            if (!m_smoothedSteer.HasValue)
            {
                m_smoothedSteer = steerValue;
            }

            float delta = steerValue - m_smoothedSteer.Value;

            AddOscillation(delta);

            ApplyOscillations(dt);
        }
    }

    private void ApplyOscillations(float dt)
    {
        if (m_toRemove.Length < m_oscillations.Count)
        {
            // A pass removes at most one entry per live pulse, so a capacity at least equal to the
            // count is enough.
            System.Array.Resize(ref m_toRemove, m_oscillations.Count * 2);
        }

        int oscToRemoveCount = 0;
        foreach (var osc in m_oscillations)
        {
            m_smoothedSteer += osc.NextValue(dt);

            if (osc.IsVanished())
            {
                m_toRemove[oscToRemoveCount++] = osc;
            }
        }

        for (int i = 0; i < oscToRemoveCount; i++)
        {
            var osc = m_toRemove[i];
            m_oscillations.Remove(osc);
            s_pool.Recycle(osc);
        }
    }

    private void AddOscillation(float delta)
    {
        float absVal = Mathf.Abs(delta);
        if (absVal < Mathf.Epsilon)
        {
            return;
        }

        DampedOscillation osc = s_pool.Instantiate();

        // An absolute delta above 0.2 spreads over 4 frames, above 0.1 over 3, above 0.05 over 2,
        // and otherwise over 1. For example, a delta of 0.3 at dt 0.02 adds 0.033, 0.018, 0.006
        // and 0.003.
        if (absVal > 0.2f)
        {
            osc.Init(delta, Amps4);
        }
        else if (absVal > 0.1f)
        {
            osc.Init(delta, Amps3);
        }
        else if (absVal > 0.05f)
        {
            osc.Init(delta, Amps2);
        }
        else
        {
            osc.Init(delta, Amps1);

        }

        m_oscillations.Add(osc);
    }

    private class DampedOscillation
    {
        private float INV_SMOOTH_FACTOR = 10.0f;

        private float m_val;
        private int m_step;
        private float[] m_amplitudes;

        public void Init(float value, float[] amps)
        {
            m_val = value;
            m_step = amps.Length;
            m_amplitudes = amps;
        }
        
        /// <summary>
        /// True only after the call that follows the last table entry, which returns 0, so a pulse
        /// stays listed one frame past its table.
        /// </summary>
        public bool IsVanished() { return m_step < 0; }

        public float NextValue(float dt)
        {
            m_step--;
            if (m_step >= 0)
            {
                return m_val * INV_SMOOTH_FACTOR * m_amplitudes[m_step] * dt;
            }
            return 0.0f;
        }
    }
}
