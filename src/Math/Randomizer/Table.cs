/*
 * Loads a weighted random table from CSV text and draws results from it. The constructor keeps one
 * row per key, with column 0 naming the row, and builds one option per remaining column through
 * OptionType's Parse method, found by reflection. It then passes the table to LibraryUnlock's
 * TrySetUnlockable. Drawing first filters the options with GetValidOptionIndexes, where an
 * exclusive option drops the valid ones before it. It then picks by chance weight and retries
 * without any option whose Collect fails. The unlock definition set through SetUnlock gates
 * Collect through the current profile, and Add appends another table's options.
 */
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.UI;
using Assets.Code.Unlock;
using Assets.Code.Utils;

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

using UnityEngine;

namespace Assets.Code.Math.Randomizer
{
    /// <summary>
    /// OptionType must derive from TableOption over itself; that base supplies the GetChance,
    /// GetIsValidOption and Collect members this class calls.
    /// </summary>
    public class Table<OptionType, ResultType> : ILibraryElement<string>, IUnlockable, IAddable where OptionType : TableOption<OptionType, ResultType>
    {
        #region CSV Data
        /// <summary>
        /// These are the row names recognised in column 0 of the CSV text; any other row name goes
        /// to CsvParseLineInternal.
        /// </summary>
        private const string CSV_KEY_UNLOCK_ID = "m_unlockId";
        private const string CSV_KEY_CHANCES = "m_chances";
        private const string CSV_KEY_QTYS = "m_qtys";
        private const string CSV_KEY_IDS = "m_ids";
        private const string CSV_KEY_TYPES = "m_types";
        private const string CSV_KEY_TAGS = "m_tags";

        private const string CSV_KEY_CONDITIONS = "m_conditions";
        #endregion

        public readonly string m_Id;
        /// <summary>
        /// Holds the optional unlock id read from the m_unlockId row.
        /// </summary>
        public readonly string m_UnlockId;

        /// <summary>
        /// Set through SetUnlock; while it is null the table counts as unlocked.
        /// </summary>
        private UnlockDefinition m_UnlockDefinition = null;

        /// <summary>
        /// Holds one entry per CSV column after the key column, in column order. An entry is null
        /// where Parse returned something other than OptionType.
        /// </summary>
        private List<OptionType> m_Options = new List<OptionType>();

        public Table()
        {
        }

