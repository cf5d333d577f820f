/*
 * Checks, deducts and grants costs that can combine three parts: a run value, an item quantity and
 * a profile value. Each public overload fills in what the caller left out, a multiplier of 1 and
 * the live run values, player inventory and current profile values taken from the RunBhv and
 * ProfileBhv singletons, then hands off to a private worker that does the work. Spending runs the
 * affordability check before changing anything, while receiving adds every present part without
 * any check. GetCostSums separately folds a list of costs into CostSum groups using a static
 * buffer shared across calls.
 */
using Assets.Code.Campaign;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Utils;
using System.Collections.Generic;

namespace Assets.Code.Cost
{
    public static class CostCalculation
    {
        /// <summary>
        /// Scratch buffer for GetCostSums that only ever grows; slots past the count used by the
        /// latest call keep groups from earlier calls, which is why results are copied out rather
        /// than returned directly.
        /// </summary>
        private static CostSum[] _sumArray;

        public static bool CanAffordCost(ICostDefinition costDefinition)
        {
            return CanAffordCost(costDefinition, 1f);
        }

        public static bool CanAffordCost(ICostDefinition costDefinition, float multiplier)
        {
            // The cast requires the run's PlayerInventory to be an ItemInventory; any other type
            // throws InvalidCastException here.
            return CanAffordCost(costDefinition, multiplier, SingletonMonoBehaviour<RunBhv>.Instance.RunValues,
                (ItemInventory)SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory,
                SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().ProfileValues);
        }

        public static bool CanAffordCost(ICostDefinition costDefinition, float multiplier, ProfileValues profileValues)
        {
            // Run values and inventory are passed on as null, so only costs whose HasRunValueCost
            // and HasItemCost are both false can be checked through this overload.
            return CanAffordCost(costDefinition, multiplier, null, null, profileValues);
        }

        private static bool CanAffordCost(ICostDefinition costDefinition, float multiplier, RunValues RunValues,
            ItemInventory itemInventory, ProfileValues profileValues)
        {
            // A null cost, or one with no parts, counts as affordable because the flag starts
            // true; each present part then narrows it, so every present part must be covered.
            bool canAffordCost = true;

            if (costDefinition != null)
            {
                if (costDefinition.HasRunValueCost)
                {
                    canAffordCost = RunValues.GetHasEnoughValue(costDefinition.RunValueType,
                        costDefinition.GetRunValue(multiplier));
                }

                if (costDefinition.HasItemCost)
                {
                    // The cost definition doubles as the item filter, so the inventory counts
                    // every item it accepts; for example, a cost of 3 after the multiplier against
                    // 2 held items gives false.
                    canAffordCost &= itemInventory.GetItemQty((IItemDefinitionFilter)costDefinition) >=
                                     costDefinition.GetItemQty(multiplier);
                }

                if (costDefinition.HasProfileValueCost)
                {
                    canAffordCost &= profileValues.GetHasEnoughValue(costDefinition.ProfileValueType,
                        costDefinition.GetProfileValueValue(multiplier));
                }
            }

            return canAffordCost;
        }

        public static bool AttemptSpendCost(ICostDefinition costDefinition, SourceType sourceType)
        {
            return AttemptSpendCost(costDefinition, 1f, sourceType);
        }

        public static bool AttemptSpendCost(ICostDefinition costDefinition, float multiplier, SourceType sourceType)
        {
            return AttemptSpendCost(costDefinition, multiplier, sourceType, SingletonMonoBehaviour<RunBhv>.Instance.RunValues,
                (ItemInventory)SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory,
                SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().ProfileValues);
        }

