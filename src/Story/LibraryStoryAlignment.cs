/*
 * Builds one StoryAlignmentDefinition from each text resource in the database, using the resource
 * name as its id and the resource data as its CSV. Once all are added, it runs PostInit on each
 * definition.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Story
{
    public class LibraryStoryAlignment : Library<string, StoryAlignmentDefinition>
    {
        // ------------------------------------------------------------------------------
        // Inspector Members
        // ------------------------------------------------------------------------------

        public ResourceDatabaseText m_ResourceDatabase;

        // ------------------------------------------------------------------------------
        // Overrides
        // ------------------------------------------------------------------------------

        protected override void InitInternal()
        {
            // All definitions must be in the library before the second loop runs. PostInit looks
            // up every referenced alignment id in the library, so running it while loading would
            // report alignments that appear later in the database as invalid.
            int numberOfResources = m_ResourceDatabase.GetNumberOfResources();
            for (int resourceIndex = 0; resourceIndex < numberOfResources; ++resourceIndex)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(resourceIndex);
                StoryAlignmentDefinition newLibraryElement = new StoryAlignmentDefinition(resource.m_Name, resource.m_Data);
                AddLibraryElement(newLibraryElement);
            }

            // Post initialize all definitions to validate alignments
            for (int alignmentIndex = 0; alignmentIndex < GetNumberOfLibraryElements(); alignmentIndex++)
            {
                GetLibraryElementAtIndex(alignmentIndex).PostInit();
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
