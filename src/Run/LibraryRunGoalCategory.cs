/*
 * Loads run goal categories and orders them so that each one comes after the categories it
 * requires. Each category may name one prerequisite by id. After all categories are loaded and
 * mapped by id, the library is sorted by the length of each category's prerequisite chain.
 */
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Run
{
    public class LibraryRunGoalCategory : Library<string, RunGoalCategoryDefinition>
    {
        [SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            Dictionary<string, RunGoalCategoryDefinition> runGoalCategoriesById = new Dictionary<string, RunGoalCategoryDefinition>();

            // Counts the steps from a category back along its prerequisite ids. An id missing from
            // the map ends the walk, so a category whose prerequisite is unknown has depth 0.
            // Bounding depth by the map's count stops cycles. With 2 categories, A needing B and B
            // needing A, the walk goes A to B to A and stops at depth 2.
            int getRunGoalCategoryDepth(RunGoalCategoryDefinition runGoalCategory)
            {
                int depth = 0;
                RunGoalCategoryDefinition prerequisite;
                while (depth < runGoalCategoriesById.Count
                    && runGoalCategory.m_PrerequisiteRunGoalCategoryId != null
                    && runGoalCategoriesById.TryGetValue(runGoalCategory.m_PrerequisiteRunGoalCategoryId, out prerequisite))
                {
                    depth++;
                    runGoalCategory = prerequisite;
                }
                return depth;
            }

            // Compares categories by the length of their prerequisite chain, which is a total
            // order, so chains like C needs B needs A end up in A, B, C order.
            int runGoalCategorySortComparison(RunGoalCategoryDefinition runGoalCategoryA, RunGoalCategoryDefinition runGoalCategoryB)
            {
                int returnValue = getRunGoalCategoryDepth(runGoalCategoryA).CompareTo(getRunGoalCategoryDepth(runGoalCategoryB));

                return returnValue;
            }

            int numResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numResources; i++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                RunGoalCategoryDefinition runGoalCategory = new RunGoalCategoryDefinition(resource.m_Name, resource.m_Data);
                runGoalCategory.Init();
                AddLibraryElement(runGoalCategory);
                // The map must be complete before sorting, because depth lookups go through it. If
                // two categories share an id, the later one replaces the earlier one in the map.
                runGoalCategoriesById[runGoalCategory.m_Id] = runGoalCategory;
            }

            // Depth is recomputed from the map on every comparison rather than stored.
            SortLibraryElements(runGoalCategorySortComparison);
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
