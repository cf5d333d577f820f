/*
 * Loads stress trigger definitions from text resources. Alongside the keyed library storage, it
 * keeps a second index that groups definitions by trigger type, so callers can fetch every trigger
 * of one type at once. The grouping is rebuilt from scratch on each initialization, in the same
 * pass that registers each element.
 */
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;

namespace Assets.Code.Stress
{
    public class LibraryStressTrigger : Library<string, StressTriggerDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase;

        private Dictionary<StressTriggerType, List<StressTriggerDefinition>> m_LibraryElementByType;

        protected override void InitInternal()
        {
            m_LibraryElementByType = new Dictionary<StressTriggerType, List<StressTriggerDefinition>>();
            int resourcesCount = m_ResourceDatabase.GetNumberOfResources();
            for (int resourceIndex = 0; resourceIndex < resourcesCount; resourceIndex++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(resourceIndex);

                StressTriggerDefinition stressTriggerDefinition = new StressTriggerDefinition(resource.m_Name, resource.m_Data);
                AddLibraryElement(stressTriggerDefinition);
                // Files the definition under its trigger type; these per-type lists are what
                // GetLibraryElementsByType returns.
                DictionaryUtils.Add(m_LibraryElementByType, stressTriggerDefinition.m_Type, stressTriggerDefinition);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        /// <summary>
        /// Casts the shared base-class instance; yields null if that instance is not a
        /// LibraryStressTrigger.
        /// </summary>
        public static LibraryStressTrigger LibraryStressTriggerInstance
        {
            get
            {
                return s_instance as LibraryStressTrigger;
            }
        }

        public IReadOnlyList<StressTriggerDefinition> GetLibraryElementsByType(StressTriggerType type)
        {
            return DictionaryUtils.TryGetValue(m_LibraryElementByType, type);
        }
    }
}
