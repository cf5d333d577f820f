/*
 * Builds one TorchTriggerDefinition per text resource, registers it in the base library, and also
 * indexes every definition by its m_Type. GetLibraryElementsByType then answers type lookups from
 * that index rather than scanning the library. The index only exists after InitInternal has run.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using System.Collections.Generic;

namespace Assets.Code.Torch
{
    class LibraryTorchTrigger : Library<string, TorchTriggerDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;
        /// <summary>
        /// Trigger type mapped to every definition of that type, in resource order.
        /// </summary>
        private Dictionary<TorchTriggerType, List<TorchTriggerDefinition>> m_LibraryElementByType;

        protected override void InitInternal()
        {
            m_LibraryElementByType = new Dictionary<TorchTriggerType, List<TorchTriggerDefinition>>();
            int resourceCount = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < resourceCount; i++)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(i);
                TorchTriggerDefinition torchTriggerDefinition = new TorchTriggerDefinition(resourceText.m_Name, resourceText.m_Data);
                // Definitions are added without an Init call, unlike the torch level libraries.
                AddLibraryElement(torchTriggerDefinition);
                // Files the definition under its type, so several triggers can share one type.
                m_LibraryElementByType.Add(torchTriggerDefinition.m_Type, torchTriggerDefinition);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        public static LibraryTorchTrigger LibraryTorchTriggerInstance { get => s_instance as LibraryTorchTrigger; }

        public IReadOnlyList<TorchTriggerDefinition> GetLibraryElementsByType(TorchTriggerType type)
        {
            return m_LibraryElementByType.TryGetValue(type);
        }
    }
}
