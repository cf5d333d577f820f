/*
 * Resolves condition ids from a row of cells against the condition library and appends each found
 * definition to a caller's list at most once. Unknown and duplicate ids are reported through
 * ValidationCheckUtils unless the DEBUG_SKIP_VALIDATION editor pref is set. The '+' separator
 * constant is what ConditionTableOption splits its condition strings on.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Condition
{
    public static class ConditionParse
    {
        public const string CSV_KEY_CONDITIONS = "conditions";
        public const string CSV_KEY_ANY_CONDITIONS = "any_conditions";
        public const string CSV_KEY_ALL_CONDITIONS = "all_conditions";
        public const string CSV_KEY_GENERATION_ANY_CONDITIONS = "generation_any_conditions";
        public const string CSV_KEY_GENERATION_ALL_CONDITIONS = "generation_all_conditions";

        /// <summary>
        /// Starts at index 1, so cells[0] is never read as an id. Duplicates are matched by m_Id
        /// against the list as it grows, including entries added earlier in the same call. With
        /// cells ["x","a","a","b"] where a and b are known, it adds a, reports the second a, adds b
        /// and returns true. Returns false when nothing was added.
        /// </summary>
        public static bool ParseCellsIntoConditions(string[] cells, Type type, string id, List<ConditionDefinition> destinationConditions)
        {
            bool isUpdated = false;
            for (int i = 1; i < cells.Length; i++)
            {
                string cell = cells[i];
                Library<string, ConditionDefinition> libraryCondition = SingletonMonoBehaviour<Library<string, ConditionDefinition>>.Instance;
                ConditionDefinition item = libraryCondition.GetLibraryElement(cell);
                if (item != null)
                {
                    bool isAddingConditionItem = true;
                    foreach (ConditionDefinition allItem in destinationConditions)
                    {
                        if (allItem.m_Id == item.m_Id)
                        {
                            isAddingConditionItem = false;
                            // Both branches stop the scan. The pref only silences the report.
                            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                            {
                                break;
                            }
                            ValidationCheckUtils.LogValidationFail(string.Format("{0}: {1} has duplicate condition with id: {2}", type.Name, id, cell));
                            break;
                        }
                    }

                    if (isAddingConditionItem)
                    {
                        destinationConditions.Add(item);
                        isUpdated = true;
                    }
                }
                else
                {
                    if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                    {
                        continue;
                    }
                    ValidationCheckUtils.LogValidationFail(string.Format("{0}: {1} has missing condition with id: {2}", type.Name, id, cell));
                }
            }

            return isUpdated;
        }

        public const char ALL_CONDITIONS_SEPERATOR = '+';
    }
}
