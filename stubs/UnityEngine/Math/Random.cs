// Stand-in for Unity's UnityEngine.Random (Xorshift128 generator like Unity: Range, value, state, InitState, unit sphere/circle).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] internal int s0, s1, s2, s3;
        }

        private static State s_state = Seeded((int)DateTime.Now.Ticks);

        private static State Seeded(int seed)
        {
            uint a = (uint)seed, b = a * 1812433253u + 1u, c = b * 1812433253u + 1u, d = c * 1812433253u + 1u;
            State st;
            st.s0 = (int)a; st.s1 = (int)b; st.s2 = (int)c; st.s3 = (int)d;
            return st;
        }

        private static uint NextUInt()
        {
            uint x = (uint)s_state.s0, w = (uint)s_state.s3;
            uint t = x ^ (x << 11);
            w = w ^ (w >> 19) ^ (t ^ (t >> 8));
            s_state.s0 = s_state.s1; s_state.s1 = s_state.s2; s_state.s2 = s_state.s3; s_state.s3 = (int)w;
            return w;
        }

        public static void InitState(int seed) { s_state = Seeded(seed); }
        public static State state { get { return s_state; } set { s_state = value; } }

        // Inclusive 0..1 like Unity.
        public static float value { get { return (NextUInt() & 0x7FFFFFu) * (1f / 8388607f); } }

        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = value;
            return minInclusive + (maxInclusive - minInclusive) * t;
        }
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + (long)(NextUInt() % (uint)((long)maxExclusive - minInclusive)));
            if (minInclusive > maxExclusive) return (int)(minInclusive - (long)(NextUInt() % (uint)((long)minInclusive - maxExclusive)));
            return minInclusive;
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float a = Range(0f, Mathf.PI * 2f);
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }
        public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0); } }
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, Mathf.PI * 2f);
                float r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(a), r * (float)Math.Sin(a));
            }
        }
        public static Quaternion rotation
        {
            get
            {
                float u1 = value, u2 = value * Mathf.PI * 2f, u3 = value * Mathf.PI * 2f;
                float a = (float)Math.Sqrt(1f - u1), b = (float)Math.Sqrt(u1);
                return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
            }
        }
    }
}
