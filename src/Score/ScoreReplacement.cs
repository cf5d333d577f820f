/*
 * Looks up a replacement value by base score in a per-ScoreType table that ScoreRules fills from
 * CSV rows.
 */
using System.Collections.Generic;
using System.Linq;
#nullable enable

namespace Assets.Code.Score
{
    public class ScoreReplacement
    {
        public readonly ScoreType m_ScoreType;
        private List<int> m_Replacements;

		public ScoreReplacement(ScoreType scoreType, IReadOnlyList<int> replacements)
        {
            m_ScoreType = scoreType;
            m_Replacements = new List<int>();
            // Slot 0 holds 0, so parsed values begin at index 1 and a base score of 0 maps to 0.
            m_Replacements.Add(0);
            m_Replacements.AddRange(replacements);
        }

        public int GetReplacement(int baseScore)
        {
            int replacement = 0;
            // Scores at or past the table's length clamp to the last entry; an empty parsed list
            // leaves only the leading 0.
            if (baseScore < m_Replacements.Count)
                replacement = m_Replacements[baseScore];
            else
                replacement = m_Replacements.Last();
            return replacement;
        }
    }
}
