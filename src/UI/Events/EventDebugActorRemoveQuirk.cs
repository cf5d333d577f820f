/*
 * Publishes a debug event through EventManager that pairs an actor GUID with the quirk definition
 * to remove. Both fields are readonly and are set only through Trigger.
 */
using Assets.Code.Events;
using Assets.Code.Quirk;

namespace Assets.Code.UI.Events
{
    public class EventDebugActorRemoveQuirk : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly QuirkDefinition m_Quirk;

        private EventDebugActorRemoveQuirk(uint actorGuid, QuirkDefinition quirk)
        {
            m_ActorGuid = actorGuid;
            m_Quirk = quirk;
        }

        public static void Trigger(uint actorGuid, QuirkDefinition quirk)
        {
            EventManager.TriggerEvent(new EventDebugActorRemoveQuirk(actorGuid, quirk));
        }
    }
}
