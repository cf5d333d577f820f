/*
 * Turns a CSV row of tick trigger ids into definitions taken from the tick trigger library,
 * appending each one it finds to the destination list.
 */
using Assets.Code.Affinity;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;

namespace Assets.Code.Affinity
{
    public static class AffinityTickTriggerParse
    {
        public const string CSV_KEY_AFFINITY_TICK_TRIGGERS = "affinity_tick_triggers";

        public static bool ParseTextIntoAffinityTickTriggers(string[] cells, Type type, string id, List<AffinityTickTriggerDefinition> destinationAffinityTickTriggers)
        {
            bool found = false;
            // Cell 0 is skipped as the row key, and every later cell is an id; an id listed twice
            // is added twice.
            for (int index = 1; index < cells.Length; index++)
            {
                string affinityTickTriggerIdInCell = cells[index];
                AffinityTickTriggerDefinition affinityTickTriggerDefinition = SingletonMonoBehaviour<Library<string, AffinityTickTriggerDefinition>>.Instance.GetLibraryElement(affinityTickTriggerIdInCell);
                // The library has to hold its definitions before this runs. An id it can't find is
                // skipped, and it is reported unless the DEBUG_SKIP_VALIDATION pref is on.
                if (affinityTickTriggerDefinition != null)
                {
                    destinationAffinityTickTriggers.Add(affinityTickTriggerDefinition);
                    found = true;
                }
                else if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    ValidationCheckUtils.LogValidationFail($"{type.Name}: {id} has missing affinity tick trigger with id: {affinityTickTriggerIdInCell}");
                }
            }
            // The result is true when at least one id resolved, so a row whose ids are all missing
            // reports false.
            return found;
        }
    }
}
