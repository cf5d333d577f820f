/*
 * Builds a RunGoalDefinition from each text resource and keeps a second index of goals grouped by
 * category. Each definition is initialized before it is added. If it has a category, it is also
 * appended to that category's list, and GetLibraryElementsByCategory reads that list.
 */
using Assets.Code.Library;
using Assets.Code.Resource;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Run
{
    public class LibraryRunGoal : Library<string, RunGoalDefinition>
    {
        [SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        /// <summary>
        /// Created fresh in each InitInternal. Goals with no category are in the library but in
        /// none of these lists.
        /// </summary>
        private Dictionary<RunGoalCategoryDefinition, List<RunGoalDefinition>> m_LibraryElementByRunGoalCategory;

        /// <summary>
        /// Yields null when the shared singleton instance is not a LibraryRunGoal.
        /// </summary>
        public static LibraryRunGoal LibraryRunGoalInstance => s_instance as LibraryRunGoal;

        protected override void InitInternal()
        {
            m_LibraryElementByRunGoalCategory = new Dictionary<RunGoalCategoryDefinition, List<RunGoalDefinition>>();

            int numResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numResources; i++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                RunGoalDefinition runGoal = new RunGoalDefinition(resource.m_Name, resource.m_Data);
                runGoal.Init();
                AddLibraryElement(runGoal);

                // Only goals whose category resolved to a non-null definition are indexed by
                // category.
                if(runGoal.RunGoalCategoryDefinition != null)
                {
                    DictionaryUtils.Add(m_LibraryElementByRunGoalCategory, runGoal.RunGoalCategoryDefinition, runGoal);
                }
            }
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }

        /// <summary>
        /// Reads the index built in InitInternal, so it must not be used before init has run.
        /// </summary>
        public IReadOnlyList<RunGoalDefinition> GetLibraryElementsByCategory(RunGoalCategoryDefinition runGoalCategory)
        {
            return DictionaryUtils.TryGetValue(m_LibraryElementByRunGoalCategory, runGoalCategory);
        }
    }
}
