/*
 * Builds tick trigger definitions from each text resource in the resource database. The resource
 * name becomes the id and its data the CSV text, and Init is called on each definition before it
 * is added.
 */
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Affinity
{
    public class LibraryAffinityTickTrigger : Library<string, AffinityTickTriggerDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            int numberOfResources = m_ResourceDatabase.GetNumberOfResources();
            for (int index = 0; index < numberOfResources; index++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(index);

                AffinityTickTriggerDefinition world = new AffinityTickTriggerDefinition(resource.m_Name, resource.m_Data);
                world.Init();

                AddLibraryElement(world);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
