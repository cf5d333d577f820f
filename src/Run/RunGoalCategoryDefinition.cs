/*
 * Holds a run-goal category read from CSV text, whose optional prerequisite category id
 * RollRunGoal uses to decide when the category opens.
 */
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Run
{
    public class RunGoalCategoryDefinition : SerializedLibraryElement<RunGoalDefinition>
    {
        // CSV STUFF

        public readonly string m_PrerequisiteRunGoalCategoryId;

        public RunGoalCategoryDefinition(string id, string csvText) : base(id)
        {
            // Handles no keys and returns false for every line.
            bool CsvParseLineLocal(string key, string[] cells)
            {
                bool ret = false;

                return ret;
            }

            CsvUtils.ParseText(csvText, m_Id, this, true, CsvParseLineLocal);
        }

        public void Init() { }

        public override bool Validate()
        {
            bool ret = true;

            return ret;
        }
    }
}
