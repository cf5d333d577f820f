using Assets.Code.Library;
using Assets.Code.Resource;
using UnityEngine;

namespace Assets.Code.Run
{
    /// <summary>
    /// Library of run goal categories, sorted so that a category comes after the one it requires.
    /// </summary>
    public class LibraryRunGoalCategory : Library<string, RunGoalCategoryDefinition>
    {
        [SerializeField]
        private ResourceDatabaseText m_ResourceDatabase;

        protected override void InitInternal()
        {
            // Only compares direct prerequisite links and returns 0 for unrelated pairs. This is
            // not a total order, so chains like C needs B needs A are not guaranteed to end up in
            // A, B, C order.
            int runGoalCategorySortComparison(RunGoalCategoryDefinition runGoalCategoryA, RunGoalCategoryDefinition runGoalCategoryB)
            {
                int returnValue = 0;
                if(runGoalCategoryA.m_PrerequisiteRunGoalCategoryId == runGoalCategoryB.m_Id)
                {
                    returnValue = 1;
                }
                if(runGoalCategoryB.m_PrerequisiteRunGoalCategoryId == runGoalCategoryA.m_Id)
                {
                    returnValue = -1;
                }

                return returnValue;
            }

            int numResources = m_ResourceDatabase.GetNumberOfResources();
            for (int i = 0; i < numResources; i++)
            {
                ResourceText resource = m_ResourceDatabase.GetResourceAtIndex(i);
                RunGoalCategoryDefinition runGoalCategory = new RunGoalCategoryDefinition(resource.m_Name, resource.m_Data);
                runGoalCategory.Init();
                AddLibraryElement(runGoalCategory);
            }

            // Sorting runs after every element is added, since the comparison needs both
            // categories of a pair to be present.
            SortLibraryElements(runGoalCategorySortComparison);
        }

        public override IResourceDatabase GetResourceDatabase()
        {
            return m_ResourceDatabase;
        }
    }
}
