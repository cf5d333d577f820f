/*
 * Profile limits and legacy XP settings. The string constructor passes the csv text and this
 * instance to CsvUtils.ParseText under "profile"; otherwise the initializers allow 10 profiles and
 * 15 loadouts.
 */
using Assets.Code.Rules;
using Assets.Code.Utils;

namespace Assets.Code.Profile
{
	public class ProfileRules : IRules
	{
		public ProfileRules()
		{
		}

		public ProfileRules(string csvText)
			: this()
		{
			CsvUtils.ParseText(csvText, "profile", this);
		}

		public readonly ProfileValueType m_LegacyXpProfileValueType;
		public readonly float m_LegacyXpProfileValueAmount;
		public readonly int m_maxNumProfiles = 10;
		public readonly int m_maxNumLoadouts = 15;
	}
}
