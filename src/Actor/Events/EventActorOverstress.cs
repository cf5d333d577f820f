/*
 * Event pairing an actor guid with the OverstressDefinition that applies to it. It is created only
 * through Trigger, which passes it to EventManager.TriggerEvent, and it holds the definition
 * reference as given.
 */
using Assets.Code.Events;
using Assets.Code.Stress;

namespace Assets.Code.Actor.Events
{
    public class EventActorOverstress : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly OverstressDefinition m_OverstressDefinition;
        
        private EventActorOverstress(uint actorGuid, OverstressDefinition overstressDefinition)
        {
            m_ActorGuid = actorGuid;
            m_OverstressDefinition = overstressDefinition;
        }

        public static void Trigger(uint actorGuid, OverstressDefinition overstressDefinition)
        {
            EventManager.TriggerEvent(new EventActorOverstress(actorGuid, overstressDefinition));
        }
    }
}
