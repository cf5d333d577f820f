/*
 * Copies every run value type's current amount into a data context, keyed by the type's name, so
 * bindings can read any run value.
 */
using Assets.Code.Campaign;
using Assets.Code.Run;
using Assets.Code.Utils;

namespace Assets.Code.Data.Utils
{
    public static class RunValueDataContextUtil
    {
        public static void PopulateDataFromRunValue(DataContextBhv dataContextBhv, RunValues RunValues)
        {
            foreach (RunValueType runValueType in CustomEnum<RunValueType>.GetInstances())
            {
                dataContextBhv.SetFloatValue(runValueType.GetName(), RunValues.GetValue(runValueType));
            }
        }
    }
}
