/*
 * Library that builds one ArenaModifierDefinition per text resource in its database, naming each
 * by the resource name and parsing the resource's data. Each definition runs Init before it is
 * added, so its actor data is resolved from the actor data effects and external buffs libraries
 * during loading.
 */
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Combat.ArenaModifier
{
    public class LibraryArenaModifier : Library<string, ArenaModifierDefinition>
    {
        [UnityEngine.SerializeField]
        public ResourceDatabaseText m_ResourceDatabase;

        public static LibraryArenaModifier LibraryArenaModifierInstance
        {
            get { return s_instance as LibraryArenaModifier; }
        }

        protected override void InitInternal()
        {
            int numResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numResources; ++i)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(i);
                ArenaModifierDefinition libraryElement = new ArenaModifierDefinition(resourceText.m_Name, resourceText.m_Data);
                libraryElement.Init();
                AddLibraryElement(libraryElement);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
