/*
 * Runs the inn store sub-screen. Awake builds store data from the inn's store inventory, fills the
 * item container with one element per inventory slot, and hides filter tabs that would show
 * nothing. Each time the screen is pushed, it builds a discount summary from the active inn, the
 * bonus inns, and the held general and trophy items. It then marks the store as viewed, applies
 * the starting tab's filter and selects the first item. The notification icon depends on that
 * viewed flag, so it clears after the first visit. Event and input listeners play a funds-failure
 * timeline, toggle controller prompts and reset the selection on tab input.
 */
using System.Collections.Generic;
using System.Text;
using Assets.Code.Campaign.Events;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Run;
using Assets.Code.Buff;
using Assets.Code.Source;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI.Screens
{
    /// <summary>
    /// Store sub-screen behaviour that fills its item container in Awake and rebuilds its discount
    /// text on every push.
    /// </summary>
    public class InnStoreUiBhv : SubScreenElementBhv
    {
        [Header("Inn Store UI")]
        [SerializeField] private DataContextBhv m_dataContextBhv;
        /// <summary>
        /// Timeline that is rewound and played each time a purchase fails for lack of funds; if it
        /// is unassigned, that feedback is skipped.
        /// </summary>
        [SerializeField] private PlayableDirector m_insufficientFundsDirector;
        /// <summary>
        /// Shows the multi-line discount summary built in OnScreenPushed; it is set to an empty
        /// string when no discounts are found.
        /// </summary>
        [SerializeField] private TextMeshProUGUI m_discountsLabel;

        [Header("Inn Store UI - Items")]
        [SerializeField] private StoreInventoryItemContainerBhv m_itemContainerBhv;
        [SerializeField] private ScrollRect m_itemScrollRect;
        /// <summary>
        /// On every push, the StoreInventoryFilterBhv on this button is applied as the initial
        /// filter, so the button must carry that component.
        /// </summary>
        [SerializeField] private Button m_startingTab;
        /// <summary>
        /// These objects are visible only while a controller is the active device and input focus
        /// is on the store inventory.
        /// </summary>
        [SerializeField] private List<GameObject> m_buttonPrompts = new List<GameObject>();
        public StoreInventoryItemContainerBhv ItemContainerBhv
        {
            get { return m_itemContainerBhv; }
        }

        /// <summary>
        /// Created once in Awake from the inn's store inventory; Populate both passes it to the
        /// container and scans its items to decide which filter tabs to hide.
        /// </summary>
        private StoreInventoryItemContainerData CurrStoreData;

        protected override void Awake()
        {
            base.Awake();

            ItemInventory newInventory = InnBhv.Instance.GetStoreInventory();

            CurrStoreData = new StoreInventoryItemContainerData(
                newInventory,
                true, InventoryItemContainerBhv.DefaultInteractivityPredicate);

            // Binds the innkeeper sprite into the data context under this key so bound UI elements
            // can display it.
            m_dataContextBhv.SetSpriteValue("innkeeper_sprite", InnPresentationBhv.Instance.InnKeeperSprite);

            // Must run after CurrStoreData is assigned, because Populate reads it.
            Populate();

            // Preloading happens after the slot elements have been spawned by Populate.
            m_itemContainerBhv.PreloadAllItems();
        }

        //returns true if discounts are found in the inn and hasn't been viewed yet
        public override bool GetShouldShowNotificationIcon()
        {
            // A discount counts when any sub-stat key of STORE_COST_BUY_MULTIPLIER has a nonzero
            // add or multiply value. Only the inn and bonus-inn containers are checked here; held
            // items and trophies do not affect the icon.
            bool haveDiscounts = false;
            // Discounts from inns
            if(InnPresentationBhv.Instance.ActiveInnDefinition != null && InnPresentationBhv.Instance.ActiveInnDefinition.InnDataContainer != null)
            {
                // The container's summed run stats; the sub-stat keys of the buy multiplier are
                // read from this sum.
                RunDataStats runStats = InnPresentationBhv.Instance.ActiveInnDefinition.InnDataContainer.GetDataContainerSum<RunDataStats>(null, null);
                foreach (string subStatKey in runStats.StatContainer.GetStatSubStatKeys(RunStatType.STORE_COST_BUY_MULTIPLIER))
                {
                    float outAddValue = runStats.StatContainer.GetStatAddValue(RunStatType.STORE_COST_BUY_MULTIPLIER, subStatKey);
                    float outMultiplyValue = runStats.StatContainer.GetStatMultiplyValue(RunStatType.STORE_COST_BUY_MULTIPLIER, subStatKey);
                    if (outAddValue != 0
                            || outMultiplyValue != 0)
                    {
                        haveDiscounts = true;
                        // Leaves only the sub-stat loop, which is enough because nothing later
                        // resets haveDiscounts.
                        break;
                    }
                }
            }
            // Discounts from bonus inns
            if (InnPresentationBhv.Instance.ActiveBonusInnDefinitions != null)
            {
                foreach (InnBonusDefinition def in InnPresentationBhv.Instance.ActiveBonusInnDefinitions)
                {
                    if (def.InnDataContainer != null)
                    {
                        RunDataStats runStats = def.InnDataContainer.GetDataContainerSum<RunDataStats>(null, null);
                        foreach (string subStatKey in runStats.StatContainer.GetStatSubStatKeys(RunStatType.STORE_COST_BUY_MULTIPLIER))
                        {
                            float outAddValue = runStats.StatContainer.GetStatAddValue(RunStatType.STORE_COST_BUY_MULTIPLIER, subStatKey);
                            float outMultiplyValue = runStats.StatContainer.GetStatMultiplyValue(RunStatType.STORE_COST_BUY_MULTIPLIER, subStatKey);
                            if (outAddValue != 0
                                    || outMultiplyValue != 0)
                            {
                                haveDiscounts = true;
                                // Exits only this definition's sub-stat loop; the remaining bonus
                                // definitions are still visited, but they cannot turn the result
                                // back to false.
                                break;
                            }
                        }
                    }
                }
            }
            // For example, a discount found on a store already viewed gives false, and so does an
            // unviewed store with no discounts.
            return (haveDiscounts && (!InnBhv.Instance.GetStoreViewed()));
        }

        public override void OnScreenPushed(UiScreenPushParams pushParams)
        {
            base.OnScreenPushed(pushParams);

            // Opens a colour tag; each header below appends a name followed by ":</color>", which
            // closes it.
            string statformatter = Localization.Instance.GetSubstitutedText("<color=#{item_effectline}>");
            StringBuilder discountsText = new StringBuilder();
            // Discounts from Inns
            if (InnPresentationBhv.Instance.ActiveInnDefinition != null && InnPresentationBhv.Instance.ActiveInnDefinition.InnDataContainer != null)
            {
                RunDataStats stats = InnPresentationBhv.Instance.ActiveInnDefinition.InnDataContainer.GetDataContainerSum<RunDataStats>(null, null);
                string innName = InnDescription.GetInnTitle(InnPresentationBhv.Instance.ActiveInnDefinition.m_Id);
                // Appends the inn's formatted buy-multiplier lines to discountsText, under a
                // coloured header that names the inn.
                BuffDescription.ProcessStat<RunStatType, RunDataStats>(RunStatType.STORE_COST_BUY_MULTIPLIER, stats, discountsText, statformatter + innName + ":</color>\n", "");
            }
            // Bonus Room Discounts
            if (InnPresentationBhv.Instance.ActiveBonusInnDefinitions != null)
            {
                foreach (InnBonusDefinition def in InnPresentationBhv.Instance.ActiveBonusInnDefinitions)
                {
                    if (def.InnDataContainer != null)
                    {
                        string bonusName = InnDescription.GetInnBonusTitle(def);
                        RunDataStats stats = def.InnDataContainer.GetDataContainerSum<RunDataStats>(null, null);
                        BuffDescription.ProcessStat<RunStatType, RunDataStats>(RunStatType.STORE_COST_BUY_MULTIPLIER, stats, discountsText, statformatter + bonusName + ":</color>\n", "");
                    }
                }
            }
            // Item Discounts (from held items)
            if (RunBhv.HasInstance())
            {
                DataItemInventory inventory = RunBhv.Instance.StageCoach.GetSlotInventory(ItemSlotType.GENERAL);
                // Created lazily on the first item that has run stats, and left null otherwise, in
                // which case the item section is skipped. It is keyed by definition so that copies
                // of the same item merge into one counted entry.
                Dictionary<ItemDefinition, int> uniqueStatItems = null;
                foreach (var item in inventory.GetValidItems())
                {
                    RunDataStats stats = item.GetItemDefinition().GetRunDataStats();
                    if (stats != null)
                    {
                        if (uniqueStatItems == null)
                        {
                            uniqueStatItems = new Dictionary<ItemDefinition, int>();
                        }

                        string[] subStatKeys = stats.StatContainer.GetStatSubStatKeys(RunStatType.STORE_COST_BUY_MULTIPLIER);
                        bool hasValue = false;
                        foreach(string key in subStatKeys)
                        {
                            // For items, only additive values are checked; an item whose buy
                            // multiplier has only a multiply value is not listed.
                            hasValue = stats.StatContainer.GetStatAddValue(RunStatType.STORE_COST_BUY_MULTIPLIER, key) != 0f;
                            if (hasValue)
                            {
                                hasValue = true;
                                break;
                            }
                        }
                        if (hasValue)
                        {
                            if (uniqueStatItems.ContainsKey(item.GetItemDefinition()))
                            {
                                // A second copy of the same definition raises its count to 2,
                                // which later doubles its shown percentage.
                                uniqueStatItems[item.GetItemDefinition()]++;
                            }
                            else
                            {
                                uniqueStatItems[item.GetItemDefinition()] = 1;
                            }
                        }
                    }
                }
                // Item Discounts (from Trophies)
                DataItemInventory trophyInventory = RunBhv.Instance.StageCoach.GetSlotInventory(ItemSlotType.TROPHY);
                // Trophies share the same dictionary, so a definition held both as a general item
                // and as a trophy adds up to one combined count.
                foreach (var trophy in trophyInventory.GetValidItems())
                {
                    RunDataStats stats = trophy.GetItemDefinition().GetRunDataStats();
                    if (stats != null)
                    {
                        if (uniqueStatItems == null)
                        {
                            uniqueStatItems = new Dictionary<ItemDefinition, int>();
                        }

                        string[] subStatKeys = stats.StatContainer.GetStatSubStatKeys(RunStatType.STORE_COST_BUY_MULTIPLIER);
                        bool hasValue = false;
                        foreach (string key in subStatKeys)
                        {
                            hasValue = stats.StatContainer.GetStatAddValue(RunStatType.STORE_COST_BUY_MULTIPLIER, key) != 0f;
                            if (hasValue)
                            {
                                hasValue = true;
                                break;
                            }
                        }
                        if (hasValue)
                        {
                            if (uniqueStatItems.ContainsKey(trophy.GetItemDefinition()))
                            {
                                uniqueStatItems[trophy.GetItemDefinition()]++;
                            }
                            else
                            {
                                uniqueStatItems[trophy.GetItemDefinition()] = 1;
                            }
                        }
                    }
                }

                if (uniqueStatItems != null)
                {
                    foreach (KeyValuePair<ItemDefinition, int> kvp in uniqueStatItems)
                    {
                        // Adds a line break only after earlier text, so the summary never starts
                        // with an empty line.
                        if (discountsText.Length > 0)
                        {
                            discountsText.AppendLine();
                        }
                        discountsText.Append(statformatter);

                        // For example, three copies give a header like "Title (3)", while a single
                        // copy shows the bare title.
                        if (kvp.Value > 1)
                        {
                            discountsText.Append(string.Format("{0} ({1})", ItemDescription.GetTitle(kvp.Key), kvp.Value));
                        }
                        else
                        {
                            discountsText.Append(ItemDescription.GetTitle(kvp.Key) ?? "");
                        }
                        discountsText.Append(":</color>");
                        // This is never null here, because only definitions whose stats were
                        // non-null were added to the dictionary.
                        RunDataStats stats = kvp.Key.GetRunDataStats();

                        foreach (string key in stats.StatContainer.GetStatSubStatKeys(RunStatType.STORE_COST_BUY_MULTIPLIER))
                        {
                            // The header was just appended, so the text is non-empty and each
                            // sub-stat value starts on its own line.
                            if (discountsText.Length > 0)
                            {
                                discountsText.AppendLine();
                            }
                            float outAddvalue = stats.StatContainer.GetStatAddValue(RunStatType.STORE_COST_BUY_MULTIPLIER, key);
                            string baseLoc = BuffDescription.GetFormattedStatLocKey(RunStatType.STORE_COST_BUY_MULTIPLIER, key);
                            string locString = Localization.Instance.GetString(baseLoc, true);

                            int stackable = kvp.Value;
                            // Converts the fraction to a percentage and multiplies it by the copy
                            // count: an add value of 0.1 on 2 copies gives 0.1 × 100 × 2 = 20,
                            // shown as "20%" in the positive colour.
                            string formattedValue = string.Format("{0}{1}%</color>", Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>"),
                                outAddvalue * 100 * stackable);
                            // The localised string supplies the sentence, and its {0} placeholder
                            // receives the coloured percentage.
                            string finalStatformatter = string.Format(locString, formattedValue);
                            discountsText.Append(finalStatformatter);
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(discountsText.ToString()))
            {
                m_discountsLabel.text = string.Empty;
            }
            else
            {
                m_discountsLabel.text = discountsText.ToString();
            }           

            // After this point GetShouldShowNotificationIcon returns false, even if discounts are
            // present.
            InnBhv.Instance.SetStoreViewed();

            // The filter is applied before selecting layout index 0, so the selection lands on the
            // first item that the starting tab shows.
            m_itemContainerBhv.ApplyFilter(m_startingTab.GetComponent<StoreInventoryFilterBhv>());
            m_itemContainerBhv.SetSelectedItemByLayoutIndex(0);

            // Relies on the container having at least one element, and points navigation at the
            // first element.
            SetFirstSelectedObject(m_itemContainerBhv.GetElement(0).gameObject);
            // A value of 1 scrolls the list to the top.
            m_itemScrollRect.verticalNormalizedPosition = 1.0f;
        }

        /// <summary>
        /// Each listener added here is removed in RemoveListeners, so the two lists must stay
        /// paired.
        /// </summary>
        protected override void AddListeners()
        {
            base.AddListeners();

            EventManager.AddListener<EventPurchaseInsufficientFunds>(HandleEventPurchaseInsufficientFunds);
            EventManager.AddListener<EventInputFocusChanged>(HandleEventInputFocusChanged);
            InputSystemBhv.AddListener("PrevTab", HandlePrevFilter);
            InputSystemBhv.AddListener("NextTab", HandleNextFilter);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();

            EventManager.RemoveListener<EventPurchaseInsufficientFunds>(HandleEventPurchaseInsufficientFunds);
            EventManager.RemoveListener<EventInputFocusChanged>(HandleEventInputFocusChanged);
            InputSystemBhv.RemoveListener("PrevTab", HandlePrevFilter);
            InputSystemBhv.RemoveListener("NextTab", HandleNextFilter);
        }

        /// <summary>
        /// Acts only on a performed press while the container allows filter cycling, and only
        /// resets the selection to the first laid-out item.
        /// </summary>
        private void HandlePrevFilter(string actionname, InputActionDelegateValues values)
        {
            if (!values.m_performed || !m_itemContainerBhv.CanCycleFilters)
            {
                return;
            }

            m_itemContainerBhv.SetSelectedItemByLayoutIndex(0);
        }

        /// <summary>
        /// Same as HandlePrevFilter: on a performed press, while cycling is allowed, it resets the
        /// selection to the first laid-out item.
        /// </summary>
        private void HandleNextFilter(string actionname, InputActionDelegateValues values)
        {
            if (!values.m_performed || !m_itemContainerBhv.CanCycleFilters)
            {
                return;
            }

            m_itemContainerBhv.SetSelectedItemByLayoutIndex(0);
        }

        private void HandleEventInputFocusChanged(EventInputFocusChanged obj)
        {
            // Shows the prompts only when both conditions hold; any other device or focus hides
            // all of them.
            if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER
                && obj.m_inputFocus == InputSystemBhv.InputFocus.STORE_INVENTORY)
            {
                for (int i = 0; i < m_buttonPrompts.Count; i++)
                {
                    m_buttonPrompts[i].SetActive(true);
                }
            }
            else
            {
                for (int i = 0; i < m_buttonPrompts.Count; i++)
                {
                    m_buttonPrompts[i].SetActive(false);
                }
            }
        }

        protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            // Calls Refresh on every element so that their displayed text is rebuilt after the
            // language fallbacks change.
            int count = m_itemContainerBhv.GetElementCount();
            for (int i = 0; i < count; i++)
            {
                m_itemContainerBhv.GetElement(i).Refresh();
            }
        }

        public override void OnScreenPopped()
        {
            // The elements are cleared and removed before the base class runs its pop handling.
            m_itemContainerBhv.ClearElements();
            m_itemContainerBhv.RemoveAllElements();

            base.OnScreenPopped();
        }

        private void Populate()
        {
            // Steps run in order: hand over the data, spawn slot elements, mark them dirty, scroll
            // to the top, then hide empty filters.
            m_itemContainerBhv.Populate(CurrStoreData);

            SpawnSlots();

            PopulateSlots();

            m_itemScrollRect.verticalNormalizedPosition = 1.0f;

            InventoryFilterBhv[] filters = gameObject.GetComponentsInChildren<InventoryFilterBhv>();
            foreach (InventoryFilterBhv filter in filters)
            {
                // A HideIfEmpty tab is deactivated when no valid store item passes its filter.
                // Nothing here turns it back on, and this check runs only from Awake.
                if (filter.HideIfEmpty)
                {
                    bool shouldHide = true;
                    foreach (var item in CurrStoreData.m_inventory.GetValidItems())
                    {
                        if (filter.GetIsItemFiltered(item.GetItemDefinition()))
                        {
                            shouldHide = false;
                            break;
                        }
                    }

                    if (shouldHide)
                    {
                        filter.gameObject.SetActive(false);
                    }
                }
            }
        }

        private void SpawnSlots()
        {
            // Existing elements are removed first, so a repeated call rebuilds the slots instead
            // of adding to them.
            m_itemContainerBhv.RemoveAllElements();

            // Creates one element for every slot in the inventory, counting empty slots.
            for (var i = 0; i < m_itemContainerBhv.Inventory.GetNumberOfTotalSlots(); i++)
            {
                var itemData = m_itemContainerBhv.CreateInventoryItemData(i);
                m_itemContainerBhv.AddElement(itemData);
            }
        }

        private void PopulateSlots()
        {
            // Marks every element dirty so the container redraws each slot's contents.
            m_itemContainerBhv.SetAllItemsDirty();
        }

        private void HandleEventPurchaseInsufficientFunds(EventPurchaseInsufficientFunds obj)
        {
            if (m_insufficientFundsDirector != null)
            {
                // Rewinds the timeline first, so a repeated failure replays the feedback from the
                // start even while it is still playing.
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_insufficientFundsDirector);
                m_insufficientFundsDirector.Play();
            }
        }
    }
}
