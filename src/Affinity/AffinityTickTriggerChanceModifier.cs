/*
 * Reads one CSV row into a chance modifier: an inclusive value range, the direction of change it
 * applies to, and the amount it adds to a tick trigger's chance. Parse accepts only rows with
 * exactly COUNT cells, the row key included. For any other count it logs an error and returns
 * null. The private constructor then reads each field from the cell position given by the enum.
 */
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Affinity
{
    public class AffinityTickTriggerChanceModifier
    {
        public readonly float m_MinValue;
        public readonly float m_MaxValue;
        public readonly bool m_IsPositiveChange;
        public readonly float m_ChanceModifier;

        private AffinityTickTriggerChanceModifier(string key, string[] cells)
        {
            int numberOfCells = cells.Length;
            // Each read checks its index against the cell count; a field whose cell is absent
            // keeps its default of 0 or false.
            if ((int)CsvSubTypeRows.MIN_VALUE < numberOfCells)
            {
                m_MinValue = StringUtils.ToFloat(cells[(int)CsvSubTypeRows.MIN_VALUE]);
            }
            if ((int)CsvSubTypeRows.MAX_VALUE < numberOfCells)
            {
                m_MaxValue = StringUtils.ToFloat(cells[(int)CsvSubTypeRows.MAX_VALUE]);
            }
            if ((int)CsvSubTypeRows.IS_POSITIVE_CHANGE < numberOfCells)
            {
                m_IsPositiveChange= StringUtils.ToBool(cells[(int)CsvSubTypeRows.IS_POSITIVE_CHANGE]);
            }
            if ((int)CsvSubTypeRows.CHANCE_MODIFIER < numberOfCells)
            {
                m_ChanceModifier = StringUtils.ToFloat(cells[(int)CsvSubTypeRows.CHANCE_MODIFIER]);
            }
        }

        public static AffinityTickTriggerChanceModifier Parse(string key, string[] cells)
        {
            AffinityTickTriggerChanceModifier affinityTickTriggerChanceModifier = null;
            // COUNT is 5, so a row holds the key followed by min, max, direction flag and
            // modifier, for example key,0,10,true,0.1. Rows with four or six cells are rejected.
            if (cells.Length == (int)CsvSubTypeRows.COUNT)
            {
                affinityTickTriggerChanceModifier = new AffinityTickTriggerChanceModifier(key, cells);
            }
            else
            {
                Debug.LogErrorFormat($"AffinityRules: {key} needs {(int)AffinityTickTriggerChanceModifier.CsvSubTypeRows.COUNT} Parameters");
            }
            return affinityTickTriggerChanceModifier;
        }

        private enum CsvSubTypeRows
        {
            KEY = 0,
            MIN_VALUE,
            MAX_VALUE,
            IS_POSITIVE_CHANGE,
            CHANCE_MODIFIER,
            COUNT
        }
    }
}
