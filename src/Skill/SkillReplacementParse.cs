/*
 * Turns the replacement ids in a CSV row into library SkillReplacementDefinitions, each wrapped in
 * a SourceDefinition, and appends them to the caller's list. Cell 0 is the row key, so reading
 * starts at cell 1. A missing id is skipped and logged as a validation failure unless
 * DEBUG_SKIP_VALIDATION is set. The result is true if any id resolved.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.Utils;
#nullable enable

namespace Assets.Code.Skill
{
	public static class SkillReplacementParse
    {
		public const string CSV_KEY_SKILL_REPLACEMENTS = "skill_replacements";

		public static bool ParseTextIntoSourceSkillReplacements(string[] cells, Type type, string id, List<SourceDefinition<SkillReplacementDefinition>> destinationSourceRunGoals)
		{
			bool parsedKey = false;

			for (int c = 1; c < cells.Length; c++)
			{
				string skillReplacementIdCell = cells[c];
				SkillReplacementDefinition? skillReplacementDefinition = Library<string, SkillReplacementDefinition>.Instance.GetLibraryElement(skillReplacementIdCell);
				if (skillReplacementDefinition != null)
				{
					// Uses the single-argument SourceDefinition constructor, so no source type or
					// id is given here.
					SourceDefinition<SkillReplacementDefinition> skillReplacementSourceDefinition = new SourceDefinition<SkillReplacementDefinition>(skillReplacementDefinition);
					destinationSourceRunGoals.Add(skillReplacementSourceDefinition);
					parsedKey = true;
				}
				else if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION) == false)
				{
					ValidationCheckUtils.LogValidationFail(string.Format("{0}: {1} has missing skill replacement with id: {2}", type.Name, id, skillReplacementIdCell));
				}
			}

			return parsedKey;
		}
	}
}
