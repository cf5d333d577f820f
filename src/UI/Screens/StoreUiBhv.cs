/*
 * Runs the store screen: on open it reads the pushed item list, fills the store item container,
 * and builds a discount summary from the active inn, its bonuses and the run's general and trophy
 * items. Event and input listeners are added in OnScreenOpenStart and removed in
 * OnScreenCloseStart, so the two lists must stay paired. Holding the exit input fills a progress
 * image in Update, and the input's performed phase closes the store through HandleDoneButton.
 * Labels and item elements are refreshed when language fallbacks change, and the container's
 * elements are removed when closing completes.
 */
using System.Collections.Generic;
using System.Text;
using Assets.Code.Analytics;
using Assets.Code.Audio;
using Assets.Code.Buff;
using Assets.Code.Campaign.Events;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Run;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Assets.Code.UI.Screens
{
    public class StoreUiBhv : UiScreenWidgetBhv
    {
        [Header("Store")]
        [SerializeField]
        private UiScreenBhv m_screenBhv = null;
        [SerializeField]
        private DataContextBhv m_dataContextBhv = null;
        [SerializeField]
        private PlayableDirector m_insufficientFundsDirector = null;
        [SerializeField]
        private TextMeshProUGUI m_discountsLabel = null;
        [SerializeField]
        private GameObject m_exitPrompt = null;
        [SerializeField]
        private Image m_exitFill = null;

        [Header("Store - Items")]
        [SerializeField]
        private StoreInventoryItemContainerBhv m_itemContainerBhv = null;
        [SerializeField]
        private Button m_startingTab = null;
        [SerializeField]
        private ScrollRect m_storeScroll = null;

        [SerializeField]
        private List<GameObject> m_buttonPrompts = new();

        /// <summary>
        /// Set by Init and never cleared in this class; read through IsInitialized.
        /// </summary>
        private bool m_initialized    = false;
        /// <summary>
        /// Taken from the push params on open and mirrored to the data context key valley_store.
        /// </summary>
        private bool m_isValleyStore  = false;
        /// <summary>
        /// True from the started phase of the hold-exit input until ResetExitPrompt; while it is
        /// true, Update advances the fill.
        /// </summary>
        private bool m_exitHeld       = false;
        /// <summary>
        /// Seconds the exit input has been held; the fill amount equals this value, so the image is
        /// full at one second.
        /// </summary>
        private float m_exitAccTimeHeld = 0f;

        // ----------------------------------------------------------------------

        public override bool IsBlockingScreenClose
        {
            get
            {
                return true;
            }
        }

        private string Title
        {
            set
            {
                m_dataContextBhv.SetStringValue("store_title", value);
            }
        }

        private string DoneButtonText
        {
            set
            {
                m_dataContextBhv.SetStringValue("store_done", value);
            }
        }

        public StoreInventoryItemContainerBhv ItemContainerBhv
        {
            get
            {
                return m_itemContainerBhv;
            }
        }

        // ----------------------------------------------------------------------

        protected override void Awake()
        {
            base.Awake();
        }

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();

            if (CommonUiBhv.Instance.IsMinimapActive)
            {
                CommonUiBhv.Instance.CheckMinimapCanvasSorting();
            }

            RefreshLabels();

            // initialize from push params
            if (m_screenBhv != null)
            {
                // The direct cast throws if the screen was pushed with any other params type, so
                // the store must be pushed with StoreUiPushParams.
                StoreUiPushParams storeParams = (StoreUiPushParams)m_screenBhv.PushParams;
                Init(storeParams.itemsForSale);
                m_isValleyStore = storeParams.isValleyStore;
                m_dataContextBhv.SetBoolValue("valley_store", m_isValleyStore);
            }

            // setup discount string
            string color = Localization.Instance.GetSubstitutedText("<color=#{item_effectline}>");
            // Collects every discount line; if it stays empty, the label and the discount_label
            // value are cleared at the end.
            StringBuilder discountBuilder = new StringBuilder();

            if (GameModeMgr.CurrentMode == GameModeType.INN)
            {
                // if we are in the inn
                // display only store related modifiers from our current inn
                if (InnPresentationBhv.Instance.ActiveInnDefinition != null && InnPresentationBhv.Instance.ActiveInnDefinition.InnDataContainer != null)
                {
                    // Sums all RunDataStats in the inn's data container, and only the store buy
                    // cost multiplier stat is passed to ProcessStat, with the inn title as its
                    // colored header.
                    RunDataStats stats = InnPresentationBhv.Instance.ActiveInnDefinition.InnDataContainer.GetDataContainerSum<RunDataStats>();
                    string innTitle = InnDescription.GetInnTitle(InnPresentationBhv.Instance.ActiveInnDefinition.m_Id);

                    BuffDescription.ProcessStat(RunStatType.STORE_COST_BUY_MULTIPLIER, stats, discountBuilder, color + innTitle + ":</color>\n");
                }

                // for our bonus array, do a similar thing, but look for recruits
                // and append that with the regular inn description
                IEnumerable<InnBonusDefinition> bonuses = InnPresentationBhv.Instance.ActiveBonusInnDefinitions;
                // A null bonus collection is skipped, and bonuses without a data container add
                // nothing.
                if (bonuses != null)
                {
                    foreach (InnBonusDefinition bonus in bonuses)
                    {
                        if (bonus.InnDataContainer != null)
                        {
                            string bonusTitle = InnDescription.GetInnBonusTitle(bonus);
                            RunDataStats bonusStats = bonus.InnDataContainer.GetDataContainerSum<RunDataStats>();

                            BuffDescription.ProcessStat(RunStatType.STORE_COST_BUY_MULTIPLIER, bonusStats, discountBuilder, color + bonusTitle + ":</color>\n");
                        }
                    }
                }
            }

            // Item discounts apply only when a run exists; items in the general and trophy slots
            // are counted per definition, so repeated copies print once with a count.
            if (RunBhv.HasInstance())
            {
                DataItemInventory generalInventory = RunBhv.Instance.StageCoach.GetSlotInventory(ItemSlotType.GENERAL);
                // Created lazily on the first item that has run stats, so it stays null when no
                // item has any, and the printing step is then skipped.
                Dictionary<ItemDefinition, int> stackedDescMap = null;
                foreach (IReadOnlyItemInstance itemInstance in generalInventory.GetValidItems())
                {
                    RunDataStats runDataStats = itemInstance.GetItemDefinition().GetRunDataStats();
                    if (runDataStats != null)
                    {
                        if (stackedDescMap == null)
                        {
                            stackedDescMap = new Dictionary<ItemDefinition, int>();
                        }

                        // A definition qualifies when any substat of the store buy cost multiplier
                        // has a nonzero add value; the loop stops at the first one found.
                        string[] statSubstats = runDataStats.StatContainer.GetStatSubStatKeys(RunStatType.STORE_COST_BUY_MULTIPLIER);
                        bool shouldInclStat = false;

                        foreach (string substat_key in statSubstats)
                        {
                            shouldInclStat = runDataStats.StatContainer.GetStatAddValue(RunStatType.STORE_COST_BUY_MULTIPLIER, substat_key) != 0f;
                            if (shouldInclStat)
                            {
                                shouldInclStat = true;
                                break;
                            }
                        }

                        if (shouldInclStat)
                        {
                            // Counts copies of the same definition: two identical items give a
                            // value of 2.
                            if (stackedDescMap.ContainsKey(itemInstance.GetItemDefinition()))
                            {
                                stackedDescMap[itemInstance.GetItemDefinition()]++;
                            }
                            else
                            {
                                stackedDescMap[itemInstance.GetItemDefinition()] = 1;
                            }
                        }
                    }
                }

                // Uses the same qualifying test and the same map as the general slot, so a
                // definition held in both slots is counted across both.
                foreach (IReadOnlyItemInstance itemInstance in RunBhv.Instance.StageCoach.GetSlotInventory(ItemSlotType.TROPHY).GetValidItems())
                {
                    RunDataStats runDataStats = itemInstance.GetItemDefinition().GetRunDataStats();
                    if (runDataStats != null)
                    {
                        if (stackedDescMap == null)
                        {
                            stackedDescMap = new Dictionary<ItemDefinition, int>();
                        }

                        string[] statSubstats = runDataStats.StatContainer.GetStatSubStatKeys(RunStatType.STORE_COST_BUY_MULTIPLIER);
                        bool shouldInclStat = false;

                        foreach (string substat_key in statSubstats)
                        {
                            shouldInclStat = runDataStats.StatContainer.GetStatAddValue(RunStatType.STORE_COST_BUY_MULTIPLIER, substat_key) != 0f;
                            if (shouldInclStat)
                            {
                                shouldInclStat = true;
                                break;
                            }
                        }

                        if (shouldInclStat)
                        {
                            if (stackedDescMap.ContainsKey(itemInstance.GetItemDefinition()))
                            {
                                stackedDescMap[itemInstance.GetItemDefinition()]++;
                            }
                            else
                            {
                                stackedDescMap[itemInstance.GetItemDefinition()] = 1;
                            }
                        }
                    }
                }

                if (stackedDescMap != null)
                {
                    foreach (KeyValuePair<ItemDefinition, int> kvpDef in stackedDescMap)
                    {
                        // The color tag is appended before the length check, so the check always
                        // passes and every entry, the first included, gets a line break after its
                        // color tag.
                        discountBuilder.Append(color);
                        if (discountBuilder.Length > 0)
                        {
                            discountBuilder.AppendLine();
                        }

                        // With more than one copy, the title is followed by the count in
                        // parentheses, for example (3).
                        if (kvpDef.Value > 1)
                        {
                            discountBuilder.Append($"{ItemDescription.GetTitle(kvpDef.Key)} ({kvpDef.Value})");
                        }
                        else
                        {
                            discountBuilder.Append(ItemDescription.GetTitle(kvpDef.Key) ?? "");
                        }
                        discountBuilder.Append(":</color>");

                        RunDataStats runDataStats = kvpDef.Key.GetRunDataStats();
                        // Once the definition qualifies, every substat key is printed, including
                        // any whose add value is zero.
                        foreach (string statSubstatKey in runDataStats.StatContainer.GetStatSubStatKeys(RunStatType.STORE_COST_BUY_MULTIPLIER))
                        {
                            if (discountBuilder.Length > 0)
                            {
                                discountBuilder.AppendLine();
                            }

                            float statAddValue = runDataStats.StatContainer.GetStatAddValue(RunStatType.STORE_COST_BUY_MULTIPLIER, statSubstatKey);
                            string statKey = BuffDescription.GetFormattedStatLocKey(RunStatType.STORE_COST_BUY_MULTIPLIER, statSubstatKey);
                            string statDesc = Localization.Instance.GetString(statKey);

                            int stackCount = kvpDef.Value;

                            // The add value is shown as a percentage scaled by the copy count: an
                            // add value of -0.1 held twice gives -0.1 * 100 * 2 = -20%.
                            string statValStr = $"{Localization.Instance.GetSubstitutedText("<color=#{positive_quirk}>")}{statAddValue * 100f * stackCount}%</color>";
                            // The localized description is used as a format string, with the
                            // colored value as its only argument.
                            string completeStatStr = string.Format(statDesc, statValStr);
                            discountBuilder.Append(completeStatStr);    
                        }
                    }
                }
            }

            // An empty summary clears the label text and sets the discount_label value to null
            // rather than to an empty string.
            if (string.IsNullOrEmpty(discountBuilder.ToString()))
            {
                m_discountsLabel.text = string.Empty;
                m_dataContextBhv.SetStringValue("discount_label", null);
            }
            else
            {
                m_discountsLabel.text = discountBuilder.ToString();
                m_dataContextBhv.SetStringValue("discount_label", discountBuilder.ToString());
            }

            // Each listener added here has a matching removal in OnScreenCloseStart; one added
            // here without a removal there would stay attached after the store closes.
            EventManager.AddListener<EventPurchaseInsufficientFunds>(HandleEventPurchaseInsufficientFunds);
            EventManager.AddListener<EventOnUiScreenWidgetToggle>(HandleOnScreenToggle);
            EventManager.AddListener<EventInputFocusChanged>(HandleEventInputFocusChanged);

            InputSystemBhv.AddListener("HoldExitMenu", HandleExit);
            InputSystemBhv.AddListener("PrevTab", HandlePrevFilter);
            InputSystemBhv.AddListener("NextTab", HandleNextFilter);
        }

        private void RefreshLabels()
        {
            Title = Localization.Instance.GetString("store_screen_title");
            DoneButtonText = Localization.Instance.GetString("store_screen_done_button");
        }

        public override void OnScreenCloseStart()
        {
            base.OnScreenCloseStart();

            EventManager.RemoveListener<EventPurchaseInsufficientFunds>(HandleEventPurchaseInsufficientFunds);
            EventManager.RemoveListener<EventOnUiScreenWidgetToggle>(HandleOnScreenToggle);
            EventManager.RemoveListener<EventInputFocusChanged>(HandleEventInputFocusChanged);

            InputSystemBhv.RemoveListener("HoldExitMenu", HandleExit);
            InputSystemBhv.RemoveListener("PrevTab", HandlePrevFilter);
            InputSystemBhv.RemoveListener("NextTab", HandleNextFilter);

            EventPartyBrowsed.Trigger(0);
            AnalyticsBhv.Instance.OnStoreClose();
        }
        private void HandleEventInputFocusChanged(EventInputFocusChanged obj)
        {
            // Prompts show only when a controller is the active device and focus is on the store
            // inventory; any other device or focus hides all of them.
            if(InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER && obj.m_inputFocus == InputSystemBhv.InputFocus.STORE_INVENTORY)
            {
                foreach(GameObject go in m_buttonPrompts)
                {
                    go.SetActive(true);
                }
            }
            else
            {
                foreach(GameObject go in m_buttonPrompts)
                {
                    go.SetActive(false);
                }
            }
        }

        private void HandleOnScreenToggle(EventOnUiScreenWidgetToggle evt)
        {
            // While the character sheet is open, store items use the disabled interactivity
            // predicate, and closing the sheet restores the default; toggles for other screens are
            // ignored.
            if(evt.m_screenFocus == InputSystemBhv.InputFocus.CHARACTER_SHEET)
            {
                if(evt.m_opening)
                {
                    m_itemContainerBhv.InteractivityPredicate = InventoryItemContainerBhv.DisabledInteractivityPredicate;
                }
                else
                {
                    m_itemContainerBhv.InteractivityPredicate = InventoryItemContainerBhv.DefaultInteractivityPredicate;
                }
            }
        }

        private void HandleExit(string actionname, InputActionDelegateValues values)
        {
            // Hold input is ignored when there is no exit prompt or while the character sheet is
            // open; started begins the hold and its audio, canceled resets it, and performed
            // closes the store.
            if (m_exitPrompt != null && !CommonUiBhv.Instance.IsCharacterSheetActive)
            {
                if (values.m_started)
                {
                    m_exitHeld = true;
                    m_exitPrompt.SetActive(true);
                    AudioParamUtils.StartClickToHoldAudio(AudioPathsBhv.StoryChoiceHold);
                }

                if (values.m_canceled)
                {
                    ResetExitPrompt();
                }

                if (values.m_performed)
                {
                    HandleDoneButton();
                }
            }
        }

        protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            base.HandleEventLanguageFallbacksSet(obj);
            RefreshLabels();
            // Every existing element is refreshed, so item text picks up the new fallbacks along
            // with the title and done labels.
            int inventoryCount = m_itemContainerBhv.GetElementCount();
            for (int i = 0; i < inventoryCount; i++)
            {
                m_itemContainerBhv.GetElement(i).Refresh();
            }
        }

        // ----------------------------------------------------------------------

        public void OnStoreShowInventorySignal()
        {
            // Opens the player inventory with default interactivity on the Items layer.
            CommonUiBhv.Instance.TryShowPlayerInventory(InventoryItemContainerBhv.DefaultInteractivityPredicate, false, null, ScreenStackBhv.Layer.Items);
        }

        // ----------------------------------------------------------------------

        public void Init(IReadOnlyList<IReadOnlyItemInstance> itemsForSale)
        {
            // Copies the list into an array and hands it to the array overload.
            Init(ListUtils.ToArray(itemsForSale));
        }

        public void Init(IReadOnlyItemInstance[] itemsForSale)
        {
            // Populate runs before SpawnSlots so the container holds the new inventory when its
            // slots are counted; the starting tab's filter and the first layout item are selected
            // only after the elements exist.
            m_initialized = true;
            Populate(itemsForSale);
            SpawnSlots();

            m_startingTab.Select();
            m_itemContainerBhv.ApplyFilter(m_startingTab.GetComponent<StoreInventoryFilterBhv>());
            m_itemContainerBhv.SetSelectedItemByLayoutIndex(0);
        }

        public override void OnScreenCloseCompleted()
        {
            // Removes all elements so the next Init starts from an empty container, and stops the
            // hold audio in case the store closed while the exit input was still held.
            m_itemContainerBhv.RemoveAllElements();
            AudioParamUtils.StopClickToHoldAudio(AudioPathsBhv.StoryChoiceHold);
            base.OnScreenCloseCompleted();
        }

        // ----------------------------------------------------------------------

        private void Populate(IReadOnlyItemInstance[] itemsForSale)
        {
            // Sized to the number of entries passed; each entry adds its definition and quantity,
            // with isFound always false here.
            ItemInventory inventory = new(null, null, itemsForSale.Length);
            foreach (IReadOnlyItemInstance itemForSale in itemsForSale)
            {
                bool isFound = false;
                inventory.AddItems(itemForSale.GetItemDefinition(), itemForSale.GetQty(), isFound);
            }
            // Items start with the default interactivity predicate; the character sheet handler
            // swaps it later.
            StoreInventoryItemContainerData containerData = new(inventory, true, InventoryItemContainerBhv.DefaultInteractivityPredicate);

            m_itemContainerBhv.Populate(containerData);
        }

        private void SpawnSlots()
        {
            // Creates one element for each slot index from 0 to the total minus one, then rebuilds
            // the layout and scrolls to the top.
            int totalSlots = m_itemContainerBhv.Inventory.GetNumberOfTotalSlots();
            for (int n = 0; n < totalSlots; n++)
            {
                InventoryItemData data = m_itemContainerBhv.CreateInventoryItemData(n);
                m_itemContainerBhv.AddElement(data);
            }

            m_itemContainerBhv.AttemptToRelayoutAndScrollToTop();
        }

        public void RefreshSlots()
        {
            m_itemContainerBhv.SetAllItemsDirty();
        }

        public void HandleDoneButton()
        {
            // Ignored while the screen is animating, which also covers a hold-exit performed
            // during a transition.
            if (m_screenBhv != null && m_screenBhv.IsAnimating)
            {
                return;
            }

            Finish();
        }

        /// <summary>
        /// Plays the exit sound, force-closes the screen when one is set, and hides the player
        /// inventory in every case.
        /// </summary>
        private void Finish()
        {
            AudioMgr.Instance.Play(AudioPathsBhv.StoreExitButton);
            if (m_screenBhv != null)
            {
                m_screenBhv.ForceCloseScreen();
            }
            CommonUiBhv.Instance.HidePlayerInventory();
        }

        // ----------------------------------------------------------------------

        public bool IsInitialized()
        {
            return m_initialized;
        }

        public void ResetStoreScroll()
        {
            // In a Unity ScrollRect, a vertical normalized position of 1 is the top of the
            // content.
            m_storeScroll.verticalNormalizedPosition = 1f;
        }

        // ----------------------------------------------------------------------

        private void HandleEventPurchaseInsufficientFunds(EventPurchaseInsufficientFunds obj)
        {
            if (m_insufficientFundsDirector != null)
            {
                // Rewinding first makes a repeated insufficient-funds event replay the animation
                // from its start.
                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_insufficientFundsDirector);
                m_insufficientFundsDirector.Play();
            }
        }

        private void HandlePrevFilter(string actionname, InputActionDelegateValues values)
        {
            // Both tab inputs act only on the performed phase and only when the container allows
            // filter cycling; both then reset the selection to the first layout item.
            if (!values.m_performed || !m_itemContainerBhv.CanCycleFilters)
            {
                return;
            }

            m_itemContainerBhv.SetSelectedItemByLayoutIndex(0);
        }

        private void HandleNextFilter(string actionname, InputActionDelegateValues values)
        {
            if (!values.m_performed || !m_itemContainerBhv.CanCycleFilters)
            {
                return;
            }

            m_itemContainerBhv.SetSelectedItemByLayoutIndex(0);
        }

        public void ShowMinimap()
        {
            CommonUiBhv.Instance.ToggleMinimap();
        }

        protected override void Update()
        {
            base.Update();

            // The fill is the held time divided by one second, so after 0.5 s it is 0.5; once held
            // past one second the prompt resets, hiding it and stopping the hold audio.
            if (m_exitFill != null && m_exitHeld)
            {
                m_exitAccTimeHeld += Time.deltaTime;
                m_exitFill.fillAmount = m_exitAccTimeHeld / 1;

                if (m_exitAccTimeHeld > 1)
                {
                    ResetExitPrompt();
                }
            }
        }

        private void ResetExitPrompt()
        {
            // Clears the hold state, empties the fill, hides the prompt and stops the hold audio;
            // it is called on cancel and from Update after a full second.
            m_exitHeld = false;
            m_exitAccTimeHeld = 0;
            m_exitFill.fillAmount = 0;
            m_exitPrompt.SetActive(false);
            AudioParamUtils.StopClickToHoldAudio(AudioPathsBhv.StoryChoiceHold);
        }
    }
}
