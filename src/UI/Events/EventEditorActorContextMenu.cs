/*
 * Raises an event carrying one actor GUID through EventManager. The private constructor means
 * instances come only from Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventEditorActorContextMenu : EventBase
    {
        public readonly uint m_ActorGuid;

        private EventEditorActorContextMenu(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
        }

        public static void Trigger(uint actorGuid)
        {
            EventManager.TriggerEvent(new EventEditorActorContextMenu(actorGuid));
        }
    }
}
