/*
 * Builds the quirk library from a text resource database. InitInternal creates a QuirkDefinition
 * from each resource's name and data, initializes it, registers it and gathers its tags. PostInit
 * then runs a second pass over every registered definition.
 */
using System.Linq;
using System.Collections.Generic;
using Assets.Code.Resource;
using Assets.Code.Library;
using Assets.Code.Utils;

namespace Assets.Code.Quirk
{
    public class LibraryQuirk : Library<string,QuirkDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;
        private List<string> m_AllTags;

        public LibraryQuirk()
        {
            m_AllTags = new List<string>();
        }

        public static LibraryQuirk LibraryQuirkInstance
        {
            // The "as" cast yields null when the shared instance is some other library type rather
            // than a LibraryQuirk.
            get { return s_instance as LibraryQuirk; }
        }

        protected override void InitInternal()
        {
            int numText = m_ResourceDatabase.GetNumberOfResources();
            for (int textIndex = 0; textIndex < numText; ++textIndex)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(textIndex);
                QuirkDefinition quirkDef = new QuirkDefinition(resourceText.m_Name, resourceText.m_Data);
                quirkDef.Init();
                AddLibraryElement(quirkDef);
                m_AllTags.AddRange(quirkDef.Tags);
            }
            // Tags shared by several definitions were appended once per definition, so they are
            // deduplicated here and AllTags lists each tag once.
            m_AllTags = m_AllTags.Distinct().ToList();
        }

        public void PostInit()
        {
            foreach (QuirkDefinition quirkDef in GetLibraryElements())
            {
                quirkDef.PostInit();
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        public IReadOnlyList<string> AllTags
        {
            get { return m_AllTags; }
        }
    }
}
