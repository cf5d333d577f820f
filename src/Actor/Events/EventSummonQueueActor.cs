/*
 * Event queuing an actor class id for a team at a given summon location type. It also carries
 * flags for removing the actor after processing and for wave summons. Trigger is the only way to
 * build one and passes it to EventManager.TriggerEvent.
 */
using Assets.Code.Combat.Summon;
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventSummonQueueActor : EventBase
    {
        public readonly int m_TeamIndex;
        public readonly string m_ActorClassId;
        public readonly SummonLocationType  m_LocationType = SummonLocationType.COUNT;
        public readonly bool m_RemoveAfterProcess;
        public readonly bool m_IsWave;
        
        private EventSummonQueueActor(int teamIndex, string actorClassId, SummonLocationType locationType, bool removeAfterProcess, bool isWave)
        {
            m_TeamIndex = teamIndex;
            m_ActorClassId = actorClassId;
            m_LocationType = locationType;
            m_RemoveAfterProcess = removeAfterProcess;
            m_IsWave = isWave;
        }

        /// <summary>
        /// Every argument is required, and the location type passed here is the value stored.
        /// </summary>
        public static void Trigger(int teamIndex, string actorClassId, SummonLocationType locationType, bool removeAfterProcess, bool isWave)
        {
            EventManager.TriggerEvent(new EventSummonQueueActor(teamIndex, actorClassId, locationType, removeAfterProcess, isWave));
        }
    }
}
