/*
 * Fills the boss modifier library from its text resource database, creating and initialising one
 * BossModifierDefinition per resource in database order, with no sorting afterwards.
 */
using Assets.Code.Boss;
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Boss
{
    public class LibraryBossModifier : Library<string, BossModifierDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;

        override protected void InitInternal()
        {
            int numResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numResources; i++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                var item = new BossModifierDefinition(resource.m_Name, resource.m_Data);
                // Init runs before AddLibraryElement, so each definition is already initialised by
                // the time it is in the library.
                item.Init();
                AddLibraryElement(item);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }

}
