/*
 * Builds the actor status library from a text resource database. At initialization, each text
 * resource in index order becomes an ActorStatusDefinition, which is initialized and then added as
 * a library element.
 */
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Actor
{
    public class LibraryActorStatus : Library<string, ActorStatusDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;
        
        protected override void InitInternal()
        {
            // A null database throws here, so it must be assigned before InitInternal runs.
            int count = m_ResourceDatabase.GetNumberOfResources();
            for(int i=0; i<count; ++i)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                ActorStatusDefinition actor = new ActorStatusDefinition(resource.m_Name, resource.m_Data);
                actor.Init();
                AddLibraryElement(actor);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    
    }
}
