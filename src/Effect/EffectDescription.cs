/*
 * Builds localized tooltip text for effect definitions. GetDescription walks one EffectDefinition
 * field group by field group in a fixed order. It turns each non-zero or non-empty group into a
 * localized phrase through its local formatting helpers and joins the phrases with spaces or
 * newlines. GetSpecialStringsFromEffects looks across a list of effects for a group that one line
 * can summarize: affinity gains, an identical resistance bonus, or resist-conditioned effects
 * sharing one description. It removes that group from the caller's list and returns the summary.
 * When s_StoreIconDescs is set, the dot and token naming paths also record icon descriptions in
 * the shared s_StoredIconDescs list as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Condition;
using Assets.Code.Dot;
using Assets.Code.Duration;
using Assets.Code.Locale;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Quirk;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Stat;
using Assets.Code.Token;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Effect
{
	/// <summary>
	/// Holds no state except the two static icon-description fields, which every call shares.
	/// </summary>
	public static class EffectDescription
	{
		/// <summary>
		/// Accumulates icon descriptions across calls while s_StoreIconDescs is true. Entries are
		/// deduplicated by exact string match, and nothing here clears the list, so the caller has
		/// to reset it.
		/// </summary>
		public static List<string> s_StoredIconDescs = new List<string>();

		/// <summary>
		/// Read by dotTagToNameString and by the dot and token converters inside GetDescription;
		/// while it is false they record nothing.
		/// </summary>
		public static bool s_StoreIconDescs = false;

		/// <summary>
		/// Each of these three properties does a fresh localization lookup on every read and caches
		/// nothing.
		/// </summary>
		public static string AmountFormatSingular => Singleton<Localization>.Instance.GetString("token_amount_format_singular");

		public static string AmountFormatPlural => Singleton<Localization>.Instance.GetString("token_amount_format_plural");

		public static string AmountFormatRange => Singleton<Localization>.Instance.GetString("token_amount_format_range");

		/// <summary>
		/// Builds the key by appending the enum value's GetName result to the fixed prefix.
		/// </summary>
		private static string GetSkillEffectTypeLocKey(ActorDataEffectType skillEffectType)
		{
			return "skill_effect_type_" + skillEffectType.GetName();
		}

		/// <summary>
		/// Turns a base and a delta into an inclusive display range, so base 2 and delta 3 give
		/// 2..5. Ordering is not enforced, so a negative delta yields a max below the min.
		/// </summary>
		private static void GetIntBaseAndDeltaToRange(int baseValue, int deltaValue, out int minValue, out int maxValue)
		{
			minValue = baseValue;
			maxValue = baseValue + deltaValue;
		}

		/// <summary>
		/// Same rule for floats: base 1.5 and delta 0.5 give 1.5..2.0.
		/// </summary>
		private static void GetFloatBaseAndDeltaToRange(float baseValue, float deltaValue, out float minValue, out float maxValue)
		{
			minValue = baseValue;
			maxValue = baseValue + deltaValue;
		}

		/// <summary>
		/// Same rule for percent fields while they are still stored as fractions. Conversion to
		/// integers happens later, in nameAndPercentRange.
		/// </summary>
		private static void GetPercentBaseAndDeltaToRange(float basePercent, float deltaPercent, out float minPercent, out float maxPercent)
		{
			minPercent = basePercent;
			maxPercent = basePercent + deltaPercent;
		}

		/// <summary>
		/// Formats a localized pattern with one value. Without coloring, the float goes straight
		/// into string.Format. With coloring, the value is wrapped in a color tag and the whole
		/// tagged text becomes the pattern's argument; for example, 3 becomes the positive tag,
		/// then +3, then the closing tag.
		/// </summary>
		private static string EffectDescriptionPostColorValue(string id, float value, bool colorValue = false)
		{
			string format = Singleton<Localization>.Instance.GetString(id);
			if (!colorValue)
			{
				return string.Format(format, value);
			}
			string colorTag = null;
			string sign = "";
			string closeTag = "</color>";
			// Zero counts as positive and shows as +0. Negative values get no added sign because
			// their own formatting already carries the minus.
			if (value >= 0f)
			{
				colorTag = Singleton<Localization>.Instance.GetSubstitutedText("<color=#{positive_quirk}>");
				sign = "+";
			}
			else
			{
				colorTag = Singleton<Localization>.Instance.GetSubstitutedText("<color=#{negative_quirk}>");
			}
			string coloredValue = $"{colorTag}{sign}{value}{closeTag}";
			return string.Format(format, coloredValue);
		}

		/// <summary>
		/// Returns the display name of a dot tag. When recording is on, the stored entry is the
		/// name concatenated with the unglyphed name, so a tag named many times is stored only
		/// once.
		/// </summary>
		public static string dotTagToNameString(string dotTag)
		{
			string name = DotDescription.GetName(dotTag);
			if (s_StoreIconDescs)
			{
				string iconDesc = name + DotDescription.GetUnglyphedName(dotTag);
				if (!s_StoredIconDescs.Contains(iconDesc))
				{
					s_StoredIconDescs.Add(iconDesc);
				}
			}
			return name;
		}

		/// <summary>
		/// Assembles the tooltip for one effect. A non-empty override string from localization is
		/// returned as is and skips everything below. Otherwise each field group is tested in a
		/// fixed order and may append phrases, so the order of the blocks is the order of the text.
		/// isFriendlyTarget only changes the wording of plain moves; addLineOnActorDataEffect is
		/// only passed on to buff descriptions.
		/// </summary>
		public static string GetDescription(EffectDefinition def, bool isFriendlyTarget = false, bool addLineOnActorDataEffect = true)
		{
			// A field pair is shown when either its base or its delta is non-zero; both zero means
			// the effect does not use that field.
			bool ShouldDisplayIntBaseAndDelta(int baseValue, int deltaValue)
			{
				return baseValue != 0 || deltaValue != 0;
			}
			bool ShouldDisplayFloatBaseAndDelta(float baseValue, float deltaValue)
			{
				return baseValue != 0f || deltaValue != 0f;
			}
			bool ShouldDisplayPercentBaseAndDelta(float basePercent, float deltaPercent)
			{
				return ShouldDisplayFloatBaseAndDelta(basePercent, deltaPercent);
			}
			// Equal ends collapse to one number, so base 5 with delta 0 prints 5 rather than a
			// range.
			bool ShouldDisplayOnlyIntRangeMin(int minValue, int maxValue)
			{
				return minValue == maxValue;
			}
			bool ShouldDisplayOnlyFloatRangeMin(float minValue, float maxValue)
			{
				return minValue == maxValue;
			}
			string name(string stringId) => Singleton<Localization>.Instance.GetString(stringId);
			string nameAndInteger(string stringId, int value) => string.Format(Singleton<Localization>.Instance.GetString(stringId), value);
			// Chooses between two keys: the plain key formatted with the single value, or the same
			// key with _range appended, formatted with both ends. Example: add_turn 1 with range 2
			// gives 1..3, so effect_tooltip_add_turn_range is formatted with 1 and 3. Any key used
			// here needs a _range variant in the localization data.
			string nameAndIntRange(string stringId, int minValue, int maxValue)
			{
				if (!ShouldDisplayOnlyIntRangeMin(minValue, maxValue))
				{
					return string.Format(Singleton<Localization>.Instance.GetString(stringId + "_range"), minValue, maxValue);
				}
				return string.Format(Singleton<Localization>.Instance.GetString(stringId), minValue);
			}
			// Like nameAndIntRange, but with a trailing string argument. The string is the third
			// argument in the range form and the second in the single form, so the two localized
			// patterns must number their placeholders to match.
			string nameAndIntRangeAndString(string stringId, int minValue, int maxValue, string strValue)
			{
				if (!ShouldDisplayOnlyIntRangeMin(minValue, maxValue))
				{
					return string.Format(Singleton<Localization>.Instance.GetString(stringId + "_range"), minValue, maxValue, strValue);
				}
				return string.Format(Singleton<Localization>.Instance.GetString(stringId), minValue, strValue);
			}
			string nameAndFloatRange(string stringId, float minValue, float maxValue)
			{
				if (!ShouldDisplayOnlyFloatRangeMin(minValue, maxValue))
				{
					return string.Format(Singleton<Localization>.Instance.GetString(stringId + "_range"), minValue, maxValue);
				}
				return string.Format(Singleton<Localization>.Instance.GetString(stringId), minValue);
			}
			// Converts the stored fraction through MathUtils.Percent01ToInteger before formatting,
			// so the pattern always receives an integer.
			string nameAndPercent(string stringId, float percent)
			{
				int value = MathUtils.Percent01ToInteger(percent);
				return nameAndInteger(stringId, value);
			}
			// Both ends are converted before they are compared, so two fractions that convert to
			// the same integer show as a single value.
			string nameAndPercentRange(string stringId, float minPercent, float maxPercent)
			{
				int minValue = MathUtils.Percent01ToInteger(minPercent);
				int maxValue = MathUtils.Percent01ToInteger(maxPercent);
				return nameAndIntRange(stringId, minValue, maxValue);
			}
			string nameAndString(string stringId, string value) => string.Format(Singleton<Localization>.Instance.GetString(stringId), value);
			string nameAndTwoStrings(string stringId, string value1, string value2) => string.Format(Singleton<Localization>.Instance.GetString(stringId), value1, value2);
			// Returns the full dot description. Recording keys on the dot's m_Type, the same
			// name-plus-unglyphed form that dotTagToNameString records.
			Func<DotDefinition, string> dotToString = delegate(DotDefinition dotDef)
			{
				if (s_StoreIconDescs)
				{
					string iconDesc = DotDescription.GetName(dotDef.m_Type) + DotDescription.GetUnglyphedName(dotDef.m_Type);
					if (!s_StoredIconDescs.Contains(iconDesc))
					{
						s_StoredIconDescs.Add(iconDesc);
					}
				}
				return DotDescription.GetDescription(dotDef);
			};
			Func<ActorDataClass, string> actorDataClassToString = delegate(ActorDataClass actorDataClass)
			{
				string stringId = "actor_class_" + actorDataClass.Id;
				return Singleton<Localization>.Instance.GetString(stringId);
			};
			// Records the token's full description for the icon list but returns only its name
			// with the amount. The choice between a single value and a range is left to the
			// callee, which receives ShouldDisplayOnlyIntRangeMin.
			Func<TokenDefinition, int, int, string> tokenDefToString = delegate(TokenDefinition tokenDef, int minValue, int maxValue)
			{
				string description = TokenDescription.GetDescription(tokenDef);
				if (s_StoreIconDescs && !s_StoredIconDescs.Contains(description))
				{
					s_StoredIconDescs.Add(description);
				}
				return TokenDescription.GetNameStringWithIntRange(tokenDef, minValue, maxValue, ShouldDisplayOnlyIntRangeMin);
			};
			// Quirk names are requested with a null prefix in both quirk converters.
			Func<QuirkDefinition, string> quirkDefToString = delegate(QuirkDefinition quirkDef)
			{
				string prefix = null;
				return QuirkDescription.GetNameString(quirkDef, prefix);
			};
			Func<QuirkDefinition, int, int, string> quirkDefToStringWithRange = delegate(QuirkDefinition quirkDef, int minValue, int maxValue)
			{
				string prefix = null;
				return QuirkDescription.GetNameStringWithIntRange(quirkDef, prefix, minValue, maxValue, ShouldDisplayOnlyIntRangeMin);
			};
			Func<string, int, string> quirkTagToStringWithCount = (string quirkTag, int value) => QuirkDescription.GetTagStringWithCount(quirkTag, value);
			Func<string, int, int, string> quirkTagToStringWithRange = (string quirkTag, int minValue, int maxValue) => QuirkDescription.GetTagStringWithIntRange(quirkTag, minValue, maxValue, ShouldDisplayOnlyIntRangeMin);
			// The override lookup runs before any field is read, so an override also bypasses icon
			// recording and missing-definition warnings.
			string overrideText = Singleton<Localization>.Instance.TryGetString("effect_skill_" + def.m_Id + "_override", false);
			if (!string.IsNullOrEmpty(overrideText))
			{
				return overrideText;
			}
			StringBuilder returnDesc = new StringBuilder();
			// Separators go only between phrases. The first phrase gets none; later ones get a
			// newline when asked for and a space otherwise.
			void AddToReturn(string desc, bool newline = false)
			{
				if (returnDesc.Length > 0)
				{
					returnDesc.Append(newline ? '\n' : ' ');
				}
				returnDesc.Append(desc);
			}
			string GetBuffToString(BuffDefinition buffDef)
			{
				return BuffDescription.GetDescription(buffDef, addLineOnActorDataEffect);
			}
			// A missing library entry is only logged: that phrase is left out and the rest of the
			// description still builds.
			void LogMissingError(string defType, string defVar)
			{
				Debug.LogWarning("Missing " + defType + " for " + defVar + " in " + def.m_Id + ".");
			}
			if (ShouldDisplayIntBaseAndDelta(def.m_AddTurn, def.m_AddTurnRange))
			{
				GetIntBaseAndDeltaToRange(def.m_AddTurn, def.m_AddTurnRange, out var minValue, out var maxValue);
				AddToReturn(nameAndIntRange("effect_tooltip_add_turn", minValue, maxValue));
			}
			// The dot amount only gates this block; the text shows the dot's description, not the
			// amount.
			if (ShouldDisplayIntBaseAndDelta(def.m_DotAddAmount, def.m_DotAddAmountRange))
			{
				DotDefinition dotAddDef = SingletonMonoBehaviour<Library<string, DotDefinition>>.Instance.GetLibraryElement(def.m_DotAddId);
				if (dotAddDef != null)
				{
					AddToReturn(nameAndString("effect_tooltip_dot_add_amount", dotToString(dotAddDef)));
				}
				else
				{
					LogMissingError("DotDefinition", "m_DotAddId");
				}
			}
			if (ShouldDisplayIntBaseAndDelta(def.m_DotRemoveAmount, def.m_DotRemoveAmountRange))
			{
				DotDefinition dotRemoveDef = SingletonMonoBehaviour<Library<string, DotDefinition>>.Instance.GetLibraryElement(def.m_DotRemoveId);
				if (dotRemoveDef != null)
				{
					AddToReturn(nameAndString("effect_tooltip_dot_remove_amount", dotToString(dotRemoveDef)));
				}
				else
				{
					LogMissingError("DotDefinition", "m_DotRemoveId");
				}
			}
			// Flat health values are formatted as float ranges, while the percent blocks below
			// convert to integers first.
			if (ShouldDisplayFloatBaseAndDelta(def.m_HealthDamageAmount, def.m_HealthDamageAmountRange))
			{
				GetFloatBaseAndDeltaToRange(def.m_HealthDamageAmount, def.m_HealthDamageAmountRange, out var minValue, out var maxValue);
				AddToReturn(nameAndFloatRange("effect_tooltip_health_damage_amount", minValue, maxValue));
			}
			if (ShouldDisplayPercentBaseAndDelta(def.m_HealthDamagePercent, def.m_HealthDamagePercentRange))
			{
				GetPercentBaseAndDeltaToRange(def.m_HealthDamagePercent, def.m_HealthDamagePercentRange, out var minPercent, out var maxPercent);
				AddToReturn(nameAndPercentRange("effect_tooltip_health_damage_percent", minPercent, maxPercent));
			}
			if (ShouldDisplayPercentBaseAndDelta(def.m_HealthDamageDownToPercent, def.m_HealthDamageDownToPercentRange))
			{
				GetPercentBaseAndDeltaToRange(def.m_HealthDamageDownToPercent, def.m_HealthDamageDownToPercentRange, out var minPercent, out var maxPercent);
				AddToReturn(nameAndPercentRange("effect_tooltip_health_damage_down_to_percent", minPercent, maxPercent));
			}
			if (ShouldDisplayFloatBaseAndDelta(def.m_HealthHealAmount, def.m_HealthHealAmountRange))
			{
				GetFloatBaseAndDeltaToRange(def.m_HealthHealAmount, def.m_HealthHealAmountRange, out var minValue, out var maxValue);
				AddToReturn(nameAndFloatRange("effect_tooltip_health_heal_amount", minValue, maxValue));
			}
			if (ShouldDisplayPercentBaseAndDelta(def.m_HealthHealPercent, def.m_HealthHealPercentRange))
			{
				GetPercentBaseAndDeltaToRange(def.m_HealthHealPercent, def.m_HealthHealPercentRange, out var minPercent, out var maxPercent);
				AddToReturn(nameAndPercentRange("effect_tooltip_health_heal_percent", minPercent, maxPercent));
			}
			if (ShouldDisplayPercentBaseAndDelta(def.m_HealthHealUpToPercent, def.m_HealthHealUpToPercentRange))
			{
				GetPercentBaseAndDeltaToRange(def.m_HealthHealUpToPercent, def.m_HealthHealUpToPercentRange, out var minPercent, out var maxPercent);
				AddToReturn(nameAndPercentRange("effect_tooltip_health_heal_up_to_percent", minPercent, maxPercent));
			}
			// A class change needs a non-empty id and a library hit; a failed lookup logs a
			// warning and adds nothing.
			if (!string.IsNullOrEmpty(def.m_ChangeClassActorId))
			{
				ActorDataClass changeClassDef = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(def.m_ChangeClassActorId);
				if (changeClassDef != null)
				{
					AddToReturn(nameAndString("effect_tooltip_change_class_actor_id", actorDataClassToString(changeClassDef)));
				}
				else
				{
					LogMissingError("ActorDataClass", "m_ChangeClassActorId");
				}
			}
			// This list is read without a null check, so it must be non-null. All tag names are
			// joined with no separator into one phrase.
			if (def.m_DotRemoveAllTags.Count > 0)
			{
				string removeAllTagNames = string.Empty;
				foreach (string dotRemoveAllTag in def.m_DotRemoveAllTags)
				{
					removeAllTagNames += dotTagToNameString(dotRemoveAllTag);
				}
				AddToReturn(nameAndString("effect_tooltip_dot_remove_all_tags", removeAllTagNames));
			}
			if (def.m_DotRemoveAllTypes.Count > 0)
			{
				string removeAllTypeNames = string.Empty;
				foreach (string dotRemoveAllType in def.m_DotRemoveAllTypes)
				{
					removeAllTypeNames += dotTagToNameString(dotRemoveAllType);
				}
				AddToReturn(nameAndString("effect_tooltip_dot_remove_all_types", removeAllTypeNames));
			}
			// Steal lists are only null-checked, so an empty list adds nothing. With more than one
			// tag, each phrase starts a new line. An amount of exactly 1 with no range uses the
			// singular key and shows no number.
			if (def.m_DotStealTags != null)
			{
				bool dotStealNewline = def.m_DotStealTags.Count > 1;
				if (def.m_DotStealAmount == 1 && def.m_DotStealAmountRange == 0)
				{
					foreach (string dotStealTag in def.m_DotStealTags)
					{
						AddToReturn(nameAndString("effect_tooltip_dot_steal_tag", dotTagToNameString(dotStealTag)), dotStealNewline);
					}
				}
				else
				{
					// Any other amount takes the range path. Amount 2 with range 0 gives min = max
					// = 2 and falls back to the singular key without a number. Amount 1 with range
					// 2 gives 1..3, so effect_tooltip_dot_steal_tags_range is formatted with 1, 3
					// and the tag name.
					GetIntBaseAndDeltaToRange(def.m_DotStealAmount, def.m_DotStealAmountRange, out var minValue, out var maxValue);
					foreach (string dotStealTag in def.m_DotStealTags)
					{
						if (minValue == maxValue)
						{
							AddToReturn(nameAndString("effect_tooltip_dot_steal_tag", dotTagToNameString(dotStealTag)), dotStealNewline);
						}
						else
						{
							AddToReturn(nameAndIntRangeAndString("effect_tooltip_dot_steal_tags", minValue, maxValue, dotTagToNameString(dotStealTag)), dotStealNewline);
						}
					}
				}
			}
			// Copy tags follow the same rules as steal tags, using the copy keys.
			if (def.m_DotCopyTags != null)
			{
				bool dotCopyNewline = def.m_DotCopyTags.Count > 1;
				if (def.m_DotCopyAmount == 1 && def.m_DotCopyAmountRange == 0)
				{
					foreach (string dotCopyTag in def.m_DotCopyTags)
					{
						AddToReturn(nameAndString("effect_tooltip_dot_copy_tag", dotTagToNameString(dotCopyTag)), dotCopyNewline);
					}
				}
				else
				{
					GetIntBaseAndDeltaToRange(def.m_DotCopyAmount, def.m_DotCopyAmountRange, out var minValue, out var maxValue);
					foreach (string dotCopyTag in def.m_DotCopyTags)
					{
						if (minValue == maxValue)
						{
							AddToReturn(nameAndString("effect_tooltip_dot_copy_tag", dotTagToNameString(dotCopyTag)), dotCopyNewline);
						}
						else
						{
							AddToReturn(nameAndIntRangeAndString("effect_tooltip_dot_copy_tags", minValue, maxValue, dotTagToNameString(dotCopyTag)), dotCopyNewline);
						}
					}
				}
			}
			// Each buff phrase is forced onto its own line and wraps that buff's own description.
			if (def.Buffs.Count > 0)
			{
				foreach (BuffDefinition buffDef in def.Buffs)
				{
					string buffDesc = GetBuffToString(buffDef);
					AddToReturn(nameAndString("effect_tooltip_buff", buffDesc), newline: true);
				}
			}
			// Only the first tag in this list is named. It is named through the dot-tag helper,
			// which may also record an icon entry.
			if (def.m_BuffRemoveAllTags.Count > 0)
			{
				string buffTagName = dotTagToNameString(def.m_BuffRemoveAllTags[0]);
				AddToReturn(nameAndString("effect_tooltip_buff_remove_all_tags", buffTagName));
			}
			// The tag key is pluralized from the base amount alone, so amount 1 with a range keeps
			// the singular tag name. An amount of 99 or more switches to the remove-all phrase,
			// which shows no number.
			if (!string.IsNullOrEmpty(def.m_BuffRemoveTag))
			{
				string buffTagKey = "buff_tag_" + def.m_BuffRemoveTag;
				if (def.m_BuffRemoveAmount > 1)
				{
					buffTagKey = LocalizationUtil.GetPluralizationKey(buffTagKey, def.m_BuffRemoveAmount);
				}
				if (def.m_BuffRemoveAmount >= 99)
				{
					AddToReturn(nameAndString("effect_tooltip_buff_remove_all_tags", Singleton<Localization>.Instance.GetString(buffTagKey)));
				}
				else
				{
					string removeTagKey = "effect_tooltip_buff_remove_tag";
					if (def.m_BuffRemoveAmount > 1)
					{
						removeTagKey = LocalizationUtil.GetPluralizationKey(removeTagKey, def.m_BuffRemoveAmount);
					}
					// Example: amount 2 with range 1 gives 2..3, so the pluralized remove key gets
					// _range appended and receives 2, 3 and the tag name.
					GetIntBaseAndDeltaToRange(def.m_BuffRemoveAmount, def.m_BuffRemoveAmountRange, out var minValue, out var maxValue);
					AddToReturn(nameAndIntRangeAndString(removeTagKey, minValue, maxValue, Singleton<Localization>.Instance.GetString(buffTagKey)));
				}
			}
			// Each attached quirk adds one phrase that names only a category: the disease
			// resistance icon string when the quirk carries the disease tag, otherwise the generic
			// quirk source label.
			if (def.Quirks.Count > 0)
			{
				foreach (QuirkDefinition quirk in def.Quirks)
				{
					if (ListUtils.Contains(quirk.Tags, "disease"))
					{
						AddToReturn(nameAndString("effect_tooltip_add_quirk", Singleton<Localization>.Instance.GetString("actor_stat_type_resistance_disease_icon")));
					}
					else
					{
						AddToReturn(nameAndString("effect_tooltip_add_quirk", Singleton<Localization>.Instance.GetString("stat_source_type_quirk")));
					}
				}
			}
			// With m_ShowValue set, the quirk tag shows its range; without it, the count is fixed
			// at 1 whatever amount is stored.
			if (!string.IsNullOrEmpty(def.m_QuirkAddTag) && ShouldDisplayIntBaseAndDelta(def.m_QuirkAddAmount, def.m_QuirkAddAmountRange))
			{
				if (def.m_ShowValue)
				{
					GetIntBaseAndDeltaToRange(def.m_QuirkAddAmount, def.m_QuirkAddAmountRange, out var minValue, out var maxValue);
					AddToReturn(nameAndString("effect_tooltip_add_quirk", quirkTagToStringWithRange(def.m_QuirkAddTag, minValue, maxValue)));
				}
				else
				{
					AddToReturn(nameAndString("effect_tooltip_add_quirk", quirkTagToStringWithCount(def.m_QuirkAddTag, 1)));
				}
			}
			// This block shares m_QuirkRemoveAmount with the id-based quirk removal further down,
			// so an effect with both a tag and an id gets both phrases.
			if (!string.IsNullOrEmpty(def.m_QuirkRemoveTag) && ShouldDisplayIntBaseAndDelta(def.m_QuirkRemoveAmount, def.m_QuirkRemoveAmountRange))
			{
				if (def.m_ShowValue)
				{
					GetIntBaseAndDeltaToRange(def.m_QuirkRemoveAmount, def.m_QuirkRemoveAmountRange, out var minValue, out var maxValue);
					AddToReturn(nameAndString("effect_tooltip_remove_quirk", quirkTagToStringWithRange(def.m_QuirkRemoveTag, minValue, maxValue)));
				}
				else
				{
					AddToReturn(nameAndString("effect_tooltip_remove_quirk", quirkTagToStringWithCount(def.m_QuirkRemoveTag, 1)));
				}
			}
			// Shown uncolored; any non-zero multiplier, positive or negative, appears.
			if (def.m_DotApplyAllEffectMultiplier != 0f)
			{
				AddToReturn(EffectDescriptionPostColorValue("effect_tooltip_dot_apply_all_effect_multiplier", def.m_DotApplyAllEffectMultiplier));
			}
			if (def.m_IsKill)
			{
				AddToReturn(name("effect_tooltip_is_kill"));
			}
			if (def.m_ClearSkillCooldowns)
			{
				AddToReturn(name("effect_clear_skill_cooldowns"));
			}
			// A positive move range turns the move into a span. Move -3 with range 2 gives moveEnd
			// -1 and the forward phrase with 1..3. Move 1 with range 2 gives the backward phrase
			// with 1..3. This path ignores isFriendlyTarget, and a zero move with a range adds
			// nothing.
			if (def.m_MoveRange > 0)
			{
				int moveEnd = def.m_Move + def.m_MoveRange;
				if (def.m_Move < 0)
				{
					AddToReturn(nameAndIntRange("effect_tooltip_move_forward", -moveEnd, -def.m_Move));
				}
				else if (def.m_Move > 0)
				{
					AddToReturn(nameAndIntRange("effect_tooltip_move_backward", def.m_Move, moveEnd));
				}
			}
			else if (def.m_Move < 0)
			{
				// Without a range, friendly targets get the move wording and others get the target
				// wording; a negative move is flipped to a positive count.
				string stringId = null;
				stringId = (isFriendlyTarget ? "effect_tooltip_move_forward" : "effect_tooltip_target_forward");
				AddToReturn(nameAndInteger(stringId, -def.m_Move));
			}
			else if (def.m_Move > 0)
			{
				string stringId2 = null;
				stringId2 = (isFriendlyTarget ? "effect_tooltip_move_backward" : "effect_tooltip_target_backward");
				AddToReturn(nameAndInteger(stringId2, def.m_Move));
			}
			if (def.m_Shuffle)
			{
				AddToReturn(name("effect_tooltip_shuffle"));
			}
			// COUNT serves as the no-sort value. Any other value selects a key built from the
			// lower-cased enum name.
			if (def.m_SortType != ActorSortType.COUNT)
			{
				AddToReturn(name("effect_tooltip_sort_" + def.m_SortType.ToString().ToLowerInvariant()));
			}
			if (!string.IsNullOrEmpty(def.m_SummonClassActorId))
			{
				ActorDataClass summonClassDef = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(def.m_SummonClassActorId);
				if (summonClassDef != null)
				{
					AddToReturn(nameAndString("effect_tooltip_summon_class_actor_id", actorDataClassToString(summonClassDef)));
				}
				else
				{
					LogMissingError("ActorDataClass", "m_SummonClassActorId");
				}
			}
			// Without m_ShowValue, the token is named with a fixed amount of 1, which collapses to
			// the single form.
			if (!string.IsNullOrEmpty(def.m_TokenAddId) && ShouldDisplayIntBaseAndDelta(def.m_TokenAddAmount, def.m_TokenAddAmountRange))
			{
				TokenDefinition tokenAddDef = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(def.m_TokenAddId);
				if (tokenAddDef != null)
				{
					if (def.m_ShowValue)
					{
						GetIntBaseAndDeltaToRange(def.m_TokenAddAmount, def.m_TokenAddAmountRange, out var minValue, out var maxValue);
						AddToReturn(nameAndString("effect_tooltip_token_add_amount", tokenDefToString(tokenAddDef, minValue, maxValue)));
					}
					else
					{
						AddToReturn(nameAndString("effect_tooltip_token_add_amount", tokenDefToString(tokenAddDef, 1, 1)));
					}
				}
				else
				{
					LogMissingError("TokenDefinition", "m_TokenAddId");
				}
			}
			// Unlike the id path, this has no amount gate: a non-empty tag always adds a phrase,
			// even when the amount is 0. Pluralization follows the base amount, and the _range
			// suffix follows the range.
			if (!string.IsNullOrEmpty(def.m_TokenAddTag))
			{
				string tokenAddTagKey = "effect_tooltip_token_add_tag";
				if (def.m_TokenAddAmount > 1)
				{
					tokenAddTagKey = LocalizationUtil.GetPluralizationKey(tokenAddTagKey, def.m_TokenAddAmount);
				}
				GetIntBaseAndDeltaToRange(def.m_TokenAddAmount, def.m_TokenAddAmountRange, out var minValue, out var maxValue);
				AddToReturn(nameAndIntRangeAndString(tokenAddTagKey, minValue, maxValue, Singleton<Localization>.Instance.GetString("token_add_tag_" + def.m_TokenAddTag)));
			}
			// Both range pairs come from the same convert fields, so the from and to amounts
			// always match. Dot-tag sources come first, then token-id sources, each on its own
			// line. An unknown source token logs the id itself rather than a field name and skips
			// only that line.
			if (!string.IsNullOrEmpty(def.m_TokenConvertToId))
			{
				TokenDefinition convertToDef = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(def.m_TokenConvertToId);
				if (convertToDef != null)
				{
					GetIntBaseAndDeltaToRange(def.m_TokenConvertAmount, def.m_TokenConvertAmountRange, out var convertFromMin, out var convertFromMax);
					GetIntBaseAndDeltaToRange(def.m_TokenConvertAmount, def.m_TokenConvertAmountRange, out var convertToMin, out var convertToMax);
					foreach (string dotTag in def.m_TokenConvertFromDotTags)
					{
						AddToReturn(nameAndTwoStrings("effect_tooltip_dot_to_token_convert_amount", dotTagToNameString(dotTag), tokenDefToString(convertToDef, convertToMin, convertToMax)), newline: true);
					}
					foreach (string convertFromId in def.m_TokenConvertFromTokenIds)
					{
						TokenDefinition convertFromDef = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(convertFromId);
						if (convertFromDef != null)
						{
							AddToReturn(nameAndTwoStrings("effect_tooltip_token_convert_amount", tokenDefToString(convertFromDef, convertFromMin, convertFromMax), tokenDefToString(convertToDef, convertToMin, convertToMax)), newline: true);
						}
						else
						{
							LogMissingError("TokenDefinition", convertFromId);
						}
					}
				}
				else
				{
					LogMissingError("TokenDefinition", "m_TokenConvertToId");
				}
			}
			if (!string.IsNullOrEmpty(def.m_TokenRemoveId) && ShouldDisplayIntBaseAndDelta(def.m_TokenRemoveAmount, def.m_TokenRemoveAmountRange))
			{
				TokenDefinition tokenRemoveDef = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(def.m_TokenRemoveId);
				if (tokenRemoveDef != null)
				{
					if (def.m_ShowValue)
					{
						GetIntBaseAndDeltaToRange(def.m_TokenRemoveAmount, def.m_TokenRemoveAmountRange, out var minValue, out var maxValue);
						AddToReturn(nameAndString("effect_tooltip_token_remove_amount", tokenDefToString(tokenRemoveDef, minValue, maxValue)));
					}
					else
					{
						AddToReturn(nameAndString("effect_tooltip_token_remove_amount", tokenDefToString(tokenRemoveDef, 1, 1)));
					}
				}
				else
				{
					LogMissingError("TokenDefinition", "m_TokenRemoveId");
				}
			}
			// Same pattern as buff tag removal: the base amount chooses pluralization, and 99 or
			// more chooses the remove-all phrase.
			if (!string.IsNullOrEmpty(def.m_TokenRemoveTag))
			{
				string tokenTagKey = "token_tag_" + def.m_TokenRemoveTag;
				if (def.m_TokenRemoveAmount > 1)
				{
					tokenTagKey = LocalizationUtil.GetPluralizationKey(tokenTagKey, def.m_TokenRemoveAmount);
				}
				if (def.m_TokenRemoveAmount >= 99)
				{
					AddToReturn(nameAndString("effect_tooltip_token_remove_all_tag", Singleton<Localization>.Instance.GetString(tokenTagKey)));
				}
				else
				{
					string tokenRemoveTagKey = "effect_tooltip_token_remove_tag";
					if (def.m_TokenRemoveAmount > 1)
					{
						tokenRemoveTagKey = LocalizationUtil.GetPluralizationKey(tokenRemoveTagKey, def.m_TokenRemoveAmount);
					}
					GetIntBaseAndDeltaToRange(def.m_TokenRemoveAmount, def.m_TokenRemoveAmountRange, out var minValue, out var maxValue);
					AddToReturn(nameAndIntRangeAndString(tokenRemoveTagKey, minValue, maxValue, Singleton<Localization>.Instance.GetString(tokenTagKey)));
				}
			}
			// An amount of exactly 1 with no range uses the singular key for each tag. Otherwise
			// each tag gets either the steal-all phrase, when the amount is 99 or more, or a key
			// pluralized from the range maximum. For example, amount 2 with range 1 uses 3 as the
			// plural count and shows 2..3.
			if (def.m_TokenStealTags != null)
			{
				bool tokenStealNewline = def.m_TokenStealTags.Count > 1;
				string tokenStealKey = "effect_tooltip_token_steal_tag";
				if (def.m_TokenStealAmount == 1 && def.m_TokenStealAmountRange == 0)
				{
					foreach (string tokenStealTag in def.m_TokenStealTags)
					{
						string tokenTagKey = "token_tag_" + tokenStealTag;
						AddToReturn(nameAndString(tokenStealKey, Singleton<Localization>.Instance.GetString(tokenTagKey)), tokenStealNewline);
					}
				}
				else
				{
					foreach (string tokenStealTag in def.m_TokenStealTags)
					{
						string tokenTagKey = "token_tag_" + tokenStealTag;
						if (def.m_TokenStealAmount >= 99)
						{
							// The key is reassigned here and persists for later tags in this loop,
							// so an "all" key carries over to them.
							tokenStealKey = "effect_tooltip_token_steal_all_tag";
							// The steal-all phrase is appended without the newline flag, so these
							// tags are space-separated even when several are listed.
							AddToReturn(nameAndString(tokenStealKey, Singleton<Localization>.Instance.GetString(tokenTagKey)));
						}
						else
						{
							GetIntBaseAndDeltaToRange(def.m_TokenStealAmount, def.m_TokenStealAmountRange, out var minValue, out var maxValue);
							tokenStealKey = LocalizationUtil.GetPluralizationKey("effect_tooltip_token_steal_tag", maxValue);
							AddToReturn(nameAndIntRangeAndString(tokenStealKey, minValue, maxValue, Singleton<Localization>.Instance.GetString(tokenTagKey)), tokenStealNewline);
						}
					}
				}
			}
			// Copy follows the steal rules exactly, including the key carrying over between tags,
			// but uses the copy keys.
			if (def.m_TokenCopyTags != null)
			{
				bool tokenCopyNewline = def.m_TokenCopyTags.Count > 1;
				string tokenCopyKey = "effect_tooltip_token_copy_tag";
				if (def.m_TokenCopyAmount == 1 && def.m_TokenCopyAmountRange == 0)
				{
					foreach (string tokenCopyTag in def.m_TokenCopyTags)
					{
						string tokenTagKey = "token_tag_" + tokenCopyTag;
						AddToReturn(nameAndString(tokenCopyKey, Singleton<Localization>.Instance.GetString(tokenTagKey)), tokenCopyNewline);
					}
				}
				else
				{
					foreach (string tokenCopyTag in def.m_TokenCopyTags)
					{
						string tokenTagKey = "token_tag_" + tokenCopyTag;
						if (def.m_TokenCopyAmount >= 99)
						{
							tokenCopyKey = "effect_tooltip_token_copy_all_tag";
							AddToReturn(nameAndString(tokenCopyKey, Singleton<Localization>.Instance.GetString(tokenTagKey)));
						}
						else
						{
							GetIntBaseAndDeltaToRange(def.m_TokenCopyAmount, def.m_TokenCopyAmountRange, out var minValue, out var maxValue);
							tokenCopyKey = LocalizationUtil.GetPluralizationKey("effect_tooltip_token_copy_tag", maxValue);
							AddToReturn(nameAndIntRangeAndString(tokenCopyKey, minValue, maxValue, Singleton<Localization>.Instance.GetString(tokenTagKey)), tokenCopyNewline);
						}
					}
				}
			}
			// Id-based quirk removal is worded through effect_tooltip_token_remove_amount. Without
			// m_ShowValue, the quirk name is shown with no amount.
			if (!string.IsNullOrEmpty(def.m_QuirkRemoveId) && ShouldDisplayIntBaseAndDelta(def.m_QuirkRemoveAmount, def.m_QuirkRemoveAmountRange))
			{
				QuirkDefinition quirkRemoveDef = SingletonMonoBehaviour<Library<string, QuirkDefinition>>.Instance.GetLibraryElement(def.m_QuirkRemoveId);
				if (quirkRemoveDef != null)
				{
					if (def.m_ShowValue)
					{
						GetIntBaseAndDeltaToRange(def.m_QuirkRemoveAmount, def.m_QuirkRemoveAmountRange, out var minValue, out var maxValue);
						AddToReturn(nameAndString("effect_tooltip_token_remove_amount", quirkDefToStringWithRange(quirkRemoveDef, minValue, maxValue)));
					}
					else
					{
						AddToReturn(nameAndString("effect_tooltip_token_remove_amount", quirkDefToString(quirkRemoveDef)));
					}
				}
				else
				{
					LogMissingError("QuirkDefinition", "m_QuirkRemoveId");
				}
			}
			// Each loot id becomes its own phrase from a key built on the id. A non-empty loot
			// list also suppresses the chance phrase at the end.
			if (def.m_LootIds.Count > 0)
			{
				foreach (string lootId in def.m_LootIds)
				{
					AddToReturn(name("effect_tooltip_loot_id_" + lootId));
				}
			}
			// The gate accepts a range, but icons are counted from m_AffinityLeaningChange alone,
			// so a zero change with a non-zero range adds nothing. Icons go straight into the
			// builder with no separator; a change of -2 adds two negative icons directly after the
			// previous text.
			if (ShouldDisplayIntBaseAndDelta(def.m_AffinityLeaningChange, def.m_AffinityLeaningChangeRange))
			{
				if (def.m_AffinityLeaningChange > 0)
				{
					for (int i = 0; i < def.m_AffinityLeaningChange; i++)
					{
						returnDesc.Append(Singleton<Localization>.Instance.GetString("positive_affinity_icon"));
					}
				}
				else if (def.m_AffinityLeaningChange < 0)
				{
					for (int i = 0; i > def.m_AffinityLeaningChange; i--)
					{
						returnDesc.Append(Singleton<Localization>.Instance.GetString("negative_affinity_icon"));
					}
				}
			}
			// Stress values are plain float ranges and follow the same single-or-range rule as
			// health amounts.
			if (ShouldDisplayFloatBaseAndDelta(def.m_StressDamage, def.m_StressDamageRange))
			{
				GetFloatBaseAndDeltaToRange(def.m_StressDamage, def.m_StressDamageRange, out var minValue, out var maxValue);
				AddToReturn(nameAndFloatRange("effect_tooltip_stress_damage", minValue, maxValue));
			}
			if (ShouldDisplayFloatBaseAndDelta(def.m_StressDamageUpTo, def.m_StressDamageUpToRange))
			{
				GetFloatBaseAndDeltaToRange(def.m_StressDamageUpTo, def.m_StressDamageUpToRange, out var minValue, out var maxValue);
				AddToReturn(nameAndFloatRange("effect_tooltip_stress_damage_up_to", minValue, maxValue));
			}
			if (ShouldDisplayFloatBaseAndDelta(def.m_StressDamageDownFromMax, def.m_StressDamageDownFromMaxRange))
			{
				GetFloatBaseAndDeltaToRange(def.m_StressDamageDownFromMax, def.m_StressDamageDownFromMaxRange, out var minValue, out var maxValue);
				AddToReturn(nameAndFloatRange("effect_tooltip_stress_damage_down_from_max", minValue, maxValue));
			}
			if (ShouldDisplayFloatBaseAndDelta(def.m_StressHeal, def.m_StressHealRange))
			{
				GetFloatBaseAndDeltaToRange(def.m_StressHeal, def.m_StressHealRange, out var minValue, out var maxValue);
				AddToReturn(nameAndFloatRange("effect_tooltip_stress_heal", minValue, maxValue));
			}
			if (ShouldDisplayFloatBaseAndDelta(def.m_StressHealDownTo, def.m_StressHealDownToRange))
			{
				GetFloatBaseAndDeltaToRange(def.m_StressHealDownTo, def.m_StressHealDownToRange, out var minValue, out var maxValue);
				AddToReturn(nameAndFloatRange("effect_tooltip_stress_heal_down_to", minValue, maxValue));
			}
			if (ShouldDisplayFloatBaseAndDelta(def.m_StressHealDownFromMax, def.m_StressHealDownFromMaxRange))
			{
				GetFloatBaseAndDeltaToRange(def.m_StressHealDownFromMax, def.m_StressHealDownFromMaxRange, out var minValue, out var maxValue);
				AddToReturn(nameAndFloatRange("effect_tooltip_stress_heal_down_from_max", minValue, maxValue));
			}
			// Run values of zero are skipped. m_RunValuesIsSetTo picks the set-to or change key
			// for each value type. The value is colored and signed, so -1 in change mode goes into
			// that type's change key in negative color.
			foreach (KeyValuePair<RunValueType, float> runValue in def.RunValues)
			{
				RunValueType key = runValue.Key;
				float value = runValue.Value;
				if (value != 0f)
				{
					if (def.m_RunValuesIsSetTo)
					{
						AddToReturn(EffectDescriptionPostColorValue("effect_tooltip_" + key.GetName() + "_set_to", value, colorValue: true));
					}
					else
					{
						AddToReturn(EffectDescriptionPostColorValue("effect_tooltip_" + key.GetName() + "_change", value, colorValue: true));
					}
				}
			}
			// Chance is shown only when it lies strictly between 0 and 1, so a zero or certain
			// chance prints nothing, and it is never shown for loot effects. The suffix flag picks
			// the per-round wording.
			if (def.m_Chance > 0f && def.m_Chance < 1f && def.m_LootIds.Count == 0)
			{
				if (def.m_ChancePerRoundSuffix)
				{
					AddToReturn(nameAndPercent("effect_tooltip_chance_per_round", def.m_Chance));
				}
				else
				{
					AddToReturn(nameAndPercent("effect_tooltip_pct", def.m_Chance));
				}
			}
			// An effect with no displayable fields returns an empty string.
			return returnDesc.ToString();
		}

		/// <summary>
		/// Looks for one bundle that can summarize several effects in a single line. It scans the
		/// visible effects once, collects three candidate groups, then tries them in order:
		/// affinity, shared resistance bonus, shared resist-condition description. The first group
		/// that qualifies is removed from the caller's list, which this method mutates, and its
		/// text is returned.
		/// </summary>
		public static string GetSpecialStringsFromEffects(List<SourceDefinition<EffectDefinition>> effects)
		{
			// Zero doubles as "unset" for these two trackers.
			int minAffinityChange = 0;
			int maxAffinityChange = 0;
			int affinityEffectCount = 0;
			// Only resistance stats are examined; statType never changes.
			ActorStatType statType = ActorStatType.RESISTANCE;
			// The first non-zero resistance value found fixes resistValue, and only sub-stats with
			// exactly that value join the bundle.
			float resistValue = 0f;
			bool untilInnStart = false;
			List<string> resistSubTypes = null;
			List<string> resistConditionStrings = null;
			string bundledDescription = string.Empty;
			List<ConditionDefinition> extraConditions = null;
			List<SourceDefinition<EffectDefinition>> bundledEffects = null;
			List<SourceDefinition<EffectDefinition>> resistStatEffects = new List<SourceDefinition<EffectDefinition>>();
			List<SourceDefinition<EffectDefinition>> resistConditionEffects = new List<SourceDefinition<EffectDefinition>>();
			foreach (SourceDefinition<EffectDefinition> effect in effects)
			{
				if (!effect.Definition.m_IsVisible)
				{
					continue;
				}
				// Effects whose chance multiplier sub-types include affinity_positive count toward
				// the affinity bundle. Because 0 means unset, changes 1 then 3 give min 1 and max
				// 3, but a change of 0 leaves the next effect free to overwrite either end.
				if (ListUtils.Contains(effect.Definition.ChanceMultiplierStatSubTypes, "affinity_positive"))
				{
					affinityEffectCount++;
					if (effect.Definition.m_AffinityLeaningChange > maxAffinityChange || maxAffinityChange == 0)
					{
						maxAffinityChange = effect.Definition.m_AffinityLeaningChange;
					}
					if (effect.Definition.m_AffinityLeaningChange < minAffinityChange || minAffinityChange == 0)
					{
						minAffinityChange = effect.Definition.m_AffinityLeaningChange;
					}
					if (bundledEffects == null)
					{
						bundledEffects = new List<SourceDefinition<EffectDefinition>>();
					}
					ListUtils.AddIfDoesntContain(bundledEffects, effect);
				}
				// Every buff with stats is checked. An INN_START duration on any of them sets
				// untilInnStart, even if that buff adds no resistance.
				if (effect.Definition.Buffs != null && effect.Definition.Buffs.Count > 0)
				{
					foreach (BuffDefinition buff in effect.Definition.Buffs)
					{
						if (buff.ActorDataStats == null)
						{
							continue;
						}
						untilInnStart |= buff.DurationType == DurationType.INN_START;
						IReadOnlyStatContainer<ActorStatType> statContainer = buff.ActorDataStats.StatContainer;
						foreach (string statSubStatKey in statContainer.GetStatSubStatKeys(statType))
						{
							float statAddValue = statContainer.GetStatAddValue(statType, statSubStatKey);
							// Example: sub-stats valued 0.1, 0.1 and 0.2, in that order, keep the
							// first two; the third differs and is skipped. Sub-types are added
							// without a duplicate check.
							if (!(statAddValue == 0f) && (statAddValue == resistValue || resistValue == 0f))
							{
								if (resistSubTypes == null)
								{
									resistSubTypes = new List<string>();
									resistValue = statAddValue;
								}
								if (bundledEffects == null)
								{
									bundledEffects = new List<SourceDefinition<EffectDefinition>>();
								}
								ListUtils.AddIfDoesntContain(bundledEffects, effect);
								ListUtils.AddIfDoesntContain(resistStatEffects, effect);
								resistSubTypes.Add(statSubStatKey);
							}
						}
					}
				}
				// Only effects whose first condition is RESIST_TAG or RESIST get past this point.
				// The affinity and buff checks above have already run, so one effect can land in
				// several groups.
				if (effect.Definition.AllConditions == null || effect.Definition.AllConditions.Count <= 0 || (effect.Definition.AllConditions[0].ConditionType != ConditionType.RESIST_TAG && effect.Definition.AllConditions[0].ConditionType != ConditionType.RESIST))
				{
					continue;
				}
				if (bundledEffects == null)
				{
					bundledEffects = new List<SourceDefinition<EffectDefinition>>();
				}
				if (resistConditionStrings == null)
				{
					resistConditionStrings = new List<string>();
				}
				bool conditionsMatch = true;
				// Conditions after the first count as extras. The first effect that has extras
				// stores them. A later effect matches only if each of its extras is already in
				// that stored list; an effect with no extras always matches.
				if (effect.Definition.AllConditions.Count > 1)
				{
					if (extraConditions == null)
					{
						extraConditions = new List<ConditionDefinition>();
						for (int i = 1; i < effect.Definition.AllConditions.Count; i++)
						{
							extraConditions.Add(effect.Definition.AllConditions[i]);
						}
					}
					else
					{
						for (int j = 1; j < effect.Definition.AllConditions.Count; j++)
						{
							ConditionDefinition conditionDefinition = effect.Definition.AllConditions[j];
							if (!extraConditions.Contains(conditionDefinition))
							{
								conditionsMatch = false;
								break;
							}
						}
					}
				}
				// The description is built with friendly wording and without the buff line option,
				// so that equal effects produce equal text for the comparison below.
				string description = GetDescription(effect.Definition, isFriendlyTarget: true, addLineOnActorDataEffect: false);
				// Only effects whose text equals the first accepted description join the bundle;
				// those that differ stay in the caller's list. string.Compare here is
				// culture-sensitive.
				if ((string.IsNullOrEmpty(bundledDescription) || string.Compare(description, bundledDescription) == 0) && conditionsMatch)
				{
					bundledDescription = description;
					resistConditionStrings.Add(effect.Definition.AllConditions[0].ConditionString);
					bundledEffects.Add(effect);
					resistConditionEffects.Add(effect);
				}
			}
			// The affinity bundle needs at least two affinity effects, a count equal to the whole
			// list, and a smallest change of 1. Any invisible or non-affinity entry therefore
			// blocks it. The label shows one positive icon per point of the largest change, so
			// changes 1 and 3 give three icons.
			if (affinityEffectCount > 1 && affinityEffectCount == effects.Count && minAffinityChange == 1)
			{
				string label = Singleton<Localization>.Instance.GetString("adds_up_to_label");
				// bundledEffects also holds effects collected by the resistance branches, and all
				// of them are removed here.
				foreach (SourceDefinition<EffectDefinition> bundledEffect in bundledEffects)
				{
					effects.Remove(bundledEffect);
				}
				for (int k = 0; k < maxAffinityChange; k++)
				{
					label += Singleton<Localization>.Instance.GetString("positive_affinity_icon");
				}
				return label;
			}
			// The resistance bundle needs more than one matching sub-type; a single sub-type is
			// left to the normal per-effect text.
			if (resistSubTypes != null && resistSubTypes.Count > 1 && resistValue != 0f)
			{
				foreach (SourceDefinition<EffectDefinition> bundledEffect in resistStatEffects)
				{
					effects.Remove(bundledEffect);
				}
				string percentSign = "%";
				// Languages that put a space between a number and the percent sign get " %".
				if (LocalizationUtil.IsNumberAndPercentageSpaced(Singleton<Localization>.Instance.GetLanguage()))
				{
					percentSign = " %";
				}
				// The sign is taken before scaling. A resistValue of 0.25 scales to 25 and shows
				// as +25 with the percent sign and the sub-type icons; for Czech the icons come
				// first.
				string sign = ((resistValue >= 0f) ? "+" : "");
				resistValue = MathUtils.Round(resistValue * 100f);
				string icons = string.Empty;
				foreach (string resistSubType in resistSubTypes)
				{
					string icon = Singleton<Localization>.Instance.GetString("actor_stat_type_resistance_" + resistSubType + "_icon");
					icons += icon;
				}
				string resistText = ((!Singleton<Localization>.Instance.GetLanguage().IsCzech) ? $"{sign}{resistValue}{percentSign} {icons}" : $"{icons} {sign}{resistValue}{percentSign}");
				resistText = string.Format(Singleton<Localization>.Instance.GetString("resist_formatted_label"), resistText);
				if (untilInnStart)
				{
					resistText += Singleton<Localization>.Instance.GetString("inn_next_biome_append_label");
				}
				return $"{Singleton<Localization>.Instance.GetSubstitutedText("<color=#{notable}>")}{resistText}</color>";
			}
			// The condition bundle applies even to a single effect, because one resist-tag string
			// is enough.
			if (resistConditionStrings != null && resistConditionStrings.Count >= 1)
			{
				foreach (SourceDefinition<EffectDefinition> bundledEffect in resistConditionEffects)
				{
					effects.Remove(bundledEffect);
				}
				string resistTags = string.Empty;
				// Tags are joined with " / " between entries and none after the last.
				for (int l = 0; l < resistConditionStrings.Count; l++)
				{
					string conditionString = resistConditionStrings[l];
					resistTags += Singleton<Localization>.Instance.GetString("resist_tag_" + conditionString);
					if (l < resistConditionStrings.Count - 1)
					{
						resistTags += " / ";
					}
				}
				// All bundled resist-condition effects share one description, so the kept one
				// stands for the group.
				string effectDescription = bundledDescription;
				// Each extra condition wraps the description in turn, so later conditions wrap the
				// text produced by earlier ones.
				if (extraConditions != null)
				{
					foreach (ConditionDefinition condition in extraConditions)
					{
						effectDescription = ConditionDescription.GetConditionString(false, condition, effectDescription);
					}
				}
				// The final pattern takes the joined tags first and the wrapped description
				// second.
				effectDescription = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_skill_effect_on_resist_bundled"), resistTags, effectDescription);
				return effectDescription;
			}
			// Null tells the caller that no bundle was formed and no effect was removed.
			return null;
		}
	}
}
