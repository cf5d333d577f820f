/*
 * Publishes a debug event through EventManager that pairs an actor GUID with the buff definition
 * to remove. Both fields are readonly and set only through Trigger.
 */
using Assets.Code.Buff;
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventDebugActorRemoveBuff : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly BuffDefinition m_Buff;

        private EventDebugActorRemoveBuff(uint actorGuid, BuffDefinition buff)
        {
            m_ActorGuid = actorGuid;
            m_Buff = buff;
        }

        public static void Trigger(uint actorGuid, BuffDefinition buff)
        {
            EventManager.TriggerEvent(new EventDebugActorRemoveBuff(actorGuid, buff));
        }
    }
}
