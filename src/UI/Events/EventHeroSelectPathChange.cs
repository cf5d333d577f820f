/*
 * Raises an event carrying a path id through EventManager. Unlike most sibling events, the field
 * is writable.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public class EventHeroSelectPathChange : EventBase
    {
        /// <summary>
        /// Unique ID of the selected path
        /// </summary>
        public string m_pathId;

        private EventHeroSelectPathChange(string pathId)
        {
            m_pathId = pathId;
        }

        public static void Trigger(string pathId)
        {
            EventManager.TriggerEvent(new EventHeroSelectPathChange(pathId));
        }
    }
}
