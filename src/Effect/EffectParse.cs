/*
 * Holds the CSV keys that name effect lists, and resolves the cells of one such row into effect
 * definitions from the effect library. Unknown ids are skipped, and a validation failure is logged
 * unless the editor preference to skip validation is set.
 */
using System;
using System.Collections.Generic;

using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Effect
{
	//-------------------------------------------------------------------------------------------------
	public static class EffectParse
	{
		public const string CSV_KEY_EFFECTS = "effects";

		public const string CSV_KEY_HERO_EFFECTS = "hero_effects";

		public const string CSV_KEY_ENEMY_EFFECTS = "enemy_effects";

		public const string CSV_KEY_ACTOR_EFFECTS = "actor_effects";

		public const string CSV_KEY_ENTER_ACTOR_EFFECTS = "enter_actor_effects";

		public const string CSV_KEY_ENTER_ACTOR_APPLY_LIMIT_EFFECTS = "enter_actor_apply_limit_effects";

		public const string CSV_KEY_EXIT_ACTOR_EFFECTS = "exit_actor_effects";

		public const string CSV_KEY_EXIT_ACTOR_APPLY_LIMIT_EFFECTS = "exit_actor_apply_limit_effects";

		public const string CSV_KEY_ACTORLESS_EFFECTS = "actorless_effects";

		public const string CSV_KEY_ACTORLESS_ROUND_START_EFFECTS = "actorless_round_start_effects";

		//---------------------------------------------------------------------------------------------
		public static bool ParseCellsIntoEffects(string[] cells, Type type, string id, List<EffectDefinition> destinationEffects)
		{
			bool eventsParsed = false;

			// The loop starts at 1 because cell 0 holds the row key.
			for (int effectIndex = 1; effectIndex < cells.Length; effectIndex++)
			{
				string currentEffect = cells[effectIndex];
				// Lookups go to the effect library, so effects must be registered before any
				// definition that lists them is parsed.
				EffectDefinition effectDefinition = SingletonMonoBehaviour<Library<string, EffectDefinition>>.Instance.GetLibraryElement(currentEffect);

				if (effectDefinition != null)
				{
					destinationEffects.Add(effectDefinition);
					// True once any cell resolves. A row whose ids all fail returns false.
					eventsParsed = true;
				}
				else
				{
					// Skipping validation only silences the log. The missing effect is still left
					// out of the list.
					if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
					{
						ValidationCheckUtils.LogValidationFail(string.Format("{0}: {1} has missing effect with id: {2}", type.Name, id, currentEffect));
					}
				}
			}

			return eventsParsed;
		}
	}
}
