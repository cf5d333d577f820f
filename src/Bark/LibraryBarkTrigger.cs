/*
 * Builds the bark trigger library from a text resource database. Each resource becomes a
 * BarkTriggerDefinition, using the resource name as its id and the resource data as the CSV text.
 * Each definition is registered with the base library and also grouped by trigger type. The type
 * lookups read from that grouping, so they only work after InitInternal has run.
 */
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Bark
{
    public class LibraryBarkTrigger : Library<string, BarkTriggerDefinition>
    {
        public ResourceDatabaseText m_ResourceDatabase = null;

        private Dictionary<BarkTriggerType, List<BarkTriggerDefinition>> m_LibraryElementByType;

        protected override void InitInternal()
        {
            // The grouping is rebuilt from scratch on each InitInternal call, so it mirrors
            // exactly the resources loaded in that call.
            m_LibraryElementByType = new Dictionary<BarkTriggerType, List<BarkTriggerDefinition>>();

            int numberOfResources = m_ResourceDatabase.GetNumberOfResources();

            for (int i = 0; i < numberOfResources; i++)
            {
                ResourceText resourceText = m_ResourceDatabase.GetResourceAtIndex(i);
                BarkTriggerDefinition element = new BarkTriggerDefinition(resourceText.m_Name, resourceText.m_Data);
                AddLibraryElement(element);

                // Each definition is filed under its m_Type, in resource order.
                DictionaryUtils.Add(m_LibraryElementByType, element.m_Type, element);
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        /// <summary>
        /// The property is null when the shared instance is not a LibraryBarkTrigger.
        /// </summary>
        public static LibraryBarkTrigger LibraryBarkTriggerInstance => s_instance as LibraryBarkTrigger;

        public IReadOnlyList<BarkTriggerDefinition> GetLibraryElementsByType(BarkTriggerType type)
        {
            return DictionaryUtils.TryGetValue(m_LibraryElementByType, type);
        }

        public BarkTriggerDefinition GetFirstLibraryElementByType(BarkTriggerType type)
        {
            IReadOnlyList<BarkTriggerDefinition> barkTypes = GetLibraryElementsByType(type);
            // Both a missing type and an empty list are logged as errors and give null.
            if (ListUtils.IsNullOrEmpty(barkTypes))
            {
                Debug.LogError($"Missing {nameof(BarkTriggerDefinition)}s for {type} {nameof(BarkTriggerType)}.");
                return null;
            }

            // The first definition is the first one loaded for that type, in resource-database
            // order.
            return barkTypes[0];
        }
    }
}
