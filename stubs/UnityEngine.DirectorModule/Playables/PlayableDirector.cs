// Stand-in for UnityEngine.DirectorModule: the director that builds a graph from its asset and plays it frame by frame.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public enum DirectorWrapMode { Hold, Loop, None }
    public enum DirectorUpdateMode { DSPClock, GameTime, Manual }

    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        [SerializeField] PlayableAsset m_PlayableAsset;
        [SerializeField] bool m_PlayOnAwake = true;
        [SerializeField] DirectorWrapMode m_WrapMode = DirectorWrapMode.Hold;
        [SerializeField] DirectorUpdateMode m_UpdateMode = DirectorUpdateMode.GameTime;
        [SerializeField] double m_InitialTime;
        /// <summary>
        /// Bindings and exposed references are kept in dictionaries that are not serialized, so
        /// they last only as long as this object. Unity stores a director's bindings and exposed
        /// references with it in the scene.
        /// </summary>
        readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        readonly Dictionary<PropertyName, Object> m_References = new Dictionary<PropertyName, Object>();
        [NonSerialized] double m_Time;
        [NonSerialized] bool m_TimeSet, m_Rebuild, m_DeferredEvaluate, m_Awoken;
        [NonSerialized] PlayState m_State = PlayState.Paused;
        [NonSerialized] PlayableGraph m_Graph;
        [NonSerialized] PlayableNode m_Root;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableDirector() { DirectorTicker.Register(this); DirectorTicker.Ensure(); }

        public PlayableAsset playableAsset
        {
            get => m_PlayableAsset;
            set { if (!ReferenceEquals(m_PlayableAsset, value)) { m_PlayableAsset = value; if (m_Graph.IsValid()) m_Rebuild = true; } }
        }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
        public DirectorWrapMode extrapolationMode { get => m_WrapMode; set => m_WrapMode = value; }
        public DirectorUpdateMode timeUpdateMode { get => m_UpdateMode; set => m_UpdateMode = value; }
        public double initialTime { get => m_InitialTime; set => m_InitialTime = value; }
        public PlayState state => m_State;
        public PlayableGraph playableGraph => m_Graph;
        public double duration
        {
            get
            {
                if (m_PlayableAsset == null) return 0;
                double d = m_PlayableAsset.duration;
                return double.IsInfinity(d) || double.IsNaN(d) ? 0 : d;
            }
        }
        public double time
        {
            get => m_Time;
            set { m_Time = value; m_TimeSet = true; if (m_Root != null && !m_Root.destroyed) m_Root.SetTime(value); }
        }

        internal bool Awoken { get => m_Awoken; set => m_Awoken = value; }

        void Build()
        {
            if (m_Graph.IsValid()) m_Graph.Destroy();
            m_Rebuild = false; m_Root = null;
            m_Graph = PlayableGraph.Create(name);
            m_Graph.m_Data.resolver = this;
            var root = m_PlayableAsset.CreatePlayable(m_Graph, gameObject);
            if (!m_Graph.IsValid()) return;
            m_Root = root.GetHandle().node;
            if (m_Root != null)
            {
                m_Root.timeDriven = true;
                m_Root.duration = duration;
                m_Root.SetTime(m_Time);
                if (m_Graph.GetOutputCount() == 0)
                {
                    var o = ScriptPlayableOutput.Create(m_Graph, m_PlayableAsset.name);
                    o.SetSourcePlayable(root);
                    o.SetReferenceObject(m_PlayableAsset);
                }
            }
            RebindPlayableGraphOutputs();
        }

        public void RebuildGraph()
        {
            if (m_PlayableAsset == null) { if (m_Graph.IsValid()) m_Graph.Destroy(); m_Root = null; return; }
            Build();
            if (m_State == PlayState.Playing) m_Graph.Play();
        }

        public void RebindPlayableGraphOutputs()
        {
            if (!m_Graph.IsValid()) return;
            foreach (var o in m_Graph.m_Data.outputs) Bind(o);
        }

        void Bind(OutputData o)
        {
            if (o.referenceObject == null) return;
            m_Bindings.TryGetValue(o.referenceObject, out var target);
            if (target == null && o.bindsOwner) target = gameObject;
            o.userData = target;
            o.receivers.Clear();
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                foreach (var c in go.GetComponents<Component>())
                    if (c is INotificationReceiver r) o.receivers.Add(r);
        }

        public void Play()
        {
            m_Awoken = true;
            if (m_PlayableAsset == null) return;
            if (!m_Graph.IsValid() || m_Rebuild) Build();
            if (!m_Graph.IsValid()) return;
            if (m_State == PlayState.Playing) { m_Graph.Play(); return; }
            m_State = PlayState.Playing;
            m_Graph.Play();
            DirectorTicker.Ensure();
            played?.Invoke(this);
        }
        public void Play(PlayableAsset asset) { playableAsset = asset; Play(); }

        public void Pause()
        {
            if (m_State != PlayState.Playing) return;
            m_State = PlayState.Paused;
            if (m_Graph.IsValid()) m_Graph.m_Data.PauseAll(PlayState.Paused);
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (m_State == PlayState.Playing) return;
            if (!m_Graph.IsValid()) { Play(); return; }
            m_State = PlayState.Playing;
            m_Graph.Play();
            DirectorTicker.Ensure();
        }

        public void Stop()
        {
            bool active = m_Graph.IsValid() || m_State == PlayState.Playing;
            m_State = PlayState.Paused;
            m_Time = m_InitialTime;
            m_TimeSet = false;
            if (m_Graph.IsValid()) m_Graph.Destroy();
            m_Graph = default; m_Root = null;
            if (active) stopped?.Invoke(this);
        }

        public void Evaluate()
        {
            if (m_PlayableAsset == null) return;
            if (!m_Graph.IsValid() || m_Rebuild) { Build(); if (m_State == PlayState.Playing) m_Graph.Play(); }
            if (!m_Graph.IsValid()) return;
            m_Root?.SetTime(m_Time);
            m_Graph.m_Data.Evaluate(0f, false, FrameData.EvaluationType.Evaluate);
        }

        public void DeferredEvaluate() { m_DeferredEvaluate = true; DirectorTicker.Ensure(); }

        internal void Tick()
        {
            if (!isActiveAndEnabled) return;
            if (m_DeferredEvaluate) { m_DeferredEvaluate = false; Evaluate(); }
            if (m_State != PlayState.Playing) return;
            if (m_PlayableAsset == null) return;
            if (!m_Graph.IsValid() || m_Rebuild) { Build(); if (!m_Graph.IsValid()) return; m_Graph.Play(); }
            if (m_UpdateMode == DirectorUpdateMode.Manual) return;
            // In this stub DSPClock advances by unscaled frame time, whereas Unity drives such a
            // director from the audio DSP clock.
            float dt = m_UpdateMode == DirectorUpdateMode.GameTime ? Time.deltaTime : Time.unscaledDeltaTime;
            double speed = m_Root != null ? m_Root.speed : 1;
            double t = m_TimeSet ? m_Time : m_Time + dt * speed;
            m_TimeSet = false;
            double dur = duration;
            bool end = false;
            if (t >= dur)
            {
                switch (m_WrapMode)
                {
                    case DirectorWrapMode.Loop: t = dur > 0 ? t % dur : 0; break;
                    case DirectorWrapMode.Hold: t = dur; break;
                    default: t = dur; end = true; break;
                }
            }
            m_Time = t;
            if (m_Root != null) { m_Root.duration = dur; m_Root.SetTime(t); }
            var data = m_Graph.m_Data;
            data.Evaluate(dt, true, FrameData.EvaluationType.Playback);
            if (end && m_State == PlayState.Playing && m_Graph.m_Data == data) Stop();
        }

        internal void Teardown()
        {
            if (m_Graph.IsValid()) m_Graph.Destroy();
            m_Graph = default; m_Root = null; m_State = PlayState.Paused;
        }

        public void SetGenericBinding(Object key, Object value)
        {
            if (key == null) return;
            m_Bindings[key] = value;
            if (m_Graph.IsValid()) foreach (var o in m_Graph.m_Data.outputs) if (o.referenceObject == key) Bind(o);
        }
        public Object GetGenericBinding(Object key) => key != null && m_Bindings.TryGetValue(key, out var v) ? v : null;

        public void SetReferenceValue(PropertyName id, Object value) => m_References[id] = value;
        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            idValid = m_References.TryGetValue(id, out var v);
            return v;
        }
    }

    // Updates every playing director once a frame from the engine's player loop (Update), and plays
    // the directors marked playOnAwake when they first wake up active with an asset.
    internal sealed class DirectorTicker : MonoBehaviour
    {
        static readonly List<PlayableDirector> s_All = new List<PlayableDirector>();
        static DirectorTicker s_Instance;

        internal static void Register(PlayableDirector d) => s_All.Add(d);

        internal static void Ensure()
        {
            if (s_Instance != null) return;
            var go = new GameObject("PlayableDirectorTicker");
            // A director made while a prefab asset is built would put the ticker outside every scene, where it never
            // updates: the next director made or played in a live scene makes it.
            if (!go.scene.IsValid()) { Object.DestroyImmediate(go); return; }
            go.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(go);
            s_Instance = go.AddComponent<DirectorTicker>();
        }

        void Update()
        {
            var list = s_All.ToArray();
            foreach (var d in list)
            {
                if (d == null) { s_All.Remove(d); d.Teardown(); continue; }
                // A playOnAwake director starts here, in the ticker's Update, so one created or
                // enabled partway through a frame starts at the next ticker update. In Unity it
                // starts playing when the director itself awakes.
                if (!d.Awoken && d.isActiveAndEnabled)
                {
                    d.Awoken = true;
                    if (d.playOnAwake && d.playableAsset != null) d.Play();
                }
                d.Tick();
            }
        }
    }
}
