/*
 * Loads every text resource in the assigned database as a TorchLevelDefinition, resolves each
 * one's linked data through Init, registers it in the base library keyed by resource name, and
 * gathers the tags of all levels. AllTags is only filled by InitInternal, so it must run before
 * that list is read.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Code.Torch
{
    public class LibraryTorchLevelDefinition : Library<string, TorchLevelDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;
        private List<string> m_AllTags;

        public static LibraryTorchLevelDefinition LibraryTorchLevelDefinitionsInstance { get => s_instance as LibraryTorchLevelDefinition; }

        protected override void InitInternal()
        {
            m_AllTags = new List<string>();
            int resourceCount = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < resourceCount; i++)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(i);
                TorchLevelDefinition torchLevelDefinition = new TorchLevelDefinition(resourceText.m_Name, resourceText.m_Data);
                torchLevelDefinition.Init();
                AddLibraryElement(torchLevelDefinition);
                m_AllTags.AddRange(torchLevelDefinition.m_Tags);
            }
            // Duplicates are dropped in first-seen order, so levels tagged [a, b] and [b, c] yield
            // [a, b, c].
            m_AllTags = m_AllTags.Distinct().ToList();
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
        public IReadOnlyList<string> AllTags { get { return m_AllTags; } }
    }
}
