/*
 * Plays a fixed FMOD event on the actor's transform when an animator state is entered or exited,
 * as chosen by m_startType. Both callbacks first return when AudioMgr reports the animator muted,
 * then warn and return when the event reference is null.
 */
using Assets.Code.Actor;
using FMODUnity;
using RedExternal;
using UnityEngine;
using UnityEngine.Animations;
using Assets.Code.Utils;
using static Assets.Code.Animation.AnimationBehavior;

namespace Assets.Code.Audio.Sfx
{
    public class AudioEventAnimBhv : Assets.Code.Animation.AnimationBehavior
    {

        public EventReference EventRef => m_eventRef;



        [SerializeField]
        private EventReference m_eventRef;

        [SerializeField]
        private StartType m_startType;
        
        /// <summary>
        /// Passed to AudioMgr.Stop when a state that started its event on enter is exited.
        /// </summary>
        [SerializeField]
        private bool m_allowFadeout = true;



        public enum StartType
        {
            ENTER,
            EXIT
        }



        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            bool isAnimatorMuted = AudioMgr.Instance.IsAnimatorMuted(animator);
            if (isAnimatorMuted)
            {
                return;
            }



            bool isNull = m_eventRef.IsNull;
            if (isNull)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Missing event path on \"{animator.name}\" ({stateInfo.fullPathHash}).");
                return;
            }

            if (m_startType == StartType.ENTER)
            {
                Transform actorTransform = GetActorTransform(animator);
                AudioMgr.Instance.Play(m_eventRef, actorTransform);
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            base.OnStateExit(animator, stateInfo, layerIndex);

            bool isAnimatorMuted = AudioMgr.Instance.IsAnimatorMuted(animator);
            if (isAnimatorMuted)
            {
                return;
            }



            bool isNull = m_eventRef.IsNull;
            if (isNull)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Missing event path on \"{animator.name}\" ({stateInfo.fullPathHash}).");
                return;
            }

            if (m_startType == StartType.EXIT)
            {
                Transform actorTransform = GetActorTransform(animator);
                AudioMgr.Instance.Play(m_eventRef, actorTransform);
            }
            else
            {
                // An event started on enter is stopped on exit through its event reference, not a
                // held instance, with the configured fade-out flag.
                AudioMgr.Instance.Stop(m_eventRef, m_allowFadeout);
            }
        }

    }
}
