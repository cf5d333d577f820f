// Stand-in for Unity.Timeline: tracks holding clips, markers and child tracks, and building their part of the graph.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Serializable]
    public abstract class TrackAsset : PlayableAsset, IPropertyPreview
    {
        [SerializeField] bool m_Muted;
        [SerializeField] List<TimelineClip> m_Clips = new List<TimelineClip>();
        [SerializeField] List<Marker> m_Markers = new List<Marker>();
        [SerializeField] List<TrackAsset> m_Children = new List<TrackAsset>();
        [SerializeField] PlayableAsset m_Parent;

        public bool muted { get => m_Muted; set => m_Muted = value; }
        public bool mutedInHierarchy => m_Muted || (m_Parent is TrackAsset t && t.mutedInHierarchy);
        public PlayableAsset parent { get => m_Parent; internal set => m_Parent = value; }
        public bool hasClips => m_Clips.Count > 0;

        public IEnumerable<TimelineClip> GetClips() => m_Clips.ToArray();
        internal List<TimelineClip> Clips => m_Clips;
        public IEnumerable<TrackAsset> GetChildTracks() => m_Children.ToArray();
        internal List<TrackAsset> Children => m_Children;
        public GroupTrack GetGroup()
        {
            PlayableAsset p = m_Parent;
            while (p is TrackAsset t) { if (t is GroupTrack g) return g; p = t.m_Parent; }
            return null;
        }

        public IEnumerable<IMarker> GetMarkers() => m_Markers.ToArray();
        internal List<Marker> Markers => m_Markers;

        public double start
        {
            get
            {
                double s = double.PositiveInfinity;
                foreach (var c in m_Clips) s = Math.Min(s, c.start);
                foreach (var m in m_Markers) s = Math.Min(s, m.time);
                return double.IsInfinity(s) ? 0 : s;
            }
        }
        public double end
        {
            get
            {
                double e = 0;
                foreach (var c in m_Clips) e = Math.Max(e, c.end);
                foreach (var m in m_Markers) e = Math.Max(e, m.time);
                return e;
            }
        }
        public sealed override double duration => end - start;

        public override IEnumerable<PlayableBinding> outputs
        {
            get { yield return ScriptPlayableBinding.Create(name, this, BindingType(GetType())); }
        }

        internal static Type BindingType(Type t) => t.GetCustomAttribute<TrackBindingTypeAttribute>(true)?.type;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) => Playable.Null;

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);

        protected virtual Playable CreatePlayable(PlayableGraph graph, GameObject gameObject, TimelineClip clip)
        {
            return clip.asset is IPlayableAsset a ? a.CreatePlayable(graph, gameObject) : Playable.Null;
        }
        internal Playable CreateClipPlayable(PlayableGraph graph, GameObject go, TimelineClip clip) => CreatePlayable(graph, go, clip);

        protected virtual void OnCreateClip(TimelineClip clip) { }

        public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            foreach (var c in m_Clips) if (c.asset is IPropertyPreview p) p.GatherProperties(director, driver);
        }

        /// <summary>
        /// Adds a clip of any playable asset type: Timeline throws InvalidOperationException for a
        /// clip type the track does not accept, but no such check is made here.
        /// </summary>
        public TimelineClip CreateClip<T>() where T : ScriptableObject, IPlayableAsset
        {
            var asset = CreateInstance<T>();
            asset.name = typeof(T).Name;
            var clip = new TimelineClip(this) { asset = asset, displayName = typeof(T).Name, start = end };
            double d = asset.duration;
            clip.duration = double.IsInfinity(d) || double.IsNaN(d) || d <= 0 ? 5 : d;
            m_Clips.Add(clip);
            OnCreateClip(clip);
            return clip;
        }

    }

    [Serializable]
    public class GroupTrack : TrackAsset
    {
        public override IEnumerable<PlayableBinding> outputs => PlayableBinding.None;
    }

    [Serializable]
    public class MarkerTrack : TrackAsset
    {
        public override IEnumerable<PlayableBinding> outputs
        {
            get { yield return ScriptPlayableBinding.Create(parent is TimelineAsset t && t.markerTrack == this ? "Markers" : name, this, typeof(GameObject)); }
        }
    }

    [Serializable]
    [TrackClipType(typeof(ControlPlayableAsset), false)]
    public class ControlTrack : TrackAsset { }
}
