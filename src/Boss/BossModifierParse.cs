/*
 * Resolves a row of boss modifier ids against the boss modifier library. Each definition it finds
 * is appended to the caller's list, and each missing id is reported as a validation failure unless
 * validation skipping is enabled in the editor prefs.
 */
using System.Collections.Generic;
using System;
using Assets.Code.Combat.ArenaModifier;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Assets.Code.UI;
using Assets.Code.Library;
using Assets.Code.Combat;

namespace Assets.Code.Boss
{
    public static class BossModifierParse
    {
        public const string CSV_KEY_BOSS_MODIFIERS = "boss_modifiers";

        /// <summary>
        /// Returns true if at least one id resolved. A duplicate id is appended once for each time
        /// it appears, and unresolved ids are never added.
        /// </summary>
        public static bool ParseCellsIntoBossModifiers(string[] cells, Type type, string id, List<BossModifierDefinition> destinationBossModifiers)
        {
            bool unlockModifiersFound = false;

            // The loop starts at 1, so cells[0] is never looked up as an id.
            for (int i = 1; i < cells.Length; i++)
            {
                var unlockModifierId = cells[i];
                var unlockModifier = Library<string, BossModifierDefinition>.Instance.GetLibraryElement(unlockModifierId);
                if (unlockModifier != null)
                {
                    destinationBossModifiers.Add(unlockModifier);
                    unlockModifiersFound = true;
                }
                else if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
                {
                    ValidationCheckUtils.LogValidationFail(string.Format("{0}: {1} has missing boss modifier with id: {2}", type.Name, id, unlockModifierId));
                }
            }

            return unlockModifiersFound;
        }
    } 
}
