/*
 * Builds the item subtype library by turning each text resource into an ItemSubType, keyed by the
 * resource name and parsed from its data. Unlike the item library, it collects no extra lookup
 * lists and has no teardown override.
 */
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Item
{
    public class LibraryItemSubType : Library<string, ItemSubType>
    {
        public ResourceDatabaseText m_resourceDatabase;

        protected override void InitInternal()
        {
            // This actually creates the data.
            int count = this.m_resourceDatabase.GetNumberOfResources();
            for (int i = 0; i < count; ++i)
            {
                ResourceText resource = this.m_resourceDatabase.GetResourceAtIndex(i);
                ItemSubType subType = new ItemSubType(resource.m_Name, resource.m_Data);
                this.AddLibraryElement(subType);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return this.m_resourceDatabase;
        }
    }
}
