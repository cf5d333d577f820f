/*
 * Loads stat modifiers from CSV text into a StatContainer and merges with other containers of the
 * same type through AddInternal. Each row starts with a key. A key_map row reassigns which stat
 * type each column means. An add_stats or multiply_stats row adds its column values to the mapped
 * stats. A sub_stat row builds one named sub-stat under a stat type. The column mapping starts as
 * stat index order and changes only for rows after a key_map row, so row order matters.
 */
using System;
using Assets.Code.Actor;
using Assets.Code.Data;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using UnityEngine;

namespace Assets.Code.Stat
{
    public abstract class StatDataContainer<StatDataType> : DataContainer, ISourceSetable where StatDataType : StatType<StatDataType>
    {
        /// <summary>
        /// These are column positions within a row. Every row kind uses KEY, and add_stats,
        /// multiply_stats and key_map rows read values from STAT_TYPE onward. A sub_stat row uses
        /// every position: stat type, sub-stat key, add value, multiply value.
        /// </summary>
        private enum CsvSubTypeRows
        {
            KEY,
            STAT_TYPE,
            SUB_TYPE,
            ADD_STAT,
            MULTIPLY_STAT,
            COUNT,
        }

        private const string CSV_KEY_KEY_MAP = "key_map";
        private const string CSV_KEY_ADD_STATS = "add_stats";
        private const string CSV_KEY_MULTIPLY_STATS = "multiply_stats";
        private const string CSV_KEY_SUB_STAT = "sub_stat";
        
        private StatContainer<StatDataType> m_StatContainer;

        /// <summary>
        /// Sizes the column key map. Value column j maps to keyMap[j - 1], so rows may have at most
        /// this many columns after the key.
        /// </summary>
        public abstract int STAT_TYPE_COUNT { get; }

        public StatDataContainer() : base()
        {
            m_StatContainer = new StatContainer<StatDataType>();
        }

        public StatDataContainer(string parseId, string csvText) : this()
        {
            SetFromCsv(parseId, csvText);
        }

        protected override void AddInternal(IAddable addable)
        {
            // Assumes the addable is the same closed generic type; any other type makes the cast
            // throw.
            var statDataContainer = (StatDataContainer<StatDataType>)addable;
            m_StatContainer.Add(statDataContainer.m_StatContainer);
        }

        protected override bool ValidateInternal()
        {
            bool isValid = true;
            isValid &= m_StatContainer.Validate(m_Id);
            return isValid;
        }

        /// <summary>
        /// Only the source type is stored, through SetSourceType.
        /// </summary>
        public void SetSource(SourceType sourceType, string sourceId)
        {
            SetSourceType(sourceType);
        }

