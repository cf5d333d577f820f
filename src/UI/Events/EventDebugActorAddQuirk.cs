/*
 * Publishes a debug event through EventManager that pairs a target actor GUID with a quirk
 * definition. Both readonly fields are set only through the static Trigger.
 */
using Assets.Code.Events;
using Assets.Code.Quirk;

namespace Assets.Code.UI.Events
{
    public class EventDebugActorAddQuirk : EventBase
    {
        public readonly uint m_ActorGuid;
        public readonly QuirkDefinition m_Quirk;

        private EventDebugActorAddQuirk(uint actorGuid, QuirkDefinition quirk)
        {
            m_ActorGuid = actorGuid;
            m_Quirk = quirk;
        }

        public static void Trigger(uint actorGuid, QuirkDefinition quirk)
        {
            EventManager.TriggerEvent(new EventDebugActorAddQuirk(actorGuid, quirk));
        }
    }
}
