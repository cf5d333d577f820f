/*
 * Builds one StoryChoiceReplacementDefinition per text resource and runs its Init as it is added.
 * Unlike the other story libraries, InitInternal does not run the PostInit of the definitions.
 * That happens only when the public PostInit here is called, after the library has been filled.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Story
{
    public class LibraryStoryChoiceReplacement : Library<string, StoryChoiceReplacementDefinition>
    {
        // ------------------------------------------------------------------------------
        // Private Members
        // ------------------------------------------------------------------------------
        
        [SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        // ------------------------------------------------------------------------------
        // Properties
        // ------------------------------------------------------------------------------

        public static LibraryStoryChoiceReplacement LibraryStoryChoiceReplacementInstance
        {
            // Null when no instance is set or the instance is of another library type.
            get { return s_instance as LibraryStoryChoiceReplacement; }
        }
        
        // ------------------------------------------------------------------------------
        // Overrides
        // ------------------------------------------------------------------------------

        protected override void InitInternal()
        {
            int numberOfResources = m_ResourceDatabase.GetNumberOfResources();
            for (int resourceIndex = 0; resourceIndex < numberOfResources; ++resourceIndex)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(resourceIndex);
                StoryChoiceReplacementDefinition newLibraryElement = new StoryChoiceReplacementDefinition(resource.m_Name, resource.m_Data);
                newLibraryElement.Init();
                AddLibraryElement(newLibraryElement);
            }
        }

        public void PostInit()
        {
            // Runs the PostInit of every definition in the library. Calling it before InitInternal
            // has filled the library does nothing.
            foreach (StoryChoiceReplacementDefinition choiceReplacementDefinition in GetLibraryElements())
            {
                choiceReplacementDefinition.PostInit();
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        /// <summary>
        /// Returning true lets the library count as valid even when it has no elements.
        /// </summary>
        protected override bool GetIsEmptyElementsValid()
        {
            return true;
        }
    }
}
