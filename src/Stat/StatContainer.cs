/*
 * Keeps at most one StatInstance per stat type and answers total, add and multiply queries for
 * them. When a type has no entry, queries fall back to defaults. Entries are created on demand
 * through GetOrCreateStat. Add merges another container or a single instance into this one,
 * accumulating values into this container's own instances. An optional filter type, once set,
 * makes Add skip instances of every other type. Validate checks each instance and treats an empty
 * container as invalid.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Stat
{
    class StatContainer<StatContainerType> : IReadOnlyStatContainer<StatContainerType> where StatContainerType : StatType<StatContainerType>
    {
        /// <summary>
        /// When null, Add accepts every stat type. When set, only instances whose type equals it
        /// are merged. GetOrCreateStat ignores it.
        /// </summary>
        private StatContainerType m_FilterStatType;
        private Dictionary<StatContainerType, StatInstance<StatContainerType>> m_Stats;

        public StatContainer() : base()
        {
            m_Stats = new Dictionary<StatContainerType, StatInstance<StatContainerType>>();
        }

        public StatInstance<StatContainerType> GetOrCreateStat(StatContainerType statContainerType)
        {
            // A null result is treated as a missing entry, and a fresh instance is stored under
            // the key.
            StatInstance<StatContainerType> statInstance = m_Stats.TryGetValue(statContainerType);
            if (statInstance == null)
            {
                statInstance = new StatInstance<StatContainerType>(statContainerType);
                m_Stats[statContainerType] = statInstance;
            }
            return statInstance;
        }

        public bool Validate(string containerId)
        {
            bool isValid = true;
            foreach (var kvp in m_Stats)
            {
                // The &= keeps the loop going after a failure, so every instance is checked and
                // logs its own problems.
                isValid &= kvp.Value.Validate(containerId);
            }
            // A container with no stats at all is reported and counted invalid, even though the
            // loop above found nothing wrong.
            if (m_Stats.IsEmpty())
            {
                Debug.LogWarning("StatContainer: " + containerId + " has no stats defined and should be deleted");
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Merges instance by instance, so this container's filter applies to each entry. The
        /// values are added into this container's own instances, and the other container is left
        /// unchanged.
        /// </summary>
        public void Add(StatContainer<StatContainerType> statContainerToAdd)
        {
            foreach (var kvp in statContainerToAdd.m_Stats)
            {
                Add(kvp.Value);
            }
        }

        public void Add(StatInstance<StatContainerType> statToAdd)
        {
            bool add = true;
            if (m_FilterStatType != null)
            {
                add = m_FilterStatType == statToAdd.m_StatType;
            }
            if (add)
            {
                StatInstance<StatContainerType> stat = GetOrCreateStat(statToAdd.m_StatType);
                if (stat != null)
                {
                    stat.Add(statToAdd);
                }
            }
        }

        public void SetFilterStatType(StatContainerType filterStatType)
        {
            m_FilterStatType = filterStatType;
        }

        private StatInstance<StatContainerType> GetStat(StatContainerType statType)
        {
            return m_Stats.TryGetValue(statType);
        }
        
        public bool GetHasStat(StatContainerType statType)
        {
            return m_Stats.ContainsKey(statType);
        }

        public IReadOnlyCollection<StatContainerType> GetStatTypes()
        {
            // Returns the dictionary's live key view, so stats created later also appear in it.
            return m_Stats.Keys;
        }

        /// <summary>
        /// A type with no entry returns its unclamped base value even when clamp is true. For
        /// example, with no entry and a base of 10 the result is 10.
        /// </summary>
        public float GetStatTotal(StatContainerType statType, string subStatKey = null, bool clamp = true)
        {
            float value = statType.m_BaseValue;
            StatInstance<StatContainerType> stat = GetStat(statType);
            if (stat != null)
            {
                value = stat.GetStatTotal(subStatKey, clamp);
            }
            return value;
        }

        public float GetStatTotal(StatContainerType statType, IReadOnlyList<string> subStatKeys, bool clamp = true)
        {
            float value = statType.m_BaseValue;
            StatInstance<StatContainerType> stat = GetStat(statType);
            if (stat != null)
            {
                value = stat.GetStatTotal(subStatKeys, clamp);
            }
            return value;
        }

        public float GetStatAddValue(StatContainerType statType, string subStatKey = null)
        {
            // Zero means no modifier. For multiply values, 0 gives a factor of 1 + 0 = 1 in
            // StatInstance's total.
            float value = 0;
            StatInstance<StatContainerType> stat = GetStat(statType);
            if (stat != null)
            {
                value = stat.GetAddStat(subStatKey);
            }

            return value;
        }

        public float GetStatAddValue(StatContainerType statType, IReadOnlyList<string> subStatKeys)
        {
            float value = 0;
            StatInstance<StatContainerType> stat = GetStat(statType);
            if (stat != null)
            {
                value = stat.GetAddStat(subStatKeys);
            }

            return value;
        }

        public float GetStatMultiplyValue(StatContainerType statType, string subStatKey = null)
        {
            float value = 0;
            StatInstance<StatContainerType> statInstance = GetStat(statType);
            if (statInstance != null)
            {
                value = statInstance.GetMultiplyStat(subStatKey);
            }

            return value;
        }

        public float GetStatMultiplyValue(StatContainerType statType, IReadOnlyList<string> subStatKeys)
        {
            float value = 0;
            StatInstance<StatContainerType> statInstance = GetStat(statType);
            if (statInstance != null)
            {
                value = statInstance.GetMultiplyStat(subStatKeys);
            }

            return value;
        }

        /// <summary>
        /// Returns an empty array instead of null for an unknown type, so callers can loop over the
        /// result directly.
        /// </summary>
        public string[] GetStatSubStatKeys(StatContainerType statType)
        {
            string[] subTypes = null;
            StatInstance<StatContainerType> statInstance = GetStat(statType);
            if (statInstance != null)
            {
                subTypes = statInstance.SubStatKeys;
            }
            else
            {
                subTypes = new string[] { };
            }
            return subTypes;
        }
    }
}
