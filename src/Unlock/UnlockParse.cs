/*
 * Turns a CSV row of unlock ids into resolved definitions, for types that list unlocks by id.
 */
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Utils;
using UnityEngine;
using System;
using Assets.Code.UI;

namespace Assets.Code.Unlock
{
    public class UnlockParse
    {
        public const string CSV_KEY_UNLOCKS = "unlocks";
        public const string CSV_KEY_ON_COMPLETION_UNLOCKS = "on_completion_unlocks";

        public static bool ParseCellsIntoUnlocks(string[] cells, Type type, string id, List<UnlockDefinition> destinationUnlocks)
        {
            bool result = false;
            // Cell 0 holds the row key, so ids start at index 1. Ids are looked up in the unlock
            // library, which must already be loaded; an id that doesn't resolve is skipped, and
            // logged unless the skip-validation preference is set.
            for(int index = 1; index < cells.Length; index++)
            {
                string unlockId = cells[index];
                UnlockDefinition unlockDefinition = LibraryUnlock.Instance.GetLibraryElement(unlockId);
                if(unlockDefinition != null)
                {
                    destinationUnlocks.Add(unlockDefinition);
                    result = true;
                }
                else if(!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    ValidationCheckUtils.LogValidationFail($"{type.Name}: {id} has missing unlock with id: {unlockId}");
                }
            }

            // True when at least one id resolved.
            return result;
        }

    }
}
