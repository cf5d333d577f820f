/*
 * Clears the animator trigger named by m_TriggerName once per state visit, on entry by default or
 * on exit when m_ResetOnExit is set; only one of the two callbacks acts.
 */
using UnityEngine;

namespace Assets.Code.Animation
{
    public class ResetTriggerStateMachineBehaviour : StateMachineBehaviour
    {
        /// <summary>
        /// Resets the trigger specified by the Parameter dropdown.
        /// </summary>
        [SerializeField]
        string m_TriggerName;
        [SerializeField]
        bool m_ResetOnExit;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!m_ResetOnExit)
            {
                ResetTrigger(animator);
            }
        }

        /// <summary>
        /// Acts only when m_ResetOnExit is set, the opposite of the check in OnStateEnter.
        /// </summary>
        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (m_ResetOnExit)
            {
                ResetTrigger(animator);
            }
        }

        private void ResetTrigger(Animator animator)
        {
            animator.ResetTrigger(m_TriggerName);
        }
    }
}
