/*
 * Counts progress for one progress group as a current value and a total value, either one item at
 * a time or in bulk amounts.
 */
namespace Assets.Code.Profile
{
    public class ProfileCalculatedGroupValues
    {
        public readonly string m_ProgressGroupId;
        private int m_CurrentValue;
        private int m_TotalValue;

        public int CurrentValue => m_CurrentValue;
        public int TotalValue => m_TotalValue;

        public ProfileCalculatedGroupValues(string progressGroupId)
        {
            m_ProgressGroupId = progressGroupId;
        }

        /// <summary>
        /// Every call adds one to the total and adds one to the current value only when isCurrent
        /// is true; three calls with true, false, true give 2 of 3.
        /// </summary>
        public void AddValue(bool isCurrent)
        {
            if (isCurrent)
            {
                ++m_CurrentValue;
            }

            ++m_TotalValue;
        }

        public void AddCurrentValue(int currentValue)
        {
            m_CurrentValue += currentValue;
        }

        public void AddTotalValue(int totalValue)
        {
            m_TotalValue += totalValue;
        }
    }
}
