/*
 * Decides whether remaining-duration text is shown for a dot and builds it through
 * DurationDescription. Each overload follows the try pattern: it returns false with null text when
 * nothing should be shown.
 */
using Assets.Code.Duration;
using Assets.Code.Locale;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Dot
{
	//-------------------------------------------------------------------------------------------------
	public static class DotDurationDescription
	{
		//-------------------------------------------------------------------------------------------------
		public static bool TryGetRemainingDurationText(DotInstance dotInst, out string durationText)
		{
			// This overload has no 99 cutoff. For 99 or more it still returns true, but
			// GetDurationText then gives an empty string.
			if (dotInst.Definition.DurationType.m_DurationDisplayType != DurationDisplayType.None)
			{
				int dotDuration = dotInst.GetDurationAmount();
				durationText = DurationDescription.GetDurationText(dotInst.Definition.DurationType, dotDuration);
				return true;
			}
			else
			{
				durationText = null;
				return false;
			}
		}

		//-------------------------------------------------------------------------------------------------
		public static bool TryGetRemainingDurationText(DurationType durationType, int remainingDuration, out string durationText)
		{
			// A remaining duration of 99 or more is treated as not displayed, so callers drop the
			// parentheses completely.
			if (durationType.m_DurationDisplayType != DurationDisplayType.None && remainingDuration < 99)
			{
				durationText = DurationDescription.GetDurationText(durationType, remainingDuration);
				return true;
			}
			else
			{
				durationText = null;
				return false;
			}
		}
	}
}
