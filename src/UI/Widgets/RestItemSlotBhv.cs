/*
 * Drives one hero slot of the inn rest screen. The slot shows a party actor's nameplate and status
 * bar, or a roster-addition prompt when it is empty. It takes drops, clicks and submits to apply
 * an item to that actor through the parent RestWidgetBhv. While an item is hovered or dragged over
 * it, it shows a preview sprite and rim-lights the actor's model. `SetItem` and `PreviewItem` fill
 * the shared `m_item` and block flags, which `OnItemInput` and `UpdateItemImg` then read.
 * `SetTargetActor` must run before `SetItem`, and `AddListeners` must be paired with
 * `RemoveListeners` by whoever owns the slot.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.ActOut;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Affinity;
using Assets.Code.Audio;
using Assets.Code.Bark;
using Assets.Code.Bark.Events;
using Assets.Code.Campaign;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation.Queries;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Inn.Events;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Quirk;
using Assets.Code.Rendering.MaterialPropertyBlocks;
using Assets.Code.Source;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Dragging;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
    /// <summary>
    /// Finds its RestWidgetBhv in a parent and its Selectable on the same object, so it only works
    /// inside that hierarchy. The parent widget holds the staging item and the current target slot;
    /// this slot asks it before and after every apply attempt.
    /// </summary>
    public class RestItemSlotBhv :
        UiBaseBhv,
        IDropHandler,
        IPointerClickHandler,
        IPointerEnterHandler,
        IPointerExitHandler,
        IActorInfoUI,
        ISelectHandler,
        IDeselectHandler,
        ISubmitHandler
    {
        /// <summary>
        /// Set as an animator bool, true when a preview starts and false when it ends, so the actor
        /// holds the hover pose for as long as the preview lasts.
        /// </summary>
        private const string ITEM_HOVER_ACTOR_ANIM_TRIGGER_NAME = "inn_rollover_item";
        /// <summary>
        /// Fired once as an animator trigger from `LockItem`, not held like the hover bool.
        /// </summary>
        private const string ITEM_USE_ACTOR_ANIM_TRIGGER_NAME   = "inn_use_item";

        /// <summary>
        /// The hover highlight and the affinity outline register the same override objects and
        /// differ only in this priority value (6 against 7).
        /// </summary>
        private const int HIGHLIGHT_PRIORITY = 6;
        private const int AFFINITY_PRIORITY  = 7;

        [SerializeField]
        private DataContextBhv m_DataContextBhv;

        [SerializeField] private EventReference m_onHoverEventRef;

        [SerializeField] private GameObject m_previewItemGO;
        [SerializeField] private GameObject m_imageHighlight;
        [SerializeField] private Sprite m_blockedSprite;

        [SerializeField] private PlayableDirector m_nameplateSheen;
        /// <summary>
        /// Copied into the shared rim-colour override on each hover highlight, because
        /// `ApplyAffinityOutline` overwrites that same override's colour with its tint.
        /// </summary>
        [SerializeField] private Color             m_actorHoverColor = Color.magenta;
        [SerializeField] private GameObject        m_rosterAdditionHover;
        [SerializeField] private GameObject        m_indicatorHover;

        [SerializeField] private ActorStatusUiBhv m_actorStatusBhv;

        [SerializeField] private AffinityChangeUIBhv m_AffinityChangeUi;

        [SerializeField]
        private UnityEngine.Events.UnityEvent m_RolloverEvent;

        [SerializeField]
        private UnityEngine.Events.UnityEvent m_RolloutEvent;

        private RestWidgetBhv                              m_restPhaseBhv;
        private InventoryItemBhv                           m_item;
        private ActorInstance                              m_targetActor;
        /// <summary>
        /// True when the actor's quirks block the staged item; the blocking definition lands in
        /// `m_blockedStagingItemDef`, whose id is sent with the blocked event.
        /// </summary>
        private bool                                       m_stagingItemBlocked;
        private bool                                       m_conditionBlocked;
        private bool                                       m_useLimitBlocked;
        /// <summary>
        /// Stops `PreviewItem` from running again during one hover; reset by `UnpreviewItem`,
        /// `Clear` and the empty branch of `UpdateItemImg`.
        /// </summary>
        private bool                                       m_Previewing;
        private ItemBlockDefinition                        m_blockedStagingItemDef;

        /// <summary>
        /// Scene behaviour of the target actor, used for animations and material overrides; it is
        /// re-fetched before each use by `CheckToQueryActorBhv`.
        /// </summary>
        private ActorBhv m_actorBhv;

        /// <summary>
        /// These six overrides are shared by the hover and affinity passes, so removing them by
        /// owner clears whichever pass added them.
        /// </summary>
        private MaterialPropertyOverride         m_MatPropOverride_RimFlip          = new MaterialPropertyOverride("_RimFlip", 1f);
        private MaterialPropertyOverride         m_MatPropOverride_RimColour        = new MaterialPropertyOverride("_RimColour", Color.magenta, MaterialPropertyBlendType.Override);
        private MaterialPropertyOverride         m_MatPropOverride_RimLightBlend    = new MaterialPropertyOverride("_RimLight", 1.0f);
        private MaterialPropertyOverride         m_MatPropOverride_ColorTintColor   = new MaterialPropertyOverride("_ColorTintColor", Color.white, MaterialPropertyBlendType.TopTwo);
        private MaterialPropertyOverride         m_MatPropOverride_Rim              = new MaterialPropertyOverride("_RIM", true, true);
        private MaterialPropertyOverride         m_MatPropOverride_Flip_Rim         = new MaterialPropertyOverride("_FLIP_RIM", true, true);

        /// <summary>
        /// Throws if no actor is set; check `IsActive` first.
        /// </summary>
        public uint ActorGuid
        {
            get { return m_targetActor.ActorGuid; }
        }

        /// <summary>
        /// `OnPointerExit` raises the rollout event only while this is null; a successful drop sets
        /// it back to null.
        /// </summary>
        private Coroutine m_DropDelayCoroutine;
        private Selectable m_selectable;
        /// <summary>
        /// Passes straight through to the Selectable, which `Awake` leaves non-interactable until a
        /// caller enables it.
        /// </summary>
        public bool interactable
        {
            get
            {
                return m_selectable.interactable;
            }
            set
            {
                if (value)
                    m_selectable.interactable = true;
                else
                    m_selectable.interactable = false;
            }
        }

        /// <summary>
        /// Set by callers; when true, submit applies the staged item instead of opening the actor
        /// inspector.
        /// </summary>
        public bool ApplyingItem { get; set; }

        #region Language Fixes

        /// <summary>
        /// Both are turned off by `CheckForLanguageIssues` when the current language relies on
        /// fallbacks, and turned back on otherwise.
        /// </summary>
        [Header("Language Fixes")]
        [SerializeField] private Mask m_nameMask;
        [SerializeField] private GameObject m_shineObject;
        #endregion

        /// <summary>
        /// Starts with the slot non-interactable and the item preview hidden, until a target actor
        /// and an item are supplied.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            m_restPhaseBhv = GetComponentInParent<RestWidgetBhv>();
            m_selectable = GetComponent<Selectable>();
            m_selectable.interactable = false;
            m_previewItemGO.SetActive(value: false);
        }

        /// <summary>
        /// Each subscription here has a matching removal below; leaving one out would keep this
        /// slot receiving events after it is torn down.
        /// </summary>
        public void AddListeners()
        {
            EventManager.AddListener<EventHeroNameChanged>(Handle_EventHeroNameChanged);
            EventManager.AddListener<EventActorHealthHeal>(Handle_ActorHealthHeal);
            EventManager.AddListener<EventActorHealthDamage>(Handle_ActorHealthDamage);
            EventManager.AddListener<EventStressHeal>(Handle_EventStressHeal);
            EventManager.AddListener<EventStressDamage>(Handle_EventStressDamage);
            EventManager.AddListener<EventBark>(Handle_EventBark);
            EventManager.AddListener<EventInventoryItemSwapped>(Handle_EventInventoryItemSwapped);
            EventManager.AddListener<EventActorStatsRefreshed>(Handle_EventActorStatsRefreshed);
            EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, false, -1000);
        }

        public void RemoveListeners()
        {
            EventManager.RemoveListener<EventHeroNameChanged>(Handle_EventHeroNameChanged);
            EventManager.RemoveListener<EventActorHealthHeal>(Handle_ActorHealthHeal);
            EventManager.RemoveListener<EventActorHealthDamage>(Handle_ActorHealthDamage);
            EventManager.RemoveListener<EventStressHeal>(Handle_EventStressHeal);
            EventManager.RemoveListener<EventStressDamage>(Handle_EventStressDamage);
            EventManager.RemoveListener<EventBark>(Handle_EventBark);
            EventManager.RemoveListener<EventInventoryItemSwapped>(Handle_EventInventoryItemSwapped);
            EventManager.RemoveListener<EventActorStatsRefreshed>(Handle_EventActorStatsRefreshed);
            EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);
        }


        /// <summary>
        /// Rebuilds the status bar tooltips and reapplies the mask and shine toggles whenever the
        /// language fallbacks change.
        /// </summary>
        private void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            m_actorStatusBhv.PopulateStatusBarTooltips();
            CheckForLanguageIssues();
        }

        /// <summary>
        /// Unlike the health, stress and name handlers, this refresh and the stats refresh below
        /// run for any actor, with no `IsActive` or guid filter.
        /// </summary>
        private void Handle_EventInventoryItemSwapped(EventInventoryItemSwapped obj)
        {
            m_actorStatusBhv.UpdateValues(false);
        }

        private void Handle_EventActorStatsRefreshed(EventActorStatsRefreshed obj)
        {
            m_actorStatusBhv.UpdateValues(false);
        }

        /// <summary>
        /// Re-spawns the bark over this slot when it belongs to this slot's actor, passing the
        /// event's key, display type and source through unchanged.
        /// </summary>
        private void Handle_EventBark(EventBark evt)
        {
            if (!IsActive || evt.m_ActorGuid != m_targetActor.ActorGuid)
            {
                return;
            }

            SingletonMonoBehaviour<BarkSpawnerSingleton>.Instance.SpawnBark(m_targetActor.ActorGuid, evt.m_BarkKey, evt.m_BarkDisplayType, evt.m_SourceType, evt.m_SourceId);
        }

        /// <summary>
        /// Name changes refresh with `false`, where the health and stress handlers below pass
        /// `true`.
        /// </summary>
        private void Handle_EventHeroNameChanged(EventHeroNameChanged obj)
        {
            if (!IsActive)
            {
                return;
            }

            if (obj.m_ActorGuid == m_targetActor.m_ActorGuid)
            {
                m_actorStatusBhv.UpdateValues(false);
            }
        }

        /// <summary>
        /// Health and stress changes for this slot's actor all refresh the status bar with `true`.
        /// </summary>
        private void Handle_ActorHealthHeal(EventActorHealthHeal obj)
        {
            if (!IsActive)
            {
                return;
            }

            if (obj.m_ActorGuid == m_targetActor.m_ActorGuid)
            {
                m_actorStatusBhv.UpdateValues(true);
            }
        }

        private void Handle_ActorHealthDamage(EventActorHealthDamage obj)
        {
            if (!IsActive)
            {
                return;
            }

            if (obj.m_ActorGuid == m_targetActor.m_ActorGuid)
            {
                m_actorStatusBhv.UpdateValues(true);
            }
        }

        private void Handle_EventStressHeal(EventStressHeal obj)
        {
            if (!IsActive)
            {
                return;
            }

            if (obj.m_ActorGuid == m_targetActor.m_ActorGuid)
            {
                m_actorStatusBhv.UpdateValues(true);
            }
        }

        private void Handle_EventStressDamage(EventStressDamage obj)
        {
            if (!IsActive)
            {
                return;
            }

            if (obj.m_ActorGuid == m_targetActor.m_ActorGuid)
            {
                m_actorStatusBhv.UpdateValues(true);
            }
        }

        public ActorInstance GetTargetActor()
        {
            return m_targetActor;
        }

        /// <summary>
        /// Called with null when the slot is empty, and with the current actor from `OnSelect` to
        /// refresh it. For null, the roster prompt shows only if the reserve list has at least one
        /// hero, so zero reserve heroes leaves the slot blank. `m_actorBhv` keeps its old value in
        /// that case.
        /// </summary>
        public void SetTargetActor(ActorInstance targetActor)
        {
            m_targetActor = targetActor;

            if (targetActor == null)
            {
                m_nameplateSheen.gameObject.SetActive(value: false);
                m_indicatorHover.SetActive(value: false);

                bool bShowRosterIndicator = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids( RosterStatusType.RESERVE ).Count > 0;

                m_rosterAdditionHover.SetActive(value:bShowRosterIndicator);
                return;
            }

            // Runs before the nameplate sheen is enabled, so the mask and shine already match the
            // language when the slot appears.
            CheckForLanguageIssues();

            m_nameplateSheen.gameObject.SetActive(value: true);
            m_indicatorHover.SetActive(value: true);
            m_rosterAdditionHover.SetActive(value: false);
            m_actorStatusBhv.Init(m_targetActor);
            m_actorStatusBhv.UpdateValues(false);
            // Resolves the scene behaviour now, so highlights and animations can use it without
            // another lookup.
            var queryGetActorBhv = QueryGetActorBhv.Trigger(targetActor.ActorGuid);
            m_actorBhv = queryGetActorBhv.actorBhv;

            // Hands this slot to the affinity change UI as its `IActorInfoUI`.
            m_AffinityChangeUi.OnActorSet(this, false);
        }

        /// <summary>
        /// Reads the active language on each call, so it stays correct after a language switch.
        /// </summary>
        private void CheckForLanguageIssues()
        {
            var bIsInFallbackMode = Singleton<Localization>.Instance.GetLanguage().IsFallbackReliant;
            m_nameMask.enabled = !bIsInFallbackMode;
            
            m_shineObject.SetActive(!bIsInFallbackMode);
        }

        public bool HasItem => m_item != null;

        public bool IsActive => (m_targetActor != null);

        /// <summary>
        /// Leaves `m_blockedStagingItemDef` as it was; `UpdateItemImg` then takes its empty branch,
        /// hiding the preview and removing the highlight if an actor is set.
        /// </summary>
        public void Clear()
        {
            m_item               = null;
            m_stagingItemBlocked = false;
            m_conditionBlocked   = false;
            m_useLimitBlocked    = false;
            m_Previewing         = false;
            UpdateItemImg();
        }

        /// <summary>
        /// Builds the bark id from the item's override id, so an override id of "tonic" gives
        /// "tonic_use_limit". It is looked up under "bark_item" for this actor's data id and shown
        /// as a negative inventory bark.
        /// </summary>
        private void SpawnUseLimitBark(ItemDefinition itemDefinition)
        {
            var barkId    = $"{itemDefinition.m_BarkUseLimitOverrideId}_use_limit";
            var barkLocKey = LocalizationCascadingLookup.GetLocKey("bark_item", barkId, m_targetActor.ActorDataId);
            SingletonMonoBehaviour<BarkSpawnerSingleton>.Instance.SpawnBark(m_targetActor.m_ActorGuid, barkLocKey, BarkDisplayType.NEGATIVE, SourceType.INVENTORY, null);
        }

        /// <summary>
        /// Checks run in a fixed order: quirk block, slot already targeted, unmet conditions, use
        /// limit, act-out block. Only the last branch can apply the item and return true, and with
        /// no item it returns false. Each block except the already-targeted case also clears the
        /// staging item and ends the drag when the widget reports hero slots blocked.
        /// </summary>
        public bool OnItemInput()
        {
            bool   bItemApplied = false;

            if (m_item != null)
            {
                if (m_stagingItemBlocked)
                {
                    EventRestItemBlocked.Trigger(m_targetActor.m_ActorGuid, SourceType.QUIRK, m_blockedStagingItemDef.m_Id);

                    if (m_restPhaseBhv.AreHeroSlotsBlocked())
                    {
                        m_restPhaseBhv.ClearStagingItemAndEndDragging();
                    }
                }
                else if (m_restPhaseBhv.IsTargetted(this))
                {
                    // A repeat input on the slot that is already the target only plays the invalid
                    // click sound.
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickInvalid, 8);
                }
                else if (m_conditionBlocked)
                {
                    EventRestItemBlocked.Trigger(m_targetActor.m_ActorGuid, SourceType.INVENTORY);

                    if (m_restPhaseBhv.AreHeroSlotsBlocked())
                    {
                        m_restPhaseBhv.ClearStagingItemAndEndDragging();
                    }
                }
                else if (m_useLimitBlocked)
                {
                    var itemDefinition = m_item.Item.GetItemDefinition();
                    SpawnUseLimitBark(itemDefinition);

                    if (m_restPhaseBhv.AreHeroSlotsBlocked())
                    {
                        m_restPhaseBhv.ClearStagingItemAndEndDragging();
                    }
                }
                else
                {
                    var itemDefinition   = m_item.Item.GetItemDefinition();
                    // If no act-out blocks the item yet, potential block act-outs for this actor
                    // and the item's tags are queued and the next inn act-out is selected. The
                    // check is then repeated, so a newly chosen act-out can stop this very use.
                    var blockedActOutDef = m_targetActor.GetRestItemBlockedSourceActOut(itemDefinition.m_tags);
                    if (blockedActOutDef == null)
                    {
                        var restItemActOutParameters = new ActOutRestItemParameters(itemDefinition.m_tags);
                        SingletonMonoBehaviour<Run.RunBhv>.Instance.ActOutManager.QueuePotentialActOuts(ActOutType.REST_ITEM_BLOCK, m_targetActor.m_ActorGuid, restItemActOutParameters);
                        SingletonMonoBehaviour<Run.RunBhv>.Instance.ActOutManager.SelectNextActOut(ActOutQueueType.INN);
                        blockedActOutDef = m_targetActor.GetRestItemBlockedSourceActOut(itemDefinition.m_tags);
                    }

                    if (blockedActOutDef != null)
                    {
                        EventRestItemBlocked.Trigger(m_targetActor.m_ActorGuid, blockedActOutDef.SourceType, blockedActOutDef.SourceId);
                    }
                    else
                    {
                        // The widget applies to its current target, so the target has to be set
                        // before `AttemptApplyItem`.
                        m_restPhaseBhv.SetTarget(this);

                        bItemApplied = m_restPhaseBhv.AttemptApplyItem();
                    }
                }
            }
            return bItemApplied;
        }

        /// <summary>
        /// After a failed drop with hero slots blocked, both the staging item and the slot previews
        /// are cleared, so no slot keeps showing the dropped item.
        /// </summary>
        public void OnDrop(PointerEventData evt)
        {
            if (OnItemInput())
            {
                m_RolloutEvent.Invoke();
                m_DropDelayCoroutine = null;
            }
            else if (m_restPhaseBhv.AreHeroSlotsBlocked())
            {
                m_restPhaseBhv.ClearStagingItemAndEndDragging();
                m_restPhaseBhv.ClearSlots();
            }
        }

        /// <summary>
        /// A left click on an empty slot that shows the roster prompt opens the inn replacement
        /// screen instead of using an item. A right click opens the inspector only when an actor is
        /// present.
        /// </summary>
        public void OnPointerClick(PointerEventData evt)
        {
            switch (evt.button)
            {
                case PointerEventData.InputButton.Left:
                    if (m_rosterAdditionHover.activeSelf)
                    {
                        SingletonMonoBehaviour<CommonUiBhv>.Instance.ToggleInnReplacementScreen(ScreenStackBhv.Layer.Actor);
                        return;
                    }
                    OnItemInput();
                    break;
                case PointerEventData.InputButton.Right:
                    if (!IsActive)
                        break;
                    EventInspectActor.Trigger(m_targetActor.m_ActorGuid);
                    SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm, 8);
                    break;
            }
        }

        /// <summary>
        /// The order matters: the roster prompt comes first, then item application while
        /// `ApplyingItem` is set, then the inspector. Selection is cleared before the inspector
        /// opens.
        /// </summary>
        public void OnSubmit(BaseEventData eventData)
        {
            if (m_rosterAdditionHover.activeSelf)
            {
                SingletonMonoBehaviour<CommonUiBhv>.Instance.ToggleInnReplacementScreen(ScreenStackBhv.Layer.Actor);
                return;
            }

            if (ApplyingItem)
            {
                OnItemInput();
                return;
            }

            if (!IsActive)
                return;

            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            EventInspectActor.Trigger(m_targetActor.m_ActorGuid);
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm, 8);
        }

        /// <summary>
        /// Re-runs `SetTargetActor` with the current actor to refresh the nameplate and status bar,
        /// then reuses the hover path with a null event, which `OnPointerEnter` never reads.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            SetTargetActor(m_targetActor);
            OnPointerEnter(eventData:null);

            EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.INN_REST);
        }

        /// <summary>
        /// Keyboard or gamepad deselection ends the hover exactly as a pointer leaving would.
        /// </summary>
        public void OnDeselect(BaseEventData eventData)
        {
            OnPointerExit(eventData:null);
        }

        /// <summary>
        /// Needs a non-null target actor and item, since both are dereferenced at once. All three
        /// block flags are recomputed here. If the item forces this actor's data id as its target,
        /// it is applied and previewed straight away.
        /// </summary>
        public void SetItem(InventoryItemBhv item)
        {
            m_item                   = item;
            m_stagingItemBlocked     = m_targetActor.GetIsItemBlocked(m_item.Item.GetItemDefinition(), out m_blockedStagingItemDef);
            m_conditionBlocked       = !m_targetActor.GetIsItemConditionsMet(m_item.Item.GetItemDefinition());
            m_useLimitBlocked        = !m_targetActor.GetIsItemUnderUseLimit(m_item.Item.GetItemDefinition());

            if ( m_item.Item.GetItemDefinition().m_forcedTargetActorDataId == m_targetActor.ActorDataId )
            {
                OnItemInput();
                PreviewItem();
            }
        }

        public void SetDOTPanelActive(bool active)
        {
        }

        /// <summary>
        /// Runs once per hover. The widget's staging item is the default source, but an active drag
        /// replaces it. A drag element that is not a player inventory item makes the source null,
        /// which clears the slots and the staging item.
        /// </summary>
        public void PreviewItem()
        {
            if (m_targetActor != null && !m_Previewing)
            {
                m_Previewing = true;

                //check to see if we are currently dragging an item. It will return null here if NOT
                var inGameItem = m_restPhaseBhv.TryGetStagingItem();
                var dragElement = SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.DragElement;
                if (dragElement != null)
                {
                    //is the drag element an Inventory item at all?
                    inGameItem = dragElement as PlayerInventoryItemBhv;
                    //It is, so send the DragElement across to the RestWidgetBhv
                    if (inGameItem != null)
                    {
                        // Makes the dragged item the widget's staging item, so later input on any
                        // slot uses it.
                        m_restPhaseBhv.SetItem(inGameItem);
                    }
                }

                if (inGameItem != null && inGameItem.Item != null)
                {
                    //keep the Party Target Selector open if we are still dragging
                    if (m_restPhaseBhv.IsPartyTargeting && dragElement == null && inGameItem != null)
                    {
                        m_restPhaseBhv.PreviewAvailablePartyMembers();
                    }

                    var itemDefinition = inGameItem.Item.GetItemDefinition();
                    // Items not used in the inn are ignored here, so they get no sprite, highlight
                    // or hover animation.
                    if (itemDefinition.m_usedInInn)
                    {
                        // This check only decides whether `m_item` takes the item; the sprite
                        // still follows the block flags that `SetItem` last computed.
                        var bBlocked = m_targetActor.GetIsItemBlocked(itemDefinition, out m_blockedStagingItemDef);
                        if (!bBlocked)
                        {
                            m_item = inGameItem;
                        }
                        else
                        {
                            RedDebug.Log(Utils.TextBasedEditorPrefsBaseType.UI_TAG, $"{m_targetActor.ActorName} is blocked from {itemDefinition.m_id} by {m_blockedStagingItemDef.m_Id}.", gameObject);
                        }
                        UpdateItemImg();
                        AttemptActorAnim(ITEM_HOVER_ACTOR_ANIM_TRIGGER_NAME, true);
                    }
                }
                else
                {
                    //an in-game item is NOT present. Do not force the slots to fully re-form
                    m_restPhaseBhv.ClearSlots();
                    m_restPhaseBhv.ClearStagingItem();
                }
            }
        }

        /// <summary>
        /// Keeps `m_item`, so a later input can still apply the item after the preview is hidden.
        /// </summary>
        public void UnpreviewItem()
        {
            AttemptActorAnim(ITEM_HOVER_ACTOR_ANIM_TRIGGER_NAME, false);
            m_previewItemGO.SetActive(false);
            m_Previewing = false;
            ClearActorHighlight();
        }

        /// <summary>
        /// Plays the use animation, then clears the item and all block flags.
        /// </summary>
        public void LockItem()
        {
            AttemptActorAnim(ITEM_USE_ACTOR_ANIM_TRIGGER_NAME);
            Clear();
        }

        /// <summary>
        /// Drives a held animator bool; an empty name or missing actor behaviour makes it do
        /// nothing.
        /// </summary>
        private void AttemptActorAnim( string animName, bool triggerBool )
        {
            CheckToQueryActorBhv();

            if ( m_actorBhv != null && !string.IsNullOrEmpty( animName ) )
            {
                m_actorBhv.AttemptAnimatorSetBool( animName, triggerBool );
            }
        }

        /// <summary>
        /// Fires a one-shot trigger that is not evaluated immediately; an empty name or missing
        /// actor behaviour makes it do nothing.
        /// </summary>
        private void AttemptActorAnim(string animName)
        {
            CheckToQueryActorBhv();

            if (m_actorBhv != null && !string.IsNullOrEmpty(animName))
            {
                m_actorBhv.AttemptAnimatorTrigger(animName, evaluateImmediately: false);
            }
        }

        public bool IsStagingItemBlocked()
        {
            return m_stagingItemBlocked;
        }

        /// <summary>
        /// True if any block flag is set or the slot has no actor.
        /// </summary>
        public bool IsBlockedOrInactive()
        {
            return m_stagingItemBlocked || m_conditionBlocked || m_useLimitBlocked || m_targetActor == null;
        }

        /// <summary>
        /// Any block flag takes precedence over a valid item. For example, a staged item with
        /// `m_useLimitBlocked` set shows the blocked sprite with the image highlight off, yet the
        /// actor is still rim-lit.
        /// </summary>
        private void UpdateItemImg()
        {
            if (!IsActive)
            {
                return;
            }

            if (m_stagingItemBlocked || m_conditionBlocked || m_useLimitBlocked)
            {
                m_previewItemGO.SetActive(true);
                m_DataContextBhv.SetSpriteValue("preview_sprite", m_blockedSprite);
                m_imageHighlight.SetActive(false);
                ApplyActorHighlight();
            }
            else if (m_item != null)
            {
                m_previewItemGO.SetActive(true);
                m_DataContextBhv.SetSpriteValue("preview_sprite", m_item.DragSprite);
                m_imageHighlight.SetActive(true);
                ApplyActorHighlight();
            }
            else
            {
                m_previewItemGO.SetActive(false);
                m_DataContextBhv.SetSpriteValue("preview_sprite", null);
                m_Previewing = false;
                ClearActorHighlight();
            }
        }

        /// <summary>
        /// The hover sound plays even while affinity outlines run; everything after that is skipped
        /// during outlines, so the outline colour is left alone.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_onHoverEventRef, 8);

            if(m_restPhaseBhv.IsApplyingAffinityOutlines)
                return;

            m_RolloverEvent.Invoke();

            // An occupied slot previews and plays the nameplate sheen; an empty slot with the
            // roster prompt plays the prompt's timeline forward.
            if (m_targetActor != null)
            {
                PreviewItem();
                m_nameplateSheen.Play();
            }
            else if (m_rosterAdditionHover.activeSelf)
            {
                m_rosterAdditionHover.GetComponent<PlayableDirector>().Play();
            }
        }

        /// <summary>
        /// The preview is kept while this slot is the widget's current staging target, and while
        /// party targeting runs without a drag. A drag that leaves the slot outside multi-targeting
        /// clears every slot and the staging item.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if(m_restPhaseBhv.IsApplyingAffinityOutlines)
                return;

            if (m_rosterAdditionHover.activeSelf)
            {
                // Plays the prompt timeline backwards, undoing what `OnPointerEnter` started.
                m_rosterAdditionHover.GetComponent<PlayableDirector>().PlayReverse();
            }
            else if (m_Previewing && !m_restPhaseBhv.IsCurrentStagingTarget(this) && !m_restPhaseBhv.IsApplyingAffinityOutlines)
            {
                var dragElement = SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.DragElement;
                if (m_restPhaseBhv.IsPartyTargeting && dragElement == null)
                {
                    return;
                }

                UnpreviewItem();

                if (dragElement != null && !m_restPhaseBhv.IsMultiTargeting)
                {
                    m_restPhaseBhv.ClearSlots();
                    m_restPhaseBhv.ClearStagingItem();
                }
            }

            if (m_DropDelayCoroutine == null)
                m_RolloutEvent.Invoke();
        }

        /// <summary>
        /// Resets the rim colour to the hover colour first, because an affinity outline may have
        /// left its tint on the shared override.
        /// </summary>
        private void ApplyActorHighlight()
        {
            CheckToQueryActorBhv();

            if (m_actorBhv != null)
            {
                m_MatPropOverride_RimColour.Color = m_actorHoverColor;

                foreach (var matPropertyBhv in m_actorBhv.MaterialPropertyBlocks)
                {
                    // Each override is added to every material block of the actor with this slot's
                    // object as owner, which is what `ClearActorHighlight` later removes.
                    matPropertyBhv.AddOverride(m_MatPropOverride_RimFlip, HIGHLIGHT_PRIORITY, 1.0f, gameObject);
                    matPropertyBhv.AddOverride(m_MatPropOverride_RimColour, HIGHLIGHT_PRIORITY, 1.0f, gameObject);
                    matPropertyBhv.AddOverride(m_MatPropOverride_RimLightBlend, HIGHLIGHT_PRIORITY, 1.0f, gameObject);
                    matPropertyBhv.AddOverride(m_MatPropOverride_ColorTintColor, HIGHLIGHT_PRIORITY, 1.0f, gameObject);
                    matPropertyBhv.AddOverride(m_MatPropOverride_Flip_Rim, HIGHLIGHT_PRIORITY, 1.0f, gameObject);
                    matPropertyBhv.AddOverride(m_MatPropOverride_Rim, HIGHLIGHT_PRIORITY, 1.0f, gameObject);
                }
            }
        }

        /// <summary>
        /// Removes by owner, which strips both the hover and affinity passes, since they use the
        /// same override objects.
        /// </summary>
        private void ClearActorHighlight()
        {
            CheckToQueryActorBhv();

            if (m_actorBhv != null)
            {
                foreach (var matPropertyBhv in m_actorBhv.MaterialPropertyBlocks)
                {
                    matPropertyBhv.RemoveOverride(m_MatPropOverride_RimFlip, gameObject);
                    matPropertyBhv.RemoveOverride(m_MatPropOverride_RimColour, gameObject);
                    matPropertyBhv.RemoveOverride(m_MatPropOverride_RimLightBlend, gameObject);
                    matPropertyBhv.RemoveOverride(m_MatPropOverride_ColorTintColor, gameObject);
                    matPropertyBhv.RemoveOverride(m_MatPropOverride_Flip_Rim, gameObject);
                    matPropertyBhv.RemoveOverride(m_MatPropOverride_Rim, gameObject);
                }
            }
        }

        /// <summary>
        /// Must be started as a coroutine. It holds the tinted outline for `duration` seconds (1.5
        /// keeps it for 1.5 s), then clears all highlight from this slot, including any hover
        /// highlight.
        /// </summary>
        public IEnumerator ApplyAffinityOutline(Color tint, float duration)
        {
            m_MatPropOverride_RimColour.Color = tint; 
            CheckToQueryActorBhv();
            
            if (m_actorBhv != null)
            {
                foreach (var matPropertyBhv in m_actorBhv.MaterialPropertyBlocks)
                {
                    matPropertyBhv.AddOverride(m_MatPropOverride_RimFlip, AFFINITY_PRIORITY, 1.0f, gameObject);
                    matPropertyBhv.AddOverride(m_MatPropOverride_RimColour, AFFINITY_PRIORITY, 1.0f, gameObject);
                    matPropertyBhv.AddOverride(m_MatPropOverride_RimLightBlend, AFFINITY_PRIORITY, 1.0f, gameObject);
                    matPropertyBhv.AddOverride(m_MatPropOverride_ColorTintColor, AFFINITY_PRIORITY, 1.0f, gameObject);
                    matPropertyBhv.AddOverride(m_MatPropOverride_Flip_Rim, AFFINITY_PRIORITY, 1.0f, gameObject);
                    matPropertyBhv.AddOverride(m_MatPropOverride_Rim, AFFINITY_PRIORITY, 1.0f, gameObject);
                }
            }
            
            yield return new WaitForSeconds(duration);
            
            ClearActorHighlight();
        }

        /// <summary>
        /// Forwards the change to the affinity UI that `SetTargetActor` set up for this slot.
        /// </summary>
        public void PlayAffinityChange(int leaningChange, AffinityConnection affinityConnection, bool isCrit)
        {
            m_AffinityChangeUi.Play(leaningChange, affinityConnection, isCrit);
        }

        /// <summary>
        /// Re-queried on every call, so a replaced actor behaviour is picked up. With no target it
        /// does nothing, and the previous `m_actorBhv` stays in place.
        /// </summary>
        private void CheckToQueryActorBhv()
        {
            if (m_targetActor != null )
            {
                var queryResult = QueryGetActorBhv.Trigger(m_targetActor.ActorGuid);
                m_actorBhv = queryResult.actorBhv;
            }
        }
    }
}
