/*
 * Turns a CSV row of run-goal ids into source wrappers for the goals found in the run-goal
 * library.
 */
using Assets.Code.Library;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;

namespace Assets.Code.Run
{
    public class RunGoalParse
    {
        public const string CSV_KEY_RUN_GOALS = "run_goals";

        public static bool ParseTextIntoSourceRunGoals(string[] cells, Type type, string id, List<SourceDefinition<RunGoalDefinition>> destinationSourceRunGoals)
        {
            bool ret = false;

            // read the cell contents into a csv set array denoted by the cell headers
            for (int i = 1; i < cells.Length; i++)
            {
                // Index 0 is not read as an id; ids begin at index 1.
                string runGoalId = cells[i];

                RunGoalDefinition runGoal = SingletonMonoBehaviour<Library<string, RunGoalDefinition>>.Instance.GetLibraryElement(runGoalId);
                // An unknown id is dropped. It is logged as a validation failure unless the
                // DEBUG_SKIP_VALIDATION pref is set.
                if (runGoal != null)
                {
                    SourceDefinition<RunGoalDefinition> sourceRunGoal = new SourceDefinition<RunGoalDefinition>(runGoal);
                    destinationSourceRunGoals.Add(sourceRunGoal);

                    ret = true;
                }
                else if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("{0}: {1} has missing run goal with id: {2}", type.Name, id, runGoalId));
                }
            }

            // True when at least one id resolved. For example, one known id plus one unknown id
            // adds one entry and returns true, while a row with only cell 0 returns false.
            return ret;
        }
    }
}
