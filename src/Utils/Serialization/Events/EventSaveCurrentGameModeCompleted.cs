/*
 * Data-less event; the private constructor leaves Trigger as the only way to create it and
 * dispatch it through EventManager.
 */
using Assets.Code.Events;

namespace Assets.Code.Utils.Serialization.Events
{
    public class EventSaveCurrentGameModeCompleted : EventBase
    {
        private EventSaveCurrentGameModeCompleted() { }

        public static void Trigger()
        {
            EventManager.TriggerEvent(new EventSaveCurrentGameModeCompleted());
        }
    }
}
