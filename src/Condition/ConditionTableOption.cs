/*
 * Extends TableOption with a '+'-separated list of ids, and looks each id up in both the condition
 * library and the unlock library at construction. Validate reports ids found in neither library.
 * GetIsValidOption makes the option valid only when every found condition is met and every found
 * unlock is unlocked in the current profile.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Library;
using Assets.Code.Math.Randomizer;
using Assets.Code.Profile;
using Assets.Code.Unlock;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Condition
{
    public abstract class ConditionTableOption<T, K> : TableOption<T, K> where T : TableOption<T, K>
    {
        public ConditionTableOption(string chanceString, string qtyString, string id, string tagsString, string tableId, string conditionString) :
            base(chanceString, qtyString, id, tagsString, tableId)
        {
            // With a null or empty string the three fields stay null, which Validate and
            // GetIsValidOption treat as having no requirements.
            if (StringUtils.IsNullOrEmpty(conditionString) == false)
            {
                m_AllIds = conditionString.Split(ConditionParse.ALL_CONDITIONS_SEPERATOR);

                m_AllConditions = new List<ConditionDefinition>();
                m_AllUnlocks = new List<UnlockDefinition>();
                // An id may land in both lists, in one, or in neither. For "a+b", where a is a
                // condition and b an unlock, m_AllConditions holds [a] and m_AllUnlocks holds [b].
                foreach (string conditionId in m_AllIds)
                {
                    ConditionDefinition conditionDefinition = SingletonMonoBehaviour<Library<string, ConditionDefinition>>.Instance.GetLibraryElement(conditionId);
                    if (conditionDefinition != null)
                    {
                        m_AllConditions.Add(conditionDefinition);
                    }

                    UnlockDefinition unlockDefinition = SingletonMonoBehaviour<Library<string, UnlockDefinition>>.Instance.GetLibraryElement(conditionId);
                    if (unlockDefinition != null)
                    {
                        m_AllUnlocks.Add(unlockDefinition);
                    }
                }
            }
        }

        public override bool Validate()
        {
            bool isValid = base.Validate();

            if (m_AllIds != null)
            {
                // An id passes if either list holds an entry with that m_Id. One failure marks the
                // whole option invalid, but the loop still logs every bad id.
                foreach (string id in m_AllIds)
                {
                    bool hasEntry = false;

                    foreach (ConditionDefinition libCondition in m_AllConditions)
                    {
                        if (libCondition.m_Id == id)
                        {
                            hasEntry = true;
                            break;
                        }
                    }

                    foreach (UnlockDefinition libUnlock in m_AllUnlocks)
                    {
                        if (libUnlock.m_Id == id)
                        {
                            hasEntry = true;
                            break;
                        }
                    }

                    if (hasEntry == false)
                    {
                        Debug.LogErrorFormat("TableOption:{0} has invalid condition all id {1}", m_TableId, id);
                        isValid = false;
                    }
                }
            }

            return isValid;
        }

        public override bool GetIsValidOption(bool checkConditions, bool checkUnlocks, ref bool isExclusive)
        {
            bool isValid = true;
            if (checkConditions && m_AllConditions != null)
            {
                // Conditions are checked with a freshly constructed default
                // ConditionCalculation.Input rather than any context from the caller.
                isValid &= ConditionCalculation.IsAllConditionsMet(m_AllConditions, new ConditionCalculation.Input());
            }

            if (checkUnlocks && m_AllUnlocks != null)
            {
                // Because &= is used, the loop keeps going after a failure, so every unlock is
                // still queried against the current profile.
                foreach (UnlockDefinition unlockDefinition in m_AllUnlocks)
                {
                    isValid &= SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetIsUnlocked(unlockDefinition);
                }
            }

            return isValid;
        }

        private string[] m_AllIds;
        private List<ConditionDefinition> m_AllConditions;
        private List<UnlockDefinition> m_AllUnlocks;
    }
}
