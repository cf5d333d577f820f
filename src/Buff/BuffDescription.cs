using System;
using System.Collections.Generic;
using System.Text;
using Assets.Code.Actor;
using Assets.Code.Condition;
using Assets.Code.Duration;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Stat;
using Assets.Code.Token;
using Assets.Code.Dot;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Buff
{
	/** Handles getting all description data per BuffDefinition, without visual
	 * 	elements such as name, description box borders, icons, etc. */
	public static class BuffDescription
	{
		public static string GetFormattedStatLocKey<T>(T statType, string subStat)
			where T : StatType<T>
		{
			return string.Format(
				"actor_stat_type_formatted_{0}{1}",
				statType.GetName(),
				string.IsNullOrEmpty(subStat) ? string.Empty : $"_{subStat}"
			);
		}

		public static string GetStatLocKey<T>(T statType, string subStat)
			where T : StatType<T>
		{
			return string.Format(
				"actor_stat_type_{0}{1}",
				statType.GetName(),
				string.IsNullOrEmpty(subStat) ? string.Empty : $"_{subStat}"
			);
		}
		
		private static bool TryGetBuffAddStatText<T, U>(T statType, U dataStats, string subStat, out string text)
			where T : StatType<T>
			where U : StatDataContainer<T>
		{
			if(dataStats == null)
			{
				text = null;
				return false;
			}
			
			float statValue = dataStats.StatContainer.GetStatAddValue(statType, subStat);
			if(statValue == 0f)
			{
				text = null;
				return false;
			}

			// Percent stats are scaled by 100 here but not rounded, so for example 0.333 shows as
			// +33.3%.
			float statDisplayValue = ConvertValueWithNumberType(statType.m_NumberType, statValue);
			string statLocKey = GetFormattedStatLocKey(statType, subStat);
			string statString = Localization.Instance.GetString(statLocKey);

			string statDisplayValueSign = statDisplayValue >= 0 ? "+" : "";
			string statDisplayValueSymbol = (statType.m_NumberType == StatType<T>.NumberType.PERCENT) ? "%" : "";
			if (!string.IsNullOrEmpty(statDisplayValueSymbol) && LocalizationUtil.IsNumberAndPercentageSpaced(Localization.Instance.GetLanguage())) {
				statDisplayValueSymbol = " %";
			}
			string valueColorStart = null;
			string valueColorEnd = "</color>";
			// These sub-stat names mark penalties, so positive values get the negative colour.
			bool isNegative = subStat == "neg_inn_normal" || subStat == "neg_inn_rare" || subStat == "negative";
			if((!statType.m_IsPositiveStat || statLocKey.Contains("overstress_chance_modifier_meltdown")) || isNegative)
			{
				if(statDisplayValue >= 0)
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{negative_quirk}>");
				}
				else
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>");
				}
			}
			else
			{
				if(statDisplayValue >= 0)
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>");
				}
				else
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{negative_quirk}>");
				}
			}

			string valueString = string.Format("{0}{1}{2}{3}{4}", valueColorStart,
				statDisplayValueSign, statDisplayValue, statDisplayValueSymbol, valueColorEnd);

			text = string.Format(statString, valueString);
			return true;
		}

		private static bool TryGetBuffMultiplyStatText<T, U>(T statType, U dataStats, string subStat, out string text)
			where T : StatType<T>
			where U : StatDataContainer<T>
		{
			if(dataStats == null)
			{
				text = null;
				return false;
			}
			
			float statValue = dataStats.StatContainer.GetStatMultiplyValue(statType, subStat);
			if(statValue == 0f)
			{
				text = null;
				return false;
			}

			// Multipliers are always shown as percents, and the sign comes from the raw value.
			float statDisplayValue = ConvertValueWithNumberType(StatType<T>.NumberType.PERCENT, statValue);
			string statLocKey = GetFormattedStatLocKey(statType, subStat);
			string statString = Localization.Instance.GetString(statLocKey);

			string statDisplayValueSign = statValue >= 0 ? "+" : "";
			string statDisplayValueSymbol = "%";
			if (LocalizationUtil.IsNumberAndPercentageSpaced(Localization.Instance.GetLanguage())) {
				statDisplayValueSymbol = " %";
			}
			string valueColorStart = null;
			string valueColorEnd = "</color>";
			bool isNegative = subStat == "neg_inn_normal" || subStat == "neg_inn_rare" || subStat == "negative";
			if((!statType.m_IsPositiveStat || statLocKey.Contains("overstress_chance_modifier_meltdown")) || isNegative)
			{
				if(statDisplayValue >= 0)
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{negative_quirk}>");
				}
				else
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>");
				}
			}
			else
			{
				if(statDisplayValue >= 0)
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>");
				}
				else
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{negative_quirk}>");
				}
			}
			
			string valueString = string.Format("{0}{1}{2}{3}{4}", valueColorStart,
				statDisplayValueSign, statDisplayValue, statDisplayValueSymbol, valueColorEnd);

			text = string.Format(statString, valueString);
			return true;
		}
		
		private static float ConvertValueWithNumberType<T>(StatType<T>.NumberType numberType, float value)
			where T : StatType<T>
		{
			switch(numberType)
			{
				case StatType<T>.NumberType.VALUE:
				case StatType<T>.NumberType.VALUE_ROUNDED:
				{
					return value;
				}
				case StatType<T>.NumberType.PERCENT:
				{
					return value * 100;
				}
				default:
				{
					Debug.LogError(string.Format("Unrecognized {0} \"{1}\".", nameof(StatType<T>.NumberType), numberType));
					// Unknown number types log an error and show as zero.
					return 0;
				}
			}
		}
		
		private static bool TryGetBuffSubStatText<T, U>(T statType, U dataStats, out string text)
			where T : StatType<T>
			where U : StatDataContainer<T>
		{
			if(dataStats == null)
			{
				text = null;
				return false;
			}
			
			string[] subStatTypes = dataStats.StatContainer.GetStatSubStatKeys(statType);
			// With no sub-stats there is no text. Otherwise the result is true even when every
			// sub-stat is zero, which leaves an empty string.
			if(subStatTypes.Length == 0)
			{
				text = null;
				return false;
			}

			StringBuilder stringBuilder = new StringBuilder();
			
			// Substat is usually only used for damage types.
			foreach(string subStatType in subStatTypes)
			{
				// Handle the additive logic.
				if(stringBuilder.Length > 0)
				{
					// The newline comes before the add and multiply texts, which sit on one line
					// with no separator between them.
					stringBuilder.AppendLine();
				}

				if(TryGetBuffAddStatText<T, U>(statType, dataStats, subStatType, out string additiveText))
				{
					stringBuilder.Append(additiveText);
				}

				if(TryGetBuffMultiplyStatText<T, U>(statType, dataStats, subStatType, out string multiplierText))
				{
					stringBuilder.Append(multiplierText);
				}
			}

			text = stringBuilder.ToString();
			return true;
		}

		public static bool TryGetBuffEffectText(ActorDataEffects actorDataSkillEffects, bool addLineOnActorDataEffect, out string text)
		{
			if(actorDataSkillEffects == null)
			{
				text = null;
				return false;
			}

			StringBuilder stringBuilder = new StringBuilder();

			// The builder is always empty here, so the line-break check never triggers.
			string actorDataSkillEffectsString = ActorDataEffectDescription.GetDescription(actorDataSkillEffects, null, addLineOnActorDataEffect);
			if(!string.IsNullOrEmpty(actorDataSkillEffectsString))
			{
				if(stringBuilder.Length > 0)
				{
					stringBuilder.AppendLine();
				}
				stringBuilder.Append(actorDataSkillEffectsString);
			}

			text = stringBuilder.ToString();
			return true;
		}

		public static bool TryGetBuffEffectTextWithDuration(ActorDataEffects actorDataSkillEffects, int duration, DurationType durationType, out string text)
		{
			if(actorDataSkillEffects == null)
			{
				text = null;
				return false;
			}

			StringBuilder stringBuilder = new StringBuilder();

			string actorDataSkillEffectsString = ActorDataEffectDescription.GetDescription(actorDataSkillEffects, null, false);
			if(!string.IsNullOrEmpty(actorDataSkillEffectsString))
			{
				// Append the duration information.
				if(duration > 0)
				{
					string durationString = DurationDescription.GetDurationText(durationType, duration);
					if(!string.IsNullOrEmpty(durationString))
					{
						actorDataSkillEffectsString =
							string.Format(Localization.Instance.GetString("skill_effect_duration_label"),
								actorDataSkillEffectsString, durationString);
					}
				}

				if(stringBuilder.Length > 0)
				{
					stringBuilder.AppendLine();
				}
				stringBuilder.Append(actorDataSkillEffectsString);
			}

			text = stringBuilder.ToString();
			return true;
		}
		
		/// <summary>
		/// Lines appear as sub-stats, then flat add, then multiplier. Each is wrapped with the
		/// prefix and suffix and put on its own line.
		/// </summary>
		public static void ProcessStat<T,U>(T statType, U dataStats, StringBuilder sb, string prefix = "", string suffix = "")
			where T : StatType<T>
			where U : StatDataContainer<T>
		{
			// An all-zero sub-stat result still appends a blank line and the prefix and suffix.
			if (TryGetBuffSubStatText(statType, dataStats, out string statSubStatTypeString))
			{
				if(sb.Length > 0)
				{
					sb.AppendLine();
				}
				
				sb.Append(prefix);
				sb.Append(statSubStatTypeString);
				sb.Append(suffix);
			}
			
			if(TryGetBuffAddStatText(statType, dataStats, null, out string statAddTypeString))
			{
				if(sb.Length > 0)
				{
					sb.AppendLine();
				}
				
				sb.Append(prefix);
				sb.Append(statAddTypeString);
				sb.Append(suffix);
			}

			if(TryGetBuffMultiplyStatText(statType, dataStats, null, out string statMultiplyTypeString))
			{
				if(sb.Length > 0)
				{
					sb.AppendLine();
				}
				
				sb.Append(prefix);
				sb.Append(statMultiplyTypeString);
				sb.Append(suffix);
			}
		}
		
		public static string GetDescription(BuffDefinition buff, bool addLineOnActorDataEffect = true)
		{
			// A localized override replaces the whole generated text, including conditions and
			// durations.
			string descriptionOverride = Localization.Instance.TryGetString($"buff_desc_{buff.m_Id}_override");
			if(!string.IsNullOrEmpty(descriptionOverride))
			{
				return descriptionOverride;
			}
			
			StringBuilder sb = new StringBuilder();
			ActorDataStats actorDataStats = buff.ActorDataStats;
			ActorDataEffects actorDataEffects = buff.ActorDataEffects;
			RunDataStats runDataStats = buff.RunDataStats;
			IReadOnlyList<TokenIgnoreDefinition> tokenIgnores = buff.TokenIgnores;

			// ORDER MATTERS
			
			if(actorDataStats != null)
			{
				foreach (ActorStatType actorDataStatType in actorDataStats.StatContainer.GetStatTypes())
				{
					bool processStat = true;
					
					if(actorDataStatType == ActorStatType.DOT_EXTRA_DURATION_DEALT)
					{
						string[] subStatKeys = actorDataStats.StatContainer.GetStatSubStatKeys(actorDataStatType);
						// Sub-stats are only bundled when there are at least two and all carry the
						// same nonzero additive value. Otherwise the loop breaks and the stat is
						// printed per sub-stat.
						if (subStatKeys.Length > 1)
						{
							float firstSubStatValue = actorDataStats.StatContainer.GetStatAddValue(actorDataStatType, subStatKeys[0]);
							bool bunch = false;
							string bundleString = string.Empty;
							foreach(string subStatKey in subStatKeys)
							{
								float subStatValue = actorDataStats.StatContainer.GetStatAddValue(actorDataStatType, subStatKey);
								// bunch ends up reflecting only the last key checked. A break
								// leaves it false, and the partly built bundleString is then
								// thrown away.
								bunch = subStatValue != 0 && subStatValue == firstSubStatValue;
								if(!bunch)
								{
									break;
								}

								bundleString += Localization.Instance.GetString($"dot_{subStatKey}");
							}

							if(bunch)
							{
								processStat = false;
									
								// The bundled form shows only the additive value. A multiplier on
								// the same stat is not printed when bundling happens.
								float statDisplayValue = ConvertValueWithNumberType(actorDataStatType.m_NumberType, firstSubStatValue);
								string statDisplayValueSign = statDisplayValue >= 0 ? "+" : "";
								string statDisplayValueSymbol = (actorDataStatType.m_NumberType == StatType<ActorStatType>.NumberType.PERCENT) ? "%" : "";
								if (!string.IsNullOrEmpty(statDisplayValueSymbol) && LocalizationUtil.IsNumberAndPercentageSpaced(Localization.Instance.GetLanguage())) {
									statDisplayValueSymbol = " %";
								}
								
								if(sb.Length > 0)
								{
									sb.AppendLine();
								}
								
								string colorString;
								string colorStringEnd = "</color>";
								
								// Bundled lines colour by sign alone and ignore m_IsPositiveStat,
								// unlike the per-stat path.
								if(statDisplayValue < 0)
								{
									colorString = Localization.Instance.GetSubstitutedText("<color=#{negative_quirk}>");
								}
								else
								{
									colorString = Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>");
								}
								
								string all = string.Format("{0}{1}{2}{3}{4} {5}", colorString, statDisplayValueSign, statDisplayValue, statDisplayValueSymbol, colorStringEnd, bundleString);
								all = string.Format(Localization.Instance.GetString("duration_dealt_label"), all);
								sb.Append(all);
							}
						}
					}
					else if(actorDataStatType == ActorStatType.RESISTANCE)
					{
						string[] subStatKeys = actorDataStats.StatContainer.GetStatSubStatKeys(actorDataStatType);
						if (subStatKeys.Length > 1)
						{
							float firstSubStatValue = actorDataStats.StatContainer.GetStatAddValue(actorDataStatType, subStatKeys[0]);
							bool bunch = false;
							string bundleString = string.Empty;
							foreach(string subStatKey in subStatKeys)
							{
								float subStatValue = actorDataStats.StatContainer.GetStatAddValue(actorDataStatType, subStatKey);
								bunch = subStatValue != 0 && subStatValue == firstSubStatValue;
								if(!bunch)
								{
									break;
								}

								string icon = GetStatLocKey(actorDataStatType, subStatKey);
								bundleString += Localization.Instance.GetString($"{icon}_icon");
							}
							
							if(bunch)
							{
								processStat = false;
									
								float statDisplayValue = ConvertValueWithNumberType(actorDataStatType.m_NumberType, firstSubStatValue);
								string statDisplayValueSign = statDisplayValue >= 0 ? "+" : "";
								string statDisplayValueSymbol = (actorDataStatType.m_NumberType == StatType<ActorStatType>.NumberType.PERCENT) ? "%" : "";
								if (!string.IsNullOrEmpty(statDisplayValueSymbol) && LocalizationUtil.IsNumberAndPercentageSpaced(Localization.Instance.GetLanguage())) {
									statDisplayValueSymbol = " %";
								}
								
								if(sb.Length > 0)
								{
									sb.AppendLine();
								}
								
								string colorString;
								string colorStringEnd = "</color>";
								
								if(statDisplayValue < 0)
								{
									colorString = Localization.Instance.GetSubstitutedText("<color=#{negative_quirk}>");
								}
								else
								{
									colorString = Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>");
								}

								// Resistance puts the icons inside the colour tag, while the DOT
								// form at 402 puts the names after the closing tag.
								string all = string.Format("{0}{1}{2}{3} {4}{5}", colorString, statDisplayValueSign, statDisplayValue, statDisplayValueSymbol, bundleString, colorStringEnd);
								all = string.Format(Localization.Instance.GetString("resist_formatted_label"), all);
								sb.Append(all);
							}
						}
					}

					if(processStat)
					{
						ProcessStat(actorDataStatType, actorDataStats, sb);
					}
				}
			}

			// Run Data Stats.
			if(runDataStats != null)
			{
				foreach (RunStatType runDataStatType in runDataStats.StatContainer.GetStatTypes())
				{
					ProcessStat(runDataStatType, runDataStats, sb);
				}
			}

			if(TryGetBuffEffectText(actorDataEffects, addLineOnActorDataEffect, out string actorDataEffectsString))
			{
				if(sb.Length > 0)
				{
					sb.AppendLine();
				}
				sb.Append(actorDataEffectsString);
			}
			
			// Handle the Token Ignore Effects.
			if(tokenIgnores != null)
			{
				bool added = false;
				foreach (TokenIgnoreDefinition tokenIgnore in tokenIgnores)
				{
					if(tokenIgnore != null)
					{
						if(tokenIgnore.m_IgnoredTokenTypes.Count > 0 || tokenIgnore.m_IgnoredTokenIds.Count > 0)
						{
							if (tokenIgnore.m_IsVisible)
							{
								string tokenIgnoreString = TokenDescription.GetTokenIgnoreDescription(tokenIgnore);
								if (string.IsNullOrEmpty(tokenIgnoreString) == false)
								{
									// The shared ignore-token label is written once, and later
									// descriptions follow it directly with no separator.
									if (added == false)
									{
										if (sb.Length > 0)
										{
											sb.AppendLine();
										}

										string skillEffectText =
											Localization.Instance.GetString("effect_tooltip_ignore_token");
										sb.Append(skillEffectText);
										sb.Append(" ");
										
										added = true;
									}

									sb.Append(tokenIgnoreString);
								}
							}
						}
					}
				}
			}

			string resultString = sb.ToString();
			
			// The condition wraps the text only when some text was built. An empty description
			// stays empty instead of showing a bare condition.
			if(buff.ConditionDefinition != null && !string.IsNullOrEmpty(sb.ToString()))
			{
				resultString = ConditionDescription.GetConditionString(false, buff.ConditionDefinition, resultString);
			}
			
			// Handle the different duration types.
			if(buff.DurationType == DurationType.INN_START)
			{
				// Do a quick check to see if the skill effect moves an actor to a new biome,
				// if so, don't include duration text.
				bool tryAddBiomeSwapText = true;
				if(buff.ActorDataEffects != null)
				{
					foreach(EffectGroup<ActorDataEffectType> effectGroup in buff.ActorDataEffects.EffectGroups)
					{
						if(effectGroup.m_EffectType == ActorDataEffectType.ENTER_BIOME)
						{
							tryAddBiomeSwapText = false;
							break;
						}
					}
				}
				
				if(tryAddBiomeSwapText)
				{
					resultString +=
						Localization.Instance.GetString(
							"inn_next_biome_append_label");
				}
			}
			else if(buff.DurationType == DurationType.COMBAT_END && buff.DurationAmount == 1)
			{
				resultString += Localization.Instance.GetString("buff_combat_end_single_duration_label");
			}
			else
			{
				string durationString = DurationDescription.GetDurationText(buff.DurationType, buff.DurationAmount);
				if(!string.IsNullOrEmpty(durationString))
				{
					resultString = string.Format(Localization.Instance.GetString("skill_effect_duration_label"), resultString, durationString);
				}
			}
			
			return resultString;
		}

		public static string GetDescriptionWithDuration(BuffInstance buffInst)
		{
			string description = GetDescription(buffInst.Definition);
			if(BuffDurationDescription.TryGetRemainingDurationText(buffInst, out string durationString))
			{
				return description + " (" + durationString + ")";
			}

			// The duration branch concatenates directly. A null description there would turn into
			// the text " (x)".
			return description ?? "";
		}

		/** Some stats such as resist and DOT extra duration dealt
		 *  get compressed into a single display when it comes to
		 *  identical quantities of all their substats types.
		 *  Otherwise each stat would appear redundantly separate.
		 *  Returns null if nothing gets bundled. */
		private static string GetSpecialStringsFromBuffList(List<BuffDefinition> buffList)
		{
			// This reads RESISTANCE_IGNORE but builds icon keys from "actor_stat_type_resistance_"
			// plus the sub-stat.
			ActorStatType resistStat = ActorStatType.RESISTANCE_IGNORE;
			ActorStatType dotDurationStat = ActorStatType.DOT_EXTRA_DURATION_DEALT;

			string result = null;

			float firstResistValue = 0.0f;
			float firstDotValue = 0.0f;
			
			List<string> resistBundledStrings = null;
			List<string> dotBundledStrings = null;

			List<BuffDefinition> resistBuffPackForRemoval = null;
			List<BuffDefinition> dotBuffPackForRemoval = null;

			foreach (BuffDefinition buffDef in buffList)
			{
				if (buffDef.ActorDataStats != null)
				{
					IReadOnlyStatContainer<ActorStatType> statContainer = buffDef.ActorDataStats.StatContainer;
					// Only a buff holding nothing but the one stat is bundled and removed. Any other
					// buff stays in the list and is described whole.
					bool holdsOnlyOneStat = statContainer.GetStatTypes().Count == 1 && buffDef.RunDataStats == null
						&& buffDef.ActorDataEffects == null && ListUtils.IsEmpty(buffDef.TokenIgnores);
					foreach (string subStatType in statContainer.GetStatSubStatKeys(resistStat))
					{
						float value = statContainer.GetStatAddValue(resistStat, subStatType);
						if (value == 0.0f || !holdsOnlyOneStat) continue;
						
						// A zero first value means no value has been fixed yet, so the first
						// nonzero value becomes the bundle value. Later values that differ are
						// left out of the bundle but their buff stays in the list.
						if (value == firstResistValue || firstResistValue == 0.0f)
						{
							if (resistBundledStrings == null)
							{
								resistBundledStrings = new List<string>();
								firstResistValue = value;
							}

							if (resistBuffPackForRemoval == null)
							{
								resistBuffPackForRemoval = new List<BuffDefinition>();
							}
							
							// A buff is removed if any of its sub-stats matched. It holds no
							// other stat, but a differing value of this stat then appears nowhere.
							ListUtils.AddIfDoesntContain(resistBuffPackForRemoval, buffDef);
								
							resistBundledStrings.Add(subStatType);
						}
					}

					foreach (string subStatType in statContainer.GetStatSubStatKeys(dotDurationStat))
					{
						float value = statContainer.GetStatAddValue(dotDurationStat, subStatType);
						if (value == 0.0f || !holdsOnlyOneStat) continue;

						if (value == firstDotValue || firstDotValue == 0.0f)
						{
							if (dotBundledStrings == null)
							{
								dotBundledStrings = new List<string>();
								firstDotValue = value;
							}

							if (dotBuffPackForRemoval == null)
							{
								dotBuffPackForRemoval = new List<BuffDefinition>();
							}

							ListUtils.AddIfDoesntContain(dotBuffPackForRemoval, buffDef);
							
							dotBundledStrings.Add(subStatType);
						}
					}
				}
			}

			// Needs at least two matching sub-stats. Below that nothing is removed and nothing is
			// returned.
			if (resistBundledStrings != null && resistBundledStrings.Count > 1 && firstResistValue != 0.0f)
			{
				foreach (BuffDefinition buffDef in resistBuffPackForRemoval)
				{
					buffList.Remove(buffDef);
				}
				
				string statDisplayValueSymbol = "%";
				if (LocalizationUtil.IsNumberAndPercentageSpaced(Localization.Instance.GetLanguage())) {
					statDisplayValueSymbol = " %";
				}
				string statDisplayValueSign = firstResistValue >= 0 ? "+" : "";
				// Resist values are shown as percents. For example, 0.25 displays as +25%.
				float statDisplayValue = Math.MathUtils.Round(firstResistValue * 100);
					
				string all = string.Empty;
				foreach(string iStatType in resistBundledStrings)
				{
					string icon = Localization.Instance.GetString("actor_stat_type_resistance_" + iStatType + "_icon");
					all += $"{icon}";
				}

				string colorStringEnd = "</color>";
				string statDisplayValueColor;
				if (statDisplayValue < 0)
				{
					statDisplayValueColor = Localization.Instance.GetSubstitutedText("<color=#{negative_quirk}>");
				}
				else
				{
					statDisplayValueColor = Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>");
				}

				string statDisplay = $"{statDisplayValueColor}{statDisplayValueSign}{statDisplayValue}{statDisplayValueSymbol}{colorStringEnd} {all}";
			
				result += string.Format(Localization.Instance.GetString("chance_label"), statDisplay);
			}

			if (dotBundledStrings != null && dotBundledStrings.Count > 1 && firstDotValue != 0.0f)
			{
				foreach (BuffDefinition buffDef in dotBuffPackForRemoval)
				{
					buffList.Remove(buffDef);
				}
			
				string statDisplay = firstDotValue >= 0 ? "+" : "";
					
				string all = string.Empty;
				foreach(string dotType in dotBundledStrings)
				{
					string dotName = DotDescription.GetName(dotType);
					
					all += $"{dotName}";
				}
					
				string colorStringEnd = "</color>";
				string colorString;
				if (firstDotValue < 0)
				{
					colorString = Localization.Instance.GetSubstitutedText("<color=#{negative_quirk}>");
				}
				else
				{
					colorString = Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>");
				}

				// DOT extra duration is printed raw, not scaled to a percent.
				all = $"{colorString}{statDisplay}{firstDotValue}{colorStringEnd} {all}";
				all = string.Format(Localization.Instance.GetString("actor_stat_type_bundled_dot_extra_duration_dealt"), all);
				
				if(!string.IsNullOrEmpty(result))
				{
					result += "\n";
				}
				
				result += all;
			}

			return result;
		}
		
		public static string GetDataExternalBuffsDescription(DataExternalBuffs buffs)
		{
			StringBuilder resultingString = new StringBuilder();
			if(buffs != null)
			{
				List<BuffDefinition> buffList = new List<BuffDefinition>(buffs.GetBuffs());
				// Must run before the loop, since it removes the bundled buffs from buffList.
				string specialStringsToAppend = GetSpecialStringsFromBuffList(buffList);
				foreach(BuffDefinition buffDefinition in buffList)
				{
					string desc = BuffDescription.GetDescription(buffDefinition, false);
					
					if(resultingString.Length > 0)
					{
						resultingString.AppendLine();
					}
					resultingString.Append(desc);
				}
				if (string.IsNullOrEmpty(specialStringsToAppend) == false)
				{
					if(resultingString.Length > 0)
					{
						resultingString.AppendLine();
					}
					resultingString.Append(specialStringsToAppend);
				}
			}
			
			return resultingString.ToString();
		}
		
		public static List<Tuple<string, string, bool>> GetConditionsStrings(List<System.Tuple<BuffDefinition, SourceType, string, int, DurationType, bool>> buffInsts, string gender = null)
		{
			List<Tuple<string, string, bool>> statStrings = new List<Tuple<string, string, bool>>();

			var statAddActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();
			var statMultActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();
			
			var subAddActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();
			var subMultActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();

			var statAddRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();
			var statMultRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();
			
			var subAddRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();
			var subMultRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();

			var dictIdAddOrder = new List<string>();

			foreach(var (buffDef, sourceType, sourceId, stackCount, durationType, isViewed) in buffInsts)
			{
				string sourceString = null;

				string overrideString = Localization.Instance.TryGetString($"buff_tooltip_{buffDef.m_Id}_override");
				if(!string.IsNullOrEmpty(overrideString))
				{
					// Add duration info if it should be displayed
					if(buffDef.GetHasDuration() && buffDef.DurationType.m_DurationDisplayType != DurationDisplayType.None)
					{
						// stackCount is passed as the duration amount here, since the tuple's
						// fourth item feeds duration text.
						string durationString = DurationDescription.GetDurationText(buffDef.DurationType, stackCount);
						overrideString += " (" + durationString + ")";
					}
					sourceString = SourceDescription.GetSourceDescription(sourceType, sourceId, gender);
					statStrings.Add(new Tuple<string, string, bool>(overrideString, sourceString, !isViewed));
				} else {
					// ActorStatType
					ActorDataStats actorDataStats = buffDef.ActorDataStats;
					RunDataStats runDataStats = buffDef.RunDataStats;
					IReadOnlyStatContainer<ActorStatType> actorStatContainer = 
						actorDataStats == null ? null : actorDataStats.StatContainer;
					IReadOnlyStatContainer<RunStatType> runStatContainer =
						runDataStats == null ? null : runDataStats.StatContainer;
				
					// Process ActorDataStats values.
					if(actorStatContainer != null)
					{
						ProcessStatContainer(buffDef, sourceType, sourceId, stackCount, isViewed,
							statAddActorDict, statMultActorDict, subAddActorDict, subMultActorDict, actorStatContainer, true, dictIdAddOrder);
					}
					
					// Process RunDataStats values.
					if(runStatContainer != null)
					{
						ProcessStatContainer(buffDef, sourceType, sourceId, stackCount, isViewed,
							statAddRunDict, statMultRunDict, subAddRunDict, subMultRunDict, runStatContainer, true, dictIdAddOrder);
					}
					
					// Process ActorDataEffects values.
					ActorDataEffects actorDataEffects = buffDef.ActorDataEffects;
					if(actorDataEffects != null && TryGetBuffEffectTextWithDuration(actorDataEffects, stackCount, durationType, out string actorDataEffectsString))
					{
						sourceString = SourceDescription.GetSourceDescription(sourceType, sourceId, gender);
						statStrings.Add(new Tuple<string, string, bool>(actorDataEffectsString, sourceString, !isViewed));
					}
				}
			}

			// Sub-stat entries are emitted before plain stats, and adds before multipliers. Within
			// each dictionary, order follows enumeration, not dictIdAddOrder.
			void ProcessStatDictionaries<T>(Dictionary<string, ActorCombinedBuffStat<T>> statAddDict, Dictionary<string, ActorCombinedBuffStat<T>> statMultDict,
				Dictionary<string, ActorCombinedBuffStat<T>> subStatAddDict, Dictionary<string, ActorCombinedBuffStat<T>> subStatMultDict)
					where T : StatType<T>
			{
				string finalString;
				foreach(var kvp in subStatAddDict)
				{
					var combined = kvp.Value;
					// Sub-stat entries pass isMultValue false here, so additive sub-stat values
					// that are not percents get no % sign.
					finalString = ProcessString<T>(combined.locKey, combined.statType, combined.subStat, combined.value, combined.highestDurationType, combined.highestDuration, false, combined.condition);
					string sourceString = SourceDescription.GetSourceDescription(combined.sourceType, combined.sourceId, gender);
					statStrings.Add(new Tuple<string, string, bool>(finalString, sourceString, combined.hasUnviewedInstance));
				}
				foreach(var kvp in subStatMultDict)
				{
					var combined = kvp.Value;
					finalString = ProcessString<T>(combined.locKey, combined.statType, combined.subStat, combined.value, combined.highestDurationType, combined.highestDuration, true, combined.condition);
					string sourceString = SourceDescription.GetSourceDescription(combined.sourceType, combined.sourceId, gender);
					statStrings.Add(new Tuple<string, string, bool>(finalString, sourceString, combined.hasUnviewedInstance));
				}
				foreach(var kvp in statAddDict)
				{
					finalString = ProcessString<T>(kvp.Value.locKey, kvp.Value.statType, "", kvp.Value.value, kvp.Value.highestDurationType, kvp.Value.highestDuration, false, kvp.Value.condition);
					string sourceString = SourceDescription.GetSourceDescription(kvp.Value.sourceType, kvp.Value.sourceId, gender);
					statStrings.Add(new Tuple<string, string, bool>(finalString, sourceString, kvp.Value.hasUnviewedInstance));
				}
				foreach(var kvp in statMultDict)
				{
					finalString = ProcessString<T>(kvp.Value.locKey, kvp.Value.statType, "", kvp.Value.value, kvp.Value.highestDurationType, kvp.Value.highestDuration, true, kvp.Value.condition);
					string sourceString = SourceDescription.GetSourceDescription(kvp.Value.sourceType, kvp.Value.sourceId, gender);
					statStrings.Add(new Tuple<string, string, bool>(finalString, sourceString, kvp.Value.hasUnviewedInstance));
				}
			}
			
			// Process the specific dictionaries.
			ProcessStatDictionaries(statAddActorDict, statMultActorDict, subAddActorDict, subMultActorDict);
			ProcessStatDictionaries(statAddRunDict, statMultRunDict, subAddRunDict, subMultRunDict);
			
			return statStrings;
		}

		private static void ProcessItemStatString<T>(StatType<T> statType, string subStat, float value, StringBuilder sb)
			where T : StatType<T>
		{
			switch(statType.m_NumberType)
			{
				case StatType<T>.NumberType.VALUE:
				case StatType<T>.NumberType.VALUE_ROUNDED:
				{
					break;
				}
				case StatType<T>.NumberType.PERCENT:
				{
					value = value * 100f;
					break;
				}
				default:
				{
					Debug.LogError(string.Format("Unrecognized {0} \"{1}\".", nameof(StatType<T>.NumberType), statType.m_NumberType));
					break;
				}
			}

			// Reversed stats flip sign before colouring, so the colour and the sign reflect the
			// shown value.
			if(statType.m_ReverseValue)
			{
				value = value * -1f;
			}
			
			string statLocKey = GetFormattedStatLocKey<T>(statType, subStat);
			string statString = Localization.Instance.GetString(statLocKey);

			string statDisplayValueSign = "";

			// These two stats show no "+" on positive values.
			if(value >= 0 && statType.ToString() != "doom_reset_value" && statType.ToString() != "doom_max_value")
			{
				statDisplayValueSign = "+";
			}
			string statDisplayValueSymbol = "";
			
			if(statType.m_NumberType == StatType<T>.NumberType.PERCENT)
			{
				statDisplayValueSymbol = "%";
				if (LocalizationUtil.IsNumberAndPercentageSpaced(Localization.Instance.GetLanguage())) {
					statDisplayValueSymbol = " %";
				}
				// Rounding only applies to percents. NUMBER values print at full float precision.
				value = Math.MathUtils.Round(value);
			}
			string valueColorStart = null;
			string valueColorEnd = "</color>";
			if(!statType.m_IsPositiveStat)
			{
				if(value >= 0)
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{negative_quirk}>");
				}
				else
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>");
				}
			}
			else
			{
				if(value >= 0)
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>");
				}
				else
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{negative_quirk}>");
				}
			}
			
			string valueString = string.Format("{0}{1}{2}{3}{4}", valueColorStart,
				statDisplayValueSign, value, statDisplayValueSymbol, valueColorEnd);
			string finalString = string.Format(statString, valueString);

			if(sb.Length > 0)
			{
				sb.AppendLine();
			}
			
			sb.Append(finalString);
		}

		public static void GetItemStatContainerStrings<T>(StringBuilder sb, IReadOnlyStatContainer<T> statContainer)
			where T : StatType<T>
		{
			foreach(var statType in statContainer.GetStatTypes())
			{
				// These stats are skipped here. The score multipliers have their own method below,
				// and the torch minimum is not listed.
				if(string.Compare(statType.ToString(), "torch_min_value") == 0 
					|| string.Compare(statType.ToString(), "score_penalty_multiplier") == 0
					|| string.Compare(statType.ToString(), "score_bonus_multiplier") == 0	)
				{
					continue;
				}

				var subStatTypes = statContainer.GetStatSubStatKeys(statType);

				if(string.Compare(statType.ToString(), "item_max_qty") == 0)
				{
					string itemTypeBundle = string.Empty;
					for(int i = 0; i < subStatTypes.Length; ++i)
					{
						if(i > 0)
						{
							if(i == subStatTypes.Length - 1)
							{
								itemTypeBundle += Localization.Instance.GetString("and_spaced_before_and_after_label");
							}
							else
							{
								itemTypeBundle += ", ";
							}
						}

						// Starts a new line before every second item from the third on. For
						// example, with items a,b,c,d,e the breaks come before c and e.
						if(i >= 2 && i % 2 == 0)
						{
							itemTypeBundle += "\n";
						}
							
						string itemType = subStatTypes[i];
						itemTypeBundle += Localization.Instance.GetString($"item_name_{itemType}");
					}

					if(sb.Length > 0)
					{
						sb.AppendLine();
					}

					// Shows the first item type's amount for all of them, which assumes every item
					// type shares the same value. This throws if there are no sub-stats.
					float total = statContainer.GetStatAddValue(statType, subStatTypes[0]);
					sb.Append(string.Format(Localization.Instance.GetString("item_max_qty_increase_bundle_label"), itemTypeBundle, total));
				}
				else
				{
					foreach(string subStatType in subStatTypes)
					{
						float statAddValue = statContainer.GetStatAddValue(statType, subStatType);
						bool shouldAdd = statAddValue != 0;
						if(shouldAdd)
						{
							ProcessItemStatString<T>(statType, subStatType, statAddValue, sb);
						}
					}
				
					foreach(string subStatType in subStatTypes)
					{
						float statMultValue = statContainer.GetStatMultiplyValue(statType, subStatType);
						bool shouldAdd = statMultValue != 0;
						if(shouldAdd)
						{
							ProcessItemStatString<T>(statType, subStatType, statMultValue, sb);
						}
					}
				
					{
						float statAddValue = statContainer.GetStatAddValue(statType, (string)null);
						bool shouldAdd = statAddValue != 0;
						if (string.Compare(statType.ToString(), "torch_max_value") == 0)
						{
							// A negative torch maximum bonus is not shown.
							shouldAdd = statAddValue > 0;
						}

						if (shouldAdd)
						{
							ProcessItemStatString<T>(statType, null, statAddValue, sb);
						}
					}
				
					{
						float statMultValue = statContainer.GetStatMultiplyValue(statType, (string)null);
						bool shouldAdd = statMultValue != 0;
						if(shouldAdd)
						{
							ProcessItemStatString<T>(statType, null, statMultValue, sb);
						}
					}
				}
			}
		}
		
		// Hacky code to special case displaying score_penalty_multiplier and score_bonus_multiplier.
		// If they're combined in the stat container, the information is a bit ambiguous.
		public static void GetItemScorePenaltyMultiplierDescription(StringBuilder sb, IReadOnlyStatContainer<RunStatType> statContainer)
		{
			// Penalty lines are always written before bonus lines, each listed separately so the
			// two are not merged.
			foreach (RunStatType statType in new[] { RunStatType.SCORE_PENALTY_MULTIPLIER, RunStatType.SCORE_BONUS_MULTIPLIER })
			{
				var substats = statContainer.GetStatSubStatKeys(statType);

				foreach (string iSubstat in substats)
				{
					float addStat = statContainer.GetStatAddValue(statType, iSubstat);
					if (addStat != 0)
					{
						ProcessItemStatString(statType, iSubstat, addStat, sb);
					}
				}

				foreach (string iSubstat in substats)
				{
					float multiplyStat = statContainer.GetStatMultiplyValue(statType, iSubstat);
					if (multiplyStat != 0)
					{
						ProcessItemStatString(statType, iSubstat, multiplyStat, sb);
					}
				}

				{
					float addStat = statContainer.GetStatAddValue(statType, (string)null);
					if (addStat != 0)
					{
						ProcessItemStatString(statType, null, addStat, sb);
					}
				}

				{
					float multiplyStat = statContainer.GetStatMultiplyValue(statType, (string)null);
					if (multiplyStat != 0)
					{
						ProcessItemStatString(statType, null, multiplyStat, sb);
					}
				}
			}
		}
		
		private static void ProcessStatContainer<T>(BuffDefinition buffDef, SourceType sourceType, string sourceId, int durationAmount, bool isViewed,
			Dictionary<string, ActorCombinedBuffStat<T>> statAddDict, Dictionary<string, ActorCombinedBuffStat<T>> statMultDict, Dictionary<string, ActorCombinedBuffStat<T>> subStatAddDict, Dictionary<string, ActorCombinedBuffStat<T>> subStatMultDict, IReadOnlyStatContainer<T> statContainer, bool appendSourceType, List<string> dictIdAddOrder)
				where T : StatType<T>
		{
			// The duration type stays null when the buff has no shown duration. ProcessString then
			// receives the amount with a null type and relies on GetDurationText to return empty.
			DurationType statDurationType = null;
			int statDuration = durationAmount;
			if(buffDef != null && buffDef.GetHasDuration() && buffDef.DurationType.m_DurationDisplayType != DurationDisplayType.None)
			{
				statDurationType = buffDef.DurationType;
			}
			
			// Get the condition from the buffDef, if it has one
			ConditionDefinition buffCondition = null;
			if (buffDef != null && buffDef.ConditionDefinition != null)
			{
				buffCondition = buffDef.ConditionDefinition;
			}

			foreach(StatType<T> statType in statContainer.GetStatTypes())
			{
				var subStatTypes = statContainer.GetStatSubStatKeys(statType);
				foreach(string subStatType in subStatTypes)
				{
					float statAddValue = statContainer.GetStatAddValue(statType, subStatType);
					// The second test repeats the first, so a sub-stat add entry only needs a
					// nonzero value. The non-substat add below also compares the total against the
					// base value.
					bool shouldAdd = statAddValue != 0
						&& statAddValue != 0;
					if(shouldAdd)
					{
						switch(statType.m_NumberType)
						{
							case StatType<T>.NumberType.VALUE:
							case StatType<T>.NumberType.VALUE_ROUNDED:
							{
								break;
							}
							case StatType<T>.NumberType.PERCENT:
							{
								statAddValue = statAddValue * 100f;
								break;
							}
							default:
							{
								Debug.LogError(string.Format("Unrecognized {0} \"{1}\".", nameof(StatType<T>.NumberType), statType.m_NumberType));
								break;
							}
						}

						string dictionaryKey = $"substat_add_{statType.ToString()}_{subStatType}"; 
						// With sources appended, buffs from different sources never merge. Without
						// them, equal stats from all sources merge into one line carrying the
						// first source.
						if (appendSourceType)
						{
							dictionaryKey += $"_{sourceType.ToString()}_{sourceId}";
						}
						// The condition id is part of the key, so conditional and unconditional
						// bonuses to the same stat stay on separate lines.
						if (buffCondition != null)
						{
							dictionaryKey += $"_{buffCondition.m_Id}";
						}

						if (subStatAddDict.TryGetValue(dictionaryKey, out var existingStat))
						{
							// When entries merge, the duration shown is the longest one among
							// them, while values are summed. For example, +5 lasting 2 and +3
							// lasting 4 show as +8 lasting 4.
							if(existingStat.highestDuration < statDuration)
							{
								existingStat.highestDurationType = statDurationType;
								existingStat.highestDuration = statDuration;
							}
							if(!isViewed)
							{
								existingStat.hasUnviewedInstance = true;
							}
							existingStat.value += statAddValue;
						}
						else
						{
							string statLocKey = GetFormattedStatLocKey<T>(statType, subStatType);
							bool hasUnviewedInstance = !isViewed;
							subStatAddDict[dictionaryKey] = 
								new ActorCombinedBuffStat<T>(statType, statDurationType, statDuration, statAddValue,
									statLocKey,	hasUnviewedInstance, sourceType,	sourceId,  subStatType, buffCondition);
							dictIdAddOrder.Add(dictionaryKey);
						}
					}
				}
				
				foreach(string subStatType in subStatTypes)
				{
					float statMultValue = statContainer.GetStatMultiplyValue(statType, subStatType);
					bool shouldAdd = statMultValue != 0;
					if(shouldAdd)
					{
						// Multipliers are always shown as percents whatever the stat's number
						// type, so every number type is scaled, as for the stat multiplier below.
						switch(statType.m_NumberType)
						{
							case StatType<T>.NumberType.VALUE:
							case StatType<T>.NumberType.VALUE_ROUNDED:
							case StatType<T>.NumberType.PERCENT:
							{
								statMultValue = statMultValue * 100f;
								break;
							}
							default:
							{
								Debug.LogError(string.Format("Unrecognized {0} \"{1}\".", nameof(StatType<T>.NumberType), statType.m_NumberType));
								break;
							}
						}
						
						// Unlike the additive key, this one has no underscore between stat name
						// and substat. Both halves still come from the same stat and substat, so
						// grouping stays consistent.
						string dictionaryKey = $"substat_mult_{statType.ToString()}{subStatType}";
						if (appendSourceType)
						{
							dictionaryKey += $"_{sourceType.ToString()}_{sourceId}";
						}
						if (buffCondition != null)
						{
							dictionaryKey += $"_{buffCondition.m_Id}";
						}
						
						if (subStatMultDict.TryGetValue(dictionaryKey, out var existingStat))
						{
							if(existingStat.highestDuration < statDuration)
							{
								existingStat.highestDurationType = statDurationType;
								existingStat.highestDuration = statDuration;
							}
							if(!isViewed)
							{
								existingStat.hasUnviewedInstance = true;
							}
							existingStat.value += statMultValue;
						}
						else
						{
							string statLocKey = GetFormattedStatLocKey<T>(statType, subStatType);
							bool hasUnviewedInstance = !isViewed;
							subStatMultDict[dictionaryKey] = 
								new ActorCombinedBuffStat<T>(statType, statDurationType, statDuration, statMultValue, 
									statLocKey, hasUnviewedInstance, sourceType,	sourceId,  subStatType, buffCondition);
							dictIdAddOrder.Add(dictionaryKey);
						}
					}
				}
				
				{
					float statAddValue = statContainer.GetStatAddValue(statType, (string)null);
					bool shouldAdd = statAddValue != 0
						&& statContainer.GetStatTotal(statType, (string)null, true) != statType.m_BaseValue;
					if(shouldAdd)
					{
						switch(statType.m_NumberType)
						{
							case StatType<T>.NumberType.VALUE:
							case StatType<T>.NumberType.VALUE_ROUNDED:
							{
								break;
							}
							case StatType<T>.NumberType.PERCENT:
							{
								statAddValue = statAddValue * 100f;
								break;
							}
							default:
							{
								Debug.LogError(string.Format("Unrecognized {0} \"{1}\".", nameof(StatType<T>.NumberType), statType.m_NumberType));
								break;
							}
						}

						string dictionaryKey = $"stat_add_{statType.ToString()}";
						if (appendSourceType)
						{
							dictionaryKey += $"_{sourceType.ToString()}_{sourceId}";
						}
						if (buffCondition != null)
						{
							dictionaryKey += $"_{buffCondition.m_Id}";
						}

						if (statAddDict.TryGetValue(dictionaryKey, out var existingStat))
						{
							if(existingStat.highestDuration < statDuration)
							{
								existingStat.highestDurationType = statDurationType;
								existingStat.highestDuration = statDuration;
							}
							if(!isViewed)
							{
								existingStat.hasUnviewedInstance = true;
							}
							existingStat.value += statAddValue;
						}
						else
						{
							string statLocKey = GetFormattedStatLocKey<T>(statType, null);
							bool hasUnviewedInstance = !isViewed;
							statAddDict[dictionaryKey] = 
								new ActorCombinedBuffStat<T>(statType, statDurationType, statDuration, statAddValue, 
									statLocKey, hasUnviewedInstance, sourceType,	sourceId, null, buffCondition);
							dictIdAddOrder.Add(dictionaryKey);
						}
					}

					float statMultValue = statContainer.GetStatMultiplyValue(statType, (string)null);
					shouldAdd = statMultValue != 0;
					if(shouldAdd)
					{
						// Multipliers are always shown as percents whatever the stat's number
						// type, so 0.1 becomes 10 and ProcessString adds the % sign.
						statMultValue = statMultValue * 100f;

						string dictionaryKey = $"stat_mult_{statType.ToString()}";
						if (appendSourceType)
						{
							dictionaryKey += $"_{sourceType.ToString()}_{sourceId}";
						}
						if (buffCondition != null)
						{
							dictionaryKey += $"_{buffCondition.m_Id}";
						}
						
						if (statMultDict.TryGetValue(dictionaryKey, out var existingStat))
						{
							if(existingStat.highestDuration < statDuration)
							{
								existingStat.highestDurationType = statDurationType;
								existingStat.highestDuration = statDuration;
							}
							if(!isViewed)
							{
								existingStat.hasUnviewedInstance = true;
							}
							// Only multiply entries take on a condition from a later buff when the
							// first one had none. Add entries keep the condition from their first
							// buff.
							if (buffCondition != null && existingStat.condition == null)
							{
								existingStat.condition = buffCondition;
							}
							existingStat.value += statMultValue;
						}
						else
						{
							string statLocKey = GetFormattedStatLocKey<T>(statType, null);
							bool hasUnviewedInstance = !isViewed;
							statMultDict[dictionaryKey] = 
								new ActorCombinedBuffStat<T>(statType, statDurationType, statDuration, statMultValue,
									statLocKey, hasUnviewedInstance, sourceType, sourceId, null, buffCondition);
							dictIdAddOrder.Add(dictionaryKey);
						}
					}
				}
			}
		}

		/// <summary>
		/// statDisplayValue is expected to be already scaled for percents. Here it is only rounded,
		/// signed, coloured, given a duration and wrapped in its condition.
		/// </summary>
		private static string ProcessString<T>(string statLocKey, T statType, string subStat, float statDisplayValue, DurationType statDurationType, int statDuration, bool isMultValue, ConditionDefinition buffCondition)
			where T : StatType<T>
		{
			string statString = Localization.Instance.GetString(statLocKey);
			string statDisplayValueSign = statDisplayValue >= 0 ? "+" : "";
			string statDisplayValueSymbol = "";
			
			// Multipliers always get a % sign and rounding, even on NUMBER stats.
			if(statType.m_NumberType == StatType<T>.NumberType.PERCENT || isMultValue)
			{
				statDisplayValueSymbol = "%";
				if (LocalizationUtil.IsNumberAndPercentageSpaced(Localization.Instance.GetLanguage())) {
					statDisplayValueSymbol = " %";
				}
				statDisplayValue = Math.MathUtils.Round(statDisplayValue);
			}
			string valueColorStart = null;
			string valueColorEnd = "</color>";
			// These sub-stat names use inverted colouring, so a positive value shows in the
			// negative colour, just as for stats that are not positive and for the meltdown chance
			// key.
			bool isNegative = subStat == "neg_inn_normal" || subStat == "neg_inn_rare" || subStat == "negative";
			if((!statType.m_IsPositiveStat || statLocKey.Contains("overstress_chance_modifier_meltdown")) || isNegative)
			{
				if(statDisplayValue >= 0)
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{negative_quirk}>");
				}
				else
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>");
				}
			}
			else
			{
				if(statDisplayValue >= 0)
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>");
				}
				else
				{
					valueColorStart = Localization.Instance.GetSubstitutedText("<color=#{negative_quirk}>");
				}
			}
			
			string valueString = string.Format("{0}{1}{2}{3}{4}", valueColorStart,
				statDisplayValueSign, statDisplayValue, statDisplayValueSymbol, valueColorEnd);
			string finalString = string.Format(statString, valueString);
			// A duration of zero or less, such as -1 from definition-only callers, gives no
			// duration suffix.
			if(statDuration > 0)
			{
				string durationText = DurationDescription.GetDurationText(statDurationType, statDuration);
				if(!string.IsNullOrEmpty(durationText))
				{
					finalString = finalString + " (" + durationText + ")";
				}
			}

			if (buffCondition != null)
			{
				finalString = ConditionDescription.GetConditionString(false, buffCondition, finalString);
			}
			
			return finalString;
		}

		private static void AppendStatDictionariesToString<T>(StringBuilder sb,
			Dictionary<string, ActorCombinedBuffStat<T>> statAddDict, Dictionary<string, ActorCombinedBuffStat<T>> statMultDict,
			Dictionary<string, ActorCombinedBuffStat<T>> subStatAddDict, Dictionary<string, ActorCombinedBuffStat<T>> subStatMultDict,
			Dictionary<string, string> overrideStrings, List<string> dictIdAddOrder)
				where T : StatType<T>
		{
			// Walks keys in first-insertion order, so lines appear in the order buffs were met
			// rather than in dictionary order. Override keys, pushed once per repeated buff id,
			// print their text again on each repeat.
			foreach(string key in dictIdAddOrder)
			{
				bool isMultKey = false;
				ActorCombinedBuffStat<T> combined = null;
				
				// A key can only match one dictionary because each kind uses its own prefix, for
				// example "substat_add_" or "stat_mult_". The later checks would otherwise
				// overwrite an earlier match.
				if(subStatAddDict.ContainsKey(key))
				{
					combined = subStatAddDict[key];
				}
				
				if(subStatMultDict.ContainsKey(key))
				{
					combined = subStatMultDict[key];
					isMultKey = true;
				}
				
				if(statAddDict.ContainsKey(key))
				{
					combined = statAddDict[key];
				}
				
				if(statMultDict.ContainsKey(key))
				{
					combined = statMultDict[key];
					isMultKey = true;
				}


				if(combined != null)
				{
					string finalString = ProcessString<T>(combined.locKey, combined.statType, combined.subStat, combined.value, combined.highestDurationType, combined.highestDuration, isMultKey, combined.condition);
					
					if(sb.Length > 0)
					{
						sb.AppendLine();
					}
					
					sb.Append(finalString);
				}

				if(overrideStrings.ContainsKey(key))
				{
					if(sb.Length > 0)
					{
						sb.AppendLine();
					}
					sb.Append(overrideStrings[key]);
				}
			}

			// Override keys are removed from the shared order list after the first pass, so the
			// run-stat pass that follows does not print the same override strings a second time.
			foreach (var iKey in overrideStrings.Keys)
			{
				dictIdAddOrder.Remove(iKey);
			}
		}

		public static string GetDescription(IReadOnlyList<BuffInstance> buffInsts, bool separateSources)
		{
			StringBuilder sb = new StringBuilder();
			
			var statAddActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();
			var statMultActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();
			
			var subAddActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();
			var subMultActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();

			var statAddRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();
			var statMultRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();
			
			var subAddRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();
			var subMultRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();

			var dictIdAddOrder = new List<string>();
			var overrideStrings = new Dictionary<string, string>();

			foreach (BuffInstance buffInst in buffInsts)
			{
				BuffDefinition buffDef = buffInst.Definition;

				// A buff id seen before as an override only pushes its key again, so a later
				// override text is not added twice and does not throw on the duplicate key.
				if (overrideStrings.ContainsKey(buffDef.m_Id))
				{
					dictIdAddOrder.Add(buffDef.m_Id);
					continue;
				}

				string durationString;

				string overrideString = Localization.Instance.TryGetString($"buff_tooltip_{buffDef.m_Id}_override");
				if(!string.IsNullOrEmpty(overrideString))
				{
					// Add duration info if it should be displayed
					if(buffDef.GetHasDuration() && buffDef.DurationType.m_DurationDisplayType != DurationDisplayType.None)
					{
						durationString = DurationDescription.GetDurationText(buffDef.DurationType, buffInst.GetDurationAmount());
						if (string.IsNullOrEmpty(durationString) == false)
						{
							overrideString += " (" + durationString + ")";
						}
					}

					overrideStrings.Add(buffDef.m_Id, overrideString);
					dictIdAddOrder.Add(buffDef.m_Id);
				} else {
					// ActorStatType
					ActorDataStats actorDataStats = buffDef.ActorDataStats;
					RunDataStats runDataStats = buffDef.RunDataStats;
					IReadOnlyStatContainer<ActorStatType> actorStatContainer = 
						actorDataStats == null ? null : actorDataStats.StatContainer;
					IReadOnlyStatContainer<RunStatType> runStatContainer =
						runDataStats == null ? null : runDataStats.StatContainer;
				
					// Process ActorDataStats values.
					if(actorStatContainer != null)
					{
						// Max health scaled by the doom reset count is shown as a flat value.
						bool skipThisShitIReallyShould = false;
						if (buffDef != null && buffDef.ConditionDefinition != null) 
						{
							if (buffDef.ConditionDefinition.ConditionType == ConditionType.DOOM_RESET_COUNT)
							{
								foreach (ActorStatType statType in actorStatContainer.GetStatTypes())
								{
									if (statType == ActorStatType.HEALTH_MAX)
									{
										float statMultiply = actorStatContainer.GetStatMultiplyValue(statType, (string)null);
										// The multiplier is scaled by the number of doom resets
										// and applied to the source actor's unclamped max health.
										// For example, 0.1 with 3 resets on 50 health gives +15.
										statMultiply *= RunBhv.Instance.RunManager.DoomResetCount;

										// This needs the source actor to be present in the
										// library. The flat value replaces percent output for this
										// buff, and the later continue also skips its run stats
										// and effects.
										int val = MathUtils.RoundToInt(SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance
											.GetLibraryElement(buffInst.SourceActorGuid)
											.GetUnclampedStatValue(ActorStatType.HEALTH_MAX, "", SourceType.CLASS, 0f) * statMultiply);
										
										string statLocKey = GetFormattedStatLocKey(statType, null);
										string statString = Localization.Instance.GetString(statLocKey);
										string valString = val >= 0
											? $"{Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>")}+{val}</color>"
											: $"{Localization.Instance.GetSubstitutedText("<color=#{negative_quirk}>")}{val}</color>";

										string finalString = string.Format(statString, valString);
										if (buffInst.Definition.ConditionDefinition != null)
										{
											finalString = ConditionDescription.GetConditionString(false, buffInst.Definition.ConditionDefinition, finalString);
										}

										skipThisShitIReallyShould = true;
										// Add throws if another HEALTH_MAX entry in the same
										// container already wrote this buff id.
										overrideStrings.Add(buffDef.m_Id, finalString);
										dictIdAddOrder.Add(buffDef.m_Id);
									}
								}
							}
						}

						if (skipThisShitIReallyShould)
						{
							continue;
						}
						
						ProcessStatContainer(
							buffInst.Definition, buffInst.SourceType, buffInst.SourceId, buffInst.GetDurationAmount(), buffInst.IsViewed(),
							statAddActorDict, statMultActorDict, subAddActorDict, subMultActorDict, actorStatContainer, separateSources, dictIdAddOrder);
					}
					
					// Process RunDataStats values.
					if(runStatContainer != null)
					{
						ProcessStatContainer(
							buffInst.Definition, buffInst.SourceType, buffInst.SourceId, buffInst.GetDurationAmount(), buffInst.IsViewed(),
							statAddRunDict, statMultRunDict, subAddRunDict, subMultRunDict, runStatContainer, separateSources, dictIdAddOrder);
					}

					ActorDataEffects actorDataEffects = buffInst.Definition.ActorDataEffects;
					if(actorDataEffects != null && TryGetBuffEffectTextWithDuration(actorDataEffects, buffInst.GetDurationAmount(), buffInst.GetDurationType(), out string actorDataEffectsString))
					{
						if(sb.Length > 0)
						{
							sb.AppendLine();
						}
						
						sb.Append(actorDataEffectsString);
					}
				}
			}

			// Process the specific dictionaries.
			AppendStatDictionariesToString(sb, subAddActorDict, subMultActorDict, statAddActorDict, statMultActorDict, overrideStrings, dictIdAddOrder);
			// Run stats are appended after every actor stat line, so a buff's run lines and its
			// override text (emitted during the actor pass) never sit next to its actor lines.
			AppendStatDictionariesToString(sb, subAddRunDict, subMultRunDict, statAddRunDict, statMultRunDict, overrideStrings, dictIdAddOrder);

			return sb.ToString();
		}
		
		public static string GetDescription(ActorDataStats actorDataStats, RunDataStats runDataStats, ActorDataEffects actorDataEffects)
		{
			StringBuilder sb = new StringBuilder();
			
			var statAddActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();
			var statMultActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();
			
			var subAddActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();
			var subMultActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();

			var statAddRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();
			var statMultRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();
			
			var subAddRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();
			var subMultRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();
			
			var dictIdAddOrder = new List<string>();
			var overrideStrings = new Dictionary<string, string>();

			IReadOnlyStatContainer<ActorStatType> actorStatContainer = 
				actorDataStats == null ? null : actorDataStats.StatContainer;
			IReadOnlyStatContainer<RunStatType> runStatContainer =
				runDataStats == null ? null : runDataStats.StatContainer;
				
			// Process ActorDataStats values.
			if(actorStatContainer != null)
			{
				// A duration of -1 and isViewed true mean no duration text and no unviewed flag.
				// Sources are not separated, so equal stats merge.
				ProcessStatContainer(null, SourceType.CLASS, string.Empty, -1, true,
					statAddActorDict, statMultActorDict, subAddActorDict, subMultActorDict, actorStatContainer, false, dictIdAddOrder);
			}
					
			// Process RunDataStats values.
			if(runStatContainer != null)
			{
				ProcessStatContainer(null, SourceType.RUN, string.Empty, -1, true,
					statAddRunDict, statMultRunDict, subAddRunDict, subMultRunDict, runStatContainer, false, dictIdAddOrder);
			}

			// Process ActorDataEffects values.
			if(actorDataEffects != null && TryGetBuffEffectText(actorDataEffects, true, out string actorDataEffectsString))
			{
				if(sb.Length > 0)
				{
					sb.AppendLine();
				}
				
				sb.Append(actorDataEffectsString);
			}

			// Process the specific dictionaries.
			AppendStatDictionariesToString(sb, subAddActorDict, subMultActorDict, statAddActorDict, statMultActorDict, overrideStrings, dictIdAddOrder);
			AppendStatDictionariesToString(sb, subAddRunDict, subMultRunDict, statAddRunDict, statMultRunDict, overrideStrings, dictIdAddOrder);

			return sb.ToString();
		}
		
		public static string GetDescription(IReadOnlyList<BuffDefinition> buffDefs, bool separateSources)
		{
			StringBuilder sb = new StringBuilder();
			
			var statAddActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();
			var statMultActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();
			
			var subAddActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();
			var subMultActorDict = new Dictionary<string, ActorCombinedBuffStat<ActorStatType>>();

			var statAddRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();
			var statMultRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();
			
			var subAddRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();
			var subMultRunDict = new Dictionary<string, ActorCombinedBuffStat<RunStatType>>();

			var dictIdAddOrder = new List<string>();
			var overrideStrings = new Dictionary<string, string>();

			foreach (BuffDefinition buffDef in buffDefs)
			{
				if(buffDef.m_IsVisible == false)
				{
					continue;
				}
				
				string overrideString = Localization.Instance.TryGetString($"buff_desc_{buffDef.m_Id}_override");
				if(!string.IsNullOrEmpty(overrideString))
				{
					// The "_override" suffix keeps description overrides apart from the effect
					// entries keyed by the bare id and the "_token_ignore" entries.
					overrideStrings.Add($"{buffDef.m_Id}_override", overrideString);
					dictIdAddOrder.Add($"{buffDef.m_Id}_override");
				}
				else
				{
					// ActorStatType
					ActorDataStats actorDataStats = buffDef.ActorDataStats;
					RunDataStats runDataStats = buffDef.RunDataStats;
					IReadOnlyStatContainer<ActorStatType> actorStatContainer = 
						actorDataStats == null ? null : actorDataStats.StatContainer;
					IReadOnlyStatContainer<RunStatType> runStatContainer =
						runDataStats == null ? null : runDataStats.StatContainer;
				
					// Process ActorDataStats values.
					if(actorStatContainer != null)
					{
						ProcessStatContainer(buffDef, SourceType.CLASS, string.Empty, -1, true,
							statAddActorDict, statMultActorDict, subAddActorDict, subMultActorDict, actorStatContainer, separateSources, dictIdAddOrder);
					}
					
					// Process RunDataStats values.
					if(runStatContainer != null)
					{
						ProcessStatContainer(buffDef, SourceType.RUN, string.Empty, -1, true,
							statAddRunDict, statMultRunDict, subAddRunDict, subMultRunDict, runStatContainer, separateSources, dictIdAddOrder);
					}

					// Process ActorDataEffects values.
					ActorDataEffects actorDataEffects = buffDef.ActorDataEffects;
					if(actorDataEffects != null && TryGetBuffEffectText(actorDataEffects, false, out string actorDataEffectsString))
					{
						if(buffDef.ConditionDefinition != null)
						{
							actorDataEffectsString = ConditionDescription.GetConditionString(false, buffDef.ConditionDefinition, actorDataEffectsString);
						}
						
						// Add throws if another invisible-skip path already used this id.
						overrideStrings.Add($"{buffDef.Id}", actorDataEffectsString);
						dictIdAddOrder.Add(buffDef.Id);
					}
					
					// Handle the Token Ignore Effects.
					IReadOnlyList<TokenIgnoreDefinition> tokenIgnores = buffDef.TokenIgnores;
					if(tokenIgnores != null)
					{
						bool added = false;
						StringBuilder tokenIgnoreString = new StringBuilder();
						foreach (TokenIgnoreDefinition tokenIgnore in tokenIgnores)
						{
							if(tokenIgnore != null)
							{
								if(tokenIgnore.m_IgnoredTokenTypes.Count > 0 || tokenIgnore.m_IgnoredTokenIds.Count > 0)
								{
									if (tokenIgnore.m_IsVisible)
									{
										string tokenIgnoreDescString = TokenDescription.GetTokenIgnoreDescription(tokenIgnore);
										if (string.IsNullOrEmpty(tokenIgnoreDescString) == false)
										{
											if (added == false)
											{
												string skillEffectText = Localization.Instance.GetString("effect_tooltip_ignore_token");
												tokenIgnoreString.Append(skillEffectText);
												tokenIgnoreString.Append(" ");
										
												added = true;
											}

											tokenIgnoreString.Append(tokenIgnoreDescString);
										}
									}
								}
							}
						}

						if(tokenIgnoreString.Length > 0)
						{
							// Keyed apart from the effect text above, which uses the bare id.
							overrideStrings.Add($"{buffDef.Id}_token_ignore", tokenIgnoreString.ToString());
							dictIdAddOrder.Add($"{buffDef.Id}_token_ignore");
						}
					}
				}
			}

			// ORDER MATTERS, process the specific dictionaries.
			AppendStatDictionariesToString(sb, subAddActorDict, subMultActorDict, statAddActorDict, statMultActorDict, overrideStrings, dictIdAddOrder);
			AppendStatDictionariesToString(sb, subAddRunDict, subMultRunDict, statAddRunDict, statMultRunDict, overrideStrings, dictIdAddOrder);
			
			return sb.ToString();
		}

		public class ActorCombinedBuffStat<T>
			where T : StatType<T>
		{
			public StatType<T> statType;
			public DurationType highestDurationType;
			public int highestDuration;
			public float value;
			public string subStat;
			public ConditionDefinition condition;
			public string locKey;
			public bool hasUnviewedInstance;
			public SourceType sourceType;
			public string sourceId;

			/// <summary>
			/// The sub-stat is null for plain stat entries. The value is stored already scaled to
			/// display units when it is a percent.
			/// </summary>
			public ActorCombinedBuffStat(T statType, DurationType highestDurationType, int highestDuration, float value, string locKey, bool hasUnviewed,
				SourceType sourceType, string sourceId, string subStat = null, ConditionDefinition condition = null)
			{
				this.statType = statType;
				this.highestDurationType = highestDurationType;
				this.highestDuration = highestDuration;
				this.value = value;
				this.subStat = subStat;
				this.condition = condition;
				this.locKey = locKey;
				hasUnviewedInstance = hasUnviewed;
				this.sourceType = sourceType;
				this.sourceId = sourceId;
			}
		}
	}
}
