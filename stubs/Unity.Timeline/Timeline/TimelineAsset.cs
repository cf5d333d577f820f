// Stand-in for Unity.Timeline: the timeline asset (tracks, duration, outputs) and the graph it builds for a director.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Serializable]
    public class TimelineAsset : PlayableAsset
    {
        [SerializeField] List<TrackAsset> m_Tracks = new List<TrackAsset>();
        [SerializeField] MarkerTrack m_MarkerTrack;

        public MarkerTrack markerTrack => m_MarkerTrack;

        public override double duration
        {
            get
            {
                double d = 0;
                foreach (var t in GetOutputTracks()) d = Math.Max(d, t.end);
                return d;
            }
        }

        public IEnumerable<TrackAsset> GetOutputTracks() => OutputTracks();

        internal List<TrackAsset> OutputTracks()
        {
            var list = new List<TrackAsset>();
            if (m_MarkerTrack != null) list.Add(m_MarkerTrack);
            void Add(TrackAsset t)
            {
                if (!(t is GroupTrack)) list.Add(t);
                foreach (var c in t.Children) Add(c);
            }
            foreach (var t in m_Tracks) Add(t);
            return list;
        }

        public override IEnumerable<PlayableBinding> outputs
        {
            get { foreach (var t in OutputTracks()) foreach (var b in t.outputs) yield return b; }
        }


        public T CreateTrack<T>(TrackAsset parent, string trackName) where T : TrackAsset, new()
        {
            var t = CreateInstance<T>();
            // Names are not made unique here. Timeline's CreateTrack gives a new track a name its
            // sibling tracks don't use.
            t.name = trackName ?? typeof(T).Name;
            t.parent = parent != null ? parent : this;
            if (parent != null) parent.Children.Add(t); else m_Tracks.Add(t);
            return t;
        }

        public void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            foreach (var t in OutputTracks()) if (!t.mutedInHierarchy) t.GatherProperties(director, driver);
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var root = ScriptPlayable<TimelinePlayable>.Create(graph);
            root.SetTraversalMode(PlayableTraversalMode.Passthrough);
            var tp = root.GetBehaviour();
            tp.timeline = this;
            tp.director = go != null ? go.GetComponent<PlayableDirector>() : null;
            foreach (var track in OutputTracks())
            {
                if (track.mutedInHierarchy) continue;
                var rt = new TimelinePlayable.RuntimeTrack { track = track };
                var clips = new List<TimelineClip>(track.Clips);
                clips.Sort((a, b) => a.start.CompareTo(b.start));
                var mixer = track.CreateTrackMixer(graph, go, clips.Count);
                if (mixer.IsValid())
                {
                    if (mixer.GetInputCount() < clips.Count) mixer.SetInputCount(clips.Count);
                    for (int i = 0; i < clips.Count; i++)
                    {
                        var p = track.CreateClipPlayable(graph, go, clips[i]);
                        if (!p.IsValid()) continue;
                        p.SetDuration(clips[i].duration);
                        var node = p.GetHandle().node;
                        node.playState = PlayState.Paused;
                        node.timeDriven = true;
                        graph.Connect(p, 0, mixer, i);
                        mixer.SetInputWeight(i, 0f);
                        rt.clips.Add(new TimelinePlayable.RuntimeClip { clip = clips[i], playable = p, index = i });
                    }
                    rt.mixer = mixer;
                    rt.port = root.AddInput(mixer, 1f);
                }
                else rt.port = -1;
                var output = ScriptPlayableOutput.Create(graph, track.name);
                output.SetReferenceObject(track);
                output.SetSourcePlayable(root, rt.port);
                output.GetHandle().data.bindsOwner = track == m_MarkerTrack;
                rt.output = output;
                tp.tracks.Add(rt);
            }
            return root;
        }
    }
}
