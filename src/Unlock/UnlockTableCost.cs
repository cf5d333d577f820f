/*
 * Immutable record that pairs a cost definition with the unlock-percent range in which UnlockTable
 * applies it, lower bound inclusive and upper bound exclusive.
 */
using Assets.Code.Cost;

namespace Assets.Code.Unlock
{
    internal class UnlockTableCost
    {
        public readonly CostDefinition m_CostDefinition;
        public readonly float m_MinPercent;
        public readonly float m_MaxPercent;

        public UnlockTableCost(CostDefinition costDefinition, float minPercent, float maxPercent)
        {
            m_CostDefinition = costDefinition;
            m_MinPercent = minPercent;
            m_MaxPercent = maxPercent;
        }
    }
}
