/*
 * Event query that collects actor guids. Trigger builds an instance with an empty guid list,
 * dispatches it through EventManager, and returns it; if no handler adds guids, the list stays
 * empty and is never null.
 */
using Assets.Code.Events;
using System.Collections.Generic;

namespace Assets.Code.Actor.Queries
{
    public class QueryActOutSelectedSkillActors : QueryBase
    {
        public List<uint> m_ActOutSelectedSkillActorGuids;

        private QueryActOutSelectedSkillActors()
        {
            m_ActOutSelectedSkillActorGuids = new List<uint>();
        }

        public static QueryActOutSelectedSkillActors Trigger()
        {
            var instance = new QueryActOutSelectedSkillActors();
            EventManager.TriggerEvent(instance);
            return instance;
        }
    }
}
