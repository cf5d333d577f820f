/*
 * Carries the items for sale and the valley store flag, both fixed at construction, which the
 * store screen reads when it opens.
 */
using Assets.Code.Item;

namespace Assets.Code.UI.Screens
{
    public class StoreUiPushParams : UiScreenPushParams
    {
        public readonly IReadOnlyItemInstance[] itemsForSale;
        public readonly bool isValleyStore;

        public StoreUiPushParams(IReadOnlyItemInstance[] itemsForSale, bool isValleyStore)
        {
            this.itemsForSale = itemsForSale;
            this.isValleyStore = isValleyStore;
        }
    }
}
