/*
 * Event carrying an actor guid, raised through EventManager by the static Trigger; the private
 * constructor makes Trigger the only way to build one.
 */
using Assets.Code.Events;

namespace Assets.Code.CommonLogic.Events
{
    public class EventActorIndicatorHidden : EventBase
    {
        public readonly uint m_actorGuid;

        private EventActorIndicatorHidden(uint actorGuid)
        {
            m_actorGuid = actorGuid;
        }

        public static void Trigger(uint actorGuid)
        {
            EventManager.TriggerEvent(new EventActorIndicatorHidden(actorGuid));
        }
    }
}
