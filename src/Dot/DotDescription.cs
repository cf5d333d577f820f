/*
 * Builds localized text for dots. A definition's magnitude is the sum of its effects' damage, heal
 * and stress amounts. An instance's magnitude adds its value change to that sum and then applies
 * its multiplier. The description string is looked up by a key built from the dot type, formatted
 * with the magnitude and, when there is any, followed by chance and remaining duration text in
 * parentheses. Name helpers use the shared amount formats from EffectDescription.
 */
using Assets.Code.Effect;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Utils;
using System;

namespace Assets.Code.Dot
{
	//-------------------------------------------------------------------------------------------------
	public static class DotDescription
	{
		//-------------------------------------------------------------------------------------------------
		public static int GetDotMagnitude(DotDefinition dotDefinition)
		{
			// Damage, heal and stress amounts are all added together. For example, 3 health damage
			// plus 2 stress damage gives 5.
			float dotMagnitude = 0.0f;
			
			foreach (var effectDef in dotDefinition.m_Effects)
			{
				dotMagnitude += effectDef.m_HealthDamageAmount;
				dotMagnitude += effectDef.m_HealthHealAmount;
				dotMagnitude += effectDef.m_StressDamage;
				dotMagnitude += effectDef.m_StressHeal;
			}

			return MathUtils.RoundToInt(dotMagnitude);
		}

		//-------------------------------------------------------------------------------------------------
		public static int GetDotMagnitude(DotInstance dotInstance)
		{
			float dotMagnitude = 0.0f;
			// The definition's magnitude is already rounded before the change and the multiplier
			// apply. For example, 4 plus a change of 1.5 times a multiplier of 1.5 gives 8.25
			// before the final rounding.
			dotMagnitude += GetDotMagnitude(dotInstance.Definition);
			dotMagnitude += dotInstance.m_EffectValueChange;
			dotMagnitude *= dotInstance.m_EffectValueMultiplier;
			
			return MathUtils.RoundToInt(dotMagnitude);
		}

		public static string GetDescription(string dotType, int dotMagnitude, bool isEffect = false)
		{
			// For example, a type of "bleed" gives the key "dot_bleed_amount".
			string languageKey = "dot_" + dotType + "_amount";
			string description = Singleton<Localization>.Instance.GetString(languageKey);
			
			if (isEffect)
			{
				// When isEffect is set, an "_effect" variant of the key is used if it exists. A
				// null or empty lookup keeps the base string.
				string effectDescription = Singleton<Localization>.Instance.TryGetString(languageKey + "_effect");
				if (!string.IsNullOrEmpty(effectDescription)) description = effectDescription;
			}

			// The magnitude fills placeholder {0} of the localized string.
			return string.Format(description, dotMagnitude);
		}

		//-------------------------------------------------------------------------------------------------
		public static string GetDescription(DotDefinition dotDefinition)
		{
			int dotMagnitude = GetDotMagnitude(dotDefinition);
			return GetDescription(dotDefinition.m_Type, dotMagnitude, false);
		}

		//-------------------------------------------------------------------------------------------------
		public static string GetDescriptionWithDuration(string dotTag, int dotMagnitude, Duration.DurationType durationType, int remainingDuration, bool isEffect)
		{
			string dotDescription = GetDescription(dotTag, dotMagnitude, isEffect);
			string durationText;
			
			// When no duration text is produced, because the display type is None or 99 or more
			// remains, only the description is returned.
			if (!DotDurationDescription.TryGetRemainingDurationText(durationType, remainingDuration, out durationText)) return dotDescription;
			
			return string.Format("{0} ({1})", dotDescription, durationText);
		}

		public static string GetDescriptionWithDurationAndChance(string dotTag, int dotMagnitude, Duration.DurationType durationType, int remainingDuration, float chance, bool isEffect)
		{
			string dotDescription = GetDescription(dotTag, dotMagnitude, isEffect);
			string durationText;
			bool isDuratrionTextd = DotDurationDescription.TryGetRemainingDurationText(durationType, remainingDuration, out durationText);

			// The chance is a fraction and is turned into a percent, so 0.25 is formatted as 25.
			string chanceText = string.Format(Singleton<Localization>.Instance.GetString("effect_tooltip_pct"), chance * 100);

			// Without duration text, only the chance appears in the parentheses.
			if (!isDuratrionTextd) return string.Format("{0} ({1})", dotDescription, chanceText);

			return string.Format("{0} ({1}, {2})", dotDescription, chanceText, durationText);
		}

		//-------------------------------------------------------------------------------------------------
		public static string GetDescriptionWithDuration(DotInstance dotInst)
		{
			DotDefinition def = dotInst.Definition;
			int dotMagnitude = GetDotMagnitude(dotInst);

			// The instance overload uses the duration left on the instance, not the definition's
			// base amount.
			int dotRemainingDuration = dotInst.GetDurationAmount();

			return GetDescriptionWithDuration(def.m_Type, dotMagnitude, def.DurationType, dotRemainingDuration, false);
		}

		//-------------------------------------------------------------------------------------------------
		public static string GetUnglyphedName(string dotTag)
		{
			// Uses a "dot_name_" key, which is separate from the "dot_" key used by GetName.
			string languageKey = "dot_name_" + dotTag;
			return Singleton<Localization>.Instance.GetString(languageKey);
		}

		//-------------------------------------------------------------------------------------------------
		public static string GetName(string dotType)
		{
			string languageKey = "dot_" + dotType;
			return Singleton<Localization>.Instance.GetString(languageKey);
		}

		//-------------------------------------------------------------------------------------------------
		public static string GetNameStringWithCount(DotDefinition dotDef, int count)
		{
			string name = GetName(dotDef.m_Type);
			// Any count other than 1, including 0, uses the plural format with the count.
			if (count != 1)
			{
				return string.Format(EffectDescription.AmountFormatPlural, name, count);
			}
			else
			{
				return string.Format(EffectDescription.AmountFormatSingular, name);
			}
		}

		//---------------------------------------------------------------------------------------------
		public static string GetNameStringWithIntRange(DotDefinition dotDef, int minValue, int maxValue, Func<int, int, bool> onlyMinValueFunc)
		{
			// The caller's function decides. When it returns true, the range collapses to the
			// single-count text built from minValue.
			if (!onlyMinValueFunc(minValue, maxValue))
			{
				return string.Format(EffectDescription.AmountFormatRange, GetName(dotDef.m_Type), minValue, maxValue);
			}
			return GetNameStringWithCount(dotDef, minValue);
		}
	}
}
