/*
 * Accumulates a skill's run-value costs per RunValueType and later subtracts them from the run's
 * values. SkillCalculation.AddPotentialResult records the skill's use cost here, and ApplyResults
 * pays it only when IsValid holds.
 */
using Assets.Code.Game;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Utils;

using System.Collections.Generic;

namespace Assets.Code.Skill
{
    public partial class SkillCalculation
    {
        #region Results
        public class Cost
        {
            #region Private Member Data
            private Dictionary<RunValueType, float> m_RunValues;
            #endregion

            #region Public Methods
            public Cost()
            {
                m_RunValues = new Dictionary<RunValueType, float>();
            }

            /// <summary>
            /// True if any stored amount is positive. An empty cost, or one holding only zero or
            /// negative amounts, is invalid, so nothing gets paid.
            /// </summary>
            public bool IsValid()
            {
                bool result = false;
                foreach(KeyValuePair<RunValueType, float> runValueEntries in m_RunValues)
                {
                    if(runValueEntries.Value > 0)
                    {
                        result = true;
                    }
                }
                return result;
            }

            public void Clear()
            {
                m_RunValues.Clear();
            }

            /// <summary>
            /// Amounts for the same type add up, so 2 and then 3 store 5.
            /// </summary>
            public void AddRunValue(RunValueType type, float value)
            {
                if(m_RunValues.ContainsKey(type))
                {
                    m_RunValues[type] += value;
                }
                else
                {
                    m_RunValues[type] = value;
                }
            }

            /// <summary>
            /// Subtracts each stored amount from RunBhv's run values with a SKILL source. It does
            /// not check IsValid itself.
            /// </summary>
            public void PayCost()
            {
                foreach(KeyValuePair<RunValueType, float> runValueEntries in m_RunValues)
                {
                    SingletonMonoBehaviour<RunBhv>.Instance.RunValues.ChangeValue(runValueEntries.Key, -runValueEntries.Value, SourceType.SKILL);
                }
            }
            #endregion
        }
        #endregion // Results
    }
}
