/*
 * An event sent through EventManager with a story type, its tags and a title localization key.
 * Trigger takes the tags before the title key, and the tag list is stored by reference.
 */
using System.Collections.Generic;
using Assets.Code.Events;

namespace Assets.Code.Story.Events
{
    public class EventStoryExecuted : EventBase
    {
        public readonly StoryType m_StoryType;
        public readonly string m_TitleLocKey;
        public readonly IReadOnlyList<string> m_Tags;

        EventStoryExecuted(StoryType storyType, IReadOnlyList<string> tags, string titleLoc) : base()
        {
            m_StoryType = storyType;
            m_Tags = tags;
            m_TitleLocKey = titleLoc;
        }
        
        public static void Trigger(StoryType storyType, IReadOnlyList<string> tags, string titleLoc)
        {
            EventManager.TriggerEvent(new EventStoryExecuted(storyType, tags, titleLoc));
        }
    }
}
