/*
 * Helpers for story choices. One recognizes retreat choices from the alignment id. The other
 * counts an actor's hero story choices that have an unlock but are not unlocked yet.
 */
using System.Collections.Generic;
using Assets.Code.Actor;

namespace Assets.Code.Story
{
    public static class StoryUtils
    {
        private static readonly string[] RETREAT_TAGS = { "AVOID", "FLEE" };

        public static bool IsRetreatChoice(StoryChoiceDefinition storyChoiceDefinition)
        {
            // This is a case-sensitive substring test, so any alignment id containing AVOID or
            // FLEE counts as a retreat. A choice with no alignment is never a retreat.
            if (storyChoiceDefinition.Alignment != null)
                foreach(string tag in RETREAT_TAGS)
                    if (storyChoiceDefinition.Alignment.m_Id.Contains(tag))
                        return true;
                    
            return false;
        }
        
        public static int GetNumberOfIncompleteHeroStoryChoices (ActorInstance actor)
        {
            IReadOnlyList<StoryChoiceDefinition> heroStoryChoices = LibraryStoryChoice.LibraryStoryChoiceInstance.GetHeroStoryChoices(actor);

            int incompleteChoices = 0;
            foreach(StoryChoiceDefinition choiceDefinition in heroStoryChoices)
            {
                // Choices without an unlock are ignored. Only locked choices that can be unlocked
                // are counted.
                if ((choiceDefinition.GetHasUnlock()) && (!choiceDefinition.GetIsUnlocked()))
                    incompleteChoices++;
            }
        
            return incompleteChoices;
        }
    }
}
