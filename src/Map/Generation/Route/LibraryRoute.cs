/*
 * Fills the route library from a text resource database. Each resource's name becomes the route id
 * and its data is the CSV text the route is parsed from. Each route is initialized before it is
 * added, in database index order.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Map.Generation.Route
{
    public class LibraryRoute : Library<string, RouteDefinition>
    {
        [SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            // Resources are read by index from 0 to the count reported by the database.
            int length = m_ResourceDatabase.GetNumberOfResources();
            for(int i =0; i < length; i++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                RouteDefinition routeDefinition = new RouteDefinition(resource.m_Name, resource.m_Data);
                routeDefinition.Init();
                AddLibraryElement(routeDefinition);
            }
        }
        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
