// Stand-in for Unity.Timeline: the root playable of a timeline, which plays and pauses clips, weights them and fires markers.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    internal sealed class TimelinePlayable : PlayableBehaviour
    {
        internal sealed class RuntimeClip { public TimelineClip clip; public Playable playable; public int index; }
        internal sealed class RuntimeTrack
        {
            public TrackAsset track; public Playable mixer; public int port; public ScriptPlayableOutput output;
            public readonly List<RuntimeClip> clips = new List<RuntimeClip>();
        }

        internal TimelineAsset timeline;
        internal PlayableDirector director;
        internal readonly List<RuntimeTrack> tracks = new List<RuntimeTrack>();
        readonly HashSet<IMarker> m_Fired = new HashSet<IMarker>();
        double m_LastTime;
        bool m_Started;

        public override void OnGraphStop(Playable playable) { m_Started = false; }

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            double t = playable.GetTime();
            double dur = timeline.duration;
            foreach (var rt in tracks)
            {
                if (!rt.mixer.IsValid()) continue;
                for (int k = 0; k < rt.clips.Count; k++)
                {
                    var rc = rt.clips[k];
                    var c = rc.clip;
                    if (!rc.playable.IsValid()) continue;
                    bool active = t >= c.start && (t < c.end || (t <= c.end && c.end >= dur - 1e-9));
                    var node = rc.playable.GetHandle().node;
                    if (active)
                    {
                        rc.playable.SetTime(c.ToLocalTime(t));
                        rt.mixer.SetInputWeight(rc.index, c.Weight(t));
                        if (node.playState != PlayState.Playing) node.playState = PlayState.Playing;
                    }
                    else
                    {
                        rt.mixer.SetInputWeight(rc.index, 0f);
                        if (node.playState == PlayState.Playing)
                        {
                            rc.playable.SetTime(t >= c.end || t < playable.GetPreviousTime() ? c.ToLocalTime(c.end) : c.ToLocalTime(c.start));
                            node.playState = PlayState.Paused;
                            node.Pause(new FrameData { effectivePlayState = PlayState.Playing, deltaTime = info.deltaTime, evaluationType = info.evaluationType });
                        }
                    }
                }
            }
            if (info.evaluationType == FrameData.EvaluationType.Playback) FireMarkers(playable, t, dur);
        }

        void FireMarkers(Playable origin, double t, double dur)
        {
            bool first = !m_Started;
            double prev = m_LastTime, start = Math.Min(origin.GetPreviousTime(), t);
            m_Started = true;
            m_LastTime = t;
            bool looped = !first && t < prev && director != null && director.extrapolationMode == DirectorWrapMode.Loop;
            if (!first && t < prev && !looped) return;
            foreach (var rt in tracks)
            {
                if (rt.track.mutedInHierarchy) continue;
                foreach (var m in rt.track.Markers)
                {
                    if (!(m is INotification n)) continue;
                    var flags = m is INotificationOptionProvider op ? op.flags : 0;
                    double mt = m.time;
                    bool hit;
                    if (first) hit = (mt >= start - 1e-9 && mt <= t) || (mt < t && (flags & NotificationFlags.Retroactive) != 0);
                    else if (looped) hit = (mt > prev && mt <= dur) || mt <= t;
                    else hit = mt > prev && mt <= t;
                    if (!hit) continue;
                    if ((flags & NotificationFlags.TriggerOnce) != 0 && !m_Fired.Add(m)) continue;
                    rt.output.PushNotification(origin, n, null);
                }
            }
        }
    }
}