        void SetFromCsv(string parseId, string text)
        {
            // Default mapping: the first value column is stat index 0, the second is index 1, and
            // so on.
            StatDataType[] keyMap = new StatDataType[STAT_TYPE_COUNT];
            for (int i = 0; i < STAT_TYPE_COUNT; i++)
                keyMap[i] = CustomEnum<StatDataType>.Cast(i);

            string[] lines = text.SplitLines();
            for (int i = 0, ilen = lines.Length; i < ilen; ++i)
            {
                // Empty cells are kept so every value stays in its own column; they are skipped
                // when read.
                string[] values = lines[i].Split(new[] { ',' }, StringSplitOptions.None);
                int valuesLength = values.Length;
                // Blank lines and rows whose first cell is empty are skipped without a log.
                if (valuesLength > 0 && values[(int)CsvSubTypeRows.KEY].Length > 0)
                {
                    switch (values[(int)CsvSubTypeRows.KEY])
                    {
                        case CSV_KEY_KEY_MAP:
                        case CSV_KEY_ADD_STATS:
                        case CSV_KEY_MULTIPLY_STATS:
                            // A key_map row only changes the mapping; it adds no values to stats.
                            bool parseKeyMap = values[(int)CsvSubTypeRows.KEY] == CSV_KEY_KEY_MAP;
                            for (int j = (int)CsvSubTypeRows.STAT_TYPE; j < valuesLength; j++)
                            {
                                if (values[j].Length == 0)
                                    continue;
                                // For example, "add_stats,5,,0.5" adds 5 to keyMap[0]. The empty
                                // cell at j = 2 is skipped, and 0.5 goes to keyMap[2].
                                int index = j - 1;
                                if (parseKeyMap)
                                {
                                    StatDataType statType = ParseActorStatType(parseId, values[j]);
                                    // An unknown name keeps the column's previous mapping;
                                    // ParseActorStatType has already logged the error.
                                    if (statType != null)
                                    {
                                        keyMap[index] = statType;
                                    }
                                }
                                else
                                {
                                    bool isAddStat = values[(int)CsvSubTypeRows.KEY] == CSV_KEY_ADD_STATS;
                                    StatDataType statType = keyMap[index];
                                    if (statType != null)
                                    {
                                        // Creates the entry directly, so the container's filter
                                        // type does not apply while parsing. Repeated rows add to
                                        // the same values.
                                        StatInstance<StatDataType> statChange = m_StatContainer.GetOrCreateStat(statType);
                                        float value = values[j].ToFloat();
                                        if (isAddStat)
                                        {
                                            statChange.AddAddStat(value);
                                        }
                                        else
                                        {
                                            statChange.AddMultiplyStat(value);
                                        }
                                    }
                                }
                            }
                            break;
                        case CSV_KEY_SUB_STAT:
                            {
                                // For example, a row with stat type S, sub key K, add 3 and
                                // multiply 0.2 adds both values to sub-stat K of S. If S does not
                                // parse, the whole row is dropped.
                                StatInstance<StatDataType> subStat = null;

                                if ((int)CsvSubTypeRows.STAT_TYPE < valuesLength)
                                {
                                    StatDataType statType = ParseActorStatType(parseId, values[(int)CsvSubTypeRows.STAT_TYPE]);
                                    if (statType != null)
                                    {
                                        subStat = new StatInstance<StatDataType>(statType);
                                    }
                                }

                                if (subStat != null)
                                {
                                    if ((int)CsvSubTypeRows.ADD_STAT < valuesLength && values[(int)CsvSubTypeRows.ADD_STAT].Length > 0)
                                    {
                                        subStat.AddAddStat(values[(int)CsvSubTypeRows.ADD_STAT].ToFloat());
                                    }

                                    if ((int)CsvSubTypeRows.MULTIPLY_STAT < valuesLength && values[(int)CsvSubTypeRows.MULTIPLY_STAT].Length > 0)
                                    {
                                        subStat.AddMultiplyStat(values[(int)CsvSubTypeRows.MULTIPLY_STAT].ToFloat());
                                    }

                                    // If the sub-stat key cell is empty or missing, the parsed
                                    // values are discarded.
                                    if ((int)CsvSubTypeRows.SUB_TYPE < valuesLength && values[(int)CsvSubTypeRows.SUB_TYPE].Length > 0)
                                    {
                                        StatInstance<StatDataType> addStat = m_StatContainer.GetOrCreateStat(subStat.m_StatType);
                                        // AddSubStat copies the local instance or merges it into
                                        // an existing sub-stat with the same key, so this
                                        // temporary is not kept.
                                        addStat.AddSubStat(values[(int)CsvSubTypeRows.SUB_TYPE], subStat);
                                    }
                                }
                            }
                            break;
                        default:
                            {
                                // The row is ignored after the error is logged.
                                Debug.LogErrorFormat("StatDataContainer: {0} has invalid key {1}", parseId, values[(int)CsvSubTypeRows.KEY]);
                            }
                            break;
                    }
                }
            }
        }
        
        private StatDataType ParseActorStatType(string parseId, string csvString)
        {
            // Looks the stat up by name; a null result means no stat type has that name.
            StatDataType statType = CustomEnum<StatDataType>.Cast(csvString);
            if (statType == null)
            {
                Debug.LogErrorFormat("ActorDataStats: {0} has invalid stat type {1}", parseId, csvString);
            }
            return statType;
        }

        public void SetFilterStatType(StatDataType filterStatType)
        {
            m_StatContainer.SetFilterStatType(filterStatType);
        }

        public IReadOnlyStatContainer<StatDataType> StatContainer
        {
            get { return m_StatContainer; }
        }
    }
}
