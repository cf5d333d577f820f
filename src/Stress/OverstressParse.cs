/*
 * Resolves the overstress ids listed in a CSV row into definitions from the overstress library and
 * appends the ones it finds to a list the caller supplies.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Stress
{
    internal class OverstressParse
    {
        public const string CSV_KEY_OVERSTRESS      = "overstresses";
        
        public static bool ParseTextIntoOverstresses(string[] cells, Type type, string id, List<OverstressDefinition> destinationOverstresses)
        {
            bool processed = false;
            // Cell 0 is skipped; each later cell is read as one overstress id.
            for (int cellIndex = 1; cellIndex < cells.Length; cellIndex++)
            {
                string idText = cells[cellIndex];
                OverstressDefinition overstressDefinition = LibraryOverstress.Instance.GetLibraryElement(idText);
                if (overstressDefinition != null)
                {
                    destinationOverstresses.Add(overstressDefinition);
                    // The row counts as processed if at least one id resolved, even when others
                    // did not.
                    processed = true;
                }
                else if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    // Unresolved ids are only logged, never added, and the skip-validation pref
                    // silences the log.
                    ValidationCheckUtils.LogValidationFail($"{type.Name}: {id} has missing overstress with id: {idText}");
                }
            }
            return processed;
        }
    }
}
