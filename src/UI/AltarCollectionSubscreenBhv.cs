/*
 * Shows the collection subscreen, a scrollable list of every item the player has unlocked or
 * collected, narrowed by item-type filter tabs. A screen push, a tab input or a filter press all
 * go through OnInventoryFilterPressed, which restarts the PopulateItems coroutine. That coroutine
 * returns the previous entries to the pool, spawns one entry per matching item across frames, and
 * marks each shown item as viewed in the save. The library list is copied and sorted once, then
 * cached in m_libraryItems, which GetShouldShowNotificationIcon also reads to report unviewed
 * items of the default filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Locale.Events;
using Assets.Code.Math;
using Assets.Code.Profile;
using Assets.Code.UI.Items;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class AltarCollectionSubscreenBhv : SubScreenElementBhv
    {
        [SerializeField]
        private GameObjectPoolBhv m_itemPool;

        [SerializeField]
        private ScrollRect m_itemScroll;

        [SerializeField]
        private InventoryFilterBhv m_defaultFilter;

        [SerializeField]
        private InventoryFilterBhv[] m_filters;

        [SerializeField]
        private Transform m_itemContainer;

        /// <summary>
        /// Index into m_filters of the active tab; PrevTab and NextTab step from it.
        /// </summary>
        private int m_filterSelectorIndex;
        /// <summary>
        /// Filled on the first PopulateItems. Its order is fixed at that time and never re-sorted,
        /// even as items become viewed.
        /// </summary>
        private List<ItemDefinition> m_libraryItems;
        /// <summary>
        /// Each spawned entry is added as soon as it is created, so a population stopped part-way
        /// still leaves its entries listed for the next run to recycle.
        /// </summary>
        private List<GameObject> m_itemsAdded = new List<GameObject>();
        private Coroutine m_activeCoroutine;
        private InventoryFilterBhv m_currentFilterBhv;
        private GameObject m_currentSelectedItem;

        protected override void AddListeners()
        {
            base.AddListeners();
            InputSystemBhv.AddListener("PrevTab", HandlePrevFilter);
            InputSystemBhv.AddListener("NextTab", HandleNextFilter);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            InputSystemBhv.RemoveListener("PrevTab", HandlePrevFilter);
            InputSystemBhv.RemoveListener("NextTab", HandleNextFilter);
        }

        private void HandlePrevFilter(string actionname, InputActionDelegateValues values)
        {
            // Skips input phases other than performed, and skips screens with no filters, where no
            // index exists to wrap to.
            if (!values.m_performed || m_filters.Length == 0)
            {
                return;
            }

            // From index 0 this passes -1; SetFilterFromIndex relies on WrapInt to bring it back
            // into range.
            SetFilterFromIndex(m_filterSelectorIndex - 1);
        }

        private void HandleNextFilter(string actionname, InputActionDelegateValues values)
        {
            if (!values.m_performed || m_filters.Length == 0)
            {
                return;
            }

            SetFilterFromIndex(m_filterSelectorIndex + 1);
        }

        private void SetFilterFromIndex(int index)
        {
            // WrapInt with the filter count is relied on to map values such as -1 and
            // m_filters.Length back into the array before indexing.
            int wrappedIndex = MathUtils.WrapInt(index, m_filters.Length);
            InventoryFilterBhv invFilter = m_filters[wrappedIndex];
            OnInventoryFilterPressed(invFilter);
        }

        public override void OnScreenPushed(UiScreenPushParams pushParams = null)
        {
            base.OnScreenPushed(pushParams);
            // Every push starts from the default filter and refreshes the notification state of
            // the subscreen buttons.
            OnInventoryFilterPressed(m_defaultFilter);
            m_subScreenCollectionBhv.CheckButtonNotifications();
        }

        public IEnumerator PopulateItems(InventoryFilterBhv filterBhv)
        {
            if (m_currentFilterBhv != null)
            {
                m_currentFilterBhv.SetFilterActive(false);
            }

            m_currentFilterBhv = filterBhv;
            m_currentFilterBhv.SetFilterActive(true);

            // Entries from the previous population run their own recycle hook before going back to
            // the pool.
            foreach (GameObject item in m_itemsAdded)
            {
                item.GetComponent<UninteractableRewardItemBhv>().OnRecycle();
                m_itemPool.Recycle(item);
            }

            m_itemsAdded.Clear();

            // With a controller the old selection may point at a recycled entry, so it is cleared.
            // The end of the coroutine selects the first new entry.
            if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

            if (m_libraryItems == null)
            {
                m_libraryItems = new List<ItemDefinition>(SingletonMonoBehaviour<Library.Library<string, ItemDefinition>>.Instance.GetLibraryElements());
                // Unviewed items sort before viewed ones, and viewed ones sort by id. Two unviewed
                // items compare as 0, and List.Sort is not stable, so their order among themselves
                // is unspecified. Example: unviewed X, viewed B and viewed A sort as X, A, B.
                m_libraryItems.Sort(delegate (ItemDefinition a, ItemDefinition b)
                {
                    bool isAViewed = SingletonMonoBehaviour<PlayerCollectionMgr>.Instance.SaveInstance.HasViewedItemInCollection(a.m_id);
                    bool isBViewed = SingletonMonoBehaviour<PlayerCollectionMgr>.Instance.SaveInstance.HasViewedItemInCollection(b.m_id);
                    if (isAViewed && isBViewed)
                    {
                        return a.m_id.CompareTo(b.m_id);
                    }
                    if (!isAViewed && isBViewed)
                    {
                        return -1;
                    }
                    if (isAViewed && !isBViewed)
                    {
                        return 1;
                    }

                    return 0;
                });
            }

            foreach (ItemDefinition libraryItem in m_libraryItems)
            {
                // Hidden items are skipped before any filtering. A null filter lets every type
                // through.
                if (libraryItem.m_hideInCollection)
                {
                    continue;
                }
                bool matchesFilter = true;
                if (filterBhv != null)
                {
                    matchesFilter = Array.IndexOf(filterBhv.ItemTypes, libraryItem.m_type) != -1;
                }

                if (!matchesFilter)
                {
                    continue;
                }

                // Items that have an unlock appear once unlocked. Items without one appear only
                // after being collected.
                bool isAvailable = false;
                if (libraryItem.GetHasUnlock())
                {
                    isAvailable = libraryItem.GetIsUnlocked();
                }
                else
                {
                    isAvailable = SingletonMonoBehaviour<PlayerCollectionMgr>.Instance.SaveInstance.HasCollectedItem(libraryItem.m_id);
                }

                if (!isAvailable)
                {
                    continue;
                }

                GameObject itemObject = m_itemPool.Spawn(m_itemContainer);
                UninteractableRewardItemBhv rewardItem = itemObject.GetComponent<UninteractableRewardItemBhv>();
                rewardItem.Init(libraryItem);
                // The icon is set from the viewed state before the next call marks the item
                // viewed, so a newly available item shows the icon only the first time it is
                // listed.
                rewardItem.SetNotificationIconActive(!SingletonMonoBehaviour<PlayerCollectionMgr>.Instance.SaveInstance.HasViewedItemInCollection(libraryItem.m_id));
                SingletonMonoBehaviour<PlayerCollectionMgr>.Instance.SaveInstance.ViewItemInCollection(libraryItem.m_id);

                m_itemsAdded.Add(itemObject);
                // Yielding after each spawn spreads the work over frames, with one entry per
                // frame.
                yield return 0;
            }
            
            // Scrolls back to the top and forces the layout to rebuild so that the content size
            // matches the new entries.
            m_itemScroll.verticalNormalizedPosition = 1f;
            m_itemScroll.GetComponentInChildren<ContentSizeFitter>().SetLayoutVertical();
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_itemScroll.GetComponent<RectTransform>());

            // The first entry is selected only with a controller, only when at least one entry
            // exists, and only if nothing else was selected meanwhile.
            if (EventSystem.current.currentSelectedGameObject == null && m_itemsAdded.Count > 0 && InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                EventSystem.current.SetSelectedGameObject(m_itemsAdded[0]);
            }
        }

        public void OnInventoryFilterPressed(InventoryFilterBhv filterBhv)
        {
            // The old tab is switched off by index before the index moves. PopulateItems switches
            // tabs again through m_currentFilterBhv.
            m_filters[m_filterSelectorIndex].SetFilterActive(false);
            m_filterSelectorIndex = ListUtils.IndexOf(m_filters, filterBhv);
            filterBhv.SetFilterActive(true);
            // Stopping the running population keeps two coroutines from spawning into the same
            // container.
            if (m_activeCoroutine != null)
            {
                StopCoroutine(m_activeCoroutine);
            }

            m_activeCoroutine = StartCoroutine(PopulateItems(filterBhv));
        }

        /// <summary>
        /// Returns true at the first available, non-hidden, unviewed item whose type is in the
        /// default filter. Before the first population it scans a fresh, unsorted copy of the
        /// library.
        /// </summary>
        public override bool GetShouldShowNotificationIcon()
        {
            List<ItemDefinition> libraryItems = ((m_libraryItems == null) ? new List<ItemDefinition>(SingletonMonoBehaviour<Library.Library<string, ItemDefinition>>.Instance.GetLibraryElements()) : m_libraryItems);
            foreach (ItemDefinition item in libraryItems)
            {
                if (item.m_hideInCollection)
                {
                    continue;
                }
                bool isAvailable = false;
                if (item.GetHasUnlock())
                {
                    isAvailable = item.GetIsUnlocked();
                }
                else
                {
                    isAvailable = SingletonMonoBehaviour<PlayerCollectionMgr>.Instance.SaveInstance.HasCollectedItem(item.m_id);
                }

                if (isAvailable)
                {
                    bool isDefaultFilterType = Array.IndexOf(m_defaultFilter.ItemTypes, item.m_type) != -1;
                    if (isDefaultFilterType && !SingletonMonoBehaviour<PlayerCollectionMgr>.Instance.SaveInstance.HasViewedItemInCollection(item.m_id))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Scrolls the list with UIExtensions.ScrollToCeneter toward the selected entry, and does
        /// nothing when nothing is selected.
        /// </summary>
        public void OnRewardItemHoverChanged()
        {
            GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;
            if (currentSelectedGameObject != null)
            {
                RectTransform selectedRect = currentSelectedGameObject.GetComponent<RectTransform>();
                UIExtensions.ScrollToCeneter(m_itemScroll, selectedRect);
            }
        }

        /// <summary>
        /// A language fallback change refreshes the definition tooltip of each listed entry.
        /// </summary>
        protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            base.HandleEventLanguageFallbacksSet(obj);
            foreach (GameObject item in m_itemsAdded)
            {
                item.GetComponent<UninteractableRewardItemBhv>().RefreshDefinitionTooltip();
            }
        }
    }
}
