/*
 * Loads RunValueTransactionDefinitions and collects the store cost multiplier ids they reference,
 * with duplicates removed.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Run
{
    public class LibraryRunValueTransaction : Library<string, RunValueTransactionDefinition>
    {
        [SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        /// <summary>
        /// Rebuilt on each init. A definition with a null id contributes a single null entry after
        /// deduplication.
        /// </summary>
        private List<string> m_AllStoreCostMultiplierIds;

        /// <summary>
        /// Yields null when the shared singleton instance is not a LibraryRunValueTransaction.
        /// </summary>
        public static LibraryRunValueTransaction LibraryRunValueTransactionInstance => s_instance as LibraryRunValueTransaction;

        protected override void InitInternal()
        {
            m_AllStoreCostMultiplierIds = new List<string>();

            int numResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numResources; i++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                RunValueTransactionDefinition runValueTransactionDefinition = 
                    new RunValueTransactionDefinition(resource.m_Name, resource.m_Data);
                runValueTransactionDefinition.Init();
                AddLibraryElement(runValueTransactionDefinition);

                // Added once per transaction, so ids shared by several transactions repeat until
                // the Distinct step below.
                m_AllStoreCostMultiplierIds.Add(runValueTransactionDefinition.m_StoreCostMultiplierId);
            }

            // Deduplication runs after the loop. Three transactions that use the same multiplier
            // id leave one entry.
            m_AllStoreCostMultiplierIds = m_AllStoreCostMultiplierIds.Distinct().ToList();
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        public IReadOnlyList<string> AllStoreCostMultiplierIds => m_AllStoreCostMultiplierIds;
    }
}
