/*
 * Writes a fixed integer to a named animator parameter, either when the state is entered or, if
 * m_SetOnExit is ticked, when it is exited, but never both.
 */
using Assets.Code.Animation;
using UnityEngine;

namespace Assets.Code.Combat.Animation
{
    public class SetIntegerAnimatorBehaviour : StateMachineBehaviour
    {
        /// <summary>
        /// This is the name passed to Animator.SetInteger. A name that matches no parameter makes
        /// Unity log a warning and change nothing.
        /// </summary>
        [SerializeField, AnimatorParameter(AnimatorControllerParameterType.Int)] private string m_ParameterName;
        [SerializeField] private bool m_SetOnExit = false;
        [SerializeField] private int m_Value = 2;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (!m_SetOnExit)
                animator.SetInteger(m_ParameterName, m_Value);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (m_SetOnExit)
                animator.SetInteger(m_ParameterName, m_Value);
        }
    }
}
