/*
 * Lets the player apply a selected inn inventory item to party heroes shown in a row of slots, and
 * strobes those slots when hero affinity changes. Selecting an item, either through the
 * inventory-selected event or through OnEnable's query, stages it with SetItem. SetTarget then
 * collects slots into m_currStagingTargets. Once enough targets are chosen, AttemptApplyItem runs
 * LockStagedItem, which applies per-hero and pairwise effects, consumes the item and resets the
 * staging state. Affinity change events are queued and played back one by one by a coroutine that
 * LateUpdate starts, and while it runs m_outlining holds back staging, targeting and applying.
 * Init registers the listeners and OnClose removes them, so the two calls must be paired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Effect;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn.Events;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Locale;
using Assets.Code.Run;
using Assets.Code.Score;
using Assets.Code.Source;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
    [RequireComponent(typeof(CanvasGroup))]
    public class RestWidgetBhv : UiBaseBhv
    {
        [Header("SubScreen Rest")]
        [SerializeField]
        private List<RestItemSlotBhv> m_heroItemSlots;

        [SerializeField]
        private GameObject m_selectItemObject;
        [SerializeField]
        private TextMeshProUGUI m_selectItemLabel;

        [SerializeField]
        private float m_affinityOutlineTotalDuration = 2f;

        [SerializeField]
        private float m_affinityBeatDuration = 0.2f;

        [SerializeField]
        private float m_minimumOutlineDuration = 0.5f;

        /// <summary>
        /// Slots chosen for the staged item, in the order they were added; ApplyEffects uses this
        /// order to decide which hero performs each pairwise combination effect.
        /// </summary>
        private List<RestItemSlotBhv> m_currStagingTargets =
            new List<RestItemSlotBhv>();

        /// <summary>
        /// FIFO queue of pending affinity strobes. Each entry holds the connection's actor GUIDs,
        /// the leaning change and the connection itself. A positive change shows the positive
        /// colour; zero or negative shows the negative one.
        /// HandleEventAffinityConnectionLeaningChange fills the queue and ApplyAffinityOutlines
        /// drains it from the head.
        /// </summary>
        private List<Tuple<IReadOnlyList<uint>, int, AffinityConnection>> m_actorAffinityOutlineQueue =
            new List<Tuple<IReadOnlyList<uint>, int, AffinityConnection>>();

        private CanvasGroup m_CanvasGroup;

        private InventoryItemBhv m_stagingItem;
        /// <summary>
        /// SetItem sets this for four-target items and clears it for any other count, and
        /// LockStagedItem also clears it. While it is true, AttemptApplyItem succeeds with fewer
        /// targets than the item's target count.
        /// </summary>
        private bool m_isPartyItem;

        /// <summary>
        /// True while the affinity coroutine runs; SetItem, SetTarget, AttemptAddTarget and
        /// AttemptApplyItem stop early while it is set.
        /// </summary>
        private bool m_outlining;
        public bool IsPartyTargeting => m_isPartyItem;
        public bool IsMultiTargeting => m_currStagingTargets.Count > 0 && !IsPartyTargeting;
        public bool IsApplyingAffinityOutlines => m_outlining;

        /// <summary>
        /// Time that builds up while outlines are queued but not yet playing; a pass starts once it
        /// exceeds 0.5 seconds.
        /// </summary>
        private float m_accTime;

        public CanvasGroup RestWidgetCanvasGroup
        {
            get
            {
                // Looked up lazily on first access; RequireComponent makes Unity add the component
                // to this object.
                if (m_CanvasGroup == null)
                {
                    m_CanvasGroup = GetComponent<CanvasGroup>();
                }
                return m_CanvasGroup;
            }
        }

        private void LateUpdate()
        {
            // If there are any queued affinity outlines to strobe, strobe them all
            if (m_actorAffinityOutlineQueue.Count > 0) {
                if (!m_outlining){
                    m_accTime += Time.deltaTime;
                    if (m_accTime > 0.5f){
                        m_outlining = true;
                        StartCoroutine(ApplyAffinityOutlines());
                    }
                }
            }

            // The select-a-target prompt is shown exactly while an item is staged.
            m_selectItemObject.SetActive(m_stagingItem != null);
        }

        /// <summary>
        /// Plays every queued affinity change in order, each for the same duration, which is
        /// computed once at the start. Entries queued during the pass are still played by the while
        /// loop with that duration.
        /// </summary>
        private IEnumerator ApplyAffinityOutlines()
        {
            // Sub-screen switching stays locked for the whole pass and is unlocked after the last
            // entry.
            SingletonMonoBehaviour<InnPresentationBhv>.Instance.SetSubScreensToggleable(false);

            // Spreads the total duration over the queued entries, with a floor. With a 2 s total,
            // 3 entries get about 0.67 s each, while 5 entries would get 0.4 s and are raised to
            // the 0.5 s minimum.
            float duration = Mathf.Max(m_affinityOutlineTotalDuration / m_actorAffinityOutlineQueue.Count, m_minimumOutlineDuration);

            while (m_actorAffinityOutlineQueue.Count > 0)
            {
                yield return new WaitForSeconds(m_affinityBeatDuration);

                IReadOnlyList<uint> affinityActors = m_actorAffinityOutlineQueue.First().Item1;
                int value = m_actorAffinityOutlineQueue.First().Item2;

                // Only active slots whose hero belongs to the connection are strobed. Each gets a
                // colour, the affinity change display and a gained or lost sound, all chosen by
                // the sign of the value.
                foreach (RestItemSlotBhv restItemSlot in m_heroItemSlots)
                {
                    if (restItemSlot.IsActive && affinityActors.Contains(restItemSlot.GetTargetActor().m_ActorGuid))
                    {
                        Color color = value > 0 ? SingletonMonoBehaviour<CommonUiBhv>.Instance.PositiveColour : SingletonMonoBehaviour<CommonUiBhv>.Instance.NegativeColour;
                        StartCoroutine(restItemSlot.ApplyAffinityOutline(color, duration));
                        restItemSlot.PlayAffinityChange(value, m_actorAffinityOutlineQueue.First().Item3, false);
                        EventReference strobeAudio = value > 0 ? AudioPathsBhv.DrivingAffinityGained : AudioPathsBhv.DrivingAffinityLost;
                        SingletonMonoBehaviour<AudioMgr>.Instance.Play(strobeAudio, restItemSlot.transform);
                    }
                }
                yield return new WaitForSeconds(duration);

                m_actorAffinityOutlineQueue.RemoveAt(0);
            }
            m_outlining = false;
            SingletonMonoBehaviour<InnPresentationBhv>.Instance.SetSubScreensToggleable(true);

            // SetItem returned early during the pass and left the slots unprepared, so running it
            // again here sets up the slots and prompt for any item staged meanwhile.
            if (m_stagingItem != null)
            {
                SetItem(m_stagingItem);
            }
        }

        /// <summary>
        /// Until this runs, the widget doesn't react to inventory, affinity or cancel input. Each
        /// slot registers its own listeners as well, and RemoveListeners undoes this same set.
        /// </summary>
        protected void AddListeners()
        {
            EventManager.AddListener<EventStagedItemReset>(HandleEventStagedItemReset);
			EventManager.AddListener<EventInventoryItemSelected>(HandleEventInventoryItemSelected);
            EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
            EventManager.AddListener<EventInventoryItemSwapped>(HandleEventInventoryItemSwapped);
            EventManager.AddListener<EventAffinityConnectionLeaningChange>(HandleEventAffinityConnectionLeaningChange, false, -1000);

            foreach (var runSetupHeroData in m_heroItemSlots)
            {
                runSetupHeroData.AddListeners();
            }

            InputSystemBhv.AddListener("ExitMenu", HandleCancelApplyingItem);
        }

        protected void RemoveListeners()
        {
            EventManager.RemoveListener<EventStagedItemReset>(HandleEventStagedItemReset);
            EventManager.RemoveListener<EventInventoryItemSelected>(HandleEventInventoryItemSelected);
            EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
            EventManager.RemoveListener<EventInventoryItemSwapped>(HandleEventInventoryItemSwapped);
            EventManager.RemoveListener<EventAffinityConnectionLeaningChange>(HandleEventAffinityConnectionLeaningChange);

            foreach (var runSetupHeroData in m_heroItemSlots)
            {
                runSetupHeroData.RemoveListeners();
            }

            InputSystemBhv.RemoveListener("ExitMenu", HandleCancelApplyingItem);
        }

        /// <summary>
        /// Picks up the inventory item that is already selected, so the prompt appears at once; the
        /// slots are only prepared once SetItem runs.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            var query = QueryPlayerSelectedItem.Trigger();
            m_stagingItem = query.m_SelectedItem;
        }

        /// <summary>
        /// Registers listeners and fills the slots from the current party; m_outlining is reset so
        /// that staging starts unblocked.
        /// </summary>
        public void Init()
        {
            AddListeners();
            Refresh();
            m_outlining = false;
        }

        /// <summary>
        /// Slots take party members in roster order, so with 3 party actors and 4 slots the fourth
        /// slot gets a null actor. Clearing first also drops any chosen targets.
        /// </summary>
        public void Refresh()
        {
            ClearSlots();

            IReadOnlyList<ActorInstance> partyActors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();

            for (int partyIndex = 0; partyIndex < m_heroItemSlots.Count; partyIndex++)
            {
                RestItemSlotBhv restItemSlot = m_heroItemSlots[partyIndex];

                if (partyIndex < partyActors.Count)
                {
                    restItemSlot.SetTargetActor(partyActors[partyIndex]);
                }
                else
                {
                    restItemSlot.SetTargetActor(null);
                }
            }
        }

        /// <summary>
        /// A rest item is a valid item whose definition is flagged for inn use.
        /// </summary>
        private bool IsRestItem(IReadOnlyItemInstance item)
        {
            return item.IsValid() && item.GetItemDefinition().m_usedInInn;
        }

        /// <summary>
        /// Acts on the ExitMenu input only while an item is staged. The cast reference is kept
        /// before clearing, because clearing nulls m_stagingItem, and the item's object gets
        /// selection focus back afterwards.
        /// </summary>
        private void HandleCancelApplyingItem(string _, InputActionDelegateValues values)
        {
            if (values.m_performed && m_stagingItem != null)
            {
                var inventoryItemBhv = (PlayerInventoryItemBhv)m_stagingItem;
                ClearStagingItemAndEndDragging();
                ClearSlots();
                // Reselect the appropriate item object
                EventSystem.current.SetSelectedGameObject(inventoryItemBhv.gameObject);
            }
        }

        /// <summary>
        /// Reverses Init: unregisters the listeners, then drops any hover, targets and staged item.
        /// </summary>
        public void OnClose()
        {
            RemoveListeners();
            SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndHovering();
            ClearSlots();
            ClearStagingItemAndEndDragging();
        }

        /// <summary>
        /// Turning interactivity off also stops raycasts, so the widget ignores pointer input as
        /// well as navigation.
        /// </summary>
        public void SetInteractable(bool interactable)
        {
            RestWidgetCanvasGroup.interactable = interactable;
            RestWidgetCanvasGroup.blocksRaycasts = interactable;
        }

        /// <summary>
        /// Items not used in the inn are ignored and leave the current staging untouched. An inn
        /// item is stored even during an affinity pass, but its slots and prompt are set up
        /// afterwards by ApplyAffinityOutlines.
        /// </summary>
        public void SetItem(InventoryItemBhv item)
        {
            if (item.Item.GetItemDefinition().IsUsedInInn())
            {
                m_stagingItem = item;
                if (m_outlining) return;
                
                foreach(RestItemSlotBhv restItemSlot in m_heroItemSlots)
                {
                    if (restItemSlot.IsActive)
                    {
                        restItemSlot.SetItem(m_stagingItem);
                    }

                }
                // Four targets means the whole party, and every eligible slot is previewed at
                // once. Two or three targets use the multi-target prompt; one or fewer use the
                // single-target prompt.
                int numTargets = m_stagingItem.Item.GetItemDefinition().m_numberOfTargets;
                switch (numTargets)
                {
                    case 4:
                        m_isPartyItem = true;
                        PreviewAvailablePartyMembers();
                        m_selectItemLabel.text = Singleton<Localization>.Instance.GetString("inn_rest_target_select_party_target");
                        break;
                    default:
                        if (numTargets > 1)
                        {
                            m_selectItemLabel.text = Singleton<Localization>.Instance.GetString("inn_rest_target_select_multi_target");
                        }
                        else
                        {
                            m_selectItemLabel.text = Singleton<Localization>.Instance.GetString("inn_rest_target_select_single_target");
                        }
                        m_isPartyItem = false;
                        break;
                }

            }

        }

        /// <summary>
        /// How a clicked slot is handled depends on the staged item's target count. Nothing happens
        /// during an affinity pass, with no staged item, or for counts other than 1, 2 and 4, since
        /// 3 falls into an empty case.
        /// </summary>
        public void SetTarget(RestItemSlotBhv target)
        {
            if (m_outlining) return;

            if (m_stagingItem != null)
            {
                int numTargets = m_stagingItem.Item.GetItemDefinition().m_numberOfTargets;
                switch (numTargets)
                {
                    case 1: // Single target
                        if (AttemptAddTarget(target))
                        {
                            target.PreviewItem();
                        }
                        SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndDragging();
                        break;
                    case 2: // Double target
                        if (AttemptAddTarget(target))
                        {
                            target.PreviewItem();
                        }
                        // With two targets and mouse input, the item keeps following the cursor
                        // after the first pick so the second hero can be chosen. In other cases,
                        // including after the second pick, hovering ends.
                        bool hoverDragNeeded = m_currStagingTargets.Count == 1 && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD;
                        if (hoverDragNeeded)
                        {
                            SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.BeginHovering(m_stagingItem);
                        }
                        else
                        {
                            SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndHovering();
                        }
                        break;
                    case 3: // Triple target. Currently not supported.
                        break;
                    case 4: // All heroes
                        // Every slot that passes CanAddTarget is added, and blocked or ineligible
                        // heroes are skipped.
                        foreach (RestItemSlotBhv handledRestItemSlot in m_heroItemSlots)
                        {
                            AttemptAddTarget(handledRestItemSlot);
                        }
                        break;
                }

            }
        }

        public bool IsTargetted(RestItemSlotBhv targetRestItemSlotBhv)
        {
            return m_currStagingTargets.Contains(targetRestItemSlotBhv);
        }

        /// <summary>
        /// A slot qualifies if it isn't already a target and isn't blocked for the staged item. If
        /// it holds a hero, that hero must also meet the item's conditions and be under its use
        /// limit; a slot with no hero skips those checks. m_stagingItem must be set whenever the
        /// slot has a hero.
        /// </summary>
        public bool CanAddTarget(RestItemSlotBhv targetRestItemSlotBhv)
        {
            bool canAddTarget = true;
            canAddTarget &= !m_currStagingTargets.Contains(targetRestItemSlotBhv);
            canAddTarget &= !targetRestItemSlotBhv.IsStagingItemBlocked();

            ActorInstance actor = targetRestItemSlotBhv.GetTargetActor();
            if (actor != null)
            {
                ItemDefinition itemDefinition = m_stagingItem.Item.GetItemDefinition();
                canAddTarget &= actor.GetIsItemConditionsMet(itemDefinition);
                canAddTarget &= actor.GetIsItemUnderUseLimit(itemDefinition);
            }
            return canAddTarget;
        }

        private bool AttemptAddTarget(RestItemSlotBhv targetRestItemSlotBhv)
        {
            if (m_outlining) return false;

            bool addedTarget = false;
            if (CanAddTarget(targetRestItemSlotBhv))
            {
                m_currStagingTargets.Add(targetRestItemSlotBhv);
                addedTarget = true;
            }
            return addedTarget;
        }

        /// <summary>
        /// Applies the item and returns true when the number of chosen targets equals the item's
        /// target count, for example 2 of 2. A party item applies with however many eligible heroes
        /// were added.
        /// </summary>
        public bool AttemptApplyItem()
        {
            if (m_outlining) return false;

            bool itemApplied = false;
            if (m_stagingItem != null)
            {
                int numTargets = m_stagingItem.Item.GetItemDefinition().m_numberOfTargets;
                if (m_currStagingTargets.Count == numTargets || m_isPartyItem)
                {
                    LockStagedItem();
                    itemApplied = true;
                }
            }
            return itemApplied;
        }

        /// <summary>
        /// Order matters here. Effects need the targets and the staged item, so they run before the
        /// target list is cleared and before ClearStagingItemAndEndDragging nulls m_stagingItem.
        /// The UI reference is taken first for the same reason.
        /// </summary>
        private void LockStagedItem()
        {
            var currentItemUI = (PlayerInventoryItemBhv)m_stagingItem;
            m_isPartyItem = false;

            ApplyEffects();

            EventInventoryItemConsumed.Trigger(SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory, m_stagingItem.Item.GetItemDefinition());

            foreach(RestItemSlotBhv restItemSlotBhv in m_currStagingTargets)
            {
                restItemSlotBhv.LockItem();
            }
            m_currStagingTargets.Clear();
            // Only consumable items leave the inventory, one unit at the item's index; other items
            // stay for reuse.
            if (m_stagingItem.Item.IsConsumable())
            {
                SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.RemoveSingleItemAt(m_stagingItem.ItemIndex);
            }
            currentItemUI?.Highlight(false);
            ClearStagingItemAndEndDragging();

            // Handle hard focus of item
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                EventSystem.current.SetSelectedGameObject(currentItemUI.gameObject);
            }
        }

        /// <summary>
        /// Applies the staged item to the heroes in the chosen slots and skips empty slots.
        /// Per-hero effects run first for all heroes. Combination effects then run once for each
        /// unordered pair, with the earlier target as performer, so three heroes give pairs (0,1),
        /// (0,2) and (1,2). Use history and the applied event come only after all effects.
        /// </summary>
        public void ApplyEffects()
        {
            List<ActorInstance> actors = new List<ActorInstance>();

            foreach (RestItemSlotBhv slot in m_currStagingTargets)
            {
                var slotActor = slot.GetTargetActor();
                if (slotActor != null)
                {
                    actors.Add(slotActor);
                }
            }

            foreach (ActorInstance actor in actors)
            {
                ApplyItemEffects(actor);
            }

            if (actors.Count > 1)
            {
                for (int a = 0; a < actors.Count; a++)
                {
                    ActorInstance firstActor = actors[a];
                    for (int b = a + 1; b < actors.Count; b++)
                    {
                        ActorInstance secondActor = actors[b];
                        ApplyItemCombinationEffects(firstActor, secondActor);
                    }
                }
            }

            foreach(ActorInstance actor in actors)
            {
                actor.RecordSkillUseHistory(m_stagingItem.Item.GetItemDefinition());
                EventRestItemApplied.Trigger(actor.ActorGuid, m_stagingItem.Item.GetItemDefinition().ToString());
            }
        }

        /// <summary>
        /// Applies the item's own effects with the hero as both performer and target. This includes
        /// the limited effects and the hero's summed ActorDataEffects of the rest-item type.
        /// </summary>
        public void ApplyItemEffects(ActorInstance actor)
        {
            ItemDefinition itemDefinition = m_stagingItem.Item.GetItemDefinition();

            ActorDataEffects actorDataEffects = actor.ActorData.GetDataContainerSum<ActorDataEffects>();
	        ApplyEffects(
                actor,
		        actor,
                itemDefinition.m_id,
		        itemDefinition.GetEffects(),
		        itemDefinition.GetApplyLimitEffects(),
		        itemDefinition.m_effectApplyLimit,
                actorDataEffects);
        }

        /// <summary>
        /// Applies pairwise effects from performer to target, without actor data effects.
        /// </summary>
        public void ApplyItemCombinationEffects(ActorInstance performerActor, ActorInstance targetActor)
        {
            ItemDefinition itemDefinition = m_stagingItem.Item.GetItemDefinition();
            ApplyEffects(
                performerActor,
                targetActor,
                itemDefinition.m_id,
		        itemDefinition.GetCombinationEffects(),
		        itemDefinition.GetCombinationApplyLimitEffects(),
		        itemDefinition.m_combinationEffectApplyLimit, null);
        }

        /// <summary>
        /// Performs the essential actions for establishing actor contexts, and then applying effects
        /// </summary>
        private void ApplyEffects(ActorInstance performerActor,
            ActorInstance targetActor,
            string itemId,
            IReadOnlyList<SourceDefinition<EffectDefinition>> sourceEffects,
            IReadOnlyList<SourceDefinition<EffectDefinition>> applyLimitSourceEffects,
            int applyLimit,
            ActorDataEffects actorDataEffects)
        {

            // All three applications share one condition input, tagged as a rest-item source with
            // the item id. An empty effect list or null data skips its step.
            var input = new ConditionCalculation.Input(performerActor, targetActor, SourceType.REST_ITEM, itemId);
            if (sourceEffects.Count > 0) {
                EffectApply.Apply(new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(sourceEffects, performerActor, targetActor, input));
            }
            if (applyLimitSourceEffects.Count > 0) {
                EffectApply.Apply(new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(
                    applyLimitSourceEffects,
                    applyLimit,
                    performerActor,
                    targetActor,
                    input
                    ));
            }
            if(actorDataEffects != null) {
                EffectApply.Apply(new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(performerActor, targetActor, input), actorDataEffects, ActorDataEffectType.REST_ITEM);
            }
        }

        /// <summary>
        /// Drops the staged item without touching targets or previews. Slot interactivity is left
        /// alone while the character sheet is open.
        /// </summary>
        public void ClearStagingItem()
        {
            m_stagingItem = null;
            bool isCharacterSheetOpen = SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetOpen;
            foreach (RestItemSlotBhv slot in m_heroItemSlots)
            {
                slot.ApplyingItem = false;
                // If character sheet is open, the slots must be controlled by UI visualizer
                if(!isCharacterSheetOpen)
                {
                    slot.interactable = true;
                }
            }
        }

        /// <summary>
        /// Deselects the inventory item, a step skipped when nothing is staged, then clears staging
        /// and stops any drag or hover.
        /// </summary>
        public void ClearStagingItemAndEndDragging()
        {
            var staged = (PlayerInventoryItemBhv)m_stagingItem;
            staged?.ForceDeselect();
            ClearStagingItem();
            SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndDragging();
            SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndHovering();
        }

        /// <summary>
        /// Previews the staged item on every slot that isn't blocked for it.
        /// </summary>
        public void PreviewAvailablePartyMembers()
        {
            foreach (RestItemSlotBhv restItemSlot in m_heroItemSlots)
            {
                if(!restItemSlot.IsStagingItemBlocked())
                {
                    restItemSlot.PreviewItem();
                }
            }
        }

        /// <summary>
        /// True only when every slot is blocked or inactive; an empty slot list also gives true.
        /// </summary>
        public bool AreHeroSlotsBlocked()
        {
            foreach (RestItemSlotBhv restItemSlot in m_heroItemSlots)
            {
                if (!restItemSlot.IsBlockedOrInactive())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Clears the previews and contents of every slot and forgets the chosen targets; the
        /// staged item itself stays.
        /// </summary>
        public void ClearSlots()
        {
            foreach (RestItemSlotBhv restItemSlot in m_heroItemSlots)
            {
                restItemSlot.UnpreviewItem();
                restItemSlot.Clear();
            }
            m_currStagingTargets.Clear();
        }

		/// <summary>
		/// Any selection change first resets everything, then stages the newly selected item if
		/// there is one. All slots are marked as applying, and the first active slot is remembered
		/// for controller focus.
		/// </summary>
		private void HandleEventInventoryItemSelected(EventInventoryItemSelected evt)
		{
            ClearSlots();
            ClearStagingItemAndEndDragging();

            var queryPlayerSelectedItem = QueryPlayerSelectedItem.Trigger();
            if (queryPlayerSelectedItem.m_SelectedItem != null)
            {
                GameObject gameObjectToSelect = null;
                foreach (RestItemSlotBhv restItemSlot in m_heroItemSlots)
                {
                    restItemSlot.ApplyingItem = true;
                    if (restItemSlot.IsActive && gameObjectToSelect == null)
                    {
                        gameObjectToSelect = restItemSlot.gameObject;
                    }
                }

                SetItem(queryPlayerSelectedItem.m_SelectedItem);
                // If using controller, select slot
                if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
                {
                    EventSystem.current.SetSelectedGameObject(gameObjectToSelect);
                }
            }
        }

        /// <summary>
        /// A quantity change discards the staged item and targets, so the player has to select the
        /// item again.
        /// </summary>
        private void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange _)
        {
            ClearSlots();
            ClearStagingItemAndEndDragging();
        }

        public InventoryItemBhv TryGetStagingItem()
        {
            return m_stagingItem;
        }

        public bool IsCurrentStagingTarget(RestItemSlotBhv target)
        {
            return m_currStagingTargets.Contains(target);
        }

        /// <summary>
        /// Only queues the change; LateUpdate starts the playback.
        /// </summary>
        private void HandleEventAffinityConnectionLeaningChange(EventAffinityConnectionLeaningChange obj)
        {
            Tuple<IReadOnlyList<uint>, int, AffinityConnection> affinityDetails =
                new Tuple<IReadOnlyList<uint>, int, AffinityConnection>(
		            obj.m_Connection.ActorGuids,
		            obj.m_LeaningChange,
		            obj.m_Connection);
            
            m_actorAffinityOutlineQueue.Add(affinityDetails);
        }

        private void HandleEventInventoryItemSwapped(EventInventoryItemSwapped _)
        {
            ClearSlots();
            ClearStagingItemAndEndDragging();
        }

        private void HandleEventStagedItemReset(EventStagedItemReset _)
        {
            ClearSlots();
            ClearStagingItemAndEndDragging();
        }

        /// <summary>
        /// Uses activeInHierarchy, so this is false when a parent is inactive as well.
        /// </summary>
        public bool IsActive()
        {
            return gameObject.activeInHierarchy;
        }
    }
}
