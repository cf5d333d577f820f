/*
 * Lets an animator state request a combat presentation state: entering the state fires
 * EventCombatPresentationStateRequest with the value chosen in the inspector.
 */
using Assets.Code.Animation;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using UnityEngine;

namespace Assets.Code.Combat.Animation
{
    public class CombatPresentationStateChangeAnimationBehavior : AnimationBehavior
    {
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            EventCombatPresentationStateRequest.Trigger(m_CombatPresentationState);
        }

        /// <summary>
        /// Defaults to IDLE when it is not set on the state.
        /// </summary>
        [SerializeField] CombatPresentationState m_CombatPresentationState = CombatPresentationState.IDLE;
    }
}
