// Stand-in for UnityEngine (CoreModule): seeded xorshift128 random numbers with a saveable state.
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State
        {
            [SerializeField] int s0;
            [SerializeField] int s1;
            [SerializeField] int s2;
            [SerializeField] int s3;
            internal State(uint a, uint b, uint c, uint d) { s0 = (int)a; s1 = (int)b; s2 = (int)c; s3 = (int)d; }
            internal uint A => (uint)s0; internal uint B => (uint)s1; internal uint C => (uint)s2; internal uint D => (uint)s3;
        }

        static uint x, y, z, w;

        static Random() { InitState(Environment.TickCount); }

        public static void InitState(int seed)
        {
            uint s = (uint)seed;
            x = s;
            y = x * 1812433253u + 1u;
            z = y * 1812433253u + 1u;
            w = z * 1812433253u + 1u;
        }

        public static State state
        {
            get => new State(x, y, z, w);
            set { x = value.A; y = value.B; z = value.C; w = value.D; if ((x | y | z | w) == 0) w = 1; }
        }

        static uint NextUInt()
        {
            uint t = x ^ (x << 11);
            x = y; y = z; z = w;
            w = w ^ (w >> 19) ^ t ^ (t >> 8);
            return w;
        }
        // Inclusive [0,1].
        static float NextFloat() => (NextUInt() & 0x7FFFFFu) / 8388607f;

        public static float value => NextFloat();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * NextFloat();
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive) return minInclusive;
            if (minInclusive > maxExclusive) return maxExclusive + 1 + (int)(NextUInt() % (uint)(minInclusive - maxExclusive));
            return minInclusive + (int)(NextUInt() % (uint)((long)maxExclusive - minInclusive));
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = NextFloat() * 2f * Mathf.PI, r = (float)Math.Sqrt(NextFloat());
                return new Vector2((float)Math.Cos(a) * r, (float)Math.Sin(a) * r);
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                float zc = NextFloat() * 2f - 1f, a = NextFloat() * 2f * Mathf.PI;
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - zc * zc));
                return new Vector3((float)Math.Cos(a) * r, (float)Math.Sin(a) * r, zc);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(NextFloat(), 1.0 / 3.0);
        public static Quaternion rotation => Quaternion.Normalize(new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)));
        public static Quaternion rotationUniform
        {
            get
            {
                float u1 = NextFloat(), u2 = NextFloat() * 2f * Mathf.PI, u3 = NextFloat() * 2f * Mathf.PI;
                float a = (float)Math.Sqrt(1f - u1), b = (float)Math.Sqrt(u1);
                return new Quaternion(a * (float)Math.Sin(u2), a * (float)Math.Cos(u2), b * (float)Math.Sin(u3), b * (float)Math.Cos(u3));
            }
        }

        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, NextFloat()), s = Mathf.Lerp(saturationMin, saturationMax, NextFloat()), v = Mathf.Lerp(valueMin, valueMax, NextFloat());
            Color c = Color.HSVToRGB(h, s, v, true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, NextFloat());
            return c;
        }
    }
}
