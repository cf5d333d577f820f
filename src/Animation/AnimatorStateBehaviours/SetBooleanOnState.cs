/*
 * Writes one animator bool parameter once per visit to a state, after a set number of seconds into
 * that state. Entering the state clears a one-shot flag. Each update then compares the elapsed
 * state time with the delay until the value is written.
 */
using UnityEngine;

namespace Assets.Code.Animation.AnimatorStateBehaviours
{   
    public class 
    SetBooleanOnState : 
        AnimationBehavior
    {
        [SerializeField, AnimatorParameter(AnimatorControllerParameterType.Bool)]
        string m_ParameterName;
        [SerializeField]
        bool m_Value = true;
        [SerializeField]
        float m_TimeToSet; // @NOTE not set correctly if you have Thresholds (Blend tree properties)

        bool m_ValueHasBeenSet;

        public override void 
        OnStateEnter
        (
            Animator animator,
            AnimatorStateInfo stateInfo,
            int layerIndex
        )
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            // Reset on every entry so the write happens again each time the state is visited.
            m_ValueHasBeenSet = false;
        }

        public override void 
        OnStateUpdate
        (
            Animator animator,
            AnimatorStateInfo stateInfo,
            int layerIndex
        )
        {
            base.OnStateUpdate(animator, stateInfo, layerIndex);

            if (m_ValueHasBeenSet)
                return;

            // normalizedTime times length gives the seconds spent in the state. For example,
            // normalizedTime 0.5 on a 2-second clip gives 1 second, so a delay of 0.8 passes. On a
            // looping state normalizedTime keeps growing past 1, but the flag still limits the
            // write to one.
            if (stateInfo.normalizedTime * stateInfo.length >= m_TimeToSet)
            {
                animator.SetBool(m_ParameterName, m_Value);
                m_ValueHasBeenSet = true;
            }
        }
    }
}
