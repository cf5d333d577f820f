/*
 * One weighted option in an unlock table, pointing either at a single unlock or at another unlock
 * table. Collecting an unlock option adds its id directly. A sub-table option rolls or enumerates
 * that table through LibraryUnlockTables, which collects the table's own options in turn, so
 * tables nest recursively. Validity adds to the base condition checks: unlock options drop out
 * once the current profile owns them, and sub-table options can be gated on the sub-table itself
 * being unlocked.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Condition;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Profile;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Unlock
{
    public class UnlockDefinitionOption : ConditionTableOption<UnlockDefinitionOption, string>
    {
        private UnlockDefinitionOptionType m_Type;

        public UnlockDefinitionOption(string chanceString, string qtyString, string id, string tagsString, string tableId, string conditionId, string typeString) :
            base(chanceString, qtyString, id, tagsString, tableId, conditionId)
        {
            m_Type = CustomEnum<UnlockDefinitionOptionType>.Cast(typeString);
        }

        public new static UnlockDefinitionOption Parse(string chanceString, string qtyString, string id, string tagsString, string tableId, string conditionId, string typeString)
        {
            return new UnlockDefinitionOption(chanceString, qtyString, id, tagsString, tableId, conditionId, typeString);
        }

        public override bool Collect(IRandomIdentifierContainer randomIdentifier, List<string> outEvent)
        {
            // Every type other than SUB_TABLE takes the direct branch, adding m_Id as an unlock id
            // and reporting success.
            if(m_Type == UnlockDefinitionOptionType.SUB_TABLE)
            {
                return LibraryUnlockTables.RollUnlockDefinition(m_Id, randomIdentifier, outEvent);
            }
            else
            {
                outEvent.Add(m_Id);
                return true;
            }
        }

        /// <summary>
        /// Same as the overload above, but passes additionalCheck on to the sub-table roll; a
        /// direct unlock id is added without consulting it.
        /// </summary>
        public override bool Collect(IRandomIdentifierContainer randomIdentifier, List<string> outEvent, Func<string, bool> additionalCheck)
        {
            if(m_Type == UnlockDefinitionOptionType.SUB_TABLE)
            {
                return LibraryUnlockTables.RollUnlockDefinition(m_Id, randomIdentifier, outEvent, additionalCheck);
            }
            else
            {
                outEvent.Add(m_Id);
                return true;
            }
        }

        public override void CollectAllPossible(bool isValidOnly, HashSet<string> outAll)
        {
            // A sub-table id is expanded into the unlock ids it can reach, so outAll receives
            // those ids rather than the sub-table id.
            if(m_Type == UnlockDefinitionOptionType.SUB_TABLE)
            {
                LibraryUnlockTables.CollectAllPossibleUnlockDefinitions(m_Id, isValidOnly, outAll);
            }
            else
            {
                outAll.Add(m_Id);
            }
        }

        public override bool GetIsValidOption(bool checkConditions, bool checkUnlocks, ref bool isExclusive)
        {
            bool result = false;
            if(base.GetIsValidOption(checkConditions, checkUnlocks, ref isExclusive))
            {
                result = true;
                // An unlock option stays valid only while the current profile has not unlocked
                // m_Id.
                if(m_Type == UnlockDefinitionOptionType.UNLOCK)
                {
                    result &= !ProfileBhv.Instance.GetCurrentProfile().GetIsUnlocked(m_Id);
                }
                else
                {
                    UnlockTable unlockTable = LibraryUnlockTables.Instance.GetLibraryElement(m_Id);
                    // A sub-table id with no loaded table keeps the option valid, and without
                    // checkUnlocks the sub-table's own unlock state is ignored.
                    if(unlockTable != null)
                    {
                        if(checkUnlocks)
                        {
                            result &= unlockTable.GetIsUnlocked();    
                        }
                    }
                }
            }
            
            return result;
        }

        public override bool Validate()
        {
            bool result = base.Validate();
            // These checks only log; the returned value comes from base.Validate() alone.
            if(m_Type == UnlockDefinitionOptionType.UNLOCK)
            {
                if(LibraryUnlock.Instance.GetLibraryElement(m_Id) == null)
                {
                    Debug.LogErrorFormat("UnlockDefinitionOption: {0} has invalid unlcok {1}", m_TableId, m_Id);
                }
            }
            else if(m_Type == UnlockDefinitionOptionType.SUB_TABLE)
            {
                if(LibraryUnlockTables.Instance.GetLibraryElement(m_Id) == null)
                {
                    Debug.LogErrorFormat("UnlockDefinitionOption: {0} has invalid sub table {1}", m_TableId, m_Id);
                }
            }
            else if(m_Type == null)
            {
                Debug.LogErrorFormat("UnlockDefinitionOption: {0} has invalid type", m_TableId);
            }

            return result;
        }
    }
}
