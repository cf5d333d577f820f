/*
 * Publishes an event through EventManager that carries no data; only its type tells subscribers
 * what happened.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventBossSelectSignatureVfx : EventBase
    {
        private EventBossSelectSignatureVfx()
        {
            
        }

        public static void Trigger()
        {
            EventManager.TriggerEvent(new EventBossSelectSignatureVfx());
        }
    }
}
