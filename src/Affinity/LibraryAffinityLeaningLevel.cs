/*
 * Builds leaning level definitions from each text resource in the serialized resource database.
 * The resource name becomes the id and its data the definition text, and Init is called on each
 * definition before it is added to the library.
 */
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Affinity
{
    public class LibraryAffinityLeaningLevel : Library<string, AffinityLeaningLevelDefinition>
    {
        [SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            int numberOfResources = m_ResourceDatabase.GetNumberOfResources();
            for (int index = 0; index < numberOfResources; index++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(index);

                AffinityLeaningLevelDefinition world = new AffinityLeaningLevelDefinition(resource.m_Name, resource.m_Data);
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
