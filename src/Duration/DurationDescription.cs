/*
 * Turns a duration type and a remaining count into localized text. Null types and counts of 99 or
 * more give empty text. ROUND_END uses its own round key, and other types build a key from their
 * display type, pluralized when the count is not 1.
 */
using Assets.Code.Locale;
using Assets.Code.Utils;

namespace Assets.Code.Duration
{
	//-------------------------------------------------------------------------------------------------
	public static class DurationDescription
	{
		//---------------------------------------------------------------------------------------------
		public static string GetDurationText(DurationType durationType, int remainingDuration = 0)
		{
			// Hard-coding duration to a special value to remove from display
			if (durationType == null || remainingDuration >= 99)
			{
				// A count of 99 or more is treated as a value that is not displayed.
				return string.Empty;
			}

			bool shouldPluralize;
			string languageKey;

			// 'ROUND_END' is a special case where the remaining duration is a round count
			if (durationType == DurationType.ROUND_END)
			{
				string languageKeyRound = "duration_display_type_round";
				// Only counts above 1 use the plural key here, so 0 rounds uses the singular key,
				// unlike the general path below.
				if (remainingDuration > 1)
				{
					languageKeyRound = LocalizationUtil.GetPluralizationKey(languageKeyRound, remainingDuration);
				}

				return string.Format(Singleton<Localization>.Instance.GetString(languageKeyRound), remainingDuration);
			}

			shouldPluralize = remainingDuration != 1;
			// For example, the Turn display type gives "duration_display_type_turn".
			languageKey = "duration_display_type_" + durationType.m_DurationDisplayType.ToString().ToLowerInvariant();

			if (durationType.m_DurationDisplayType == DurationDisplayType.None)
			{
				// The key is built before this check, but a None display type returns empty text
				// before any lookup.
				return string.Empty;
			}

			if (shouldPluralize)
			{
				languageKey = LocalizationUtil.GetPluralizationKey(languageKey, remainingDuration);
				return string.Format(Singleton<Localization>.Instance.GetString(languageKey), remainingDuration);
			}

			// The singular string is returned without formatting, so no number is inserted into
			// it.
			return Singleton<Localization>.Instance.GetString(languageKey);
		}
	}
}
