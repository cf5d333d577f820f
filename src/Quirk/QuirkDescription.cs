/*
 * Builds localized display text for quirks: names, names with counts or ranges, tag labels, and
 * tooltip descriptions. The name overloads for actors and data classes only reduce their input to
 * a gender string, which is null when missing. They then call the (definition, gender) overload,
 * which looks up the gendered key and truncates the name to a localized length limit. That
 * overload also wraps the name in a color tag chosen from the quirk's tags and appends rarity
 * icons. Descriptions are joined from up to three optional parts, with line breaks only between
 * parts that are present.
 */
using Assets.Code.Actor;
using Assets.Code.Buff;
using Assets.Code.Effect;
using Assets.Code.Locale;
using Assets.Code.UI;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using System;
using System.Collections.Generic;
using System.Text;

namespace Assets.Code.Quirk
{
	public static class QuirkDescription
	{
		/// <summary>
		/// Fragments of a rich-text color tag; the color value between them comes from
		/// localization.
		/// </summary>
		private const string COLOR_PREFIX = "<color=";
		private const string COLOR_SUFFIX = "</color>";
		private const string NEGATIVE_TAG = "negative";
		private const string DISEASE_TAG = "disease";
		/// <summary>
		/// Compared with string.Compare, which is case-sensitive, so only exactly "RARE" or "EPIC"
		/// earn icons.
		/// </summary>
		private const string RARE_RARITY_KEY = "RARE";
		private const string EPIC_RARITY_KEY = "EPIC";
		private const string RARE_ICON_KEY = "quirk_rare_icon";

		public static string GetNameString(QuirkDefinition quirkDef, string gender, bool appendRareIcon = true)
		{
			// get key
			string key = LocalizationCascadingLookup.GetLocKey(quirkDef.m_Id, gender);
			string nameString = Singleton<Locale.Localization>.Instance.GetString(key);

			// check to make sure name string is not too long
			int nameStringLimit;
			// The length limit is a localized value, not a constant in code.
			ParseInvariantUtils.TryParse(Singleton<Locale.Localization>.Instance.GetString("quirk_name_limit"), out nameStringLimit);
			// For example, with a limit of 10, a 16-character name keeps its first 10 characters
			// and then gets the ellipsis string. The result can therefore be longer than the limit
			// by the ellipsis length.
			if (nameString.Length > nameStringLimit)
			{
				// truncate string
				nameString = nameString.Remove(nameStringLimit);

				// add ellipsis
				nameString += Singleton<Locale.Localization>.Instance.GetString("concatenated_ellipsis");
			}

			// check for tagging
			if (ListUtils.Contains(quirkDef.Tags, NEGATIVE_TAG))
			{
				// The negative tag is tested before disease, so a quirk with both tags gets the
				// negative color. A quirk with neither tag gets the positive color.
				nameString = COLOR_PREFIX + Singleton<Locale.Localization>.Instance.GetString("negative_quirk") + ">" + nameString + COLOR_SUFFIX;
			}
			else if (ListUtils.Contains(quirkDef.Tags, DISEASE_TAG))
			{
				nameString = COLOR_PREFIX + Singleton<Locale.Localization>.Instance.GetString("disease_quirk") + ">" + nameString + COLOR_SUFFIX;
			}
			else
			{ 
				nameString = COLOR_PREFIX + Singleton<Locale.Localization>.Instance.GetString("positive_quirk") + ">" + nameString + COLOR_SUFFIX;
			}

			// check for rarity string
			if (appendRareIcon)
			{
				// RARE appends one icon, EPIC appends the same icon twice, and any other rarity
				// appends nothing.
				if (string.Compare(quirkDef.m_Rarity, RARE_RARITY_KEY) == 0)
				{
					nameString += Singleton<Locale.Localization>.Instance.GetString(RARE_ICON_KEY);
				}
				else if (string.Compare(quirkDef.m_Rarity, EPIC_RARITY_KEY) == 0)
				{
					nameString += Singleton<Locale.Localization>.Instance.GetString(RARE_ICON_KEY) + Singleton<Locale.Localization>.Instance.GetString(RARE_ICON_KEY);
				}
			}

			// return
			return nameString;
		}

		public static string GetNameString(QuirkDefinition quirkDefinition, ActorInstance actor, bool appendRareIcon = true)
		{
			ActorDataClass actorDataClass = null;
			if (actor != null
				&& actor.ActorDataClass != null)
			{
				actorDataClass = actor.ActorDataClass;
			}
			// Passes null when there is no actor or the actor has no data class, which leaves the
			// gender unset in the next overload.
			return GetNameString(quirkDefinition, actorDataClass, appendRareIcon);
		}

		public static string GetNameString(QuirkDefinition quirkDefinition, ActorDataClass actorDataClass, bool appendRareIcon = true)
		{
			string gender = null;
			if (actorDataClass != null)
			{
				gender = actorDataClass.m_LocalizationGender;
			}
			return GetNameString(quirkDefinition, gender, appendRareIcon);
		}

		public static string GetNameString(string quirkId, string gender)
		{
			string nameString = "";

			// A missing quirk id returns an empty string instead of failing.
			QuirkDefinition quirkDefinition = SingletonMonoBehaviour<Library.Library<string, QuirkDefinition>>.Instance.GetLibraryElement(quirkId);
			if (quirkDefinition != null)
			{
				nameString = GetNameString(quirkDefinition, gender);
			}

			return nameString;
		}

