/*
 * Makes an inventory filter button whose clicks go to the assigned altar collection subscreen
 * instead of the base handler.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class CollectionInventoryFilterBhv : InventoryFilterBhv
    {
        [SerializeField]
        private AltarCollectionSubscreenBhv collectionSubscreenBhv;

        protected override void AddListeners()
        {
            m_button.onClick.AddListener(HandleButtonClick);
        }

        protected override void RemoveListeners()
        {
            m_button.onClick.RemoveListener(HandleButtonClick);
        }

        protected override void HandleButtonClick()
        {
            // Hands this filter instance to the subscreen, which handles the press.
            collectionSubscreenBhv.OnInventoryFilterPressed(this);
        }
    }
}
