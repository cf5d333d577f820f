/*
 * Builds the overstress definitions when the library initializes: each text resource in the
 * serialized database becomes one OverstressDefinition, keyed by the resource name, and the
 * resource data goes to its constructor for parsing.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Stress
{
    public class LibraryOverstress : Library<string, OverstressDefinition>
    {
        [SerializeField] private ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            int resourcesCount = m_ResourceDatabase.GetNumberOfResources();
            for (int resourceIndex = 0; resourceIndex < resourcesCount; resourceIndex++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(resourceIndex);

                // The resource name becomes the definition id, which is the key that lookups by
                // string match against.
                OverstressDefinition overstressDefinition = new OverstressDefinition(resource.m_Name, resource.m_Data);
                AddLibraryElement(overstressDefinition);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
