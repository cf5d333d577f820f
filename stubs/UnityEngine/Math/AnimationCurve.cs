// Stand-in for UnityEngine (CoreModule): keyframed curves evaluated with cubic Hermite segments.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only three modes, numbered 0 to 2, unlike Unity's WrapMode, which also has Default, Once and
    /// Clamp and gives Loop, PingPong and ClampForever other values, so integers stored from Unity
    /// do not map onto these; WrapTime clamps for anything but Loop and PingPong.
    /// </summary>
    public enum WrapMode { Loop, PingPong, ClampForever }
    public enum WeightedMode { None = 0, In = 1, Out = 2, Both = 3 }

    [Serializable]
    public struct Keyframe
    {
        float m_Time, m_Value, m_InTangent, m_OutTangent, m_InWeight, m_OutWeight;
        int m_WeightedMode;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f, 1f / 3f, 1f / 3f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) : this(time, value, inTangent, outTangent, 1f / 3f, 1f / 3f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
            m_InWeight = inWeight; m_OutWeight = outWeight; m_WeightedMode = 0;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
        public float inWeight { get => m_InWeight; set => m_InWeight = value; }
        public float outWeight { get => m_OutWeight; set => m_OutWeight = value; }
        public WeightedMode weightedMode { get => (WeightedMode)m_WeightedMode; set => m_WeightedMode = (int)value; }
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        readonly List<Keyframe> m_Keys = new List<Keyframe>();
        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set
            {
                m_Keys.Clear();
                if (value != null) m_Keys.AddRange(value);
                m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }
        public int length => m_Keys.Count;
        public Keyframe this[int index] => m_Keys[index];


        float WrapTime(float t)
        {
            float start = m_Keys[0].time, end = m_Keys[m_Keys.Count - 1].time, len = end - start;
            if (len <= 0f) return start;
            if (t < start)
            {
                if (preWrapMode == WrapMode.Loop) return start + Mathf.Repeat(t - start, len);
                if (preWrapMode == WrapMode.PingPong) return start + Mathf.PingPong(t - start, len);
                return start;
            }
            if (t > end)
            {
                if (postWrapMode == WrapMode.Loop) return start + Mathf.Repeat(t - start, len);
                if (postWrapMode == WrapMode.PingPong) return start + Mathf.PingPong(t - start, len);
                return end;
            }
            return t;
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1) return m_Keys[0].value;
            float t = WrapTime(time);
            int i = 0;
            while (i < n - 2 && t > m_Keys[i + 1].time) i++;
            Keyframe a = m_Keys[i], b = m_Keys[i + 1];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return t >= b.time ? b.value : a.value;
            float u = (t - a.time) / dt;
            if ((a.weightedMode & WeightedMode.Out) != 0 || (b.weightedMode & WeightedMode.In) != 0)
                return EvaluateWeighted(a, b, dt, u);
            float u2 = u * u, u3 = u2 * u;
            float h00 = 2f * u3 - 3f * u2 + 1f, h10 = u3 - 2f * u2 + u, h01 = -2f * u3 + 3f * u2, h11 = u3 - u2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }

        static float EvaluateWeighted(Keyframe a, Keyframe b, float dt, float u)
        {
            float wa = (a.weightedMode & WeightedMode.Out) != 0 ? a.outWeight : 1f / 3f;
            float wb = (b.weightedMode & WeightedMode.In) != 0 ? b.inWeight : 1f / 3f;
            // Bezier control points in normalised time, solved for x(s) = u by bisection.
            float x1 = wa, x2 = 1f - wb;
            float y0 = a.value, y1 = a.value + a.outTangent * dt * wa, y2 = b.value - b.inTangent * dt * wb, y3 = b.value;
            float lo = 0f, hi = 1f, s = u;
            for (int k = 0; k < 30; k++)
            {
                s = (lo + hi) * 0.5f;
                float om = 1f - s;
                float x = 3f * om * om * s * x1 + 3f * om * s * s * x2 + s * s * s;
                if (x < u) lo = s; else hi = s;
            }
            float o = 1f - s;
            return o * o * o * y0 + 3f * o * o * s * y1 + 3f * o * s * s * y2 + s * s * s * y3;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float s = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public bool Equals(AnimationCurve other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (other.m_Keys.Count != m_Keys.Count || preWrapMode != other.preWrapMode || postWrapMode != other.postWrapMode) return false;
            for (int i = 0; i < m_Keys.Count; i++) if (!m_Keys[i].Equals(other.m_Keys[i])) return false;
            return true;
        }
        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(m_Keys.Count, preWrapMode, postWrapMode);
    }
}
