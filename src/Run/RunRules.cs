/*
 * Holds run-wide rules: two string lists, a float table and an int. The CSV constructor chains to
 * the default one first, so the collections exist before CsvUtils.ParseText receives this object
 * under the "run" key.
 */
using System.Collections.Generic;

using Assets.Code.Rules;
using Assets.Code.Utils;

namespace Assets.Code.Run
{
	public class RunRules : IRules
	{
		public readonly IReadOnlyList<string> m_LogItemIds;

		public readonly IReadOnlyList<string> m_LogQuirkTags;
		
		public readonly IReadOnlyDictionary<string, float> m_SkipValleyRunValues;

		public readonly int m_OptionalBiomeMinBiomeTypicalCount;
		
		public RunRules()
		{
			m_LogItemIds = new List<string>();

			m_LogQuirkTags = new List<string>();

			m_SkipValleyRunValues = new Dictionary<string, float>();
		}

		public RunRules(string csvText)
			: this()
		{
			CsvUtils.ParseText(csvText, "run", this);
		}
	}
}
