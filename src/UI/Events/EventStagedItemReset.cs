/*
 * Payload-free event. DragElementBhv raises it when a left click ends a hover-drag.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventStagedItemReset : EventBase
    {
        private EventStagedItemReset()
        {
        }

        public static void Trigger()
        {
            EventManager.TriggerEvent(new EventStagedItemReset());
        }
    }
}
