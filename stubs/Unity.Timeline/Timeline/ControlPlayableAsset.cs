// Stand-in for Unity.Timeline: control clips that drive a target object's nested directors, ITimeControl scripts and activation.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Serializable]
    [NotKeyable]
    public class ControlPlayableAsset : PlayableAsset, IPropertyPreview, ITimelineClipAsset
    {
        [SerializeField] public ExposedReference<GameObject> sourceGameObject;
        [SerializeField] public GameObject prefabGameObject;
        /// <summary>
        /// This stub never reads this flag, so no particle systems are driven. Timeline adds
        /// particle control for the target's particle systems when the flag is set.
        /// </summary>
        [SerializeField] public bool updateParticle = true;
        [SerializeField] public bool updateDirector = true;
        [SerializeField] public bool active = true;
        double m_Duration = PlayableBinding.DefaultDuration;

        public override double duration => m_Duration;
        public ClipCaps clipCaps => ClipCaps.None;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var root = Playable.Create(graph);
            root.SetPropagateSetTime(true);
            var target = sourceGameObject.Resolve(graph.GetResolver());
            // The prefab asset itself becomes the target here. Timeline instead instantiates the
            // prefab under the resolved source object and controls that instance.
            if (target == null && prefabGameObject != null) target = prefabGameObject;
            if (target == null) return root;
            if (active && (go == null || target != go))
            {
                var p = ScriptPlayable<ActivationControlPlayable>.Create(graph);
                p.GetBehaviour().gameObject = target;
                root.AddInput(p, 1f);
            }
            var owner = go != null ? go.GetComponent<PlayableDirector>() : null;
            if (updateDirector)
            {
                var directors = target.GetComponents<PlayableDirector>();
                double d = 0; bool any = false;
                foreach (var dir in directors)
                {
                    if (dir == null || dir == owner || dir.playableAsset == null) continue;
                    root.AddInput(DirectorControlPlayable.Create(graph, dir), 1f);
                    d = Math.Max(d, dir.playableAsset.duration); any = true;
                }
                if (any) m_Duration = d;
            }
            foreach (var c in target.GetComponents<MonoBehaviour>())
                if (c is ITimeControl tc)
                {
                    var p = ScriptPlayable<TimeControlPlayable>.Create(graph);
                    p.GetBehaviour().control = tc;
                    root.AddInput(p, 1f);
                }
            return root;
        }

        public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
            if (director == null) return;
            var target = sourceGameObject.Resolve(director);
            var nested = target != null ? target.GetComponent<PlayableDirector>() : null;
            if (nested != null && nested != director && nested.playableAsset is TimelineAsset t) t.GatherProperties(nested, driver);
        }
    }

    public class DirectorControlPlayable : PlayableBehaviour
    {
        public PlayableDirector director;

        public static ScriptPlayable<DirectorControlPlayable> Create(PlayableGraph graph, PlayableDirector director)
        {
            if (director == null) return ScriptPlayable<DirectorControlPlayable>.Null;
            var p = ScriptPlayable<DirectorControlPlayable>.Create(graph);
            p.GetBehaviour().director = director;
            return p;
        }

        bool Usable => director != null && director.playableAsset != null;

        double LocalTime(Playable playable)
        {
            double t = playable.GetTime(), d = director.duration;
            if (d <= 0) return 0;
            return director.extrapolationMode == DirectorWrapMode.Loop ? t % d : Math.Min(t, d);
        }

        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            if (!Usable) return;
            director.time = LocalTime(playable);
            if (director.state != PlayState.Playing) director.Play();
        }

        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (!Usable) return;
            if (info.effectivePlayState == PlayState.Playing) director.Stop();
            else director.Pause();
        }

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            if (!Usable || !director.isActiveAndEnabled) return;
            double t = LocalTime(playable);
            director.time = t;
            if (director.state != PlayState.Playing && (t < director.duration || director.extrapolationMode != DirectorWrapMode.None)) director.Play();
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (!Usable || !director.isActiveAndEnabled) return;
            director.Evaluate();
        }

        public override void OnPlayableDestroy(Playable playable)
        {
            if (Usable) director.Stop();
        }
    }

    internal sealed class TimeControlPlayable : PlayableBehaviour
    {
        internal ITimeControl control;
        bool m_Started;
        public override void OnBehaviourPlay(Playable playable, FrameData info)
        {
            if (control == null || m_Started) return;
            m_Started = true; control.OnControlTimeStart();
        }
        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (control == null || !m_Started) return;
            m_Started = false; control.OnControlTimeStop();
        }
        public override void PrepareFrame(Playable playable, FrameData info) => control?.SetTime(playable.GetTime());
    }

    internal sealed class ActivationControlPlayable : PlayableBehaviour
    {
        internal GameObject gameObject;
        bool m_Initial, m_Known;
        public override void OnGraphStart(Playable playable)
        {
            if (gameObject != null && !m_Known) { m_Initial = gameObject.activeSelf; m_Known = true; }
        }
        public override void OnBehaviourPlay(Playable playable, FrameData info) { if (gameObject != null) gameObject.SetActive(true); }
        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (gameObject != null && info.effectivePlayState == PlayState.Playing) gameObject.SetActive(false);
        }
        public override void OnPlayableDestroy(Playable playable)
        {
            // This always restores the active state seen at graph start. Timeline's control clip
            // chooses active, inactive or revert from its post-playback setting.
            if (gameObject != null && m_Known) gameObject.SetActive(m_Initial);
        }
    }
}
