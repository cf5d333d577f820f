/*
 * Holds one stat's modifiers: a flat add value, a fractional multiply value, and sub-stats stored
 * by string key. The total is (base + add) × (1 + multiply). Sub-stats named in the query take
 * part: their add values are summed in, and each one scales the multiply by (1 + its multiply).
 * Add and AddSubStat merge values by key and store copies of new sub-stats, so no instance is
 * shared between two parents.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Math;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Stat
{
    public class StatInstance<StatInstanceType> where StatInstanceType : StatType<StatInstanceType>
    {
        public readonly StatInstanceType m_StatType;

        private float m_AddStat;
        /// <summary>
        /// A fraction where 0 means no change; GetStatTotal applies it as (1 + value).
        /// </summary>
        private float m_MultiplyStat;
        private Dictionary<string, StatInstance<StatInstanceType>> m_SubStats;

        public StatInstance() : base()
        {
            m_SubStats = new Dictionary<string, StatInstance<StatInstanceType>>();
        }

        public StatInstance(StatInstanceType statType) : this()
        {
            m_StatType = statType;
        }

        /// <summary>
        /// Copies the values, and the sub-stat dictionary holds copies of the source's sub-stat
        /// instances.
        /// </summary>
        public StatInstance(StatInstance<StatInstanceType> stat) : this()
        {
            m_StatType = stat.m_StatType;
            m_AddStat = stat.m_AddStat;
            m_MultiplyStat = stat.m_MultiplyStat;
            foreach (var kvp in stat.m_SubStats)
            {
                // The copy is recursive, so nested sub-stats are copied at every depth.
                m_SubStats[kvp.Key] = new StatInstance<StatInstanceType>(kvp.Value);
            }
        }

        public bool Validate(string containerId)
        {
            bool isValid = true;

            // These checks only log. For VALUE_ROUNDED, a non-zero add value strictly between -1
            // and 1 is reported, so 0.5 is flagged while 0 and 2 are not. For PERCENT, any
            // non-zero multiply value is reported.
            if (m_StatType.m_ValidateNumberType)
            {
                switch (m_StatType.m_NumberType)
                {
                    case StatType<StatInstanceType>.NumberType.VALUE_ROUNDED:
                        {
                            if (!MathUtils.IsEpsilonZero(m_AddStat) &&
                                    -1 < m_AddStat && m_AddStat < 1)
                            {
                                Debug.LogErrorFormat(
                                    "Stat: [{0}] has invalid add stat of type {1}, {2} needs to be whole number or should be a multiply stat",
                                    containerId, m_StatType.GetName(), m_AddStat);
                            }
                        }
                        break;
                    case StatType<StatInstanceType>.NumberType.PERCENT:
                        {
                            if (!MathUtils.IsEpsilonZero(m_MultiplyStat))
                            {
                                Debug.LogErrorFormat(
                                    "Stat: [{0}] has multiply stat of type {1}, {2} needs to be an add stat", containerId,
                                    m_StatType.GetName(), m_MultiplyStat);
                            }
                        }
                        break;
                }
            }

            foreach (var kvp in m_SubStats)
            {
                isValid &= kvp.Value.Validate(containerId);
            }

            return isValid;
        }
        
        /// <summary>
        /// Values are summed. Sub-stats go through AddSubStat, which merges them into existing keys
        /// or stores copies.
        /// </summary>
        public void Add(StatInstance<StatInstanceType> stat)
        {
            m_AddStat += stat.m_AddStat;
            m_MultiplyStat += stat.m_MultiplyStat;
            foreach (var kvp in stat.m_SubStats)
            {
                AddSubStat(kvp.Key, kvp.Value);
            }
        }

        public float GetAddStat(string subStatKey)
        {
            float add = m_AddStat;
            // A null or unknown key gives just this instance's own add value.
            if (subStatKey != null)
            {
                StatInstance<StatInstanceType> stat = m_SubStats.TryGetValue(subStatKey);
                if (stat != null)
                {
                    add += stat.m_AddStat;
                }
            }

            return add;
        }

        public float GetAddStat(IReadOnlyList<string> subStatKeys)
        {
            float add = m_AddStat;
            if (subStatKeys != null)
            {
                // Each listed key adds again, so a key that appears twice counts twice. For
                // example, [K, K] with a sub add of 3 gives +6.
                foreach (string subStatKey in subStatKeys)
                {
                    StatInstance<StatInstanceType> stat = m_SubStats.TryGetValue(subStatKey);
                    if (stat != null)
                    {
                        add += stat.m_AddStat;
                    }
                }
            }

            return add;
        }
        
        public void AddAddStat(float addStat)
        {
            m_AddStat += addStat;
        }

        public float GetMultiplyStat(string subStatKey)
        {
            float multiply = m_MultiplyStat;
            if (subStatKey != null)
            {
                StatInstance<StatInstanceType> stat = m_SubStats.TryGetValue(subStatKey);
                if (stat != null)
                {
                    // The sub-stat scales the main multiply rather than adding to it. For example,
                    // a main value of 0.5 and a sub value of 0.2 give 0.5 × 1.2 = 0.6.
                    multiply *= (1 + stat.m_MultiplyStat);
                }
            }

            return multiply;
        }

        public float GetMultiplyStat(IReadOnlyList<string> subStatKeys)
        {
            float multiply = m_MultiplyStat;
            if (subStatKeys != null)
            {
                foreach (string subStatKey in subStatKeys)
                {
                    StatInstance<StatInstanceType> stat = m_SubStats.TryGetValue(subStatKey);
                    if (stat != null)
                    {
                        multiply *= (1 + stat.m_MultiplyStat);
                    }
                }
            }
            return multiply;
        }

        public void AddMultiplyStat(float multiplyStat)
        {
            m_MultiplyStat += multiplyStat;
        }

        public float GetStatTotal(string subStatKey = null, bool clamp = true)
        {
            // For example, base 10, add 2 plus a sub add of 3, and multiply 0.5 give (10 + 5) ×
            // 1.5 = 22.5, which is then clamped by the stat type.
            float value = (m_StatType.m_BaseValue + GetAddStat(subStatKey)) * (1 + GetMultiplyStat(subStatKey));
            if (clamp)
            {
                value = m_StatType.GetClampedValue(value);
            }
            return value;
        }

        public float GetStatTotal(IReadOnlyList<string> subStatKeys = null, bool clamp = true)
        {
            float value = (m_StatType.m_BaseValue + GetAddStat(subStatKeys)) * (1 + GetMultiplyStat(subStatKeys));
            if (clamp)
            {
                value = m_StatType.GetClampedValue(value);
            }
            return value;
        }

        public void AddSubStat(string subStatKey, StatInstance<StatInstanceType> subStat)
        {
            var statInstance = m_SubStats.TryGetValue(subStatKey);
            if (statInstance != null)
            {
                statInstance.Add(subStat);
            }
            else
            {
                // A copy is stored, so later changes to the passed instance do not reach this one.
                m_SubStats[subStatKey] = new StatInstance<StatInstanceType>(subStat);
            }
        }

        /// <summary>
        /// Builds a new array on every call; it is a snapshot of the keys at that moment.
        /// </summary>
        public string[] SubStatKeys { get { return System.Linq.Enumerable.ToArray(m_SubStats.Keys); } }
    }
}
