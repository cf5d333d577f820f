/*
 * Plays an FMOD event tied to the animator's actor when an animator state reaches a configured
 * moment. The moment can be entering or exiting, a named transition starting, passing a percent or
 * being seen before exit, a point in the looping normalized time, or the animation regaining
 * weight after a transition. OnStateEnter calls Init to reset the per-entry state, and
 * OnStateUpdate and OnStateExit decide whether the chosen moment has come. TryPlaySound is the
 * only place that builds the event reference and starts the instance into m_inst. The m_played
 * flag allows one play per state entry unless a loop or a re-armed transition clears it, and the
 * weight taken by the actor's PlayableDirector can suppress or mute the sound.
 */
using System;
using Assets.Code.Actor;
using Assets.Code.Animation;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using FMOD.Studio;
using FMODUnity;
using RedExternal;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace Assets.Code.Audio.Sfx
{

    public class ActorAudioEventAnimBhv : AnimationBehavior
    {

        /// <summary>
        /// Combined with the actor's guid and current resource to form the event path; when null or
        /// empty, TryPlaySound and TryStopSound log a warning and return without touching audio.
        /// </summary>
        [SerializeField]
        [Tooltip("The string appended to this actor's internally-generated FMOD event path.")]
        private String m_actorEventSuffix;



        /// <summary>
        /// When true, TryPlaySound returns without playing while the animator's weight (one minus
        /// the director's track weight) is below 0.01; when false, weight is not checked before
        /// playing.
        /// </summary>
        [SerializeField]
        [Tooltip("Whether this SFX will play even when the actor's playable director is taking all the animation weight away from this animator controller (i.e. during riposte return).")]
        public bool m_ignoreAtZeroWeight = false;



        /// <summary>
        /// Selects which callback fires the sound and which of the data objects below is read; the
        /// inspector draws only the data field matching this value.
        /// </summary>
        [SerializeField]
        private PlayType m_playType;

        [SerializeField]
        [Conditional(nameof(m_playType), ComparisonType.EQUALS, PlayType.TRANSITION_START, DisablingType.DONT_DRAW, false, null)]
        private TransitionStartData m_transitionStartData;
          
        /// <summary>
        /// Its percent is compared with the transition's normalizedTime, which runs from 0 to 1
        /// over the transition; 0.4 plays on the first update at or past 40% of the named
        /// transition.
        /// </summary>
        [SerializeField]
        [Conditional(nameof(m_playType), ComparisonType.EQUALS, PlayType.TRANSITION_PERCENT, DisablingType.DONT_DRAW, false, null)]
        private TransitionPercentData m_transitionPercentData;
          
        [SerializeField]
        [Conditional(nameof(m_playType), ComparisonType.EQUALS, PlayType.TRANSITION_END, DisablingType.DONT_DRAW, false, null)]
        private TransitionEndData m_transitionEndData;

        /// <summary>
        /// The percent is compared with the position inside the current loop of the state, so 0.5
        /// plays halfway through each loop.
        /// </summary>
        [SerializeField]
        [Conditional(nameof(m_playType), ComparisonType.EQUALS, PlayType.NORMALIZED_TIME, DisablingType.DONT_DRAW, false, null)]
        private NormalizedTimeData m_normalizedTimeData;
        
        [SerializeField]
        [Conditional(nameof(m_playType), ComparisonType.EQUALS, PlayType.POSITIVE_WEIGHT_AFTER_TRANSITION, DisablingType.DONT_DRAW, false, null)]
        private PositiveWeightAfterTransitionData m_positiveWeightAfterTransitionData;



        /// <summary>
        /// When true, OnStateExit stops m_inst after handling any exit-triggered play and clears
        /// the handle.
        /// </summary>
        [SerializeField] private bool m_stopAtExit = true;



        /// <summary>
        /// Filled by AudioMgr.Play through its ref parameter; TrySetMutedByAnimWeight and
        /// TryStopSound act on this handle.
        /// </summary>
        private EventInstance m_inst;

        /// <summary>
        /// Latch against playing twice per state entry; Init clears it on enter, and a
        /// normalized-time loop or an armed positive-weight transition clears it again.
        /// </summary>
        private bool m_played;

        /// <summary>
        /// Init allocates only the state object that matches m_playType and leaves the others null,
        /// so any code touching them must be gated on the play type.
        /// </summary>
        private TransitionEndState m_transitionEndState;

        private NormalizedTimeState m_normalizedTimeState;

        private PositiveWeightAfterTransitionState m_positiveWeightAfterTransitionState;

        #region In-Class Data

        [Serializable]
        public class TransitionStartData
        {
            [Tooltip("Full name of transition (i.e. \"my_source_state -> my_destination_state\").")]
            public string m_transitionName;
        }

        [Serializable]
        public class TransitionPercentData
        {
            [Tooltip("Full name of transition (i.e. \"my_source_state -> my_destination_state\").")]
            public string m_transitionName;
            
            [Tooltip("How far through the transition to be before trying to fire the event (NOTE: not guaranteed to fire if the transition is too fast or the percent is too close to the end).")]
            public float m_transitionPercent;
        }

        [Serializable]
        public class TransitionEndData
        {
            [Tooltip("Full name of transition (i.e. \"my_source_state -> my_destination_state\").")]
            public string m_transitionName;
        }

        [Serializable]
        public class NormalizedTimeData
        {
            [Range(0.0f, 1.0f)]
            [Tooltip("Percent through the animation before the event will fire.")]
            public float m_percent;

            [Tooltip("Whether the SFX volume will be 0 when the animator's weight is also 0 due to the playable director taking all the weight.")]
            public bool m_muteAtZeroWeight;
        }

        [Serializable]
        public class PositiveWeightAfterTransitionData
        {
            [Tooltip("Full name of transition (i.e. \"my_source_state -> my_destination_state\").")]
            public string m_transitionName;
        }


        private class TransitionEndState
        {
           /// <summary>
           /// Set during OnStateUpdate once the named transition is seen and read in OnStateExit,
           /// so the sound plays on exit only if that transition was seen at some update during
           /// this entry.
           /// </summary>
           public bool m_hasEnteredTargetTransition;
        }

        private class NormalizedTimeState
        {
            /// <summary>
            /// Last looped fraction of normalizedTime; Init sets it to negative infinity so the
            /// first update can never look like a loop restart.
            /// </summary>
            public float m_prevNormalizedTime01;
        }

        private class PositiveWeightAfterTransitionState
        {
            /// <summary>
            /// Armed while the named transition runs with the animation hidden; cleared when the
            /// sound fires.
            /// </summary>
            public bool m_canPlay;
        }

        public enum PlayType
        {
            ENTER,
            TRANSITION_START,
            TRANSITION_PERCENT,
            TRANSITION_END,
            EXIT,
            NORMALIZED_TIME,
            POSITIVE_WEIGHT_AFTER_TRANSITION,
        }

        #endregion



        #region Helpers

        /// <summary>
        /// When no actor is found, 0 is passed to ActorUtils.IsValid, and a default EventReference
        /// is returned if the guid fails that check; otherwise the path is built from the guid, the
        /// suffix and the actor's current resource.
        /// </summary>
        private static EventReference GetAudioEventRef(Animator animator, string eventSuffix)
        {
            ActorBhv actorBhv = GetActorBhv(animator);
            uint actorGuid = (actorBhv != null) ? actorBhv.GetActorGuid() : 0;
            bool isValidGuid = ActorUtils.IsValid(actorGuid);
            if (!isValidGuid)
            {
                return default(EventReference);
            }

            ResourceActor resource = actorBhv.CurrentResource;
            EventReference eventRef = AudioPathUtils.MakeActorEventRef(actorGuid, eventSuffix, resource);
            return eventRef;
        }

        /// <summary>
        /// Returns the share of weight left to this animator controller: one minus the director's
        /// weight on the animator's track, clamped to 0..1, or 1 when there is no director.
        /// Example: a track weight of 0.75 gives 0.25, and a track weight above 1 clamps to 0.
        /// </summary>
        private float GetAnimationWeight(Animator animator)
        {
            PlayableDirector playableDirector = GetActorPlayableDirector(animator);
            if (playableDirector == null)
            {
                return 1.0f;
            }

            float directorTrackWeight = PlayableDirectorUtil.GetWeightFromAnimatorTrack(playableDirector, animator);
            float trueWeight = 1.0f - directorTrackWeight;
            trueWeight = Mathf.Clamp(trueWeight, 0.0f, 1.0f);
            return trueWeight;
        }

        /// <summary>
        /// Weights below 0.01 count as hidden, the same threshold TryPlaySound applies for
        /// m_ignoreAtZeroWeight.
        /// </summary>
        private bool IsAnimationVisible(Animator animator)
        {
            float weight = GetAnimationWeight(animator);
            return weight >= 0.01f;
        }

        /// <summary>
        /// Runs on every state enter so a re-entered state starts with a cleared latch and fresh
        /// per-type state.
        /// </summary>
        private void Init()
        {
            m_played = false;

            m_transitionEndState = null;
            m_normalizedTimeState = null;
            m_positiveWeightAfterTransitionState = null;

            if (m_playType == PlayType.TRANSITION_END)
            {
                m_transitionEndState = new TransitionEndState();
                m_transitionEndState.m_hasEnteredTargetTransition = false;
            }
            else if (m_playType == PlayType.NORMALIZED_TIME)
            {
                m_normalizedTimeState = new NormalizedTimeState();
                m_normalizedTimeState.m_prevNormalizedTime01 = Single.NegativeInfinity;
            }
            else if (m_playType == PlayType.POSITIVE_WEIGHT_AFTER_TRANSITION)
            {
                m_positiveWeightAfterTransitionState = new PositiveWeightAfterTransitionState();
                m_positiveWeightAfterTransitionState.m_canPlay = false;
            }
        }

        /// <summary>
        /// The checks run in a fixed order: a missing suffix warns, low weight (with
        /// m_ignoreAtZeroWeight) logs, then m_played returns silently. Only after all three does
        /// AudioMgr play on the actor's transform and m_played latch, so callers may call this
        /// every update and repeats do nothing.
        /// </summary>
        private void TryPlaySound(Animator animator, AnimatorStateInfo stateInfo)
        {
            bool isUnavailablePath = String.IsNullOrEmpty(m_actorEventSuffix);
            if (isUnavailablePath)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Empty event path on \"{animator.name}\" ({stateInfo.fullPathHash}).");
                return;
            }

            EventReference eventRef = GetAudioEventRef(animator, m_actorEventSuffix);

            
            if (m_ignoreAtZeroWeight)
            {
                float animWeight = GetAnimationWeight(animator);
                if (animWeight < 0.01f)
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Ignoring animator state SFX \"{eventRef}\" on \"{animator.name}\" ({stateInfo.fullPathHash}) because the anim weight {animWeight} is too low.");
                    return;
                }
            }


            if (m_played)
            {
                return;
            }

            Transform actorTransform = GetActorTransform(animator);
            AudioMgr.Instance.Play(eventRef, actorTransform, ref m_inst);
            m_played = true;
        }
        
        /// <summary>
        /// Stops whatever instance m_inst holds and resets it to default, so later mute calls find
        /// no playing instance.
        /// </summary>
        private void TryStopSound(Animator animator, AnimatorStateInfo stateInfo)
        {
            bool isUnavailablePath = String.IsNullOrEmpty(m_actorEventSuffix);
            if (isUnavailablePath)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Empty event path on \"{animator.name}\" ({stateInfo.fullPathHash}).");
                return;
            }

            AudioMgr.Instance.Stop(m_inst, true);
            m_inst = default;
        }

        /// <summary>
        /// Sets the instance volume to the current animation weight, so a weight of 0.3 gives 30%
        /// volume; nothing happens when m_inst is not playing, and a failed FMOD call only logs.
        /// </summary>
        private void TrySetMutedByAnimWeight(Animator animator)
        {
            bool isNull = !AudioEventUtils.IsInstancePlaying(m_inst);
            if (isNull)
            {
                return;
            }

            float animWeight = GetAnimationWeight(animator);
            float volume = Mathf.Clamp01(animWeight);
            FMOD.RESULT result = m_inst.setVolume(volume);
            bool isValid = result == FMOD.RESULT.OK;
            if (!isValid)
            {
                string eventName = AudioEventUtils.GetEventName(m_inst);
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't set {nameof(ActorAudioEventAnimBhv)} volume to {volume} for \"{eventName}\" ({result}).");
            }
        }

        #endregion



        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            // Init must run before any play check so the latch and state from a previous entry do
            // not carry over.
            Init();

            if (m_playType == PlayType.ENTER)
            {
                TryPlaySound(animator, stateInfo);
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);

            // EXIT always requests a play; TRANSITION_END requests one only if the named
            // transition was recorded during this entry.
            bool doPlay = false;
            if (m_playType == PlayType.EXIT)
            {
                doPlay = true;
            }
            else if (m_playType == PlayType.TRANSITION_END)
            {
                // NOTE: only play if we entered the target transition
                if (m_transitionEndState.m_hasEnteredTargetTransition)
                {
                    doPlay = true;
                }
            }


            if (doPlay)
            {
                TryPlaySound(animator, stateInfo);
            }

            if (m_stopAtExit)
            {
                TryStopSound(animator, stateInfo);
            }
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller)
        {
            base.OnStateUpdate(animator, stateInfo, layerIndex, controller);

            bool doPlay = false;

            if (m_playType == PlayType.NORMALIZED_TIME)
            {
                // normalizedTime counts whole loops, so % 1 gives the position in the current
                // loop, and a drop below the previous value means the state wrapped. Example with
                // m_percent 0.5: 0.3 does nothing, 0.6 plays, 1.1 gives 0.1 < 0.6 and clears the
                // latch, and 1.5 gives 0.5 and plays again.
                float prevNormalizedTimeLooped = stateInfo.normalizedTime % 1.0f;
                bool isRestart = prevNormalizedTimeLooped < m_normalizedTimeState.m_prevNormalizedTime01;
                if (isRestart)
                {
                    m_played = false;
                }

                m_normalizedTimeState.m_prevNormalizedTime01 = prevNormalizedTimeLooped;

                if (prevNormalizedTimeLooped >= m_normalizedTimeData.m_percent)
                {
                    doPlay = true;
                }
            }
            else
            {
                // Transition-based types only act while this layer is in a transition; the armed
                // positive-weight check below runs either way.
                bool isTransitioning = animator.IsInTransition(layerIndex);
                if (isTransitioning)
                {
                    AnimatorTransitionInfo transitionInfo = animator.GetAnimatorTransitionInfo(layerIndex);

                    if (m_playType == PlayType.TRANSITION_START)
                    {
                        // Requests a play on every update while the named transition runs; the
                        // m_played latch turns that into one play.
                        bool isTargetTransition = transitionInfo.IsName(m_transitionStartData.m_transitionName);
                        if (isTargetTransition)
                        {
                            doPlay = true;
                        }
                    }
                    else if (m_playType == PlayType.TRANSITION_PERCENT)
                    {
                        bool isTargetTransition = transitionInfo.IsName(m_transitionPercentData.m_transitionName);
                        if (isTargetTransition)
                        {
                            float normValue = transitionInfo.normalizedTime;
                            bool isCompleteTransitionPercent = normValue >= m_transitionPercentData.m_transitionPercent;
                            if (isCompleteTransitionPercent)
                            {
                                doPlay = true;
                            }
                        }
                    }
                    else if (m_playType == PlayType.TRANSITION_END)
                    {
                        // Only records that the transition was seen; the play itself happens in
                        // OnStateExit.
                        bool isTargetTransition = transitionInfo.IsName(m_transitionEndData.m_transitionName);
                        bool alreadyEntered = m_transitionEndState.m_hasEnteredTargetTransition;
                        if (isTargetTransition && !alreadyEntered)
                        {
                            m_transitionEndState.m_hasEnteredTargetTransition = true;
                        }
                    }
                    else if (m_playType == PlayType.POSITIVE_WEIGHT_AFTER_TRANSITION)
                    {
                        bool isTargetTransition = transitionInfo.IsName(m_positiveWeightAfterTransitionData.m_transitionName);
                        if (isTargetTransition)
                        {
                            // Arms only while the named transition keeps this animator hidden
                            // (weight below 0.01), and clears m_played so the coming play is not
                            // blocked by the latch.
                            bool isInvisibleAnimation = !IsAnimationVisible(animator);
                            if (isInvisibleAnimation)
                            {
                                m_played = false;
                                m_positiveWeightAfterTransitionState.m_canPlay = true;
                            }
                        }
                    }
                }
            }


            // Runs on any update, in or out of a transition: once armed and the weight rises to
            // 0.01 or more, it plays and disarms, so each hidden-then-visible cycle plays once.
            if (m_playType == PlayType.POSITIVE_WEIGHT_AFTER_TRANSITION && m_positiveWeightAfterTransitionState.m_canPlay)
            {
                bool isVisibleAnimation = IsAnimationVisible(animator);
                if (isVisibleAnimation)
                {
                    doPlay = true;
                    m_positiveWeightAfterTransitionState.m_canPlay = false;
                }
            }


            if (doPlay)
            {
                TryPlaySound(animator, stateInfo);
            }


            // The volume follows the weight after the play check, so a sound started in this
            // update is already scaled.
            if (m_playType == PlayType.NORMALIZED_TIME)
            {
                if (m_normalizedTimeData.m_muteAtZeroWeight)
                {
                    TrySetMutedByAnimWeight(animator);
                }
            }
        }
        
    }
}
