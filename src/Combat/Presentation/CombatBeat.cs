/*
 * A ScriptableObject for one presentation beat: a wait in seconds and an editor comment. Its
 * presentation state and priority are both read from the referenced beat group, so m_BeatGroup
 * must be assigned before those two properties are read.
 */
using Assets.Code.Combat.Presentation.ScriptableObjects;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class CombatBeat : ScriptableObject
    {
        [SerializeField]
        [TextArea(1, 5)]
        private string m_Comment;

        [SerializeField]
        private CombatBeatGroup m_BeatGroup;
        [SerializeField]
        private float m_SecondsToWait;

        public CombatPresentationState combatPresentationState { get { return m_BeatGroup.combatPresentationState; } }
        public int Priority { get { return m_BeatGroup.GetBeatPriority(this); } }
        public float SecondsToWait { get { return m_SecondsToWait; } }

        public YieldInstruction WaitForBeat()
        {
            // A new wait is built on each call, using the configured number of seconds.
            return new WaitForSeconds(m_SecondsToWait);
        }
    }
}
