/*
 * Builds one TorchLevelGroupDefinition per text resource in the serialized database and registers
 * it in the base library under the resource name. Each group parses its torch_levels cells while
 * being constructed.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Torch
{
    class LibraryTorchLevelGroup : Library<string, TorchLevelGroupDefinition>
    {
        [SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            int resourceCount = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < resourceCount; i++)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(i);
                TorchLevelGroupDefinition torchLevelGroupDefinition = new TorchLevelGroupDefinition(resourceText.m_Name, resourceText.m_Data);
                // Init is kept for symmetry with the other libraries; for groups it has an empty
                // body.
                torchLevelGroupDefinition.Init();
                AddLibraryElement(torchLevelGroupDefinition);
            }
        }
        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
