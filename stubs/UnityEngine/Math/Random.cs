// Stand-in for UnityEngine.Random (Unity engine): plain replacement, a real seeded xorshift128 generator.
// The same seed (InitState) gives the same sequence; the whole generator state can be read and restored.
using System;

namespace UnityEngine
{
    public static class Random
    {
        // The generator's four 32-bit words; serializable so that it can be kept and restored.
        [Serializable]
        public struct State
        {
            [SerializeField] internal int s0;
            [SerializeField] internal int s1;
            [SerializeField] internal int s2;
            [SerializeField] internal int s3;
        }

        private static uint s0;
        private static uint s1;
        private static uint s2;
        private static uint s3;

        static Random()
        {
            InitState(Environment.TickCount);
        }

        public static void InitState(int seed)
        {
            // Spread the seed over the four words (multiplicative steps); never all zero.
            uint x = (uint)seed;
            s0 = x;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
            if ((s0 | s1 | s2 | s3) == 0u) s3 = 1u;
        }

        public static State state
        {
            get
            {
                State st;
                st.s0 = (int)s0;
                st.s1 = (int)s1;
                st.s2 = (int)s2;
                st.s3 = (int)s3;
                return st;
            }
            set
            {
                s0 = (uint)value.s0;
                s1 = (uint)value.s1;
                s2 = (uint)value.s2;
                s3 = (uint)value.s3;
                if ((s0 | s1 | s2 | s3) == 0u) s3 = 1u;
            }
        }

        private static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // A float in [0, 1], both ends included.
        private static float NextFloat()
        {
            return (NextUInt() & 0x007FFFFFu) / 8388607f;
        }

        public static float value { get { return NextFloat(); } }

        // Float range: min and max both included.
        public static float Range(float minInclusive, float maxInclusive)
        {
            float t = NextFloat();
            return minInclusive + (maxInclusive - minInclusive) * t;
        }

        // Int range: min included, max excluded; min when they are equal; if max < min the result lies in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                ulong span = (ulong)((long)maxExclusive - minInclusive);
                return (int)(minInclusive + (long)(NextUInt() % span));
            }
            if (minInclusive > maxExclusive)
            {
                ulong span = (ulong)((long)minInclusive - maxExclusive);
                return (int)(minInclusive - (long)(NextUInt() % span));
            }
            return minInclusive;
        }
    }
}
