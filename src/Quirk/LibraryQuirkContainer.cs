/*
 * Loads quirk container definitions from a text resource database. Each resource's name and data
 * build a QuirkContainerDefinition, which is initialized before it is added to the library. Unlike
 * the quirk library, this one collects no tags and has no post-init pass.
 */
using Assets.Code.Library;
using Assets.Code.Resource;

namespace Assets.Code.Quirk
{
    public class LibraryQuirkContainer : Library<string,QuirkContainerDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            int numText = m_ResourceDatabase.GetNumberOfResources();
            for (int textIndex = 0; textIndex < numText; ++textIndex)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(textIndex);
                QuirkContainerDefinition quirkDef = new QuirkContainerDefinition(resourceText.m_Name, resourceText.m_Data);
                quirkDef.Init();
                AddLibraryElement(quirkDef);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