		public static string GetNameStringWithCount(QuirkDefinition quirkDef, string gender, int count)
		{
			string nameString = GetNameString(quirkDef, gender);
			// A count of exactly 1 uses the singular format with the name only. Every other count,
			// including 0 or a negative, uses the plural format with the number.
			if (count != 1)
			{
				return string.Format(EffectDescription.AmountFormatPlural, nameString, count);
			}
			return string.Format(EffectDescription.AmountFormatSingular, nameString);
		}

		public static string GetNameStringWithIntRange(QuirkDefinition quirkDef, string gender, int minValue, int maxValue, Func<int, int, bool> onlyMinValueFunc)
		{
			// The caller's predicate decides whether the range collapses to its minimum. For
			// example, if it returns true for 2..2, the text is the same as for a count of 2.
			if (onlyMinValueFunc(minValue, maxValue))
			{
				return GetNameStringWithCount(quirkDef, gender, minValue);
			}
			return string.Format(EffectDescription.AmountFormatRange, GetNameString(quirkDef, gender), minValue, maxValue);
		}

		public static string GetTagString(string quirkTag)
		{
			string keyTag = LocalizationCascadingLookup.GetLocKey("quirk", quirkTag);
			// When the tag has no non-empty text of its own, the generic quirk source label is
			// used instead.
			string tagString = Singleton<Locale.Localization>.Instance.TryGetString(keyTag, false);
			if (string.IsNullOrEmpty(tagString))
			{
				tagString = Singleton<Locale.Localization>.Instance.GetString("stat_source_type_quirk");
			}
			return tagString;
		}

		public static string GetTagStringWithCount(string quirkTag, int count)
		{
			string tagString = GetTagString(quirkTag);
			if (count != 1)
			{
				return string.Format(EffectDescription.AmountFormatPlural, tagString, count);
			}
			return string.Format(EffectDescription.AmountFormatSingular, tagString);
		}

		public static string GetTagStringWithIntRange(string quirkTag, int minValue, int maxValue, Func<int, int, bool> onlyMinValueFunc)
		{
			// Any maximum of 5 or more returns the "quirks_all" text for the tag, ignoring the
			// minimum and the predicate. A range of 2 to 5, for example, never shows numbers.
			if (maxValue >= 5)
			{
				string keyAll = LocalizationCascadingLookup.GetLocKey("quirks_all", quirkTag);
				return Singleton<Locale.Localization>.Instance.GetString(keyAll);
			}
			if (onlyMinValueFunc(minValue, maxValue))
			{
				return GetTagStringWithCount(quirkTag, minValue);
			}
			return string.Format(EffectDescription.AmountFormatRange, GetTagString(quirkTag), minValue, maxValue);
		}

		public static string GetDescriptionString(QuirkDefinition quirkDefinition, ActorInstance actor)
		{
			ActorDataClass actorDataClass = null;
			if (actor != null
				&& actor.ActorDataClass != null)
			{
				actorDataClass = actor.ActorDataClass;
			}
			return GetDescriptionString(quirkDefinition, actorDataClass);
		}

		public static string GetDescriptionString(QuirkDefinition quirkDefinition, ActorDataClass actorDataClass)
		{
			string gender = null;
			if (actorDataClass != null)
			{
				gender = actorDataClass.m_LocalizationGender;
			}
			return GetDescriptionString(quirkDefinition, gender);
		}

        public static string GetDescriptionString(QuirkDefinition quirk, string gender)
		{
			StringBuilder stringBuilder = new StringBuilder();

			// Debug - add id to description if enabled
			bool showTooltipDebugInfo = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.TOOLTIP_DEBUG_INFO);
			// The quirk id appears as a prefix only when tooltip debug info is enabled.
			if (showTooltipDebugInfo)
			{
				stringBuilder.Append("(" + quirk.m_Id + ")");
			}

			// get description
			string pathNotColored = string.Format("{0}_verbose_description", quirk.m_Id);
			string keyNotColored = LocalizationCascadingLookup.GetLocKey(pathNotColored, gender);
			// The verbose text is optional: a missing or empty entry skips this part.
			string textNotColored = Singleton<Locale.Localization>.Instance.TryGetString(keyNotColored, false);
			if (!string.IsNullOrEmpty(textNotColored))
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.AppendLine();
				}
				// Wraps the text in italics inside a color placeholder, which GetSubstitutedText
				// resolves.
				string verboseString = Singleton<Locale.Localization>.Instance.GetSubstitutedText("<color=#{path_verbose}><i>" + textNotColored + "</i></color>");
				stringBuilder.Append(verboseString);
			}

			// add keywords
			if (quirk.m_ShowDescriptionExplicit || showTooltipDebugInfo)
			{
				DataExternalBuffs dataExternalBuffs = quirk.DataExternalBuffs;
				if (dataExternalBuffs != null)
				{
					foreach (var buffDef in dataExternalBuffs.GetBuffs())
					{
						// A line break is added only when something is already in the builder, so
						// the result never starts with a blank line.
						if (stringBuilder.Length > 0)
						{
							stringBuilder.AppendLine();
						}
						string descString = Buff.BuffDescription.GetDescription(buffDef, false);
						stringBuilder.Append(descString);
					}
				}
			}
            
			// add flavor text if enabled
			if (quirk.m_ShowDescriptionFlavor)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.AppendLine();
				}

				string flavorPath = string.Format("{0}_description", quirk.m_Id);
				string flavorKey = LocalizationCascadingLookup.GetLocKey(flavorPath, gender);
				// Unlike the verbose part, flavor text uses GetString rather than TryGetString
				// once the flag enables it.
				stringBuilder.Append(Singleton<Locale.Localization>.Instance.GetString(flavorKey));
			}

			return stringBuilder.ToString();
		}
	}
}