        private static bool AttemptSpendCost(ICostDefinition costDefinition, float multiplier, SourceType sourceType,
            RunValues RunValues, ItemInventory itemInventory, ProfileValues profileValues)
        {
            bool didSpendCost = false;

            // Affordability is checked first through the two-argument overload, which reads the
            // singleton sources, so either every present part is deducted or nothing is and false
            // is returned; a null cost also returns false.
            if (costDefinition != null && CanAffordCost(costDefinition, multiplier))
            {
                if (costDefinition.HasRunValueCost)
                {
                    // Amounts are negated so ChangeValue subtracts; sourceType is passed only with
                    // the run value change.
                    RunValues.ChangeValue(costDefinition.RunValueType, -costDefinition.GetRunValue(multiplier),
                        sourceType);
                }

                if (costDefinition.HasItemCost)
                {
                    // The definition is passed as the filter, the same one the affordability check
                    // counted with.
                    itemInventory.TakeItemQtyBySmallestStack(costDefinition, costDefinition.GetItemQty(multiplier));
                }

                if (costDefinition.HasProfileValueCost)
                {
                    profileValues.ChangeValue(costDefinition.ProfileValueType, -costDefinition.GetProfileValueValue(multiplier));
                }

                didSpendCost = true;
            }

            return didSpendCost;
        }

        public static bool AttemptReceiveCost(ICostDefinition costDefinition, SourceType sourceType)
        {
            return AttemptReceiveCost(costDefinition, 1f, sourceType);
        }

        public static bool AttemptReceiveCost(ICostDefinition costDefinition, float multiplier, SourceType sourceType)
        {
            return AttemptReceiveCost(costDefinition, multiplier, sourceType, SingletonMonoBehaviour<RunBhv>.Instance.RunValues,
                (ItemInventory)SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory,
                SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().ProfileValues);
        }

        private static bool AttemptReceiveCost(ICostDefinition costDefinition, float multiplier, SourceType sourceType,
            RunValues RunValues, ItemInventory itemInventory, ProfileValues profileValues)
        {
            // Only the item part can clear this result; run and profile changes are applied
            // without a success check, and a null cost returns true.
            bool allValuesReceived = true;

            if (costDefinition != null)
            {
                if (costDefinition.HasRunValueCost)
                {
                    RunValues.ChangeValue(costDefinition.RunValueType, costDefinition.GetRunValue(multiplier),
                    sourceType);
                }

                if (costDefinition.HasItemCost)
                {
                    bool showTooltips = false;
                    // The received item is looked up by ItemId alone in the item library, whereas
                    // the check and spend paths also match items by ItemTag.
                    ItemDefinition item = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(costDefinition.ItemId);
                    // Any nonzero return from AddItems makes the method report false, but the run
                    // and profile parts are still applied either way.
                    allValuesReceived &= itemInventory.AddItems(item, costDefinition.GetItemQty(multiplier), showTooltips) == 0;
                }

                if (costDefinition.HasProfileValueCost)
                {
                    profileValues.ChangeValue(costDefinition.ProfileValueType, costDefinition.GetProfileValueValue(multiplier));
                }
            }

            return allValuesReceived;
        }

        public static IReadOnlyList<CostSum> GetCostSums(IReadOnlyList<ICostDefinition> costs)
        {
            // Create reusable sum list
            if (_sumArray == null)
            {
                // On the first call the buffer is sized to this list; an empty list yields a
                // zero-length buffer and an empty result.
                _sumArray = new CostSum[costs.Count];
            }

            // Check we have enough space for our costs in our reusable list
            if (_sumArray.Length < costs.Count)
            {
                System.Array.Resize(ref _sumArray, costs.Count);
            }

            // add our summed costs to it
            int sumItems = 0;
            CostSum sumItem = null;
            // Only adjacent costs merge: a new CostSum starts whenever the current one rejects the
            // next cost, so for costs A, A, B where the second A can join and B cannot, two sums
            // result, the first holding both A entries.
            for (int i = 0; i < costs.Count; i++)
            {
                ICostDefinition cost = costs[i];
                if (sumItem != null && !sumItem.GetCanAdd(cost))
                {
                    sumItem = null;
                }

                if (sumItem == null)
                {
                    sumItem = new CostSum();
                    _sumArray[sumItems] = sumItem;
                    sumItems += 1;
                }

                sumItem.Add(cost);
            }

            // return a version of our reusable list with just the items we used
            CostSum[] returnArray = new CostSum[sumItems];
            // Copying into a fresh array of exactly sumItems entries keeps later calls, which
            // overwrite the shared buffer, from changing results already handed out.
            System.Array.Copy(_sumArray, returnArray, sumItems);
            return returnArray;
        }
    }
}
