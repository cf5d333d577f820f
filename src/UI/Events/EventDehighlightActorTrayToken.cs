/*
 * Raises a payload-free event through EventManager. The private constructor makes Trigger the only
 * way to raise one.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventDehighlightActorTrayToken : EventBase
    {
        private EventDehighlightActorTrayToken()
        {
        }

        public static void Trigger()
        {
            EventManager.TriggerEvent(new EventDehighlightActorTrayToken());
        }
    }
}
