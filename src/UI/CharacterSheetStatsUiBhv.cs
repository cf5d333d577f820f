/*
 * Fills in the stats page of a character sheet for one actor: health, stress and speed values
 * bound through a data context, stat tooltips, quirks with a separate disease view, trinkets, the
 * combat item slot, combat skill buttons, average rank pips, memories and hero story tiles. Start
 * spawns the fixed sets of pips and slots once and then subscribes to game and input events, which
 * OnDestroy removes again. Populate must then be called with an actor. It stores the actor's guid,
 * resource and editability, which the event handlers later use to look the actor up again and
 * redraw only the sections each event affects. The stat tooltip list is rebuilt last in Populate
 * because it reads the quirk lists and disease flag that PopulateQuirks has just filled.
 */
using UnityEngine;
using Assets.Code.Affinity;
using Assets.Code.Item.Events;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Data.Utils;
using Assets.Code.Events;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Quirk;
using Assets.Code.Rules;
using Assets.Code.Skill;
using Assets.Code.Story;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using RedExternal;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    public class CharacterSheetStatsUiBhv : UiBaseBhv
    {
        /// <summary>
        /// Parent sheet whose InTooltipView flag gates all four d-pad handlers below; outside
        /// tooltip view those handlers do nothing.
        /// </summary>
        [SerializeField]
        private CharacterSheetUiBhv m_parentBhv;
        
        /// <summary>
        /// Data context that the write-only stat properties push values into by key; it also
        /// receives the portrait_arc sprite and whatever ActorDataContextUtil fills from the actor.
        /// </summary>
        [Header("Character Sheet Stats")]
        [SerializeField]
        private DataContextBhv m_dataContextBhv;

        /// <summary>
        /// Standalone quirk view that shows a disease outside the two quirk containers;
        /// PopulateQuirks shows or hides its parent object, and PopulateTooltipList appends its
        /// tooltip only while HasDisease is true.
        /// </summary>
        [Header("Character Sheet Stats - Portrait")]
        [SerializeField]
        private CharacterSheetQuirkBhv m_DiseaseQuirk;
        /// <summary>
        /// Gets the same arc sprite that PopulateQuirks writes to the data context's portrait_arc
        /// key, so both portrait arcs always match.
        /// </summary>
        [SerializeField]
        private SpriteRenderer m_arcImageCameraSpace;
        /// <summary>
        /// Arc shown when the actor has no disease quirk; m_diseaseArc replaces it on both the data
        /// context and the camera-space renderer when a disease is found.
        /// </summary>
        [SerializeField]
        private Sprite m_defaultArc;
        [SerializeField]
        private Sprite m_diseaseArc;

        /// <summary>
        /// List holding the launch rank pips spawned in Start; its ElementCount sizes the fill
        /// arrays in PopulateCombatSkillPips and bounds the hover preview loops.
        /// </summary>
        [Header("Character Sheet Stats - Combat")]
        [SerializeField, Tooltip("Container for displayed average launch skill pips.")]
        private PooledListBhv m_combatSkillsAverageLaunchPipsPooledListBhv;
        [SerializeField, Tooltip("Container for displayed average target skill pips.")]
        private PooledListBhv m_combatSkillsAverageTargetPipsPooledListBhv;
        /// <summary>
        /// Pools that spawn the pips into the two average lists; spawning happens only once, in
        /// SpawnCombatSkillPips.
        /// </summary>
        [SerializeField]
        private GameObjectPoolBhv m_combatSkillsLaunchPipPoolBhv;
        [SerializeField]
        private GameObjectPoolBhv m_combatSkillsTargetPipPoolBhv;
        /// <summary>
        /// Spawns the combat item slot into m_combatItemContainer, while m_combatSkillsPoolBhv
        /// spawns the skill buttons into m_combatSkillsContainer.
        /// </summary>
        [SerializeField]
        private GameObjectPoolBhv m_combatItemSkillsPoolBhv;
        [SerializeField]
        private GameObjectPoolBhv m_combatSkillsPoolBhv;
        [SerializeField]
        private Transform m_combatSkillsContainer;
        [SerializeField]
        private Transform m_combatItemContainer;

        /// <summary>
        /// Each container's ContainerTag is matched against a quirk's tags in PopulateQuirks to
        /// choose which container the quirk is spawned into.
        /// </summary>
        [Header("Character Sheet Stats - Quirks")]
        [SerializeField, Tooltip("Container for displayed positive quirks.")]
        private QuirkContainerUiBhv m_positiveQuirksContainerBhv;
        [SerializeField, Tooltip("Container for displayed negative quirks.")]
        private QuirkContainerUiBhv m_negativeQuirksContainerBhv;
        /// <summary>
        /// Each pool is paired with its container in PopulateQuirks, so elements are recycled into
        /// the same pool that spawned them.
        /// </summary>
        [SerializeField]
        private GameObjectPoolBhv m_positiveQuirksPoolBhv;
        [SerializeField]
        private GameObjectPoolBhv m_negativeQuirksPoolBhv;

        /// <summary>
        /// Slots are created once in SpawnTrinketSlots from the container's DefaultSize, then
        /// rebound to the shown actor's trinket inventory on every PopulateTrinkets call.
        /// </summary>
        [Header("Character Sheet Stats - Trinkets")]
        [SerializeField, Tooltip("Container for displayed trinkets.")]
        private TrinketInventoryItemContainerBhv m_trinketContainerBhv;
       
        /// <summary>
        /// Text tooltips filled by PopulateTooltips through post-start callbacks; the resistance
        /// ones are chosen by matching the actor's resistance substat keys.
        /// </summary>
        [Header("Character Sheet Stat Tooltips")]
        [SerializeField]
        private TextTooltipBhv m_healthTooltip;
        [SerializeField]
        private TextTooltipBhv m_stressTooltip;
        [SerializeField]
        private TextTooltipBhv m_speedTooltip;
        [SerializeField]
        private TextTooltipBhv m_resBleedTooltip;
        [SerializeField]
        private TextTooltipBhv m_resBlightTooltip;
        [SerializeField]
        private TextTooltipBhv m_resBurnTooltip;
        [SerializeField]
        private TextTooltipBhv m_resStunTooltip;
        [SerializeField]
        private TextTooltipBhv m_resMoveTooltip;
        [SerializeField]
        private TextTooltipBhv m_resDebuffTooltip;
        [SerializeField]
        private TextTooltipBhv m_resDiseaseTooltip;
        [SerializeField]
        private TextTooltipBhv m_resDeathsDoorTooltip;
        [SerializeField]
        private TextTooltipBhv m_sealTooltip;
        /// <summary>
        /// Ordered list rebuilt by PopulateTooltipList: seal, positive quirks in reverse, negative
        /// quirks in order, the eight resistances, health, stress, speed, then the disease quirk
        /// when present.
        /// </summary>
        private List<TooltipUiBhv> m_statToolTips = new List<TooltipUiBhv>();

        [Header("Memories")]
        [SerializeField]
        private GameObjectPoolBhv m_memoryPool;
        /// <summary>
        /// Tracks spawned memory objects so PopulateMemories can recycle every one of them before
        /// spawning the new set.
        /// </summary>
        private List<GameObject> m_memoriesAdded = new List<GameObject>();

        /// <summary>
        /// Both lists are filled once in SpawnCombatSkillSlots and kept for the component's
        /// lifetime; later populate passes reuse these objects instead of spawning more.
        /// </summary>
        private List<GameObject> m_combatItemsAdded = new List<GameObject>();
        private List<GameObject> m_combatSkillsAdded = new List<GameObject>();
        /// <summary>
        /// Filled by PopulateQuirks in spawn order and read by PopulateTooltipList; both are
        /// cleared at the start of every PopulateQuirks call.
        /// </summary>
        private List<CharacterSheetQuirkBhv> m_activePositiveQuirks = new List<CharacterSheetQuirkBhv>();
        private List<CharacterSheetQuirkBhv> m_activeNegativeQuirks = new List<CharacterSheetQuirkBhv>();

        /// <summary>
        /// Guid of the actor last passed to Populate; event handlers compare incoming guids against
        /// it and fetch the actor from the library with it.
        /// </summary>
        private uint m_actorGuid;
        private ResourceActor m_actorResource;
        /// <summary>
        /// Stored with m_actorResource so event handlers can repopulate the skill buttons with the
        /// same resource and editability Populate received.
        /// </summary>
        private bool m_isEditable;

        [Header("UI - Hero Stories")]
        [SerializeField]
        private GameObjectPoolBhv m_storiesPoolBhv;
        [SerializeField]
        private GameObject m_storiesContainer;
        /// <summary>
        /// Tracks spawned tiles so ClearStoryObjects can clear, unhook and recycle each one before
        /// a rebuild.
        /// </summary>
        private List<GameObject> m_storyObjectsAdded = new List<GameObject>();
        [SerializeField]
        private Transform m_unlockStoriesObj;

        /// <summary>
        /// Write-only properties that push values into m_dataContextBhv under fixed keys; nothing
        /// in this class reads them back.
        /// </summary>
        private uint ActorGuid    { set { m_dataContextBhv.SetIntValue("actor_guid", (int)value);              } }

        private int CurrentHealth        { set { m_dataContextBhv.SetIntValue("current_health", value);               } }
        /// <summary>
        /// Percent values are fractions computed in PopulateBaseStats, e.g. 0.75 rather than 75.
        /// </summary>
        private float CurrentHealthPercent    { set { m_dataContextBhv.SetFloatValue("current_health_percent", value);     } }
        private int MaxHealth            { set { m_dataContextBhv.SetIntValue("max_health", value);                   } }
        private string HealthString       { set { m_dataContextBhv.SetStringValue("health_string", value);             } }
        private int CurrentStress        { set { m_dataContextBhv.SetIntValue("current_stress", value);               } }
        private float CurrentStressPercent    { set { m_dataContextBhv.SetFloatValue("current_stress_percent", value);     } }
        private int MaxStress            { set { m_dataContextBhv.SetIntValue("max_stress", value);                   } }
        private string StressString       { set { m_dataContextBhv.SetStringValue("stress_string", value);             } }
        private int CurrentSpeed         { set { m_dataContextBhv.SetIntValue("current_speed", value);                } }
        private string SpeedString        { set { m_dataContextBhv.SetStringValue("speed_string", value);              } }

        /// <summary>
        /// Set only at the end of PopulateQuirks, so it reads false until the first Populate;
        /// PopulateTooltipList reads it through HasDisease.
        /// </summary>
        private bool m_DiseasePopulated = false;
        public bool HasDisease
        {
            get
            {
                return m_DiseasePopulated;
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Spawns the fixed pips, slots and trinket elements before subscribing, so the pooled
        /// objects every handler walks already exist when any event can arrive; base.Start runs
        /// last.
        /// </summary>
        protected override void Start()
        {
            SpawnCombatSkillPips();
            SpawnCombatSkillSlots();
            SpawnQuirks();
            SpawnTrinketSlots();

            AddListeners();

            base.Start();
        }

        /// <summary>
        /// Unsubscribes everything AddListeners registered; the two methods must stay in step, or a
        /// destroyed object would keep receiving events.
        /// </summary>
        private void OnDestroy()
        {
            RemoveListeners();
        }

        private void AddListeners()
        {
            // The first two subscriptions pass extra registration arguments to EventManager, while
            // the remaining four use its defaults.
            EventManager.AddListener<EventActorChangeSkillEquipped>(HandleEventActorChangeSkillEquipped, false, -1000);
            EventManager.AddListener<EventEnterQuirkContainerArea>(HandleEventEnterQuirkContainerArea, false, -1000);
            EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryQtyChange);
            EventManager.AddListener<EventSkillSelectionHoverChanged>(HandleEventSkillSelectionHoverChanged);
            EventManager.AddListener<EventActorStatsRefreshed>(HandleEventActorStatsRefreshed);
            EventManager.AddListener<EventHeroSelectPathChange>(HandleEventHeroSelectPathChange);

            // Controller actions: PrevActor and NextActor move the selection left and right,
            // PrevStat and NextStat move it up and down, each only while the parent is in tooltip
            // view.
            InputSystemBhv.AddListener("PrevActor", HandleInputDpadLeft);
            InputSystemBhv.AddListener("NextActor", HandleInputDpadRight);
            InputSystemBhv.AddListener("PrevStat", HandleInputDpadUp);
            InputSystemBhv.AddListener("NextStat", HandleInputDpadDown);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventActorChangeSkillEquipped>(HandleEventActorChangeSkillEquipped);
            EventManager.RemoveListener<EventEnterQuirkContainerArea>(HandleEventEnterQuirkContainerArea);
            EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryQtyChange);
            EventManager.RemoveListener<EventSkillSelectionHoverChanged>(HandleEventSkillSelectionHoverChanged);
            EventManager.RemoveListener<EventActorStatsRefreshed>(HandleEventActorStatsRefreshed);
            EventManager.RemoveListener<EventHeroSelectPathChange>(HandleEventHeroSelectPathChange);

            InputSystemBhv.RemoveListener("PrevActor", HandleInputDpadLeft);
            InputSystemBhv.RemoveListener("NextActor", HandleInputDpadRight);
            InputSystemBhv.RemoveListener("PrevStat", HandleInputDpadUp);
            InputSystemBhv.RemoveListener("NextStat", HandleInputDpadDown);
        }

        /// <summary>
        /// Moves the UI selection to the Selectable below the current one when the action is
        /// performed; it requires a currently selected object that carries a Selectable, and leaves
        /// the selection unchanged when there is no neighbour below.
        /// </summary>
        private void HandleInputDpadDown(string _actionName, InputActionDelegateValues _values)
        {
            if (_values.m_performed && m_parentBhv.InTooltipView)
            {
                Selectable selectedButton = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
                if (selectedButton != null)
                {
                    EventSystem.current.SetSelectedGameObject(selectedButton.gameObject);
                }
            }
        }

        /// <summary>
        /// Upward counterpart of the down handler, with the same preconditions and the same
        /// no-neighbour behaviour.
        /// </summary>
        private void HandleInputDpadUp(string _actionName, InputActionDelegateValues _values)
        {
            if (_values.m_performed && m_parentBhv.InTooltipView)
            {
                Selectable selectedButton = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();
                if (selectedButton != null)
                {
                    EventSystem.current.SetSelectedGameObject(selectedButton.gameObject);
                }
            }
        }

        /// <summary>
        /// Rightward counterpart of the other d-pad handlers with one extra condition: a neighbour
        /// that carries SkillButtonBhv is never selected from here.
        /// </summary>
        private void HandleInputDpadRight(string _actionName, InputActionDelegateValues _values)
        {
            if (_values.m_performed && m_parentBhv.InTooltipView)
            {
                Selectable selectedButton = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnRight();
                if (selectedButton != null && selectedButton.GetComponent<SkillButtonBhv>() == null) // Button nav off skills is handled by the parent view
                {
                    EventSystem.current.SetSelectedGameObject(selectedButton.gameObject);
                }
            }
        }

        /// <summary>
        /// Leftward navigation; unlike the right handler it may move the selection onto a skill
        /// button.
        /// </summary>
        private void HandleInputDpadLeft(string _actionName, InputActionDelegateValues _values)
        {
            if (_values.m_performed && m_parentBhv.InTooltipView)
            {
                Selectable selectedButton = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnLeft();
                if (selectedButton != null)
                {
                    EventSystem.current.SetSelectedGameObject(selectedButton.gameObject);
                }
            }
        }

        /// <summary>
        /// Redraws only the rank pips and skill buttons when the displayed actor's equipped skills
        /// change, reusing the resource and editability that Populate stored.
        /// </summary>
        private void HandleEventActorChangeSkillEquipped(EventActorChangeSkillEquipped _evt)
        {
            if (_evt.m_actorGuid == m_actorGuid)
            {
                ActorInstance actor = Library<uint, ActorInstance>.Instance.GetLibraryElement(m_actorGuid);

                PopulateCombatSkillPips(actor);
                PopulateCombatSkills(actor, m_actorResource, m_isEditable);
            }
        }

        private void HandleEventEnterQuirkContainerArea(EventEnterQuirkContainerArea _evt)
        {
            
        }

        /// <summary>
        /// Runs for a quantity change in any inventory, not only this actor's, and looks the
        /// displayed actor up by the stored guid.
        /// </summary>
        private void HandleEventInventoryQtyChange(EventInventoryItemQtyChange _evt)
        {
            ActorInstance actor = Library<uint, ActorInstance>.Instance.GetLibraryElement(m_actorGuid);

            // Trinket inventory
            if (actor.GetTrinketInventory() == _evt.m_inventory)
            {
                // A change in this actor's trinket inventory, detected by comparing the inventory
                // with ==, reruns the full stat pass as well as marking the trinket slots dirty.
                PopulateStats(actor);
                m_trinketContainerBhv.SetAllItemsDirty();
            }

            // Combat item inventory
            int count = m_combatItemsAdded.Count;
            // Every combat item slot gets its empty_item flag recomputed whatever inventory
            // changed; zero filled slots means the slot is flagged empty.
            for (int i = 0; i < count; ++i)
            {
                GameObject slot = m_combatItemsAdded[i];

                bool isEmpty = slot.GetComponent<CombatInventoryItemContainerBhv>().Inventory.GetNumberOfFilledSlots() == 0;
                slot.GetComponent<DataContextBhv>().SetBoolValue("empty_item", isEmpty);
            }
        }

        /// <summary>
        /// Refreshes the stat section only, and only when the refreshed actor is the one on
        /// display.
        /// </summary>
        private void HandleEventActorStatsRefreshed(EventActorStatsRefreshed obj)
        {
            if (obj.m_ActorGuid == m_actorGuid)
            {
                ActorInstance actor = Library<uint, ActorInstance>.Instance.GetLibraryElement(m_actorGuid);
                PopulateStats(actor);
            }
        }

        /// <summary>
        /// Unlike the other actor events, this one has no guid check: any path change repopulates
        /// the stats, pips and skill buttons of the displayed actor.
        /// </summary>
        private void HandleEventHeroSelectPathChange(EventHeroSelectPathChange obj)
        {
            ActorInstance actor = Library<uint, ActorInstance>.Instance.GetLibraryElement(m_actorGuid);

            PopulateStats(actor);
            PopulateCombatSkillPips(actor);
            PopulateCombatSkills(actor, m_actorResource, m_isEditable);
        }

        /// <summary>
        /// True when the index falls inside m_statToolTips; with no quirks and no disease the list
        /// holds 12 entries, so 0 through 11 are valid.
        /// </summary>
        private bool IsValidToolTipIndex(int toolTipIndex)
        {
            return toolTipIndex >= 0 && toolTipIndex < m_statToolTips.Count;
        }

        /// <summary>
        /// Previews a hovered class skill's target ranks on the average pips by toggling one child
        /// of each pip group; hovers from other source types are ignored, and ending a hover hides
        /// that child in both groups.
        /// </summary>
        private void HandleEventSkillSelectionHoverChanged(EventSkillSelectionHoverChanged obj)
        {
            if (obj.m_sourceType == Source.SourceType.CLASS)
            {
                // Index of the child toggled in every pip group, so each pip group object must
                // have at least four children.
                int rankPipIndex = 3;
                bool isHovered = obj.m_isHovered;

                if (isHovered)
                {
                    ActorDataSkill dataSkill = Library<string, ActorDataSkill>.Instance.GetLibraryElement(obj.m_skillId);
                    // Rank info is requested for four ranks, matching the four pips spawned per
                    // group in SpawnCombatSkillPips; a failed lookup logs a warning and leaves the
                    // pips as they are.
                    int displayedRunCount = 4;
                    if (!SkillDescription.TryGetRankInfo(dataSkill, displayedRunCount, out bool isLineTarget, out bool[] launchLineRanks, out bool[] targetLineRanks, out bool[] hitLineRanks))
                    {
                        RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, "Couldn't get rank info for skill.", gameObject);
                        return;
                    }

                    // When any target rank is set, a line-target skill previews on the launch pips
                    // and any other skill on the target pips; targetLineRanks is indexed by pip
                    // position, so it must be at least as long as the pip group.
                    if (ArrayUtils.Contains(targetLineRanks, true))
                    {
                        if (isLineTarget)
                        {
                            int pipCount = m_combatSkillsAverageLaunchPipsPooledListBhv.ElementCount;
                            for (int pipIndex = 0; pipIndex < pipCount; ++pipIndex)
                            {
                                GameObject rankPipGroup = m_combatSkillsAverageLaunchPipsPooledListBhv.GetElement(pipIndex);

                                if (targetLineRanks[pipIndex])
                                {
                                    rankPipGroup.transform.GetChild(rankPipIndex).gameObject.SetActive(true);
                                }
                                else
                                {
                                    rankPipGroup.transform.GetChild(rankPipIndex).gameObject.SetActive(false);
                                }
                            }
                        }
                        else
                        {
                            // Example: targetLineRanks of true, false, false, true on a non-line
                            // skill shows the preview child on target pips 0 and 3 and hides it on
                            // pips 1 and 2.
                            int pipCount = m_combatSkillsAverageTargetPipsPooledListBhv.ElementCount;
                            for (int pipIndex = 0; pipIndex < pipCount; ++pipIndex)
                            {
                                GameObject rankPipGroup = m_combatSkillsAverageTargetPipsPooledListBhv.GetElement(pipIndex);

                                if (targetLineRanks[pipIndex])
                                {
                                    rankPipGroup.transform.GetChild(rankPipIndex).gameObject.SetActive(true);
                                }
                                else
                                {
                                    rankPipGroup.transform.GetChild(rankPipIndex).gameObject.SetActive(false);
                                }
                            }
                        }
                    }
                    else
                    {
                        // No target rank set at all: the preview child is hidden on every pip in
                        // both groups, clearing any earlier preview.
                        int launchPipCount = m_combatSkillsAverageLaunchPipsPooledListBhv.ElementCount;
                        for (int pipIndex = 0; pipIndex < launchPipCount; ++pipIndex)
                        {
                            GameObject rankPipGroup = m_combatSkillsAverageLaunchPipsPooledListBhv.GetElement(pipIndex);
                            rankPipGroup.transform.GetChild(rankPipIndex).gameObject.SetActive(false);
                        }

                        int targetPipCount = m_combatSkillsAverageTargetPipsPooledListBhv.ElementCount;
                        for (int pipIndex = 0; pipIndex < targetPipCount; ++pipIndex)
                        {
                            GameObject rankPipGroup = m_combatSkillsAverageTargetPipsPooledListBhv.GetElement(pipIndex);
                            rankPipGroup.transform.GetChild(rankPipIndex).gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    // Hover ended: hide the preview child on every pip of both groups, whatever
                    // the previous hover showed.
                    int launchPipCount = m_combatSkillsAverageLaunchPipsPooledListBhv.ElementCount;
                    for (int pipIndex = 0; pipIndex < launchPipCount; ++pipIndex)
                    {
                        GameObject rankPipGroup = m_combatSkillsAverageLaunchPipsPooledListBhv.GetElement(pipIndex);
                        rankPipGroup.transform.GetChild(rankPipIndex).gameObject.SetActive(false);
                    }

                    int targetPipCount = m_combatSkillsAverageTargetPipsPooledListBhv.ElementCount;
                    for (int pipIndex = 0; pipIndex < targetPipCount; ++pipIndex)
                    {
                        GameObject rankPipGroup = m_combatSkillsAverageTargetPipsPooledListBhv.GetElement(pipIndex);
                        rankPipGroup.transform.GetChild(rankPipIndex).gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Spawns four pips into each average list once in Start; PopulateCombatSkillPips and the
        /// hover handler read these counts back through ElementCount.
        /// </summary>
        private void SpawnCombatSkillPips()
        {
            int pipCount = 4; // positions, not skill count
            int targetPipCount = pipCount; // positions, not skill count
            for (int index = 0; index < pipCount; ++index)
            {
                m_combatSkillsLaunchPipPoolBhv.Spawn(m_combatSkillsAverageLaunchPipsPooledListBhv.transform);
            }

            for (int index = 0; index < targetPipCount; ++index)
            {
                m_combatSkillsTargetPipPoolBhv.Spawn(m_combatSkillsAverageTargetPipsPooledListBhv.transform);
            }
        }

        private void SpawnCombatSkillSlots()
        {
            // 12 slots in total: 1 combat item slot and 12 - 1 = 11 skill buttons;
            // PopulateCombatSkills logs an error and stops once an actor has more removable
            // unlocked skills than these 11 buttons.
            int totalSlotCount = 12;
            int itemSlotCount = 1;
            int skillSlotCount = totalSlotCount - itemSlotCount;

            for (int index = 0; index < itemSlotCount; ++index)
            {
                GameObject slot = m_combatItemSkillsPoolBhv.Spawn(m_combatItemContainer);
                m_combatItemsAdded.Add(slot);

                // Each item slot gets one element for index 0, positioned at its container's
                // origin; SetCombatItemSelected relies on that element existing.
                CombatInventoryItemContainerBhv containerBhv = slot.GetComponent<CombatInventoryItemContainerBhv>();
                InventoryItemData itemData = containerBhv.CreateInventoryItemData(index);
                containerBhv.AddElement(itemData);
                ((RectTransform)containerBhv.GetElementAsDerived<CombatInventoryItemBhv>(0).transform).localPosition = Vector2.zero;
            }

            for (int index = 0; index < skillSlotCount; ++index)
            {
                m_combatSkillsAdded.Add(m_combatSkillsPoolBhv.Spawn(m_combatSkillsContainer));
            }
        }

        /// <summary>
        /// Selects the first element of the first combat item slot, doing nothing if no slot was
        /// spawned.
        /// </summary>
        public void SetCombatItemSelected()
        {
            if (m_combatItemsAdded.Count > 0)
            {
                EventSystem.current.SetSelectedGameObject(m_combatItemsAdded[0].GetComponent<CombatInventoryItemContainerBhv>().GetElement(0).gameObject);
            }
        }

        /// <summary>
        /// Selects the first trinket element, doing nothing if SpawnTrinketSlots created none.
        /// </summary>
        public void SetTrinketItemSelected()
        {
            if (m_trinketContainerBhv.GetElementCount() > 0)
            {
                EventSystem.current.SetSelectedGameObject(m_trinketContainerBhv.GetElement(0).gameObject);
            }
        }

        private void SpawnQuirks()
        {
        }

        /// <summary>
        /// Creates one empty element per trinket slot, using the container's DefaultSize, or 1 with
        /// a logged warning when DefaultSize is null.
        /// </summary>
        private void SpawnTrinketSlots()
        {
            int numSlots;
            if (m_trinketContainerBhv.DefaultSize != null)
            {
                numSlots = m_trinketContainerBhv.DefaultSize.Value;
            }
            else
            {
                numSlots = 1;
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"No default size for {nameof(m_trinketContainerBhv)}, " +
                    $"using {numSlots}.", gameObject);
            }

            for (int index = 0; index < numSlots; ++index)
            {
                InventoryItemData itemData = m_trinketContainerBhv.CreateInventoryItemData(index);
                m_trinketContainerBhv.AddElement(itemData);
            }
        }

        /// <summary>
        /// Stat pipeline: bar values first, then ActorDataContextUtil fills the rest of the
        /// context, then tooltips, memories and story tiles; the trinket and stats-refreshed
        /// handlers call this on its own.
        /// </summary>
        private void PopulateStats(ActorInstance actor)
        {
            PopulateBaseStats(actor);
            ActorDataContextUtil.PopulateStatsDataContextFromActor(m_dataContextBhv, actor);

            PopulateTooltips(actor);
            PopulateMemories(actor);
            PopulateHeroStories(actor);
        }

        /// <summary>
        /// Recycles every previously spawned memory, calling OnRecycle before the pool takes it
        /// back, then spawns one object per valid item in the actor's memory inventory.
        /// </summary>
        private void PopulateMemories(ActorInstance actor)
        {
            // Cleanup
            foreach (GameObject memory in m_memoriesAdded)
            {
                memory.GetComponent<UninteractableRewardItemBhv>().OnRecycle();
                m_memoryPool.Recycle(memory);
            }
            m_memoriesAdded.Clear();

            // Setup
            foreach (Item.IReadOnlyItemInstance memory in actor.GetMemoryInventory().GetValidItems())
            {
                GameObject memoryObject = m_memoryPool.Spawn(m_memoryPool.transform);
                memoryObject.GetComponent<UninteractableRewardItemBhv>().Init(memory.GetItemDefinition(), true);
                m_memoriesAdded.Add(memoryObject);
            }
        }

        /// <summary>
        /// Clears each tile's skill button and removes every listener from its narration button
        /// before recycling, so a reused tile does not keep callbacks from its previous use; the
        /// narration button is taken to be the tile's last child.
        /// </summary>
        private void ClearStoryObjects()
        {
            foreach(GameObject obj in m_storyObjectsAdded)
            {
                obj.GetComponentInChildren<CharacterSheetSkillButtonBhv>().Clear();
                Button narrButton = obj.transform.GetLastChild().GetComponent<Button>();
                narrButton.onClick.RemoveAllListeners();
                m_storiesPoolBhv.Recycle(obj);
            }
            m_storyObjectsAdded.Clear();
        }

        /// <summary>
        /// Clears the narration queue and stops current playback, then queues the hero story text
        /// for this actor and chapter index.
        /// </summary>
        private void PlayNarration(string actorDataId, int storySequenceIndex)
        {
            NarrationMgr.Instance.ClearQueue();
            NarrationMgr.Instance.Stop();

            IReadOnlyList<string> tags = NarrationUtils.MakeHeroStoryTagsForNonCombat(actorDataId, storySequenceIndex);
            NarrationMgr.Instance.Queue(NarrationType.HERO_STORY_TEXT, tags);
        }

        /// <summary>
        /// Rebuilds the story tiles from scratch: keeps only unlocked choices, sorts them by
        /// sequence index, and adds one tile per skill whose unlock id matches the choice's.
        /// </summary>
        private void PopulateHeroStories(ActorInstance actorInst)
        {
            // Cleanup
            ClearStoryObjects();

            // Setup
            IReadOnlyList<StoryChoiceDefinition> storyChoiceDefs = LibraryStoryChoice.LibraryStoryChoiceInstance.GetHeroStoryChoices(actorInst);
            List<StoryChoiceDefinition> unlockedChoices = new List<StoryChoiceDefinition>();
            foreach (var storyChoiceDef in storyChoiceDefs)
            {
                if (storyChoiceDef.GetIsUnlocked())
                {
                    unlockedChoices.Add(storyChoiceDef);
                }
            }
            // Example: unlocked sequence indices 3, 0, 1 become 0, 1, 3, so tiles are created in
            // chapter order.
            unlockedChoices.Sort((a, b) => a.GetStorySequenceIndex().CompareTo(b.GetStorySequenceIndex()));

            foreach (StoryChoiceDefinition unlockedChoice in unlockedChoices)
            {
                // A choice with no matching skill gets no tile, while one with several matching
                // skills gets one tile per skill.
                foreach(ActorDataSkill skillData in Library<string,ActorDataSkill>.Instance.GetLibraryElements(
                    actorDataSkill => actorDataSkill.GetUnlockId() == unlockedChoice.GetUnlockId()))
                {
                    SetNewHeroStoryEntry(unlockedChoice, actorInst, skillData.Id);
                }
            }

            // The unlock prompt stays visible while fewer than 5 choices are unlocked, e.g. 4
            // unlocked shows it and 5 hides it; it is moved to the end first so it sits after
            // every tile.
            int tilesToDisplay = 5;

            m_unlockStoriesObj.SetAsLastSibling();
            m_unlockStoriesObj.gameObject.SetActive(unlockedChoices.Count < tilesToDisplay);

            // Rebuilds the layout under the pool immediately so the tiles spawned this pass are
            // positioned right away.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.m_storiesPoolBhv.GetComponent<RectTransform>());
        }

        /// <summary>
        /// Spawns one story tile: inits its skill button for the actor, sets a localized chapter
        /// title, orders it by chapter index, and wires the narration button only when narration
        /// exists for the chapter's tags.
        /// </summary>
        private void SetNewHeroStoryEntry(StoryChoiceDefinition unlockedChoice, ActorInstance actorInst, string skillId)
        {
            GameObject storyObj = m_storiesPoolBhv.Spawn(m_storiesPoolBhv.transform);
            CharacterSheetSkillButtonBhv skillButton = storyObj.GetComponentInChildren<CharacterSheetSkillButtonBhv>();
            ResourceSkillBase resSkill = Singleton<ResourceDatabaseSkills>.Instance.GetResource(skillId);
            ResourceActor resActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorInst.ActorDataId);
            skillButton.Init(actorInst.ActorGuid, resActor, skillId, resSkill, true, false, false, true, false);
           
            DataContextBhv context = storyObj.GetComponent<DataContextBhv>();
            // The title key joins the actor data id and the sequence index, e.g. index 2 gives a
            // key ending in _chapter_title_2.
            context.SetStringValue("story_title", Singleton<Localization>.Instance.GetString($"hero_story_{actorInst.ActorDataId}_chapter_title_{unlockedChoice.GetStorySequenceIndex()}"));

            // Tiles are ordered among the pool's children by chapter index rather than by spawn
            // order.
            storyObj.transform.SetSiblingIndex(unlockedChoice.GetStorySequenceIndex());

            Transform narButtonTransform = storyObj.transform.GetLastChild();
            var narrTags = NarrationUtils.MakeHeroStoryTagsForNonCombat(actorInst.ActorDataId, unlockedChoice.GetStorySequenceIndex());
            if (NarrationMgr.Instance.HasNarration(NarrationType.HERO_STORY_TEXT, narrTags))
            {
                narButtonTransform.gameObject.SetActive(true);
                // The lambda captures the actor and the choice, so the button replays this chapter
                // until ClearStoryObjects removes its listeners.
                narButtonTransform.GetComponent<Button>().onClick.AddListener(() => 
                {
                    PlayNarration(actorInst.ActorDataId, unlockedChoice.GetStorySequenceIndex());
                });
            }                       
            else
            {
                narButtonTransform.gameObject.SetActive(false);
            }

            m_storyObjectsAdded.Add(storyObj);
        }

        /// <summary>
        /// Entry point for showing an actor: refreshes its stats, stores guid, resource and
        /// editability for later event handling, then fills each section; PopulateTooltipList must
        /// stay after PopulateQuirks because it reads the quirk lists and HasDisease.
        /// </summary>
        public void Populate(ActorInstance actor, ResourceActor actorResource, bool isEditable)
        {
            // Force refresh to make sure info is accurate.
            actor.RefreshStats();

            m_actorGuid = actor.m_ActorGuid;
            m_isEditable = isEditable;
            m_actorResource = actorResource;

            PopulateCombatSkillPips(actor);
            PopulateCombatSkills(actor, actorResource, isEditable);
            PopulateQuirks(actor);
            PopulateStats(actor);
            PopulateTrinkets(actor);

            PopulateTooltipList();
        }

        /// <summary>
        /// Rebuilds the ordered tooltip list; positive quirks are appended from last to first while
        /// negative quirks keep their order.
        /// </summary>
        private void PopulateTooltipList()
        {
            m_statToolTips.Clear();

            m_statToolTips.Add(m_sealTooltip);
            for (int i = m_activePositiveQuirks.Count - 1; i >= 0; i--)
            {
                QuirkTooltipBhv quirkTooltip = m_activePositiveQuirks[i].GetComponent<QuirkTooltipBhv>();
                m_statToolTips.Add(quirkTooltip);
            }

            for (int i = 0; i < m_activeNegativeQuirks.Count; i++)
            {
                QuirkTooltipBhv quirkTooltip = m_activeNegativeQuirks[i].GetComponent<QuirkTooltipBhv>();
                m_statToolTips.Add(quirkTooltip);
            }

            m_statToolTips.Add(m_resBleedTooltip);
            m_statToolTips.Add(m_resBlightTooltip);
            m_statToolTips.Add(m_resBurnTooltip);
            m_statToolTips.Add(m_resStunTooltip);
            m_statToolTips.Add(m_resMoveTooltip);
            m_statToolTips.Add(m_resDebuffTooltip);
            m_statToolTips.Add(m_resDiseaseTooltip);
            m_statToolTips.Add(m_resDeathsDoorTooltip);

            m_statToolTips.Add(m_healthTooltip);
            m_statToolTips.Add(m_stressTooltip);
            m_statToolTips.Add(m_speedTooltip);

            if (HasDisease)
            {
                QuirkTooltipBhv quirkTooltip = m_DiseaseQuirk.GetComponent<QuirkTooltipBhv>();
                m_statToolTips.Add(quirkTooltip);
            }
        }

        /// <summary>
        /// Values are truncated to int before the percent is computed, e.g. 30 of 40 HP gives 0.75
        /// and "30/40", and stress 57.8 of 200 becomes 57, 0.285 and "57/200"; speed uses the
        /// clamped stat value.
        /// </summary>
        private void PopulateBaseStats(IReadOnlyActorInstance actor)
        {
            int currentHealth = (int)actor.DisplayedHp;
            int maxHealth = (int)actor.DisplayedHpMax;
            float currentHealthPercent = (float)currentHealth / (float)maxHealth;
            string healthStr = $"{currentHealth}/{maxHealth}";

            int currentStress = (int)actor.Stress;
            int maxStress = (int)actor.StressMax;
            float currentStressPercent = (float)currentStress / (float)maxStress;
            string stressStr = $"{currentStress}/{maxStress}";

            int currentSpeed = (int)actor.GetClampedStatValue(ActorStatType.SPEED);
            string moveStr = $"{currentSpeed}";

            CurrentHealth = currentHealth;
            MaxHealth = maxHealth;
            CurrentHealthPercent = currentHealthPercent;
            HealthString = healthStr;

            CurrentStress = currentStress;
            MaxStress = maxStress;
            CurrentStressPercent = currentStressPercent;
            StressString = stressStr;

            CurrentSpeed = currentSpeed;
            SpeedString = moveStr;
        }

        /// <summary>
        /// Each tooltip string is built now from the actor and captured by a callback handed to
        /// AddPostStartCallback, instead of populating the tooltip directly.
        /// </summary>
        private void PopulateTooltips(ActorInstance actor)
        {
            string healthTooltipString = ActorDescription.GetActorStatTypeString(actor, ActorStatType.HEALTH_MAX, false);
            m_healthTooltip.AddPostStartCallback(() =>
            {
                m_healthTooltip.Populate(healthTooltipString);
            });

            string speedTooltipString = ActorDescription.GetActorStatTypeString(actor, ActorStatType.SPEED, false);
            m_speedTooltip.AddPostStartCallback(() =>
            {
                m_speedTooltip.Populate(speedTooltipString);
            });

            {
                // Stress tooltip: a localized current/max line, plus a second line with a
                // threshold label chosen from the affinity rules when one exists.
                StringBuilder builder = new StringBuilder();
                float actorMaxStress = actor.StressMax;
                float actorStress = actor.Stress;
                float normalizedStress = actorStress / actorMaxStress;

                builder.Append(string.Format(Singleton<Localization>.Instance.GetString("status_bar_stress"), (int)actorStress, (int)actorMaxStress));
                var thresholds = RulesManager.GetRules<AffinityRules>().StressPercentageThresholds;
                // Picks the last threshold that the normalized stress has reached; the scan stops
                // at the first larger threshold, so it expects ascending values. With thresholds
                // 0.5 and 1.0, stress 120 of 200 (0.6) picks 0, while 80 of 200 (0.4) leaves -1.
                int useId = -1;
                for (int i = 0; i < thresholds.Count; ++i)
                {
                    float threshold = thresholds[i];
                    if (normalizedStress < threshold)
                    {
                        break;
                    }
                    useId = i;
                }
                // The label key is built from the index, e.g. stress_threshold_0_label; when the
                // lookup returns null or empty the tooltip keeps only its first line.
                string thresholdStr = Singleton<Localization>.Instance.TryGetString("stress_threshold_" + useId + "_label", false);
                if (!string.IsNullOrEmpty(thresholdStr))
                {
                    builder.AppendLine();
                    builder.Append(thresholdStr);
                }
                string stressTooltipString = builder.ToString();

                m_stressTooltip.AddPostStartCallback(() =>
                {
                    m_stressTooltip.Populate(stressTooltipString);
                });
                builder.Clear();
            }            

            // Resistance tooltips
            foreach (string resistanceStatKey in actor.GetSubstatKeys(ActorStatType.RESISTANCE))
            {
                // Each resistance substat key gets its own description; a known key prefixes a
                // localized title on its own line, and an empty description passes null to
                // Populate instead.
                string resistanceTooltipString = ActorDescription.GetActorStatTypeString(actor, ActorStatType.RESISTANCE, true, resistanceStatKey);

                // Keys other than the eight listed skip to the next key without touching any
                // tooltip; the death key maps to the deaths door tooltip and title.
                switch (resistanceStatKey)
                {
                    case "burn":
                        {
                            string burnResStr = string.IsNullOrEmpty(resistanceTooltipString) ? null : Singleton<Localization>.Instance.GetString("resistance_burn") + "\n" + resistanceTooltipString;
                            m_resBurnTooltip.AddPostStartCallback(() => 
                            {
                                m_resBurnTooltip.Populate(burnResStr);
                            });
                        }
                        break;

                    case "bleed":
                        {
                            string bldResStr = string.IsNullOrEmpty(resistanceTooltipString) ? null : Singleton<Localization>.Instance.GetString("resistance_bleed") + "\n" + resistanceTooltipString;
                            m_resBleedTooltip.AddPostStartCallback(() =>
                            {
                                m_resBleedTooltip.Populate(bldResStr);
                            });
                        }
                        break;

                    case "blight":
                        {
                            string blightResStr = string.IsNullOrEmpty(resistanceTooltipString) ? null : Singleton<Localization>.Instance.GetString("resistance_blight") + "\n" + resistanceTooltipString;
                            m_resBlightTooltip.AddPostStartCallback(() =>
                            {
                                m_resBlightTooltip.Populate(blightResStr);
                            });
                        }
                        break;

                    case "disease":
                        {
                            string diseaseResStr = string.IsNullOrEmpty(resistanceTooltipString) ? null : Singleton<Localization>.Instance.GetString("resistance_disease") + "\n" + resistanceTooltipString;
                            m_resDiseaseTooltip.AddPostStartCallback(() =>
                            {
                                m_resDiseaseTooltip.Populate(diseaseResStr);
                            });
                        }
                        break;

                    case "stun":
                        {
                            string stunResStr = string.IsNullOrEmpty(resistanceTooltipString) ? null : Singleton<Localization>.Instance.GetString("resistance_stun") + "\n" + resistanceTooltipString;
                            m_resStunTooltip.AddPostStartCallback(() =>
                            {
                                m_resStunTooltip.Populate(stunResStr);
                            });
                        }
                        break;

                    case "move":
                        {
                            string moveResStr = string.IsNullOrEmpty(resistanceTooltipString) ? null : Singleton<Localization>.Instance.GetString("resistance_move") + "\n" + resistanceTooltipString;
                            m_resMoveTooltip.AddPostStartCallback(() =>
                            {
                                m_resMoveTooltip.Populate(moveResStr);
                            });
                        }
                        break;

                    case "debuff":
                        {
                            string debuffResStr = string.IsNullOrEmpty(resistanceTooltipString) ? null : Singleton<Localization>.Instance.GetString("resistance_debuff") + "\n" + resistanceTooltipString;
                            m_resDebuffTooltip.AddPostStartCallback(() =>
                            {
                                m_resDebuffTooltip.Populate(debuffResStr);
                            });
                        }
                        break;

                    case "death":
                        {
                            string deathResStr = string.IsNullOrEmpty(resistanceTooltipString) ? null : Singleton<Localization>.Instance.GetString("resistance_deaths_door") + "\n" + resistanceTooltipString;
                            m_resDeathsDoorTooltip.AddPostStartCallback(() =>
                            {
                                m_resDeathsDoorTooltip.Populate(deathResStr);
                            });
                        }
                        break;

                    default:
                        // Not valid, continue on
                        continue;
                }
            }
        }

        /// <summary>
        /// For each pip position, computes the share of counted equipped skills that launch from or
        /// target that rank, and draws it on the pips. Skills flagged m_AverageRankIgnored are left
        /// out, unless that leaves every pip empty, in which case the method calls itself once with
        /// ignoreAverageRankIgnore set and counts them all.
        /// </summary>
        private void PopulateCombatSkillPips(ActorInstance actor, bool ignoreAverageRankIgnore = false)
        {
            int rankPipCount = m_combatSkillsAverageLaunchPipsPooledListBhv.ElementCount;
            int rankTargetPipCount = m_combatSkillsAverageTargetPipsPooledListBhv.ElementCount;

            float[] rankPipFillPercents = new float[rankPipCount];
            float[] rankTargetPipFillPercents = new float[rankTargetPipCount];

            IReadOnlyList<string> skillIds = actor.GetEquippedCombatSkillIds();

            int numberOfAverageRankIgnoredSkills = 0;

            // Divides each count by the class's equipped skill limit minus ignored skills, or by
            // the equipped count minus ignored skills when that is not positive, then clamps to
            // 0..1; it reads the ignored count at call time, so it must run after the counting
            // loop. Example: limit 5, one ignored skill, rank used by 2 skills gives 2 / 4 = 0.5.
            void normalizePercents(float[] fillPercents)
            {
                int maxEquippedSkills = actor.ActorDataClass.m_EquippedCombatSkillLimit - numberOfAverageRankIgnoredSkills;

                if (maxEquippedSkills <= 0)
                {
                    maxEquippedSkills = skillIds.Count - numberOfAverageRankIgnoredSkills;
                }

                for (int i = 0; i < fillPercents.Length; ++i)
                {
                    fillPercents[i] = Mathf.Clamp01(fillPercents[i] / maxEquippedSkills);
                }
            }

            foreach (string skillId in skillIds)
            {
                // Skills missing from the library add nothing and are not counted as ignored
                // either.
                ActorDataSkill dataSkill = Library<string, ActorDataSkill>.Instance.GetLibraryElement(skillId);

                if (dataSkill != null)
                {
                    if (dataSkill.m_AverageRankIgnored && !ignoreAverageRankIgnore)
                    {
                        numberOfAverageRankIgnoredSkills++;
                        continue;
                    }

                    IReadOnlyList<int> launchRanks = dataSkill.LaunchRanks;
                    // Target ranks come from GetTargetRanks called with null; each rank index r is
                    // checked for membership, so a rank r in a skill's list adds one to pip r.
                    IReadOnlyList<int> selectableTargetRanks = dataSkill.GetTargetRanks(null);

                    bool isRankUsed(IReadOnlyList<int> ranks, int rank)
                    {
                        return ListUtils.Contains(ranks, rank);
                    }

                    for (int r = 0; r < rankPipFillPercents.Length; ++r)
                    {
                        if (isRankUsed(launchRanks, r))
                        {
                            ++rankPipFillPercents[r];
                        }
                    }

                    for (int r = 0; r < rankTargetPipFillPercents.Length; ++r)
                    {
                        if (isRankUsed(selectableTargetRanks, r))
                        {
                            ++rankTargetPipFillPercents[r];
                        }
                    }
                }
            }

            normalizePercents(rankPipFillPercents);
            normalizePercents(rankTargetPipFillPercents);

            // If no skills are using anything for the pip count and we are considering
            // the average rank ignores, ignore them now.
            bool hasAnyRankPipUsage = false;

            foreach (float f in rankPipFillPercents)
            {
                if (f > 0)
                {
                    hasAnyRankPipUsage = true;
                    break;
                }
            }

            foreach (float f in rankTargetPipFillPercents)
            {
                if (f > 0)
                {
                    hasAnyRankPipUsage = true;
                    break;
                }
            }

            // Recursion happens at most once, because the second call passes true, which turns off
            // both the skip and this retry.
            if (!hasAnyRankPipUsage && !ignoreAverageRankIgnore)
            {
                PopulateCombatSkillPips(actor, true);
                return;
            }

            // Expects every element of the list to carry a SkillAveragePositionPipBhv; the fill
            // arrays were sized from these same element counts, so the indices match.
            void populatePipGroup(PooledListBhv pipGroupBhv, float[] fillPercents)
            {
                for (int i = 0; i < fillPercents.Length; i++)
                {
                    SkillAveragePositionPipBhv averageSkillPip = pipGroupBhv.GetElement(i).GetComponent<SkillAveragePositionPipBhv>();
                    float currentFillPercent = fillPercents[i];
                    averageSkillPip.Populate(currentFillPercent);
                }
            }

            // Launch pips are displayed in a different order than targeting pips.
            Array.Reverse(rankPipFillPercents);
            // After the reverse, the launch pips show ranks in the opposite order, e.g. fills 1,
            // 0.5, 0, 0 are drawn as 0, 0, 0.5, 1.
            populatePipGroup(m_combatSkillsAverageLaunchPipsPooledListBhv, rankPipFillPercents);
            populatePipGroup(m_combatSkillsAverageTargetPipsPooledListBhv, rankTargetPipFillPercents);
        }


        /// <summary>
        /// Rebinds each combat item slot to the actor's combat skill inventory, then fills skill
        /// buttons, in the order returned, with unlocked skills that are not always-equipped,
        /// marking those also found in the equipped list; leftover buttons are cleared and hidden.
        /// </summary>
        private void PopulateCombatSkills(ActorInstance actor, ResourceActor actorResource, bool isEditable)
        {
            // Combat item
            int combatItemParentCount = m_combatItemsAdded.Count;
            for (int i = 0; i < combatItemParentCount; ++i)
            {
                GameObject slot = m_combatItemsAdded[i];
                CombatInventoryItemContainerBhv containerBhv = slot.GetComponent<CombatInventoryItemContainerBhv>();

                InventoryItemContainerBhv.SlotInteractivityPredicate interactivityPredicate = InventoryItemContainerBhv.DefaultInteractivityPredicate;
                // The show-inventory action opens the player inventory on the items layer with the
                // slot's interactivity predicate, and only when no inventory is already active.
                CombatInventoryItemContainerData itemContainerData = new CombatInventoryItemContainerData
                (
                    actor.GetCombatSkillInventory(),
                    false,
                    interactivityPredicate,
                    showPlayerInventoryAction: () =>
                    {
                        bool shouldOpenDakkon = true;

                        if (!CommonUiBhv.Instance.IsInventoryActive)
                        {
                            CommonUiBhv.Instance.TryShowPlayerInventory(interactivityPredicate, shouldOpenDakkon, layer: ScreenStackBhv.Layer.Items);
                        }
                    }
                );
                containerBhv.Populate(itemContainerData);
                containerBhv.SetAllItemsDirty();

                // Same empty_item rule as the inventory-change handler: zero filled slots flags
                // the slot as empty.
                bool isEmpty = containerBhv.Inventory.GetNumberOfFilledSlots() == 0;
                slot.GetComponent<DataContextBhv>().SetBoolValue("empty_item", isEmpty);
            }

            // Combat skills
            int index = 0;
            int combatSkillCount = m_combatSkillsAdded.Count;
            IReadOnlyList<string> unlockedSkillIds = actor.GetUnlockedCombatSkillIds();
            IReadOnlyList<string> equippedSkillIds = actor.GetEquippedCombatSkillIds();

            foreach (string skillId in unlockedSkillIds)
            {
                ActorDataSkill actorDataSkill = Library<string, ActorDataSkill>.Instance.GetLibraryElement(skillId);
                // Skills flagged m_IsAlwaysEquipped take no button; a skill missing from the
                // library still gets one.
                bool canUnequip = true;
                if (actorDataSkill != null && actorDataSkill.m_IsAlwaysEquipped)
                {
                    canUnequip = false;
                }

                if (canUnequip)
                {
                    // With 11 buttons, a twelfth eligible skill logs an error and ends the loop,
                    // so later skills get no button.
                    if (index >= combatSkillCount)
                    {
                        UnityEngine.Debug.LogError($"{actor.ActorName} ({actor.ActorDataId}) has more combat skills ({combatSkillCount}) than " +
                            $"there is room for in the character sheet.", gameObject);
                        break;
                    }

                    GameObject slot = m_combatSkillsAdded[index];
                    // Reactivated here because an earlier pass may have hidden this button in the
                    // turn-off loop below.
                    slot.SetActive(true);

                    bool isEquipped = ListUtils.Contains(equippedSkillIds, skillId);

                    CharacterSheetSkillButtonBhv combatSkillButton = slot.GetComponent<CharacterSheetSkillButtonBhv>();
                    // Cleared before re-init because the same button object is reused across
                    // populate passes.
                    combatSkillButton.Clear();
                    ResourceSkillBase skillResource = Singleton<ResourceDatabaseSkills>.Instance.GetResource(skillId, true);
                    combatSkillButton.Init(actor.m_ActorGuid, actorResource, skillId, skillResource, isEquipped, isEditable, true, true, false);

                    ++index;
                }
            }

            // Turn off remaining slots
            for (int i = index; i < combatSkillCount; ++i)
            {
                GameObject slot = m_combatSkillsAdded[i];
                slot.GetComponent<CharacterSheetSkillButtonBhv>().Clear();
                slot.SetActive(false);
            }
        }

        /// <summary>
        /// Only under controller input: selects the first skill button object and calls its
        /// OnSelect with a null event, provided any skill button was spawned.
        /// </summary>
        public void SetFirstSkillSelected()
        {
            if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER && m_combatSkillsAdded.Count > 0)
            {
                EventSystem.current.SetSelectedGameObject(m_combatSkillsAdded[0]);
                m_combatSkillsAdded[0].GetComponent<CharacterSheetSkillButtonBhv>().OnSelect(null);
            }            
        }

        /// <summary>
        /// Recycles every spawned quirk, then places each non-disease quirk in the first container
        /// whose ContainerTag appears in its tags, while diseases go to the standalone disease
        /// view; the arc sprites and HasDisease follow whether any disease was found, and the
        /// actor's quirks are marked viewed.
        /// </summary>
        private void PopulateQuirks(ActorInstance actor)
        {
            void clearQuirkContainer(QuirkContainerUiBhv containerBhv, GameObjectPoolBhv poolBhv)
            {
                for (int i = containerBhv.PooledList.ElementCount - 1; i >= 0; --i)
                {
                    GameObject element = containerBhv.PooledList.GetElement(i);
                    poolBhv.Recycle(element);
                }
            }

            // Pairs each container with the pool that spawns its quirks; the order matters, since
            // a quirk carrying both tags goes to the first match.
            KeyValuePair<QuirkContainerUiBhv, GameObjectPoolBhv>[] containers = new KeyValuePair<QuirkContainerUiBhv, GameObjectPoolBhv>[]
            {
                new KeyValuePair<QuirkContainerUiBhv, GameObjectPoolBhv>(m_positiveQuirksContainerBhv, m_positiveQuirksPoolBhv),
                new KeyValuePair<QuirkContainerUiBhv, GameObjectPoolBhv>(m_negativeQuirksContainerBhv, m_negativeQuirksPoolBhv),
            };
            foreach (var container in containers)
            {
                clearQuirkContainer(container.Key, container.Value);
            }

            QuirkContainer quirkContainer = actor.QuirkContainer;

            bool hasDisease = false;

            m_activePositiveQuirks.Clear();
            m_activeNegativeQuirks.Clear();

            if (quirkContainer != null)
            {
                foreach (QuirkInstance instance in quirkContainer.GetInstances())
                {
                    QuirkDefinition quirkDefinition = instance.Definition;

                    // Every disease instance is passed to the same single disease view rather than
                    // to a container.
                    if (quirkDefinition.IsDisease)
                    {
                        hasDisease = true;

                        // Disease should be shown outside this container as well.
                        m_DiseaseQuirk.Populate(instance, actor);
                    }
                    else
                    {
                        GameObjectPoolBhv poolBhvToSpawnInto = null;
                        GameObject containerToSpawnInto = null;
                        foreach (var container in containers)
                        {
                            QuirkContainerUiBhv containerBhv = container.Key;
                            if (ListUtils.Contains(quirkDefinition.Tags, containerBhv.ContainerTag))
                            {
                                poolBhvToSpawnInto = container.Value;
                                containerToSpawnInto = containerBhv.gameObject;
                                break;
                            }
                        }

                        // A quirk matching neither container tag is logged as a warning and not
                        // shown anywhere.
                        if (poolBhvToSpawnInto == null || containerToSpawnInto == null)
                        {
                            RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"No matching quirk container for \"{quirkDefinition.m_Id}\".", gameObject);
                        }
                        else
                        {
                            // Populate
                            GameObject quirkObj = poolBhvToSpawnInto.Spawn(containerToSpawnInto.transform);
                            CharacterSheetQuirkBhv quirkBhv = quirkObj.GetComponent<CharacterSheetQuirkBhv>();

                            // Uses the same priority as the container search, so a quirk carrying
                            // both tags lands in the positive list.
                            if (ListUtils.Contains(quirkDefinition.Tags, m_positiveQuirksContainerBhv.ContainerTag))
                            {
                                m_activePositiveQuirks.Add(quirkBhv);
                            }
                            else if (ListUtils.Contains(quirkDefinition.Tags, m_negativeQuirksContainerBhv.ContainerTag))
                            {
                                m_activeNegativeQuirks.Add(quirkBhv);
                            }

                            quirkBhv.Populate(instance, actor);
                        }
                        
                    }
                }
            }

            if (hasDisease)
            {
                m_dataContextBhv.SetSpriteValue("portrait_arc", m_diseaseArc);
                m_arcImageCameraSpace.sprite = m_diseaseArc;
                m_DiseaseQuirk.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                m_dataContextBhv.SetSpriteValue("portrait_arc", m_defaultArc);
                m_arcImageCameraSpace.sprite = m_defaultArc;
                m_DiseaseQuirk.transform.parent.gameObject.SetActive(false);
            }
            // Written only here, so HasDisease reflects the last Populate call.
            m_DiseasePopulated = hasDisease;

            // Runs only through Populate, since no event handler calls PopulateQuirks.
            actor.SetQuirksViewed();
        }

        /// <summary>
        /// Rebinds the trinket elements created in Start to this actor's trinket inventory and
        /// marks them dirty so they redraw.
        /// </summary>
        private void PopulateTrinkets(ActorInstance actor)
        {
            TrinketInventoryItemContainerData trinketContainerData = new TrinketInventoryItemContainerData
            (
                actor.GetTrinketInventory(),
                false,
                InventoryItemContainerBhv.DefaultInteractivityPredicate
            );
            m_trinketContainerBhv.Populate(trinketContainerData);
            m_trinketContainerBhv.SetAllItemsDirty();
        }

        #region UI Event Wrappers
        /// <summary>
        /// Toggles the skill loadout screen for the displayed actor on the actor layer, then plays
        /// the confirm click sound.
        /// </summary>
        public void OnSkillLoadoutButtonPressed()
        {
            CommonUiBhv.Instance.ToggleSkillLoadoutScreen(m_actorGuid, screenLayer: ScreenStackBhv.Layer.Actor);

            AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm, 8);
        }
        #endregion
    }
}
