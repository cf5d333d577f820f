/*
 * Publishes a debug event through EventManager that pairs an actor GUID with the dot definition to
 * remove. Both fields are readonly and set only through Trigger.
 */
using Assets.Code.Dot;
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventDebugActorRemoveDot : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly DotDefinition m_Dot;

        private EventDebugActorRemoveDot(uint actorGuid, DotDefinition dot)
        {
            m_ActorGuid = actorGuid;
            m_Dot = dot;
        }

        public static void Trigger(uint actorGuid, DotDefinition dot)
        {
            EventManager.TriggerEvent(new EventDebugActorRemoveDot(actorGuid, dot));
        }
    }
}
