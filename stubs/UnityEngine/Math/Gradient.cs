// Stand-in for UnityEngine (CoreModule): colour gradients with colour and alpha keys.
using System;

namespace UnityEngine
{
    public enum GradientMode { Blend, Fixed }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient : IEquatable<Gradient>
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; } = GradientMode.Blend;

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set { m_ColorKeys = Sorted(value ?? Array.Empty<GradientColorKey>(), k => k.time); }
        }
        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set { m_AlphaKeys = Sorted(value ?? Array.Empty<GradientAlphaKey>(), k => k.time); }
        }

        static T[] Sorted<T>(T[] a, Func<T, float> time)
        {
            var c = (T[])a.Clone();
            Array.Sort(c, (x, y) => time(x).CompareTo(time(y)));
            return c;
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        float Sample<T>(T[] keys, Func<T, float> time, Func<T, float> value, float t)
        {
            if (keys.Length == 0) return 1f;
            if (t <= time(keys[0])) return value(keys[0]);
            for (int i = 1; i < keys.Length; i++)
            {
                float t1 = time(keys[i]);
                if (t <= t1)
                {
                    if (mode == GradientMode.Fixed) return value(keys[i]);
                    float t0 = time(keys[i - 1]);
                    float u = t1 > t0 ? (t - t0) / (t1 - t0) : 1f;
                    return value(keys[i - 1]) + (value(keys[i]) - value(keys[i - 1])) * u;
                }
            }
            return value(keys[keys.Length - 1]);
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            return new Color(
                Sample(m_ColorKeys, k => k.time, k => k.color.r, time),
                Sample(m_ColorKeys, k => k.time, k => k.color.g, time),
                Sample(m_ColorKeys, k => k.time, k => k.color.b, time),
                Sample(m_AlphaKeys, k => k.time, k => k.alpha, time));
        }

        public bool Equals(Gradient other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (mode != other.mode || m_ColorKeys.Length != other.m_ColorKeys.Length || m_AlphaKeys.Length != other.m_AlphaKeys.Length) return false;
            for (int i = 0; i < m_ColorKeys.Length; i++)
                if (m_ColorKeys[i].time != other.m_ColorKeys[i].time || !m_ColorKeys[i].color.Equals(other.m_ColorKeys[i].color)) return false;
            for (int i = 0; i < m_AlphaKeys.Length; i++)
                if (m_AlphaKeys[i].time != other.m_AlphaKeys[i].time || m_AlphaKeys[i].alpha != other.m_AlphaKeys[i].alpha) return false;
            return true;
        }
        public override bool Equals(object o) => o is Gradient g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(mode, m_ColorKeys.Length, m_AlphaKeys.Length);
    }

}
