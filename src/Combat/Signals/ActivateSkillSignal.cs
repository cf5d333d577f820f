/*
 * Timeline signal naming a skill to activate. The 1-based inspector value becomes the zero-based
 * SkillIndex, so the default of 2 gives 1.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Signals
{
    [CreateAssetMenu(menuName = "TalbeVik/Signals/Active Skill")]
    public class ActivateSkillSignal : SignalAsset
    {   
        public int SkillIndex => m_SkillNum - 1;

        [SerializeField, Tooltip("Starting with 1")]
        int m_SkillNum = 2;
    }
}
