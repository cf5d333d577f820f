/*
 * Blends the values of a ScriptableFloatTrack's clips into the track's target parameter each
 * frame, and fills any weight the clips leave unused with the track's default. The track calls
 * Setup when it creates the mixer. OnGraphStart then caches each input's FloatValuePlayable
 * behaviour, and OnGraphStop puts the default back on the target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
    public class ScriptableFloatMixer : PlayableBehaviour
    {
        private List<TimelineClip> m_clips;
        private List<FloatValuePlayable> m_behaviours;
        private PlayableDirector m_playableDirector;
        private ScriptableFloatTrack m_track;

        public void Setup(GameObject owner, ScriptableFloatTrack track)
        {
            // ProcessFrame indexes this list and the inputs with the same i, so clip order must
            // match input order.
            m_clips = new List<TimelineClip>(track.GetClips());
            m_playableDirector = owner.GetComponent<PlayableDirector>();
            m_track = track;
        }

        public override void OnGraphStart(Playable playable)
        {
            base.OnGraphStart(playable);
            int inputCount = playable.GetInputCount();
            m_behaviours = new List<FloatValuePlayable>(inputCount);
            for (int i = 0; i < inputCount; i++)
            {
                var scriptPlayable = (ScriptPlayable<FloatValuePlayable>)playable.GetInput(i);
                FloatValuePlayable clip = scriptPlayable.GetBehaviour();
                m_behaviours.Add(clip);
            }
        }

        public override void OnGraphStop(Playable playable)
        {
            base.OnGraphStop(playable);
            // Restores the default so the parameter does not keep the last blended value after
            // playback.
            m_track.Target?.SetValue(m_track.DefaultValue);
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            base.ProcessFrame(playable, info, playerData);
            if (m_track.Target == null)
                return;
            int inputCount = playable.GetInputCount();
            float val = 0f;
            float totalWeight = 0f;
            for (var i = 0; i < inputCount; i++)
            {
                float inputWeight = playable.GetInputWeight(i);
                var time = playable.GetTime();
                //the playable director never marks its clips as holdHold, so we need to do this manually for the last clip
                if (i == inputCount - 1 && System.Math.Abs(m_clips[i].end - m_playableDirector.duration) < 0.01 && System.Math.Abs(time - m_playableDirector.duration) < 0.01)
                {
                    // When the last clip and playback both sit at the director's end, each within
                    // 0.01, its weight becomes 1 so the final value holds. If the clip blends or
                    // eases out, the weight becomes 0 and the default takes over.
                    inputWeight = m_clips[i].hasBlendOut || m_clips[i].easeOutDuration > 0 ? 0 : 1;
                }
                if (inputWeight > 0)
                {
                    // Inputs add their weighted values and the default fills the remaining weight,
                    // e.g. default 0, clip value 10 at weight 0.5 gives 5.
                    val += m_behaviours[i].Value * inputWeight;
                    totalWeight += inputWeight;
                }
            }
            // Crossfading clips at weights 0.3 and 0.7 sum to 1, so the default adds nothing; with
            // no active clip the target gets the default alone.
            m_track.Target.value = val + m_track.DefaultValue * (1f - totalWeight);
        }
    }
}
