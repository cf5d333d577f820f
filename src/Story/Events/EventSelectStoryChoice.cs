/*
 * An event holding a story type and an actor guid. Its constructor is private, so Trigger is the
 * only way to create one, and Trigger hands it straight to EventManager.
 */
using Assets.Code.Events;

namespace Assets.Code.Story.Events
{
    class EventSelectStoryChoice : EventBase
    {
        public readonly StoryType m_StoryType;
        public readonly uint m_ActorGuid;
            
        EventSelectStoryChoice(StoryType storyType, uint actorGuid) : base()
        {
            m_StoryType = storyType;
            m_ActorGuid = actorGuid;
        }
            
        public static void Trigger(StoryType storyType, uint actorGuid)
        {
            EventManager.TriggerEvent(new EventSelectStoryChoice(storyType, actorGuid));
        }
    }
}
