/*
 * Shows a reward item that the player cannot use directly, built from either an item definition or
 * an item instance. Each Init overload stores its source, clears the icon and hands the tooltip a
 * fill-in callback. Update then polls every frame until InventoryUiUtils reports the background
 * and icon assets as loaded, and copies their sprites in once, guarded by m_bgSet and m_iconSet.
 * Selecting the item shows the hover overlay and tooltip and raises an input-focus event. Global
 * inventory slot-select events switch its Selectable off and on, and OnRecycle clears the item
 * state so the object can be reused.
 */
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Assets.Code.UI.Items
{
    /// <summary>
    /// Implements the EventSystems select, deselect, cancel and pointer-enter handlers, so it
    /// reacts to both navigation and mouse input.
    /// </summary>
    public class UninteractableRewardItemBhv : UiBaseBhv, ISelectHandler, IDeselectHandler, ICancelHandler, IPointerEnterHandler
    {
        [SerializeField]
        protected ResourceDatabaseItem m_resourceDatabaseItem = null;
        /// <summary>
        /// Returns only the instance, so it is null when the object was set up through the
        /// definition overload of Init.
        /// </summary>
        public IReadOnlyItemInstance Item
        {
            get
            {
                return m_itemInstance;
            }
        }

        [SerializeField]
        private ItemTooltipBhv m_itemTooltipBhv = null;

        [SerializeField]
        private Material m_greyscaleMaterial = null;

        [SerializeField]
        private Image m_backgroundImage = null;

        [SerializeField]
        private Image m_borderImage = null;

        [SerializeField]
        private Image m_itemIcon = null;

        [SerializeField]
        private GameObject m_qtyObj = null;

        [SerializeField]
        private GameObject m_notificationIcon = null;

        [SerializeField]
        private UnityEvent m_onHoverAction = null;

        [SerializeField]
        private GameObject m_hoverOverlay = null;

        [SerializeField]
        private Selectable m_selectable;

        [SerializeField]
        private InputSystemBhv.InputFocus m_ItemFocus;


        [Header("Item Type Sprites")]
        [SerializeField]
        private Sprite m_combatItemSprite;
        [SerializeField]
        private Sprite m_restItemSprite;
        [SerializeField]
        private Sprite m_trinketItemSprite;
        [SerializeField]
        private Sprite m_coachItemSprite;
        [SerializeField]
        private Color m_typeSpriteColor = Color.grey;

        /// <summary>
        /// Set by Init; when false, CreateItemBackground and CreateItemIcon give the background and
        /// icon the greyscale material.
        /// </summary>
        private bool m_isUnlocked = false;
        private bool m_showGeneric = false;

        /// <summary>
        /// These two flags make Update build each visual once; only OnRecycle sets them back to
        /// false, and Init leaves them as they are.
        /// </summary>
        private bool m_bgSet= false;

        private bool m_iconSet = false;

        /// <summary>
        /// Each Init overload sets one of these two fields and leaves the other untouched; Update
        /// uses the definition whenever it is non-null.
        /// </summary>
        private ItemInstance m_itemInstance = null;
        private ItemDefinition m_itemDefinition = null;

        /// <summary>
        /// The icon is made transparent until Update assigns a sprite; generic display is forced
        /// off and the quantity badge is hidden.
        /// </summary>
        public void Init(ItemDefinition item, bool isUnlocked = true)
        {
            m_itemIcon.color = Color.clear;
            m_itemDefinition = item;
            m_isUnlocked = isUnlocked;
            m_showGeneric = false;

            RefreshDefinitionTooltip();

            if (m_qtyObj != null)
            {
                m_qtyObj.SetActive(false);
            }
        }

        public void RefreshDefinitionTooltip()
        {            
            // The lambda reads m_itemDefinition when it runs rather than now, so it uses whatever
            // value the field holds at that moment.
            m_itemTooltipBhv.AddPostStartCallback(() =>
            {
                m_itemTooltipBhv.Populate(m_itemDefinition); //Items and item definitions
            });
        }

        /// <summary>
        /// Generic mode shows a type-based placeholder icon and a tooltip with no description, in
        /// place of the real item.
        /// </summary>
        public void Init(ItemInstance item, bool isUnlocked, bool showGeneric = false)
        {
            m_itemIcon.color = Color.clear;
            m_itemInstance = item;
            m_isUnlocked = isUnlocked;
            m_showGeneric = showGeneric;

            if (m_qtyObj != null)
            {
                // Requires a non-null item; for example a quantity of 3 shows the badge with "3"
                // through the "item_quantity" data-context key, while a quantity of 1 hides the
                // badge and leaves the old value in place.
                int qty = m_itemInstance.GetQty();

                m_qtyObj.SetActive(qty > 1);

                if(qty > 1)
                {
                    GetComponent<DataContextBhv>().SetStringValue("item_quantity", qty.ToString());
                }                
            }

            // The callback reads m_showGeneric and m_itemInstance when it runs, not at the time of
            // this call.
            m_itemTooltipBhv.AddPostStartCallback(() =>
            {
                if (m_showGeneric)
                {
                    m_itemTooltipBhv.PopulateWithoutDescription(m_itemInstance);
                }
                else
                {
                    m_itemTooltipBhv.Populate(m_itemInstance, false);//Items and item definitions
                }
            });
        }

        /// <summary>
        /// These listeners are registered here and removed in OnDestroy, so the two calls must stay
        /// paired.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            EventManager.AddListener<EventBeginInventoryItemSlotSelect>(HandleBeginSlotSelect);
            EventManager.AddListener<EventEndInventoryItemSlotSelect>(HandleEndSlotSelect);
        }
        private void OnDestroy()
        {
            EventManager.RemoveListener<EventBeginInventoryItemSlotSelect>(HandleBeginSlotSelect);
            EventManager.RemoveListener<EventEndInventoryItemSlotSelect>(HandleEndSlotSelect);
        }

        /// <summary>
        /// While an inventory slot selection is in progress, this item cannot be selected.
        /// </summary>
        private void HandleBeginSlotSelect(EventBeginInventoryItemSlotSelect obj)
        {
            if(m_selectable != null)
            {
                m_selectable.interactable = false;
            }
        }
        /// <summary>
        /// Sets interactable back to true whatever its state was before the begin event.
        /// </summary>
        private void HandleEndSlotSelect(EventEndInventoryItemSlotSelect obj)
        {
            if (m_selectable != null)
            {
                m_selectable.interactable = true;
            }
        }

        /// <summary>
        /// Hides the border tint and the tooltip and drops both item references; clearing the flags
        /// makes the next Update rebuild the visuals once Init supplies a new item.
        /// </summary>
        public void OnRecycle()
        {
            m_borderImage.color = Color.clear;
            m_itemTooltipBhv.IsVisible = false;
            m_itemInstance = null;
            m_itemDefinition = null;

            m_iconSet = false;
            m_bgSet = false;
        }

        private void CreateItemBackground(GameObject prefab)
        {
            //The item background prefab is structured in a certain way to place up to 3 images in a fixed order
            //First child = Background
            //Second child = Border
            //Third child = HoverEffect
            m_backgroundImage.sprite = prefab.transform.GetChild(0).GetComponent<Image>().sprite;
            // Only the first two children are read here; the border takes both its sprite and its
            // tint from the prefab.
            m_borderImage.sprite = prefab.transform.GetChild(1).GetComponent<Image>().sprite;
            m_borderImage.color = prefab.transform.GetChild(1).GetComponent<Image>().color;

            if (!m_isUnlocked)
            {
                m_backgroundImage.material = m_greyscaleMaterial;
            }
            else
            {
                m_backgroundImage.material = null;
            }

            m_bgSet = true;
        }
        /// <summary>
        /// Sets the icon sprite and tint, then applies the locked or unlocked material the same way
        /// CreateItemBackground does.
        /// </summary>
        private void CreateItemIcon(GameObject prefab)
        {
            if(m_showGeneric)
            {
                // Reads Item, so this branch needs an instance; the definition overload of Init
                // turns generic mode off, so it never reaches here.
                ItemType type = Item.GetItemType();
                if(type == ItemType.REST)
                {
                    m_itemIcon.sprite = m_restItemSprite;
                }
                else if(type == ItemType.COMBAT)
                {
                    m_itemIcon.sprite = m_combatItemSprite;
                }
                else if(type == ItemType.STAGE_COACH_UPGRADE)
                {
                    m_itemIcon.sprite = m_coachItemSprite;
                }
                else if(type == ItemType.TRINKET)
                {
                    m_itemIcon.sprite = m_trinketItemSprite;
                }
                // An item type other than the four checked keeps whatever sprite the icon had, but
                // it still gets the grey tint.
                m_itemIcon.color = m_typeSpriteColor;
            }
            else
            {
                //1. Spawn the prefab
                //The item icon prefab is structured in a certain way to use variable appearances to display the correct icon based on rarity
                GameObject instanceObj = InventoryUiUtils.SpawnItemPrefabFromObjectPool(prefab);

                //2. Get a reference to the variable appearance behavior within the instance obj
                VariableAppearanceBhv lootIconObjBhv = instanceObj.GetComponent<VariableAppearanceBhv>();

                //3. Set the default state of the object to not be visible
                lootIconObjBhv.SetAppearance(1.0f, false);

                //4. Get a reference to the active child and grab the image out of it
                m_itemIcon.sprite = lootIconObjBhv.GetActiveChild().GetComponent<Image>().sprite;
                // The sprite was copied out above, so the pooled instance can go back to the pool
                // straight away.
                m_itemIcon.color = Color.white;

                //5. Recycle the instance obj
                InventoryUiUtils.RecycleItemPrefabToObjectPool(instanceObj);
            }

            if (!m_isUnlocked)
            {
                m_itemIcon.material = m_greyscaleMaterial;
            }
            else
            {
                m_itemIcon.material = null;
            }

            m_iconSet = true;
        }

        /// <summary>
        /// Checks the instance before the definition, and returns false when neither is set, so
        /// Update does nothing after OnRecycle until Init runs again.
        /// </summary>
        public bool IsReadyToUpdateDisplay
        {
            get
            {
                if(Item != null)
                {
                    bool isBgLoaded = InventoryUiUtils.IsItemBackgroundLoaded(Item?.GetItemDefinition());
                    bool isIconLoaded = InventoryUiUtils.IsItemIconLoaded(Item);

                    return isBgLoaded && isIconLoaded;
                }
                else if(m_itemDefinition != null)
                {
                    bool isBgLoaded = InventoryUiUtils.IsItemBackgroundLoaded(m_itemDefinition);
                    bool isIconLoaded = InventoryUiUtils.IsItemIconLoaded(m_itemDefinition);

                    return isBgLoaded && isIconLoaded;
                }
                return false;
            }
        }

        /// <summary>
        /// Order per frame: wait for Start, wait for assets, then build the background and then the
        /// icon, each only once.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            if (!IsStarted)
            {
                return;
            }

            if(!IsReadyToUpdateDisplay)
            {
                return;
            }

            IReadOnlyItemInstance item = Item;

            if (!m_bgSet)
            {
                // Prefers the stored definition; otherwise it uses the definition of the current
                // instance.
                if(m_itemDefinition != null)
                {
                    GameObject bgObj = InventoryUiUtils.GetItemBackgroundPrefab(m_itemDefinition);
                    CreateItemBackground(bgObj);
                }
                else
                {
                    GameObject bgObj = InventoryUiUtils.GetItemBackgroundPrefab(item?.GetItemDefinition());
                    CreateItemBackground(bgObj);
                }
            }

            if (!m_iconSet)
            {
                if(m_itemDefinition != null)
                {
                    GameObject iconPrefab = InventoryUiUtils.GetItemIconPrefab(m_itemDefinition);
                    CreateItemIcon(iconPrefab);
                    // Only ends this frame's work early; nothing else follows in Update.
                    return;
                }
                else 
                {
                    // If the instance is not valid, m_iconSet stays false, so the icon is tried
                    // again on every frame.
                    if (ItemUtils.IsValid(item))
                    {
                        GameObject iconPrefab = InventoryUiUtils.GetItemIconPrefab(item);
                        CreateItemIcon(iconPrefab);
                    }                    
                }
            }            
        }

        public void SetNotificationIconActive(bool active)
        {
            if (m_notificationIcon != null)
            {
                m_notificationIcon.SetActive(active);                
            }
        }

        /// <summary>
        /// Reverses OnSelect's overlay and tooltip changes.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            m_hoverOverlay.gameObject.SetActive(false);
            m_itemTooltipBhv.IsVisible = false;
        }

        public void OnCancel(BaseEventData eventData)
        {
            // Hides only the tooltip; the hover overlay stays until deselect or disable.
            m_itemTooltipBhv.IsVisible = false;
        }

        public void OnSelect(BaseEventData eventData)
        {
            m_hoverOverlay.gameObject.SetActive(true);

            // The tooltip is positioned before it is made visible.
            m_itemTooltipBhv.UpdateDisplayPosition();
            m_itemTooltipBhv.IsVisible = true;

            m_onHoverAction?.Invoke();
            EventInputFocusChanged.Trigger(m_ItemFocus);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Pointer entry only clears the notification badge; it does not select the item or
            // show the tooltip.
            SetNotificationIconActive(false);
        }

        protected void OnDisable()
        {
            // Clears the highlight so a re-enabled item does not show a stale hover state; the
            // tooltip is left alone.
            m_hoverOverlay.SetActive(false);
        }
    }
}
