/*
 * Fills the goal reward library at init with one BiomeGoalRewardDefinition per text resource,
 * built from its name and data, adding each without calling Init.
 */
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Map.Generation.Biome
{
    public class LibraryBiomeGoalReward : Library<string, BiomeGoalRewardDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            var resourceCount = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < resourceCount; ++i)
            {
                var resourceData = m_ResourceDatabase.GetResourceAtIndex(i);
                BiomeGoalRewardDefinition def = new BiomeGoalRewardDefinition(resourceData.m_Name, resourceData.m_Data);
                AddLibraryElement(def);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
