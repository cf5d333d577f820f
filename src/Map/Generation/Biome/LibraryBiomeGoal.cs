/*
 * Fills the goal library at init with one BiomeGoalDefinition per text resource, built from its
 * name and data; unlike the biome and modifier libraries, it does not call Init.
 */
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Map.Generation.Biome
{
    public class LibraryBiomeGoal : Library<string, BiomeGoalDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            var resourceCount = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < resourceCount; ++i)
            {
                var resourceData = m_ResourceDatabase.GetResourceAtIndex(i);
                // The definition is added straight after construction, without an Init step.
                BiomeGoalDefinition def = new BiomeGoalDefinition(resourceData.m_Name, resourceData.m_Data);
                AddLibraryElement(def);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
