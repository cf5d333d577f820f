using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.UI;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;

namespace Assets.Code.Actor
{
	/// <summary>
	/// Retrieves defined ActorEffectTriggers and adds them to the destination List.
	/// </summary>
	public class ActorEffectTriggerParse
	{
		public const string CSV_KEY_ACTOR_EFFECT_TRIGGERS = "actor_effect_triggers";

		/// <summary>
		/// Parses the cells into an Array of ActorEffectTrigger objects.
		/// </summary>
		/// <returns>Balance Handled</returns>
		public static bool ParseCellsIntoActorEffectTriggers(string[] cells, Type type, string id, List<ActorEffectTriggerDefinition> destinationActorEffectTriggers)
		{
			bool balanceHandled = false;

			for (int i = 1; i < cells.Length; i++)
			{
				string cell = cells[i];
				ActorEffectTriggerDefinition actorEffectTriggerEntry = SingletonMonoBehaviour<Library<string, ActorEffectTriggerDefinition>>.Instance.GetLibraryElement(cell);

				if (actorEffectTriggerEntry != null)
				{
					// Add to Array
					destinationActorEffectTriggers.Add(actorEffectTriggerEntry);
					balanceHandled = true;
				}
				else if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DEBUG_SKIP_VALIDATION))
				{
					ValidationCheckUtils.LogValidationFail($"{type}: {id} has missing Actor Effect Trigger with id: {cell}");
				}
			}

			return balanceHandled;
		}
	}
}
