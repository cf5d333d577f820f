/*
 * Raises an event that carries no data through EventManager; the private constructor makes the
 * static Trigger the only way to fire it.
 */
using Assets.Code.Events;

namespace Assets.Code.Item.Events
{
    public class EventEndInventoryItemSlotSelect : EventBase
    {
        private EventEndInventoryItemSlotSelect() { }

        public static void Trigger()
        {
            var evnt = new EventEndInventoryItemSlotSelect();
            EventManager.TriggerEvent(evnt);
        }
    }
}
