/*
 * Event carrying a save start date string. The private constructor leaves Trigger as the only way
 * to create one; Trigger builds the event and hands it to EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Utils.Serialization.Events
{
    public class EventRunSaveCreated : EventBase
    {
        public readonly string m_SaveStartDate;
        private EventRunSaveCreated(string saveStartDate)
        {
            m_SaveStartDate = saveStartDate;
        }

        public static void Trigger(string saveStartDate)
        {
            EventManager.TriggerEvent(new EventRunSaveCreated(saveStartDate));
        }
    }
}
