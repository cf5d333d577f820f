using Assets.Code.Actor;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Resist;
using static Assets.Code.Skill.SkillCalculation.ActorResult;
using Assets.Code.Source;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Data.Utils
{
    /// <summary>
    /// Fills data-binding contexts with an actor's portrait and stat values, with colors that
    /// compare each value against its class base value.
    /// </summary>
    public static class ActorDataContextUtil
    {
		/// <summary>
		/// Also the scale from fractional stat values to the displayed integer in SetStatValue, so
		/// 0.35 shows as 35.
		/// </summary>
		private const float DEATH_ARMOR_TOKEN_STAT_VALUE = 100f;

		public static void PopulateArtDataContextFromResourceActor(this DataContextBhv dataContextBhv, ResourceActor actorResource)
        {
            dataContextBhv.SetSpriteValue("actor_portrait", actorResource.m_StoryPortrait);
        }

		/// <summary>
		/// Sets all known stats as well as all distinct substat settings.
		/// Set values: "StatName" = Int numeric value of that stat, "StatName_color" = hex color code based on the basevalue of the stat
		/// </summary>
		public static void PopulateStatsDataContextFromActor(this DataContextBhv dataContextBhv, IReadOnlyActorInstance actor, SkillPreview skillPreview = null)
		{
			// Every stat type is written, so the bound context always has a key per stat even when
			// the actor has no substats for it.
			IReadOnlyList<ActorStatType> actorStatTypeList = CustomEnum<ActorStatType>.GetInstances();
			actor.GetUniqueSourceTypes();
			foreach (ActorStatType actorStatType in actorStatTypeList)
			{
				// Copied into a new list because library resist ids are appended below, and the
				// actor's own key list must not grow.
				List<string> substatIds = new List<string>();
				substatIds.AddRange(actor.GetSubstatKeys(actorStatType));

				bool isResistance = actorStatType == ActorStatType.RESISTANCE;

				// If it has no substats, we will want to ignore it, use hardcoded values.
				if (substatIds.Count == 0)
				{
					float statValue = actor.GetClampedStatValue(actorStatType);
					// Without substats the key is the bare stat name and the base for coloring is
					// the class-sourced value.
					SetStatValue(dataContextBhv, actorStatType.GetName(), statValue, actor.GetUnclampedStatValue(actorStatType, SourceType.CLASS));
				}
				// Otherwise, iterate through all substats 
				else
				{
					// Every resist in the library is added so each resist key is always set, even
					// ones the actor has no substat for.
					for (int i = 0; i < SingletonMonoBehaviour<Library.Library<string, ResistDefinition>>.Instance.GetNumberOfLibraryElements(); i++)
					{
						ResistDefinition resistDefinition = SingletonMonoBehaviour<Library.Library<string, ResistDefinition>>.Instance.GetLibraryElementAtIndex(i);

						if (resistDefinition != null && !substatIds.Contains(resistDefinition.m_Id))
						{
							substatIds.Add(resistDefinition.m_Id);
						}
					}

					foreach (string id in substatIds)
					{
						// Stat types that are not clamp-valid show their raw value.
						float statValue = actorStatType.m_IsClampValid ? actor.GetClampedStatValue(actorStatType, id) : actor.GetUnclampedStatValue(actorStatType, id);
						float baseStatValue = actor.GetUnclampedStatValue(actorStatType, id, SourceType.CLASS);

						bool isImmune = false;

						bool isAlwaysRes = ListUtils.Contains(actor.ActorDataClass.m_ResistAlwaysIds, id);

						if (skillPreview != null)
						{
							if (isResistance)
							{
								// With a preview, the shown resistance is the target's value minus
								// what the performer ignores, e.g. 0.4 - 0.1 = 0.3.
								statValue = DictionaryUtils.TryGetValue(skillPreview.TargetResistanceStatValues, id);

								float ignoreValue = DictionaryUtils.TryGetValue(skillPreview.PerformerResistanceIgnoreStatValues, id);
								statValue -= ignoreValue;
							}
						}

						if (isResistance)
						{
							// If it is a resist apply post-clamping rules defined in its definition
							ResistDefinition resistDefinition = SingletonMonoBehaviour<Library.Library<string, ResistDefinition>>.Instance.GetLibraryElement(id);

							if (resistDefinition.IsDeath)
							{
								// Death resist shows as immune when the actor cannot reach deaths
								// door; immune values skip clamping and show "--".
								isImmune = !actor.GetCanHaveDeathsDoor();

								if (actor.GetHasDeathsDoorArmor())
								{
									// Deaths door armor overrides any preview value; it is clamped
									// afterwards unless immune.
									statValue = DEATH_ARMOR_TOKEN_STAT_VALUE;
								}
							}

							if (!isImmune)
							{
								statValue = ResistCalculation.Clamp(statValue, resistDefinition, actor);
								// The base is clamped the same way so the color compares like with
								// like.
								baseStatValue = ResistCalculation.Clamp(baseStatValue, resistDefinition, actor);
							}
						}

						// Substat keys take the form "StatName/id", with "_color" appended for the
						// color key.
						string stringKey = actorStatType.GetName() + "/" + id;

						// Always-resist ids take priority over immunity and show a label instead
						// of a number.
						if(isAlwaysRes)
                        {
							Color immuneColor = ColorUtils.HexToColor(Localization.Instance.GetString("stat_reg", true));
							dataContextBhv.SetColorValue(stringKey + "_color", immuneColor);
							dataContextBhv.SetStringValue(stringKey, Localization.Instance.GetString("combat_immune_resist_label", true));
						}
						else if (isImmune)
						{
							Color immuneColor = ColorUtils.HexToColor(Localization.Instance.GetString("stat_reg", true));
							dataContextBhv.SetColorValue(stringKey + "_color", immuneColor);
							dataContextBhv.SetStringValue(stringKey, "--");
						}
						else
						{
							SetStatValue(dataContextBhv, stringKey, statValue, baseStatValue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the text color to a buff, debuff, or neutral color based on the provided values.
		/// baseValue and type is used to determine if the new statValue is a buff or debuff in relation to the actor that is actively being
		/// previewed.
		/// We can get baseValue and type from any actor, not just the one being previewed.
		/// </summary>
		public static void SetStatValue(DataContextBhv dataContextBhv, string statName, float statValue, float baseValue)
        {
			Color greenColor = ColorUtils.HexToColor(Localization.Instance.GetString("stat_buff", true));
			Color whiteColor = ColorUtils.HexToColor(Localization.Instance.GetString("stat_reg", true));
			Color redColor = ColorUtils.HexToColor(Localization.Instance.GetString("stat_debuff", true));

			// Displayed as an integer percent, e.g. 0.256 becomes 26.
			dataContextBhv.SetIntValue(statName, MathUtils.RoundToInt(statValue * DEATH_ARMOR_TOKEN_STAT_VALUE));

			// Exact float comparison; any difference at all picks the buff or debuff color.
			if (baseValue == statValue)
			{
				dataContextBhv.SetColorValue(statName + "_color", whiteColor);
			}
			else if (baseValue > statValue)
			{
				dataContextBhv.SetColorValue(statName + "_color", redColor);
			}
			else if (baseValue < statValue)
			{
				dataContextBhv.SetColorValue(statName + "_color", greenColor);
			}
		}
    }
}