        /// <summary>
        /// Rows may come in any order, since each row is only kept until all lines are read. A
        /// later row with the same key replaces an earlier one.
        /// </summary>
        public Table(string tableId, string csvText)
            : this()
        {
            m_Id = tableId;

            string[] lines = StringUtils.SplitLines(csvText);
            int numbLines = lines.Length;

            string[] chancesLine = null;
            string[] qtysLine = null;
            string[] idsLine = null;
            string[] typesLine = null;
			string[] tagsLine = null;
			string[] conditionsLine = null;

            for (int lineIndex = 0; lineIndex < numbLines; lineIndex++)
            {
                // first one says what type, the rest are the result
                string[] line = StringUtils.SplitAndRemoveTailingEmptyEntries(lines[lineIndex], StringUtils.COMMA_CHARACTER);
                string key = line[0];
                if (key == CSV_KEY_UNLOCK_ID)
                {
                    // Only the second cell is read; any further cells on this row are ignored.
                    m_UnlockId = line[1];
                }
                else if (key == CSV_KEY_CHANCES)
                {
                    chancesLine = line;
                }
                else if (key == CSV_KEY_IDS)
                {
                    idsLine = line;
                }
                else if (key == CSV_KEY_QTYS)
                {
                    qtysLine = line;
                }
                else if (key == CSV_KEY_TYPES)
                {
                    typesLine = line;
                }
				else if(key == CSV_KEY_TAGS)
				{
					tagsLine = line;
				}
				else if(key == CSV_KEY_CONDITIONS)
				{
					conditionsLine = line;
				}
				else
                {
                    bool foundLine = CsvParseLineInternal(key, line);
                    if (foundLine == false)
                    {
                        Debug.LogError(string.Format("Table: [{0}] Did not parse line {1}", tableId, lines[lineIndex]));
                    }
                }
            }

            // This call runs before the column checks below, so a table with missing or mismatched
            // rows is still passed to the unlock library, just with no options.
            LibraryUnlock.LibraryUnlockInstance.TrySetUnlockable(this);

            if (chancesLine == null)
            {
                Debug.LogErrorFormat("{0} requires {1}", tableId, CSV_KEY_CHANCES);
                return;
            }

            if(idsLine == null)
            {
                Debug.LogErrorFormat("{0} requires {1}", tableId, CSV_KEY_IDS);
                return;
            }

            // The tags and conditions rows are not length-checked here. The loop below reads them
            // only where a cell exists and passes null otherwise.
            if (chancesLine.Length != idsLine.Length ||
                (typesLine != null && chancesLine.Length != typesLine.Length) ||
                (qtysLine != null && chancesLine.Length != qtysLine.Length)
                )
            {
                Debug.LogErrorFormat("{0} has options that aren't fully defined", tableId);
                return;
            }

            // Parse is invoked with a null target, so it must be static. It receives chance, qty,
            // id, tags, table id, conditions and type, in that order, with null for any missing
            // cell.
            MethodInfo parseMethod = typeof(OptionType).GetMethodByName("Parse", true);
            // The loop starts at 1 because cell 0 holds the row key; a chances row
            // "m_chances,10,30" yields two options.
            for (int chanceIndex = 1; chanceIndex < chancesLine.Length; chanceIndex++)
            {
                string chance = chancesLine[chanceIndex];
                string id = idsLine[chanceIndex];
                string tags = null;
                if (tagsLine != null && chanceIndex < tagsLine.Length)
                {
                    tags = tagsLine[chanceIndex];
                }
                string qty = null;
                if (qtysLine != null && chanceIndex < qtysLine.Length)
                {
                    qty = qtysLine[chanceIndex];
                }
                string conditions = null;
                if (conditionsLine != null && chanceIndex < conditionsLine.Length)
                {
                    conditions = conditionsLine[chanceIndex];
                }
                string type = null;
                if(typesLine != null && chanceIndex < typesLine.Length)
                {
                    type = typesLine[chanceIndex];
                }

                object[] args = new object[] { chance, qty, id, tags, tableId, conditions, type };

				// A Parse result that is not an OptionType is stored as null. Later steps skip
				// null options, and validation reports them.
				OptionType table = parseMethod.Invoke(null, args) as OptionType;

                m_Options.Add(table);
            }
        }

        /// <summary>
        /// Hook for extra row keys that returns whether the row was consumed. The base consumes
        /// none, so the constructor logs every unknown row unless an override returns true.
        /// </summary>
        protected virtual bool CsvParseLineInternal(string key, string[] cells)
        {
            return false;
        }

        public bool IsKeyEqual(string key)
        {
            return m_Id == key;
        }

        public string GetKey()
        {
            return m_Id;
        }

        public string GetUnlockId()
        {
            // Falls back to the table id when no m_unlockId row was given.
            return m_UnlockId ?? m_Id;
        }

        public bool GetHasUnlock()
        {
            return m_UnlockDefinition != null;
        }

        /// <summary>
        /// A table with no unlock definition counts as unlocked. Otherwise the current profile from
        /// ProfileBhv decides, using the definition's id.
        /// </summary>
        public bool GetIsUnlocked()
        {
            bool isUnlocked = true;

            if (m_UnlockDefinition != null)
            {
                ProfileInstance playerProfile = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile();
                isUnlocked = playerProfile.GetIsUnlocked(m_UnlockDefinition.m_Id);
            }

            return isUnlocked;
        }

        public void SetUnlock(UnlockDefinition unlockDefinition)
        {
            m_UnlockDefinition = unlockDefinition;
        }

        public string GetContentDescription()
        {
            return null;
        }

        /// <summary>
        /// Fails only when an m_unlockId row was given but no definition has been set for it.
        /// </summary>
        public bool ValidateUnlock()
        {
            bool isValid = true;
            if (m_UnlockId != null && m_UnlockDefinition == null)
            {
                Debug.LogErrorFormat("Skill: [{0}] has invalid m_UnlockId [{1}]", m_Id, m_UnlockId);
                isValid = false;
            }

            return isValid;
        }

