/*
 * Builds the boss library from every text resource in its database, initialising each
 * BossDefinition before adding it. It then sorts the elements so that bosses come after the ones
 * they list as select or victory prerequisites.
 */
using Assets.Code.Boss;
using Assets.Code.Library;
using Assets.Code.Resource;
using System.Linq;

namespace Assets.Code.Boss
{
    public class LibraryBoss : Library<string, BossDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;

        override protected void InitInternal()
        {
            System.Comparison<BossDefinition> psp = PrerequisiteSortPredicate;

            int numResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numResources; i++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                var item = new BossDefinition(resource.m_Name, csvText:resource.m_Data, isLibraryDependent:true);
                item.Init();
                AddLibraryElement(item);
            }

            SortLibraryElements(psp);
        }

        /// <summary>
        /// Returns 1 when A lists B as a prerequisite, so A sorts after B, and -1 when B lists A.
        /// If each lists the other, the second check runs last and wins with -1. Unrelated pairs
        /// compare as 0.
        /// </summary>
        private int PrerequisiteSortPredicate(BossDefinition bossDefinitionA, BossDefinition bossDefinitionB)
        {
            int comparison = 0;

            if (bossDefinitionA.PrerequisiteBossSelectIds.Contains(bossDefinitionB.m_Id)
                || bossDefinitionA.PrerequisiteBossVictoryIds.Contains(bossDefinitionB.m_Id))
            {
                comparison = 1;
            }

            if (bossDefinitionB.PrerequisiteBossSelectIds.Contains(bossDefinitionA.m_Id)
                || bossDefinitionB.PrerequisiteBossVictoryIds.Contains(bossDefinitionA.m_Id))
            {
                comparison = -1;
            }

            return comparison;
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }

}
