/*
 * Resolves the skill modifier ids in a CSV row into library SkillModifierDefinitions and appends
 * them to the caller's list. Cell 0 holds the row key, so reading starts at cell 1. An id that is
 * not in the library is skipped, and a validation failure is logged unless the
 * DEBUG_SKIP_VALIDATION editor pref is set. The result is true when at least one id resolved.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
#nullable enable

namespace Assets.Code.Skill
{
	public static class SkillModifierParse
	{
		public const string CSV_KEY_SKILL_MODIFIERS = "skill_modifiers";

		public static bool ParseCellsIntoSkillModifiers(string[] cells, Type type, string id, List<SkillModifierDefinition> destinationSkillModifiers)
		{
			bool parsedKey = false;

			// With cells ["skill_modifiers", "a", "b"], where only "a" exists, "a" is added, "b"
			// is reported, and the method returns true.
			for (int c = 1; c < cells.Length; c++)
			{
				string skillModifierIdCell = cells[c];
				SkillModifierDefinition? skillModifierDefinition = Library<string, SkillModifierDefinition>.Instance.GetLibraryElement(skillModifierIdCell);
				if (skillModifierDefinition != null)
				{
					destinationSkillModifiers.Add(skillModifierDefinition);
					parsedKey = true;
				}
				else if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION) == false)
				{
					ValidationCheckUtils.LogValidationFail(string.Format("{0}: {1} has missing skill modifier with id: {2}", type.Name, id, skillModifierIdCell));
				}
			}

			return parsedKey;
		}
	}
}
