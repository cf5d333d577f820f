/*
 * Resolves modifier ids from CSV cells into biome modifier definitions from the library and
 * appends them to a list supplied by the caller.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation.Biome
{
    public static class BiomeModifierParse
    {
        public const string CSV_KEY_BOSS_MODIFIERS = "biome_modifiers";
        public const string CSV_KEY_INVALID_BOSS_MODIFIERS = "invalid_biome_modifiers";

        public static bool ParseCellsIntoBiomeModifiers(string[] cells, Type type, string id,
            List<BiomeModifierDefinition> destinationBiomeModifiers)
        {
            var success = false;
            // Starts at index 1, so the first cell is never treated as an id.
            for (var i = 1; i < cells.Length; i++)
            {
                var modifierId = cells[i];
                var biomeModifier = SingletonMonoBehaviour<Library<string, BiomeModifierDefinition>>.Instance
                    .GetLibraryElement(modifierId);
                if (biomeModifier != null)
                {
                    // A repeated id is added once per occurrence.
                    destinationBiomeModifiers.Add(biomeModifier);
                    success = true;
                }
                else if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION) ==
                         false)
                {
                    ValidationCheckUtils.LogValidationFail(
                        $"{type.Name}: {id} has missing biome modifier with id: {modifierId}");
                }
            }

            // True when at least one id resolved, even if others were missing.
            return success;
        }
    }
}
