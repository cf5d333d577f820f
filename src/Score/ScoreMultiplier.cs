/*
 * Looks up a multiplier for a base score in a per-ScoreType table that ScoreRules builds from CSV
 * rows.
 */
using System.Collections.Generic;
using System.Linq;
#nullable enable

namespace Assets.Code.Score
{
    public class ScoreMultiplier
    {
        public readonly ScoreType m_ScoreType;
        private List<int> m_Multipliers;

		public ScoreMultiplier(ScoreType scoreType, IReadOnlyList<int> multipliers)
        {
            m_ScoreType = scoreType;
            m_Multipliers = new List<int>();
            m_Multipliers.Add(0);
            m_Multipliers.AddRange(multipliers);
        }

        public int GetMultiplier(int baseScore)
        {
            int multiplier = 0;
            // With parsed values {2,3} the table is {0,2,3}, so score 0 gives 0, score 1 gives 2,
            // and any score of 3 or more clamps to the last entry, 3. A negative score passes the
            // check and makes the indexer throw.
            if (baseScore < m_Multipliers.Count)
                multiplier = m_Multipliers[baseScore];
            else
                multiplier = m_Multipliers.Last();
            return multiplier;
        }
    }
}
