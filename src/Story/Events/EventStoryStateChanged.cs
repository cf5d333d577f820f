/*
 * An event recording a move from one StoryState to another. Both states are held as readonly
 * fields, and the event is built only through Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Story.Events
{
    public class EventStoryStateChanged : EventBase
    {
        public readonly StoryState m_FromStoryState;
        public readonly StoryState m_ToStoryState;

        EventStoryStateChanged(StoryState fromStoryState, StoryState toStoryState) : base()
        {
            m_FromStoryState = fromStoryState;
            m_ToStoryState = toStoryState;
        }
        
        public static void Trigger(StoryState fromStoryState, StoryState toStoryState)
        {
            EventManager.TriggerEvent(new EventStoryStateChanged(fromStoryState, toStoryState));
        }
    }
}
