/*
 * An event reporting a change in how a story is engaged. It holds the story type and an EngageType
 * value, and is created only in Trigger before going to EventManager.
 */
using Assets.Code.Combat.Events;
using Assets.Code.Events;

namespace Assets.Code.Story.Events
{
    public class EventStoryEngageStateChanged : EventBase
    {
        public enum EngageType
        {
            None,
            Engaging,
            ToCombat,
            ToDriving,          
        }
        
        public readonly StoryType m_storyType;
        public readonly EngageType m_engageType;

        EventStoryEngageStateChanged(StoryType storyType, EngageType engageType) : base()
        {
            m_storyType = storyType;
            m_engageType = engageType;
        }
        
        public static void Trigger(StoryType storyType, EngageType engageType)
        {
            EventManager.TriggerEvent(new EventStoryEngageStateChanged(storyType, engageType));
        }
    }
}
