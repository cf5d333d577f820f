/*
 * Builds one StoryChoiceDefinition from each text resource and runs its Init before adding it to
 * the library. It also collects the distinct preview ids and draw tags found across all choices.
 * After every choice has been added, it runs PostInit on each. GetHeroStoryChoices selects the
 * hero-tagged choices whose class condition an actor meets.
 */
using Assets.Code.Actor;
using Assets.Code.Condition;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Story
{
    public class LibraryStoryChoice : Library<string, StoryChoiceDefinition>
    {
        // ------------------------------------------------------------------------------
        // Inspector Members
        // ------------------------------------------------------------------------------

        [SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        // ------------------------------------------------------------------------------
        // Private Members
        // ------------------------------------------------------------------------------
        
        private List<string> m_AllStoryChoicePreviewIds;
        private List<string> m_AllDrawTags;

        // ------------------------------------------------------------------------------
        // Properties
        // ------------------------------------------------------------------------------

        public static LibraryStoryChoice LibraryStoryChoiceInstance
        {
            // Null when no instance is set or the instance is of another library type.
            get { return s_instance as LibraryStoryChoice; }
        }
        
        // ------------------------------------------------------------------------------
        // Overrides
        // ------------------------------------------------------------------------------

        protected override void InitInternal()
        {
            m_AllStoryChoicePreviewIds = new List<string>();
            m_AllDrawTags = new List<string>();
            
            int numberOfResources = m_ResourceDatabase.GetNumberOfResources();
            for (int resourceIndex = 0; resourceIndex < numberOfResources; ++resourceIndex)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(resourceIndex);
                StoryChoiceDefinition newLibraryElement = new StoryChoiceDefinition(resource.m_Name, resource.m_Data);
                // Init runs before the preview id and draw tag lists are read from the definition
                // below.
                newLibraryElement.Init();
                AddLibraryElement(newLibraryElement);
                m_AllStoryChoicePreviewIds.AddRange(newLibraryElement.m_PlayerStoryChoicePreviewIds);
                m_AllStoryChoicePreviewIds.AddRange(newLibraryElement.m_EnemyStoryChoicePreviewIds);
                m_AllDrawTags.AddRange(newLibraryElement.m_DrawTags);
            }

            // Distinct keeps the first occurrence of each value, in the order the resources were
            // read.
            m_AllStoryChoicePreviewIds = m_AllStoryChoicePreviewIds.Distinct().ToList();
            m_AllDrawTags = m_AllDrawTags.Distinct().ToList();

            // PostInit runs only after every choice has been added to the library.
            for (int storyChoiceIndex = 0; storyChoiceIndex < GetNumberOfLibraryElements(); storyChoiceIndex++)
            {
                GetLibraryElementAtIndex(storyChoiceIndex).PostInit();
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        // ------------------------------------------------------------------------------
        // Public Methods
        // ------------------------------------------------------------------------------
        
        public IReadOnlyList<StoryChoiceDefinition> GetHeroStoryChoices(ActorInstance actorInstance)
        {
            return GetLibraryElements(storyChoiceDefinition =>
            {
                bool isMatch = false;
                // A choice matches only when its m_AnyTags contains the HERO story type name. Only
                // its first CLASS condition is then evaluated against the actor. A hero-tagged
                // choice with no CLASS condition never matches.
                if (storyChoiceDefinition.m_AnyTags.Contains(StoryType.HERO.GetName()))
                {
                    foreach (ConditionDefinition conditionDefinition in storyChoiceDefinition.AllConditions)
                    {
                        if (conditionDefinition.ConditionType == ConditionType.CLASS)
                        {
                            isMatch = ConditionCalculation.IsConditionMet(conditionDefinition,
                                new ConditionCalculation.Input(actorInstance));

                            break;
                        }
                    }
                }

                return isMatch;
            });
        }

        public IReadOnlyList<string> AllStoryChoicePreviewIds
        {
            get { return m_AllStoryChoicePreviewIds; }
        }

        public IReadOnlyList<string> AllDrawTags
        {
            get { return m_AllDrawTags; }
        }
    }
}
