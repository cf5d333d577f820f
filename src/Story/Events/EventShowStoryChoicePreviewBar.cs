/*
 * An event holding an actor guid and two lists of story choice previews, one for the player side
 * and one for the enemy side. Trigger builds it and sends it through EventManager. The lists are
 * stored by reference, so listeners see the caller's lists and any later changes to them.
 */
using System.Collections.Generic;
using Assets.Code.Events;

namespace Assets.Code.Story.Events
{
    public class EventShowStoryChoicePreviewBar: EventBase
    {
        public readonly uint m_actorGuid;
        public readonly List<StoryChoiceDefinition.StoryChoicePreview> m_PlayerStoryChoicePreview;
        public readonly List<StoryChoiceDefinition.StoryChoicePreview> m_EnemyStoryChoicePreview;

        EventShowStoryChoicePreviewBar(uint actorGuid, List<StoryChoiceDefinition.StoryChoicePreview> heroPreviews, List<StoryChoiceDefinition.StoryChoicePreview> enemyPreviews) : base()
        {
            m_actorGuid = actorGuid;
            // The heroPreviews argument fills the player-side field.
            m_PlayerStoryChoicePreview = heroPreviews;
            m_EnemyStoryChoicePreview = enemyPreviews;
        }
            
        public static void Trigger(uint actorGuid, List<StoryChoiceDefinition.StoryChoicePreview> heroPreviews, List<StoryChoiceDefinition.StoryChoicePreview> enemyPreviews)
        {
            EventManager.TriggerEvent(new EventShowStoryChoicePreviewBar(actorGuid, heroPreviews, enemyPreviews));
        }
    }
}
