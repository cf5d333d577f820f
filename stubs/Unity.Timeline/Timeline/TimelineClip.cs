// Stand-in for Unity.Timeline: a clip on a track (its asset, placement, ease and local time).
using System;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Serializable]
    public class TimelineClip
    {
        [SerializeField] Object m_Asset;
        [SerializeField] double m_Start, m_Duration, m_ClipIn, m_TimeScale = 1, m_EaseIn, m_EaseOut, m_BlendIn, m_BlendOut;
        [SerializeField] string m_DisplayName;
        TrackAsset m_Parent;

        internal TimelineClip(TrackAsset parent) { m_Parent = parent; }

        public Object asset { get => m_Asset; set => m_Asset = value; }
        public string displayName { get => m_DisplayName; set => m_DisplayName = value; }
        public double start { get => m_Start; set => m_Start = Math.Max(0, value); }
        public double duration { get => m_Duration; set => m_Duration = Math.Max(0, value); }
        public double end => m_Start + m_Duration;
        public double easeInDuration { get => m_EaseIn; set => m_EaseIn = Math.Max(0, Math.Min(value, m_Duration)); }
        public double easeOutDuration { get => m_EaseOut; set => m_EaseOut = Math.Max(0, Math.Min(value, m_Duration)); }
        public double blendInDuration { get => m_BlendIn; set => m_BlendIn = Math.Max(0, value); }
        public double blendOutDuration { get => m_BlendOut; set => m_BlendOut = Math.Max(0, value); }
        public bool hasBlendIn => m_BlendIn > 0;
        public bool hasBlendOut => m_BlendOut > 0;
        internal double ToLocalTime(double time) => (time - m_Start) * m_TimeScale + m_ClipIn;

        // The clip's mix weight at a timeline time: 0 outside it, rising over the mix-in, falling over the mix-out.
        internal float Weight(double time)
        {
            if (time < m_Start || time > end) return 0f;
            double w = 1;
            double i = hasBlendIn ? m_BlendIn : m_EaseIn, o = hasBlendOut ? m_BlendOut : m_EaseOut;
            // The mix rises and falls linearly here. Timeline shapes the mix-in and mix-out with
            // the clip's curves, which ease in and out by default.
            if (i > 0 && time < m_Start + i) w = Math.Min(w, (time - m_Start) / i);
            if (o > 0 && time > end - o) w = Math.Min(w, (end - time) / o);
            return (float)Math.Max(0, Math.Min(1, w));
        }

        public override string ToString() => m_DisplayName;
    }
}
