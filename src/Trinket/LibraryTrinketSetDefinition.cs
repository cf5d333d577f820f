/*
 * Builds a string-keyed library of trinket set definitions from a text resource database, creating
 * one definition per resource in InitInternal and exposing that database through
 * GetResourceDatabase.
 */
namespace Assets.Code.Trinket
{
    public class LibraryTrinketSetDefinition : Library.Library<string, TrinketSetDefinition>
    {
        public Resource.ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            int db_size = m_ResourceDatabase.GetNumberOfResources();
            for ( int i = 0; i < db_size; ++i )
            {
                Resource.ResourceText db_res = m_ResourceDatabase.GetResourceAtIndex( i );
                TrinketSetDefinition def = new TrinketSetDefinition( db_res.m_Name, db_res.m_Data );
                // Init runs before the definition is added, so the library only receives
                // definitions that are already initialized.
                def.Init();
                AddLibraryElement( def );
            }
        }
        
        public override Resource.IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
