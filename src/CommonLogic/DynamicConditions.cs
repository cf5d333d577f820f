/*
 * Decides whether a parameter source satisfies every condition in Conditions. Each condition's
 * parameter is looked up in the source by name and compared through its Evaluate method, and the
 * sign of the result is tested against the condition's Mode. Checking stops at the first condition
 * that fails.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Assets.Code.CommonLogic
{
    [System.Serializable]
    public class DynamicConditions
    {
        /// <summary>
        /// Returns true for an empty list. A name missing from the source fails at once. A type
        /// mismatch or an unknown Mode is logged and skipped, so that condition does not stop a
        /// true result.
        /// </summary>
        public bool CheckConditions(IParameterSource parameterSource)
        {
            foreach (var condition in Conditions)
            {
                if (!parameterSource.HasParameter(condition.Parameter.Name))
                    return false;

                var actualParameter = parameterSource.GetParameter(condition.Parameter.Name);
                if (actualParameter.GetType() != condition.Parameter.GetType())
                {
                    Debug.LogErrorFormat("Parameter '{0}' does not match condition of the same name", actualParameter.Name);
                    continue;
                }

                // The result is read by its sign, like CompareTo. With GreaterEqual, a comparison
                // of 0 or 2 lets the loop go on, while -1 returns false.
                var comparison = condition.Parameter.Evaluate(actualParameter, parameterSource);
                switch (condition.Mode)
                {
                    case DynamicCondition.ComparisonMode.Equals:
                        if (comparison != 0)
                            return false;
                        break;

                    case DynamicCondition.ComparisonMode.NotEqual:
                        if (comparison == 0)
                            return false;
                        break;

                    case DynamicCondition.ComparisonMode.GreaterThan:
                        if (comparison <= 0)
                            return false;
                        break;

                    case DynamicCondition.ComparisonMode.GreaterEqual:
                        if (comparison < 0)
                            return false;
                        break;

                    case DynamicCondition.ComparisonMode.LessThan:
                        if (comparison >= 0)
                            return false;
                        break;

                    case DynamicCondition.ComparisonMode.LessEqual:
                        if (comparison > 0)
                            return false;
                        break;

                    default:
                        Debug.LogErrorFormat("{0} not implemented", condition.Mode);
                        continue;
                }
            }

            return true;
        }

        public List<DynamicCondition> Conditions = new List<DynamicCondition>();
    }
}
