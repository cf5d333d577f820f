/*
 * Writes a cost's run value type name and its multiplied run value into a data context; item and
 * profile parts are not written, and a null cost writes nothing.
 */
using Assets.Code.Cost;
using Assets.Code.Locale;
using Assets.Code.Run;

namespace Assets.Code.Data.Utils
{
    public static class CostDataContextUtil
    {
        public static void PopulateCostDataFromCostDefinition(DataContextBhv dataContextBhv, CostDefinition costDefinition, float multiplier)
        {
            if (costDefinition != null)
            {
                dataContextBhv.SetStringValue("cost_type", costDefinition.RunValueType.GetName());
                dataContextBhv.SetFloatValue("cost_value", costDefinition.GetRunValue(multiplier));
            }
        }
    }
}
