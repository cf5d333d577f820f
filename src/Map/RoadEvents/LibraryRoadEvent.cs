/*
 * Fills a string-keyed library of road event definitions from a text resource database. At
 * initialization each text resource becomes one RoadEventDefinition, and GetResourceDatabase
 * returns that same database as the source.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Map.RoadEvents
{
    public class LibraryRoadEvent : Library<string, RoadEventDefinition>
    {
        public ResourceDatabaseText m_resourceDatabase;

        protected override void InitInternal()
        {
            int numResources = m_resourceDatabase.GetNumberOfResources();

            for (int i = 0; i < numResources; ++i)
            {
                ResourceText resourceText = m_resourceDatabase.GetResourceAtIndex(i);

                // The resource name becomes the definition's id, and its data is the CSV text the
                // definition parses.
                RoadEventDefinition roadEvent = new RoadEventDefinition(resourceText.m_Name, resourceText.m_Data);

                AddLibraryElement(roadEvent);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_resourceDatabase;
        }
    }
}
