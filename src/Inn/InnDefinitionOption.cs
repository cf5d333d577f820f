/*
 * A weighted table row for choosing an inn. Depending on its type, the row's id names an
 * InnDefinition or another inn table that is rolled in turn. Collect and CollectAllPossible either
 * add the id directly or recurse through LibraryInnTables. GetIsValidOption adds an unlock check
 * for sub tables, and Validate logs ids that name nothing in the matching library.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Condition;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Inn {
    public class InnDefinitionOption : ConditionTableOption<InnDefinitionOption, string> {
        /// <summary>
        /// Decides whether m_Id is read as an inn id or a sub-table id; set once from the type
        /// string.
        /// </summary>
        private InnDefinitionOptionType m_Type;

        public InnDefinitionOption(string chanceString, string qtyString, string id, string tagsString, 
            string tableId, string conditionId, string typeString) 
            : base(chanceString, qtyString, id, tagsString, tableId, conditionId) {

            // The text is cast to an InnDefinitionOptionType by name, inn or sub_table.
            m_Type = CustomEnum<InnDefinitionOptionType>.Cast(typeString);
        }

        public static InnDefinitionOption Parse(string chanceString, string qtyString, string id, string tagsString,
            string tableId, string conditionId, string typeString) {
            return new InnDefinitionOption(chanceString, qtyString, id, tagsString, tableId, conditionId, typeString);
        }

        /// <summary>
        /// A sub table gets no filter, so any inn it rolls is accepted. An inn row always adds its
        /// id and reports success.
        /// </summary>
        public override bool Collect(IRandomIdentifierContainer randomIdentifier, List<string> outEvent) {
            if (m_Type == InnDefinitionOptionType.SUB_TABLE) {
                return LibraryInnTables.RollInnDefinition(m_Id, randomIdentifier, outEvent, null);
            }
            outEvent.Add(m_Id);
            return true;
        }

        /// <summary>
        /// The filter is passed to the sub-table roll unchanged. For an inn row the filter alone
        /// decides whether the id is added, and the method returns false when it rejects.
        /// </summary>
        public override bool Collect(IRandomIdentifierContainer randomIdentifier, List<string> outEvent, Func<string, bool> additionalCheck) {
            if (m_Type == InnDefinitionOptionType.SUB_TABLE) {
                return LibraryInnTables.RollInnDefinition(m_Id, randomIdentifier, outEvent, additionalCheck);
            }
            var isCollected = false;
            if (additionalCheck(m_Id)) {
                outEvent.Add(m_Id);
                isCollected = true;
            }
            return isCollected;
        }

        /// <summary>
        /// The recursion lets a table list every inn reachable through nested sub tables. Because
        /// outAll is a set, an inn reached by more than one branch appears once.
        /// </summary>
        public override void CollectAllPossible(bool isValidOnly, HashSet<string> outAll) {
            if (m_Type == InnDefinitionOptionType.SUB_TABLE) {
                LibraryInnTables.CollectAllPossibleInnDefinitions(m_Id, isValidOnly, outAll);
            } else {
                outAll.Add(m_Id);
            }
        }

        /// <summary>
        /// A sub table is rejected when checkUnlocks is set and the table is locked. If the table
        /// is not found, this check leaves the option valid.
        /// </summary>
        public override bool GetIsValidOption(bool checkConditions, bool checkUnlocks, ref bool isExclusive) {
            var isValid = false;
            if (base.GetIsValidOption(checkConditions, checkUnlocks, ref isExclusive)) {
                isValid = true;
                if (m_Type == InnDefinitionOptionType.SUB_TABLE) {
#pragma warning disable CS0618 // Type or member is obsolete
                    var table = SingletonMonoBehaviour<Library<string, Table<InnDefinitionOption, string>>>.Instance.GetLibraryElement(m_Id);
#pragma warning restore CS0618 // Type or member is obsolete
                    if (table != null) {
                        if (checkUnlocks) {
                            isValid &= table.GetIsUnlocked();
                        }
                    }
                }
            }
            return isValid;
        }

        /// <summary>
        /// Missing inns, missing sub tables and a null type are only logged; the result is the base
        /// class verdict alone.
        /// </summary>
        public override bool Validate() {
            var returnValue = base.Validate();

            if (m_Type == InnDefinitionOptionType.INN) {
#pragma warning disable CS0618 // Type or member is obsolete
                var innDefinition = SingletonMonoBehaviour<Library<string, InnDefinition>>.Instance.GetLibraryElement(m_Id);
#pragma warning restore CS0618 // Type or member is obsolete
                if (innDefinition == null) {
                    Debug.LogErrorFormat("InnDefinitionOption: {0} has invalid inn definition {1}", m_TableId, m_Id);
                }
            } else if (m_Type == InnDefinitionOptionType.SUB_TABLE) {
#pragma warning disable CS0618 // Type or member is obsolete
                var table = SingletonMonoBehaviour<Library<string, Table<InnDefinitionOption, string>>>.Instance.GetLibraryElement(m_Id);
#pragma warning restore CS0618 // Type or member is obsolete
                if (table == null) {
                    Debug.LogErrorFormat("InnDefinitionOption: {0} has invalid sub table {1}", m_TableId, m_Id);
                }
            } else if (m_Type == null) {
                Debug.LogErrorFormat("InnDefinitionOption: {0} has invalid type", m_TableId);
            }

            return returnValue;
        }
    }
}
