/*
 * Creates one RunLevelDefinition per text resource, in database index order, and initializes each
 * before adding it to the library.
 */
using Assets.Code.Library;

namespace Assets.Code.Run
{
    public class LibraryRunLevel : Library<string, RunLevelDefinition>
    {
        /// <summary>
        /// InitInternal reads this field directly, so it must be assigned before init runs.
        /// </summary>
        public Resource.ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            int numResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numResources; i++)
            {
                Resource.ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                // The resource name and text data are passed straight to the definition, which
                // parses them in Init.
                RunLevelDefinition runLevel = new RunLevelDefinition(resource.m_Name, resource.m_Data);
                runLevel.Init();
                AddLibraryElement(runLevel);
            }
        }

        public override Resource.IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