        /// <summary>
        /// Appends the other table's options after this table's own, keeping its entries as they
        /// are, including nulls. A different unlock definition on the other table is logged, but
        /// its options are still merged.
        /// </summary>
        public void Add(IAddable addable)
        {
            Table<OptionType, ResultType> addTable = (Table<OptionType, ResultType>)addable;
            if(addTable != null)
            {
                if (addTable.UnlockDefinition != null &&
                    addTable.m_UnlockDefinition != this.m_UnlockDefinition)
                {
                    Debug.LogError("Table:" + addTable.m_Id + " has a different unlock id then what it is being to: " + this.m_Id);
                }

                this.m_Options.AddRange(addTable.m_Options);
            }
        }

        /// <summary>
        /// Sums GetChance over the given indexes, skipping any index past the end of m_Options.
        /// </summary>
        private float GetValidOptionsTotalChances(IReadOnlyList<int> validOptionIndexes)
        {
            float chance = 0;
            foreach (int validIndex in validOptionIndexes)
            {
                if (validIndex < m_Options.Count)
                {
                    chance += m_Options[validIndex].GetChance();
                }
            }

            return chance;
        }

        /// <summary>
        /// Returns the indexes of non-null options that pass GetIsValidOption with both condition
        /// and unlock checks. An exclusive option clears the list gathered so far. With A valid, B
        /// exclusive and C valid, the result is B and C.
        /// </summary>
        public List<int> GetValidOptionIndexes()
        {
            List<int> validOptionIndexes = new List<int>();

            for (int optionIndex = 0; optionIndex < m_Options.Count; optionIndex++)
            {
                OptionType option = m_Options[optionIndex];
                if (option != null)
                {
                    bool isExclusive = false;
                    if(option.GetIsValidOption(true, true, ref isExclusive))
                    {
                        if(isExclusive)
                        {
                            validOptionIndexes.Clear();
                        }

                        validOptionIndexes.Add(optionIndex);
                    }
                }
            }

            return validOptionIndexes;
        }

