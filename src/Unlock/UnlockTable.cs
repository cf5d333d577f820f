/*
 * Unlock table that adds a progress group id and percent-ranged costs to the base option table.
 * CSV lines reach CsvParseLineInternal by key: one row names the progress group, and each cost row
 * maps a range of unlock percent to a cost definition. GetCostForUnlockPercent then picks the cost
 * whose range holds a given fraction, such as the 0 to 1 value that
 * LibraryUnlockTables.GetUnlockPercent produces.
 */
using System.Collections.Generic;
using Assets.Code.Cost;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Profile;
using Assets.Code.UI;
using Assets.Code.Utils;

namespace Assets.Code.Unlock
{
    public class UnlockTable : Table<UnlockDefinitionOption, string>
    {
        /// <summary>
        /// Cell positions in a cost row: key, cost id, lower bound, upper bound; COUNT is the
        /// required number of cells, 4.
        /// </summary>
        private enum CsvCostRows
        {
            KEY = 0,
            COST_ID,
            MIN_PERCENT,
            MAX_PERCENT,
            COUNT
        }

        private const string CSV_KEY_PROGRESS_GROUP_ID = "m_ProgressGroupId";
        private const string CSV_KEY_COST = "cost";

        private string m_ProgressGroupId;
        private List<UnlockTableCost> m_UnlockTableCosts;

        public UnlockTable(string tableId, string csvText) : base(tableId, csvText)
        {

        }

        public string ProgressGroupId => m_ProgressGroupId;

        public CostDefinition GetCostForUnlockPercent(float unlockPercent)
        {
            CostDefinition result = null;

            foreach(UnlockTableCost unlockTableCost in m_UnlockTableCosts)
            {
                // Ranges are half-open and are checked in file order, and the first match wins.
                // With rows 0 to 0.5 and 0.5 to 1, a percent of 0.5 picks the second cost, while
                // 1.0 matches neither and gives null.
                if(unlockPercent >= unlockTableCost.m_MinPercent && unlockPercent < unlockTableCost.m_MaxPercent)
                {
                    result = unlockTableCost.m_CostDefinition;
                    break;
                }
            }

            return result;
        }

        protected override bool CsvParseLineInternal(string key, string[] cells)
        {
            bool result = false;
            switch(key)
            {
                case UnlockTable.CSV_KEY_PROGRESS_GROUP_ID:
                {
                    // The progress group value sits in cell 1, the same position as the cost id in
                    // cost rows.
                    m_ProgressGroupId = cells[(int)UnlockTable.CsvCostRows.COST_ID];
                    result = true;
                    break;
                }
                case UnlockTable.CSV_KEY_COST:
                {
                    // A cost row with any other number of cells, or naming a cost missing from the
                    // cost library, is logged and not added, and the line reports false.
                    if(cells.Length == (int)UnlockTable.CsvCostRows.COUNT)
                    {
                        string costId = cells[(int)UnlockTable.CsvCostRows.COST_ID];
                        CostDefinition costDefinition = SingletonMonoBehaviour<Library<string, CostDefinition>>.Instance.GetLibraryElement(costId);
                        if(costDefinition != null)
                        {
                            float minPercent = cells[(int)UnlockTable.CsvCostRows.MIN_PERCENT].ToFloat();
                            float maxPercent = cells[(int)UnlockTable.CsvCostRows.MAX_PERCENT].ToFloat();
                            UnlockTableCost unlockTableCost = new UnlockTableCost(costDefinition, minPercent, maxPercent);
                            if(m_UnlockTableCosts == null)
                            {
                                m_UnlockTableCosts = new List<UnlockTableCost>();
                            }
                            m_UnlockTableCosts.Add(unlockTableCost);
                            result = true;    
                        }
                        else
                        {
                            UnityEngine.Debug.LogError("UnlockTable: [" + m_Id + "] has invalid cost [" + costId + "]");
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("UnlockTable: [" + m_Id + "] Missing cells for cost");
                    }
                    break;
                }
            }
            return result;
        }

        public override bool Validate()
        {
            bool result = base.Validate();
            if(m_ProgressGroupId == null)
            {
                ValidationCheckUtils.LogValidationFail("UnlockTable: " + m_Id + " is missing " + nameof(m_ProgressGroupId));
                result = false;
            }
            return result;
        }
    }
}
