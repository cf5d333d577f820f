/*
 * Holds the scoring settings read from the "score_rules" CSV text, together with per-ScoreType
 * multiplier and replacement tables. The CSV constructor chains to the parameterless one so that
 * both table lists exist before the parse callback appends to them. The callback handles only rows
 * keyed "score_multiplier" or "score_replacement". Each such row needs a score type and at least
 * one integer, and becomes one ScoreMultiplier or ScoreReplacement. GetScoreMultiplier and
 * GetScoreReplacement later scan these lists and return the first table registered for a type, or
 * null when no row named that type.
 */
using Assets.Code.Profile;
using Assets.Code.Rules;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;
#nullable enable

namespace Assets.Code.Score
{
    public class ScoreRules : IRules
    {
        public readonly IReadOnlyList<int> m_PointsForTypicalBiomesCleared = new List<int>();
        public readonly int m_PointsPerLeague;
        public readonly int m_PointsForStartBiome;
        public readonly int m_PointsPerCaveCleared;
        public readonly int m_PointsPerHeroStory;
        public readonly int m_PointsPerFightWon;
        public readonly int m_PointsPerBiomeBossCleared;
        public readonly int m_PointsForFacedEndBoss;
        public readonly int m_PointsForVictory;
        public readonly int m_PointsForFirstVictory;
        public readonly int m_PointsPerHeroSurvived;
        public readonly int m_PointsPerHeroHired;

        /// <summary>
        /// Value of column 0 that routes a row into the multiplier branch of the parse callback.
        /// </summary>
        private const string CSV_KEY_SCORE_MULTIPLIER = "score_multiplier";
        /// <summary>
        /// Kept in CSV row order. Several rows for one ScoreType are all stored, but lookups only
        /// ever return the first.
        /// </summary>
        private List<ScoreMultiplier> m_ScoreMultipliers;

        private const string CSV_KEY_SCORE_REPLACEMENT = "score_replacement";
        private List<ScoreReplacement> m_ScoreReplacements;

		public readonly int m_PointsMin;
        public readonly ProfileValueType m_PointsProfileValueType;

        /// <summary>
        /// Creates only the empty table lists. The point fields keep their default values here.
        /// </summary>
        public ScoreRules()
        {
            m_ScoreMultipliers = new List<ScoreMultiplier>();
            m_ScoreReplacements = new List<ScoreReplacement>();
        }

		public ScoreRules(string csvText) : this()
        {
            // The callback is given each row's key and all of its cells, including the key in cell
            // 0. It returns whether this class consumed the row.
            CsvUtils.ParseText(csvText, "score_rules", this, true, (key, cells) =>
            {
                bool parsedKey = false;

                switch (key)
                {
                    case CSV_KEY_SCORE_MULTIPLIER:
                        {
                            // Uses the column layout below: 0 key, 1 score type, 2 onward values.
                            // A row therefore needs more than two cells to carry at least one
                            // value.
                            if (cells.Length > (int)CsvScoreMultiplierRows.SCORE_MULTIPLIERS)
                            {
                                ScoreType scoreType = CustomEnum<ScoreType>.Cast(cells[(int)CsvScoreMultiplierRows.SCORE_TYPE]);
                                List<int> multipliers = new List<int>();
								// Every cell from column 2 to the end becomes one value. For
								// example, "score_multiplier, T, 1, 2, 4" yields {1,2,4}, which
								// ScoreMultiplier stores as {0,1,2,4}.
								for (int r = (int)CsvScoreMultiplierRows.SCORE_MULTIPLIERS; r < cells.Length; r++)
                                {
                                    int multiplier = StringUtils.ToInt(cells[r]);
                                    multipliers.Add(multiplier);
                                }

                                if (multipliers.Count > 0)
                                {
                                    ScoreMultiplier scoreMultiplier = new ScoreMultiplier(scoreType, multipliers);
                                    m_ScoreMultipliers.Add(scoreMultiplier);
                                    parsedKey = true;
                                }
                                else
                                {
                                    Debug.LogError("ScoreRules: has empty score multiplier");
                                }
                            }
                            else
                            {
                                Debug.LogError("ScoreRules: has incomplete score multiplier");
                            }
                        }
                        break;
                    case CSV_KEY_SCORE_REPLACEMENT:
                        {
                            // Same layout and length rule as the multiplier row: key, score type,
                            // then one or more integer cells.
                            if (cells.Length > (int)CsvScoreReplacementRows.SCORE_REPLACEMENTS)
                            {
                                ScoreType scoreType = CustomEnum<ScoreType>.Cast(cells[(int)CsvScoreReplacementRows.SCORE_TYPE]);
                                List<int> replacements = new List<int>();
								// Each remaining cell becomes one replacement value, kept in
								// column order so that value n is used for base score n.
								for (int r = (int)CsvScoreReplacementRows.SCORE_REPLACEMENTS; r < cells.Length; r++)
								{
                                    int replacement = StringUtils.ToInt(cells[r]);
                                    replacements.Add(replacement);
                                }

                                if (replacements.Count > 0)
                                {
                                    ScoreReplacement scoreReplacement = new ScoreReplacement(scoreType, replacements);
                                    m_ScoreReplacements.Add(scoreReplacement);
                                    parsedKey = true;
                                }
                                else
                                {
                                    Debug.LogError("ScoreRules: has empty score replacement");
                                }
                            }
                            else
                            {
                                Debug.LogError("ScoreRules: has incomplete score replacement");
                            }
                        }
                        break;
                }

                // False for any key other than the two handled above, and for rows that were
                // logged as errors.
                return parsedKey;
            });
        }

        /// <summary>
        /// Linear scan that stops at the first match. Returns null when no multiplier row named
        /// this type, so callers must handle null.
        /// </summary>
        public ScoreMultiplier? GetScoreMultiplier(ScoreType scoreType)
        {
            ScoreMultiplier? scoreMultiplier = null;
            foreach (ScoreMultiplier scoreModifier in m_ScoreMultipliers)
            {
                if (scoreModifier.m_ScoreType == scoreType)
                {
                    scoreMultiplier = scoreModifier; ;
                    break;
                }
            }
            return scoreMultiplier;
        }

        /// <summary>
        /// Same first-match search over the replacement tables. The result is null when the type
        /// has no row.
        /// </summary>
        public ScoreReplacement? GetScoreReplacement(ScoreType scoreType)
        {
            ScoreReplacement? scoreReplacement = null;
            foreach (ScoreReplacement replacementModifier in m_ScoreReplacements)
            {
                if (replacementModifier.m_ScoreType == scoreType)
                {
                    scoreReplacement = replacementModifier; ;
                    break;
                }
            }
            return scoreReplacement;
        }

        /// <summary>
        /// Column positions in a score_multiplier row. Every column from SCORE_MULTIPLIERS onward
        /// is a value.
        /// </summary>
        private enum CsvScoreMultiplierRows
        {
            KEY = 0,
            SCORE_TYPE,
            SCORE_MULTIPLIERS
        }

		/// <summary>
		/// Column positions in a score_replacement row. Every column from SCORE_REPLACEMENTS onward
		/// is a value.
		/// </summary>
		private enum CsvScoreReplacementRows
		{
			KEY = 0,
			SCORE_TYPE,
			SCORE_REPLACEMENTS
		}
	}
}