        /// <summary>
        /// Fails when there are no options, when any option is null or fails its own Validate, or
        /// when no option passes GetIsValidOption. That last check skips conditions but keeps
        /// unlock checks.
        /// </summary>
        public virtual bool Validate()
        {
            bool isValid = true;

            if (m_Options.Count == 0)
            {
                ValidationCheckUtils.LogValidationFail(string.Format("Table:{0} has no options", m_Id));
                isValid = false;
            }
            else
            {
                bool hasValidOptions = false;
                foreach (OptionType option in m_Options)
                {
                    if (option == null)
                    {
                        ValidationCheckUtils.LogValidationFail(string.Format("Table:{0} has option errors.", m_Id));
                        isValid = false;
                        continue;
                    }

                    bool isOptionExclusive = false;
                    hasValidOptions |= option.GetIsValidOption(false, true, ref isOptionExclusive);

                    bool isOptionValid = option.Validate();
                    if (!isOptionValid)
                    {
                        ValidationCheckUtils.LogValidationFail(string.Format("Table:{0} has option errors.", m_Id));
                    }

                    isValid &= isOptionValid;
                }

                if (hasValidOptions == false)
                {
                    Debug.LogWarningFormat("Table:{0} has no valid options", m_Id);

                    isValid = false;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Concatenates every option's tags in option order, keeping duplicates.
        /// </summary>
        public IReadOnlyList<string> GetOptionTags()
        {
            List<string> tags = new List<string>();
            foreach (OptionType option in m_Options)
            {
                if (option != null && option.m_Tags != null && option.m_Tags.Count() > 0)
                {
                    tags.AddRange(option.m_Tags);
                }
            }

            return tags;
        }

        /// <summary>
        /// Returns whether an option collected into outResult; at most one option collects per
        /// call.
        /// </summary>
        public bool Collect(IRandomIdentifierContainer randomIdentifier, List<ResultType> outResult, Func<ResultType, bool> additionalCheck = null)
        {
            return CollectWithReplacement(randomIdentifier, outResult, additionalCheck);
        }

        private bool CollectWithReplacement(IRandomIdentifierContainer randomIdentifier, List<ResultType> outResult, Func<ResultType, bool> additionalCheck)
        {
            bool didCollect = false;

            // A locked table collects nothing and returns false.
            if (GetIsUnlocked())
            {
                List<int> validOptionIndexes = GetValidOptionIndexes();

                float chanceMax = GetValidOptionsTotalChances(validOptionIndexes);

                // Each pass draws over the remaining weight, and failed options are dropped until
                // one collects or none remain.
                while (validOptionIndexes.Count > 0)
                {
                    float chance = RandomContainer.UpTo(randomIdentifier, chanceMax);

                    int i = 0;
                    // Walks the valid options, subtracting each chance until the draw fits. The
                    // last candidate is never tested, so it takes whatever is left. With chances
                    // 2, 3, 5 and a draw of 4: 4 > 2 leaves 2, and 2 <= 3 picks the second option.
                    for (int count = validOptionIndexes.Count - 1; i < count; i++)
                    {
                        float option_chance = m_Options[validOptionIndexes[i]].GetChance();

                        if (chance <= option_chance)
                        {
                            // This is the one, It came though
                            break;
                        }

                        chance -= option_chance;
                    }

                    // Here i indexes validOptionIndexes, not m_Options.
                    OptionType option = m_Options[validOptionIndexes[i]];

                    // On success the loop stops. On failure the option's chance and index are
                    // removed, so the next draw covers only the options left.
                    if (TryCollect(option, randomIdentifier, outResult, additionalCheck))
                    {
                        didCollect = true;
                        break;
                    }
                    else
                    {
                        // remove index with last-swap technique
                        chanceMax -= option.GetChance();
                        validOptionIndexes.RemoveAtWithLastSwap(i);
                    }
                }
            }

            return didCollect;
        }

        /// <summary>
        /// Picks the Collect overload by whether an extra per-result check was given.
        /// </summary>
        private bool TryCollect(OptionType option, IRandomIdentifierContainer randomIdentifier, List<ResultType> outResult, Func<ResultType, bool> additionalCheck)
        {
            if (additionalCheck == null)
            {
                return option.Collect(randomIdentifier, outResult);
            }
            else
            {
                return option.Collect(randomIdentifier, outResult, additionalCheck);
            }
        }

        /// <summary>
        /// Tries every valid option once and ignores the results. Unlike Collect, it does not check
        /// GetIsUnlocked and does not use chances.
        /// </summary>
        public void CollectAll(IRandomIdentifierContainer randomIdentifier, List<ResultType> outResult, Func<ResultType, bool> additionalCheck = null)
        {
            List<int> validOptionIndexes = GetValidOptionIndexes();
            foreach (int validOptionIndex in validOptionIndexes)
            {
                OptionType option = m_Options[validOptionIndex];
                TryCollect(option, randomIdentifier, outResult, additionalCheck);
            }
        }

        /// <summary>
        /// Adds to outAll what each option with a positive chance could give. With isValidOnly, an
        /// option must also pass the full validity check. Exclusivity is not applied here.
        /// </summary>
        public void CollectAllPossible(bool isValidOnly, HashSet<ResultType> outAll)
        {
            foreach (OptionType option in m_Options)
            {
                if (option == null)
                {
                    continue;
                }

                bool shouldCollectAll = option.GetChance() > 0;
                if (isValidOnly)
                {
                    bool isValidExclusive = false;
                    shouldCollectAll &= option.GetIsValidOption(true, true, ref isValidExclusive);
                }

                if (shouldCollectAll)
                {
                    option.CollectAllPossible(isValidOnly, outAll);
                }
            }
        }

        public UnlockDefinition UnlockDefinition => m_UnlockDefinition;

        /// <summary>
        /// A read-only view over the live list; its entries may be null.
        /// </summary>
        public IReadOnlyList<OptionType> Options => m_Options;
    }
}
