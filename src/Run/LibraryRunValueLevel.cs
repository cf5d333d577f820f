/*
 * Loads RunValueLevelDefinitions and gathers, across all of them, every tag and the set of run
 * value types in use. Both collections are rebuilt on each init and exposed read-only.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Run
{
    public class LibraryRunValueLevel : Library<string, RunValueLevelDefinition>
    {
        [SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        /// <summary>
        /// Tags are appended level by level without removing duplicates, so a tag used by three
        /// levels appears three times.
        /// </summary>
        private List<string> m_AllTags;
        private List<RunValueType> m_AllRunValueTypes; 

        /// <summary>
        /// Yields null when the shared singleton instance is not a LibraryRunValueLevel.
        /// </summary>
        public static LibraryRunValueLevel LibraryRunValueLevelInstance => s_instance as LibraryRunValueLevel;

        protected override void InitInternal()
        {
            m_AllTags = new List<string>();
            m_AllRunValueTypes = new List<RunValueType>();

            int numResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numResources; i++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                RunValueLevelDefinition runValueLevel = new RunValueLevelDefinition(resource.m_Name, resource.m_Data);
                runValueLevel.Init();
                AddLibraryElement(runValueLevel);

                m_AllTags.AddRange(runValueLevel.m_Tags);
                m_AllRunValueTypes.Add(runValueLevel.m_RunValueType);
            }

            // Only the run value types are deduplicated. Two levels of the same type give one
            // entry.
            m_AllRunValueTypes = m_AllRunValueTypes.Distinct().ToList();
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        public IReadOnlyList<string> AllTags => m_AllTags;
        public IReadOnlyList<RunValueType> AllRunValueTypes => m_AllRunValueTypes;
    }
}
