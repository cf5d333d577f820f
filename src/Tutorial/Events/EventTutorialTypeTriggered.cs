using Assets.Code.Events;

namespace Assets.Code.Tutorial.Events
{
    /// <summary>
    /// EventTutorialTypeTriggered is the event raised when a tutorial type is triggered
    /// </summary>
    public class EventTutorialTypeTriggered : EventBase
    {
        public readonly TutorialType m_type;

        /// <summary>
        /// Private so that the event is only built through Trigger.
        /// </summary>
        private EventTutorialTypeTriggered(TutorialType type)
        {
            m_type = type;
        }

        /// <summary>
        /// Builds a fresh event for each call and hands it to the event manager; the type is passed
        /// through unchecked, including null.
        /// </summary>
        public static void Trigger(TutorialType type)
        {
            EventManager.TriggerEvent(new EventTutorialTypeTriggered(type));
        }
    }
}
