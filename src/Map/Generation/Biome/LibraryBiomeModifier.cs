/*
 * Fills the biome modifier library at init with one BiomeModifierDefinition per text resource,
 * built from the resource's name and data.
 */
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Map.Generation.Biome
{
    public class LibraryBiomeModifier : Library<string, BiomeModifierDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            var resourceCount = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < resourceCount; ++i)
            {
                var resourceData = m_ResourceDatabase.GetResourceAtIndex(i);
                BiomeModifierDefinition def = new BiomeModifierDefinition(resourceData.m_Name, resourceData.m_Data);
                // Each definition is initialized before it is added to the library, as in the
                // biome library.
                def.Init();
                AddLibraryElement(def);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
