/*
 * Raises a payload-free event through EventManager. Trigger is the only way to raise one.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventInspectPet : EventBase
    {
        private EventInspectPet()
        {
        }

        public static void Trigger()
        {
            EventManager.TriggerEvent(new EventInspectPet());
        }
    }
}
