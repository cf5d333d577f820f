/*
 * Timeline track of FloatValuePlayableAsset clips that names a ScriptableFloatParameter target and
 * a default value. For each graph it builds a ScriptableFloatMixer that writes the blended value
 * into that target.
 */
using Assets.Code.Data;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
    [TrackClipType(typeof(FloatValuePlayableAsset))]
    [TrackColor(1f, 0.5f, 0f)]
    [System.Serializable]
    [ExcludeFromPreset]
    public class ScriptableFloatTrack : TrackAsset
    {
        [SerializeField]
        private ScriptableFloatParameter m_target = null;

        public ScriptableFloatParameter Target { get { return m_target; } }

        [SerializeField]
        private float m_defaultValue = 0f;
        public float DefaultValue { get { return m_defaultValue; } }

        private ScriptableFloatMixer m_sciptableFloatMixer;

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var scriptPlayable = ScriptPlayable<ScriptableFloatMixer>.Create(graph, inputCount);
            m_sciptableFloatMixer = scriptPlayable.GetBehaviour();
            // Setup hands the mixer the bound object and this track; without it the mixer has no
            // clip list, director or target to work with.
            m_sciptableFloatMixer.Setup(go, this);
            return scriptPlayable;
        }

        protected override void OnCreateClip(TimelineClip clip)
        {
            base.OnCreateClip(clip);
            // New clips start one second long.
            clip.duration = 1;
        }
    }
}
