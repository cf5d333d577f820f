/*
 * Formats a buff's remaining duration. Returns true only when its definition has a duration and
 * the formatted text is non-empty. When there is no duration, durationText stays null.
 */
using Assets.Code.Duration;
using Assets.Code.Utils;

namespace Assets.Code.Buff
{
	public static class BuffDurationDescription
	{
		public static bool TryGetRemainingDurationText(BuffInstance buffInst, out string durationText)
		{
			bool isDuring = false;
			durationText = null;
			if (buffInst.Definition.GetHasDuration()) {
				int durationValue = buffInst.GetDurationAmount();
				durationText = DurationDescription.GetDurationText(buffInst.Definition.DurationType, durationValue);
				isDuring = !durationText.IsNullOrEmpty();
			}

			return isDuring;
		}
	}
}
