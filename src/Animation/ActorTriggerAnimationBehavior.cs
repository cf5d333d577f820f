/*
 * Forwards a configured ActorAnimationTriggerType to every IAnimatorTriggerReceiver on the
 * animator's object or its ancestors. It fires at one of three points in the state's life: on
 * entry, on exit, or when the state's normalized time first reaches 1. m_HasTriggered is cleared
 * on each entry and set by SendTrigger, so the completion trigger fires once per visit rather than
 * on every update after the end.
 */
using Assets.Code.Actor;
using UnityEngine;

namespace Assets.Code.Animation
{
    public class ActorTriggerAnimationBehavior : AnimationBehavior
    {
        public enum TriggerTime
        {
            OnEnter,
            OnExit,
            OnAnimationCompleted
        }
        
        #region Fields

        [SerializeField]
        private ActorAnimationTriggerType m_ActorAnimationTriggerType;
        
        [SerializeField]
        private TriggerTime m_TriggerTime;
        
        private bool m_HasTriggered;

        #endregion

        #region Unity Methods

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Cleared on every entry so the completion trigger can fire again each time the state
            // is revisited.
            m_HasTriggered = false;

            if (m_TriggerTime == TriggerTime.OnEnter)
            {
                SendTrigger(animator);
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (m_TriggerTime == TriggerTime.OnExit)
            {
                SendTrigger(animator);
            }
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // normalizedTime keeps growing past 1 on a looping state (for example 1.0 at the end
            // of the first loop and 2.3 partway through the third), so the flag limits the
            // completion trigger to the first crossing.
            if (!m_HasTriggered &&
                m_TriggerTime == TriggerTime.OnAnimationCompleted &&
                stateInfo.normalizedTime >= 1.0f)
            {
                SendTrigger(animator);
            }
        }

        #endregion

        #region Methods

        private void SendTrigger(Animator animator)
        {
            // GetComponentsInParent searches the animator's own GameObject as well as its
            // ancestors, so a receiver on the animator object itself is included.
            var receivers = animator.gameObject.GetComponentsInParent<IAnimatorTriggerReceiver>();
            foreach (var receiver in receivers)
            {
                receiver.OnAnimationTrigger(m_ActorAnimationTriggerType);
            }
            
            m_HasTriggered = true;
        }

        #endregion
    }
}
