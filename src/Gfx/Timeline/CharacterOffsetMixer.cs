/*
 * Blends the float values of a character offset track's clips into one scalar each frame and
 * applies it, as a uniform vector, to the spacing element of one combat actor. Setup must run
 * first to store the clips, the track and the owner's actor source. OnGraphStart caches each
 * input's FloatValuePlayable and picks the actor by the track's performer, target or additional
 * target index. OnGraphStop removes this mixer's offset from that actor.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Combat;
using Assets.Code.Combat.Presentation;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
    public class CharacterOffsetMixer : PlayableBehaviour
    {
        private CharacterOffsetTrack                   m_characterOffsetTrack;
        private ICombatPresentationActorsSource        m_actorsSource;
        private IList<TimelineClip>                    m_clips;
        private List<FloatValuePlayable>               m_behaviours;
        private PlayableDirector                       m_playableDirector;
        /// <summary>
        /// Stays null when no index is set or the chosen list is too short, which turns
        /// ProcessFrame into a no-op.
        /// </summary>
        private ILayoutOffset                          m_layoutOffset;

        public void Setup(GameObject owner, List<TimelineClip> clips, CharacterOffsetTrack track)
        {
            m_clips = clips;
            m_characterOffsetTrack = track;
            m_playableDirector = owner.GetComponent<PlayableDirector>();
            m_actorsSource = owner.GetComponent<ICombatPresentationActorsSource>();
        }

        public override void OnGraphStart(Playable playable)
        {
            base.OnGraphStart(playable);

            int inputCount = playable.GetInputCount();
            m_behaviours = new List<FloatValuePlayable>(inputCount);
            for (int i = 0; i < inputCount; i++)
            {
                // Assumes every input is a FloatValuePlayable; ProcessFrame indexes m_behaviours
                // by input number.
                var behaviourPlayableAsset = (ScriptPlayable<FloatValuePlayable>)playable.GetInput(i);
                var playableBehaviour = behaviourPlayableAsset.GetBehaviour();
                m_behaviours.Add(playableBehaviour);
            }

            IReadOnlyList<CombatActorBhv> performers = null;
            // Only the first non-negative index is used, checked in the order performer, target,
            // additional target. E.g. a PerformerIndex of -1 and a TargetIndex of 0 select the
            // first target.
            if (m_characterOffsetTrack.PerformerIndex >= 0)
            {
                performers = m_actorsSource.GetCurrentPerformers(m_characterOffsetTrack.PresentationIndex);
                // An out-of-range index leaves m_layoutOffset null rather than throwing.
                if (performers.Count > m_characterOffsetTrack.PerformerIndex)
                {
                    m_layoutOffset = performers[m_characterOffsetTrack.PerformerIndex].TargetSpacingElement;
                }
            }
            else if (m_characterOffsetTrack.TargetIndex >= 0)
            {
                performers = m_actorsSource.GetTargets(m_characterOffsetTrack.PresentationIndex);
                if (performers.Count > m_characterOffsetTrack.TargetIndex)
                {
                    m_layoutOffset = performers[m_characterOffsetTrack.TargetIndex].TargetSpacingElement;
                }
            }
            else if (m_characterOffsetTrack.AdditionalTargetIndex >= 0)
            {
                performers = m_actorsSource.GetAdditionalTargets(m_characterOffsetTrack.PresentationIndex);
                if (performers.Count > m_characterOffsetTrack.AdditionalTargetIndex)
                {
                    m_layoutOffset = performers[m_characterOffsetTrack.AdditionalTargetIndex].TargetSpacingElement;
                }
            }
        }

        public override void OnGraphStop(Playable playable)
        {
            base.OnGraphStop(playable);
            // The mixer identifies itself with this, the same key it passes to SetOffset.
            m_layoutOffset?.RemoveOffset(this);
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            base.ProcessFrame(playable, info, playerData);
            if (m_layoutOffset == null)
            {
                return;
            }

            int inputCount = playable.GetInputCount();
            float offset = 0;
            for (int i = 0; i < inputCount; i++)
            {
                var inputWeight = playable.GetInputWeight(i);
                var time = playable.GetTime();

                // 0.01 is a little arbitrary since we use doubles to calculate durations and easing
                if (i == inputCount - 1 && System.Math.Abs(m_clips[i].end - m_playableDirector.duration) < 0.01 && System.Math.Abs(time - m_playableDirector.duration) < 0.01)
                {
                    inputWeight = m_clips[i].hasBlendOut || m_clips[i].easeOutDuration > 0 ? 0f : 1f;
                }

                if (inputWeight > 0)
                {
                    // Weighted lerp in input order: values 0 and then 4 at weights 1 and 0.25 give
                    // 0, then 1.
                    offset = Mathf.Lerp(offset, m_behaviours[i].Value, inputWeight);
                }
            }

            // The scalar is applied on all three axes, so an offset of 1 becomes (1,1,1).
            m_layoutOffset.SetOffset(this, Vector3.one * offset);
        }
    }
}
