/*
 * Fills an unlock's data context with its unlocked flag, its level and, while it is still locked,
 * its cost at multiplier 1.
 */
using Assets.Code.Library;
using Assets.Code.Unlock;
using Assets.Code.Utils;

namespace Assets.Code.Data.Utils
{
    public static class UnlockDataContextUtil
    {
        public static void PopulateUnlockDataFromUnlockId(DataContextBhv dataContextBhv, UnlockContainer unlockContainer, string unlockId)
        {
            bool isUnlocked = unlockContainer.GetIsUnlocked(unlockId);
            dataContextBhv.SetBoolValue("unlock_is_unlocked", isUnlocked);

            // The level is one past the count of required unlocks; for example, two required
            // unlocks give level 3.
            int newUnlockLevel = LibraryUnlock.GetNumberOfRequiredUnlocks(unlockId) + 1;
            dataContextBhv.SetIntValue("unlock_level", newUnlockLevel);

            if (!isUnlocked)
            {
                UnlockDefinition unlockDef = SingletonMonoBehaviour<Library<string, UnlockDefinition>>.Instance.GetLibraryElement(unlockId);
                // A missing definition, or one without a cost, leaves the cost keys untouched.
                if (unlockDef != null && unlockDef.CostDefinition != null)
                {
                    CostDataContextUtil.PopulateCostDataFromCostDefinition(dataContextBhv, unlockDef.CostDefinition, 1f);
                }
            }
        }
    }
}
