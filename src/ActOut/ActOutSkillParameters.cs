/*
 * Holds the hit and guarding flags for a skill. The multi-hit flag is read from actorDataSkill, so
 * a null skill throws in the constructor.
 */
using Assets.Code.Actor;

namespace Assets.Code.ActOut
{
    public class ActOutSkillParameters
    {
        public readonly ActorDataSkill m_ActorDataSkill;
        public readonly bool m_IsHit;
        public readonly bool m_IsMultiHit;
        public readonly bool m_IsGuarding;

        public ActOutSkillParameters(ActorDataSkill actorDataSkill, bool isHit, bool isGuarding)
        {
            m_ActorDataSkill = actorDataSkill;
            m_IsHit = isHit;
            m_IsMultiHit = actorDataSkill.m_IsMultiHit;
            m_IsGuarding = isGuarding;
        }
    }
}
