/*
 * Runs the combat bar HUD. It shows the acting hero's name and portrait, the hovered or selected
 * skill's name, description, positions and target labels, hit, crit and damage previews against a
 * hovered actor, and a stats panel for an enemy or target. Event handlers registered in
 * AddInitListeners update shared fields: the active actor guid, the hovered actor and skill, and
 * the selected skill with its owner. They then call the Set* helpers, which write keyed values
 * into DataContextBhv and toggle GameObjects. OnCombatPresentationStateChange moves the bar
 * through each turn by queueing routines that play its timelines and clearing the selection after
 * a skill is applied. RefreshSkillBackground runs after visibility changes so the backdrop follows
 * whatever foreground piece is showing.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.ActorController;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.ActOut.Events;
using Assets.Code.Bark;
using Assets.Code.Boss;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Queries;
using Assets.Code.Data;
using Assets.Code.Data.Utils;
using Assets.Code.Effect;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Locale;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Skill.Queries;
using Assets.Code.Source;
using Assets.Code.Tests;
using Assets.Code.UI.Combat;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.UI;
using LibraryActors = Assets.Code.Library.Library<uint, Assets.Code.Actor.ActorInstance>;
using LibraryActorDataSkills = Assets.Code.Library.Library<string, Assets.Code.Actor.ActorDataSkill>;

namespace Assets.Code.UI
{
    /// <summary>
    /// The combat presentation system calls this class at each phase through IOnSkillPresentation
    /// and IOnCombatPresentationStateChange. IGameModeEnterStart lets it turn itself back on after
    /// the game-over, outro or boss-end paths have deactivated it.
    /// </summary>
    public class CombatInterfaceBarUiBhv : UiElementBhv, IOnSkillPresentation, IOnCombatPresentationStateChange, IMonobehaviourValidationTest, IGameModeEnterStart
    {
        /// <summary>
        /// Receives the bar's named values by key, such as actor_name, skill_name, skill_info,
        /// invalid_skill_label, hit_chance, crit_chance, damage_amt and the stat colours, along
        /// with the enemy portrait and labels.
        /// </summary>
        [SerializeField]
        private DataContextBhv m_DataContextBhv = null;
        [SerializeField]
        private GameObject m_skillNameGO = null;
        [SerializeField]
        private GameObject m_skillTypeGO = null;
        [SerializeField]
        private GameObject m_skillInfoGO = null;
        /// <summary>
        /// Panels spawned from this pool are tracked in m_skillTargetsCreated and recycled before
        /// each rebuild, so labels never pile up across skills.
        /// </summary>
        [SerializeField]
        private CommonLogic.Pooling.GameObjectPoolBhv m_skillTargetLabelPool = null;
        /// <summary>
        /// Initialised once in InitUI and refilled for each skill in SetSkillStats. Its GameObject
        /// is shown and hidden together with the rest of the skill stats.
        /// </summary>
        [SerializeField]
        private SkillPositionUiBhv m_skillPositions = null;
        /// <summary>
        /// Points at the first team-0 actor's hitbox while an always-input skill is selected. Null
        /// is written back when that mode ends and in InitUI.
        /// </summary>
        [SerializeField]
        private SelectOnEmptyFallbackBhv m_combatSelectOnEmptyBhv = null;

        /// <summary>
        /// When the presentation enters this beat's state, a PlayStartTurn routine is queued at the
        /// beat's priority.
        /// </summary>
        [HeaderAttribute("Start Turn"), SerializeField]
        private CombatBeat m_StartTurnShowUIBeat = null;
        /// <summary>
        /// Rewound at BEFORE_TURN, then rewound again and played from the start in PlayStartTurn.
        /// </summary>
        [SerializeField]
        private PlayableDirector m_EnemyStatsDisplayTimeline = null;

        [HeaderAttribute("Combat Interface - Attack Stats"), SerializeField]
        private GameObject m_HeroDisplay = null;

        [SerializeField]
        private GameObject m_attackStatsParent = null;
        [SerializeField, TooltipAttribute("Hit chance percent of selected skill.")]
        private GameObject m_attackStatsHitChanceGO = null;
        [SerializeField, TooltipAttribute("Physical damage of selected skill.")]
        private GameObject m_attackStatsDamageGO = null;
        [SerializeField, TooltipAttribute("Crit chance percent of selected skill.")]
        private GameObject m_attackStatsCritChanceGO = null;

        /// <summary>
        /// Played whenever preview stats are shown. SetSkillPreviewStatsVisible(false) stops it,
        /// rebuilds its graph and rewinds it, so the next Play starts from the beginning.
        /// </summary>
        [SerializeField]
        private PlayableDirector m_attackStatDirector = null;

        /// <summary>
        /// SetStatPreviews writes the inactive pair at its start and switches to this active pair
        /// only when a preview has valid damage.
        /// </summary>
        [SerializeField]
        private Color m_attackStatActiveColour;
        [SerializeField]
        private Color m_attackStatGlowActiveColour;
        [SerializeField]
        private Color m_attackStatInactiveColour;
        [SerializeField]
        private Color m_attackStatGlowInactiveColour;
        /// <summary>
        /// Filled with the icon descriptions collected while the top-bar string is built, joined by
        /// newlines.
        /// </summary>
        [SerializeField]
        private Tooltips.TextTooltipBhv m_TopBarTooltip = null;
        [SerializeField]
        private TextMeshProUGUI m_skillDistanceText = null;
        [SerializeField]
        private Sprite m_meleeSprite = null;
        [SerializeField]
        private Sprite m_rangedSprite = null;

        [HeaderAttribute("Combat Interface - Enemy Stats"), SerializeField]
        private GameObject m_EnemyDisplay = null;
        [SerializeField]
        private TextMeshProUGUI m_enemyNameText = null;
        /// <summary>
        /// SetEnemyStatsFromTarget uses an override material from the actor's resource when one
        /// exists. Otherwise it picks the CJK material when the current language is fallback
        /// reliant, and this default material when it is not.
        /// </summary>
        [SerializeField]
        private Material m_defaultEnemyNameMaterial = null;
        [SerializeField]
        private Material m_cjkEnemyNameMaterial = null;
        /// <summary>
        /// Turned on only for targets that carry a boss modifier.
        /// </summary>
        [SerializeField]
        private GameObject m_blessedEnemyNameVfx = null;
        /// <summary>
        /// Parent for the per-actor name VFX instance. That instance is destroyed and respawned on
        /// each SetEnemyStatsFromTarget call.
        /// </summary>
        [SerializeField]
        private Transform m_enemyNameVfxContainer = null;

        /// <summary>
        /// Set to displayed HP divided by displayed max HP, with both truncated to int first.
        /// </summary>
        [SerializeField, TooltipAttribute("Slider for enemy health bar, equal to health text.")]
        private Slider m_enemyHealthBar = null;

        [SerializeField, TooltipAttribute("Container for displayed enemy resistance icons.")]
        private GameObject m_resistancesGO = null;

        /// <summary>
        /// Filled by ActorDataContextUtil from the target actor and, when one is passed in, its
        /// skill preview.
        /// </summary>
        [SerializeField, TooltipAttribute("Container for displayed enemy resistance icons.")]
        private DataContextBhv m_enemyDataContext = null;

        [SerializeField]
        private CombatResistanceHighlighterBhv m_enemyResistHighlighter = null;

        [SerializeField]
        private GameObject m_enemyBlessingObj = null;

        /// <summary>
        /// Shown only when the target has a data class whose m_IsBattleComplete is false.
        /// </summary>
        [SerializeField]
        private GameObject m_academicViewButtonPrompt = null;

        [HeaderAttribute("Combat Interface - Skill Selection"), SerializeField]
        private SkillSelectionBhv m_skillSelectionBhv = null;
        [SerializeField]
        private GameObject m_SkillBackground = null;
        [SerializeField]
        private CombatBeat m_ReshowSkillBarBeat = null;
        [SerializeField]
        private CombatBeat m_ActivateSkillBarBeat = null;
        /// <summary>
        /// Shared by the show and activate timelines. PopulateSkillBarCoroutine waits on it and
        /// ActivateSkills can force it to the end.
        /// </summary>
        [SerializeField]
        private PlayableDirector m_SkillBarPlayableDirector = null;
        [SerializeField, TooltipAttribute("Timeline to play when SkillBar is first shown")]
        private TimelineAsset m_ShowSkillBarTimeline = null;
        [SerializeField, TooltipAttribute("Timeline to play when SkillBar is activated")]
        private TimelineAsset m_ActivateSkillBarTimeline = null;
        [SerializeField]
        private SkillBannerBhv m_combatSkillBanner = null;

        /// <summary>
        /// Setter-only. Null clears m_activeActorGuid and the name. A team-0 or INPUT-controlled
        /// actor becomes the active actor; SetSkillStats and RepopulateSkillTargetLabels read
        /// m_activeActorGuid to find the actor whose items, validity and target strings they show.
        /// Any other actor only logs a warning, leaving the previous display and active guid in
        /// place.
        /// </summary>
        private ActorInstance ActorDisplay
        {
            set
            {
                if (value == null)
                {
                    m_activeActorGuid = 0;

                    m_DataContextBhv.SetStringValue("actor_name", string.Empty);
                    m_DataContextBhv.SetColorValue("actor_name_colour", Color.clear);
                }
                else if (value.TeamIndex == 0 || value.Controller.m_ActorControllerType == ActorControllerType.INPUT)
                {
                    m_activeActorGuid = value.ActorGuid;
                    var campaign = SingletonMonoBehaviour<CampaignBhv>.Instance;

                    // The portrait comes from the resource returned by GetTopMostParent, not from
                    // the actor's own resource. SetEnemyStatsFromTarget differs here, as it reads
                    // the actor's own resource.
                    var actorResource = Singleton<ResourceDatabaseActors>.Instance.GetResource(value.ActorDataId).GetTopMostParent();

                    var actorName = value.ActorName;
                    // An unnamed actor borrows the name of an instance of the run's story actor
                    // data id. When no run exists or no such instance is found, the name stays
                    // empty.
                    if (string.IsNullOrEmpty(actorName) && SingletonMonoBehaviour<RunBhv>.HasInstance(false))
                    {
                        var queryResult = QueryActorInstanceWithClass.Trigger(SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.m_StoryActorDataId);
                        if (queryResult.m_ActorInstance != null)
                        {
                            actorName = queryResult.m_ActorInstance.ActorName;
                        }
                    }

                    m_DataContextBhv.SetStringValue("actor_name", actorName);
                    m_DataContextBhv.SetColorValue("actor_name_colour", new Color(0.67f, 0.6f, 0.37f));

                    m_DataContextBhv.SetSpriteValue("actor_portrait", actorResource.m_CombatBarPortrait);
                }
                else
                {
                    Debug.LogWarning("Actor display not implemented for enemies.");
                }
            }
        }

        /// <summary>
        /// True only while the selection widget is in ACTOR_SELECT and the owner of the selected
        /// skill exists and still accepts input.
        /// </summary>
        public bool IsSelectingSkillTarget
        {
            get
            {
                if (m_skillSelectionBhv.CurrentInputState == SkillSelectionBhv.InputState.ACTOR_SELECT)
                {
                    var actor = SingletonMonoBehaviour<LibraryActors>.Instance.GetLibraryElement(m_selectedSkillActorGuid);
                    if (actor != null && actor.Controller.GetIsInputValid())
                    {
                        return true;
                    }
                }

                return false;
            }
        }


        /// <summary>
        /// Set when the selected skill, or the skill still selected when the bar is repopulated,
        /// has m_IsAlwaysInput. Cleared in InitUI and when a skill presentation begins.
        /// </summary>
        public bool IsAlwaysInputSkillActive
        {
            get { return m_isAlwaysInputSkill; }
        }

        /// <summary>
        /// Appended to by SetStatPreviews from each preview's TargetConditionValidEffectIds and
        /// never cleared there. It is emptied on actor hover exit and at skill presentation.
        /// GetCombatTargetConditionalEffectIds hands out this same list object.
        /// </summary>
        List<string> m_targetConditionalEffectedIds = new List<string>();
        List<GameObject> m_skillTargetsCreated = new List<GameObject>();

        /// <summary>
        /// Zero is written into these guid fields to mean none, and a null skill id means none.
        /// </summary>
        private uint m_activeActorGuid;
        private uint m_hoveredActorGuid;
        private string m_hoveredSkillId;
        private string m_selectedSkillId;
        private uint m_selectedSkillActorGuid;
        /// <summary>
        /// Recomputed on every presentation state change. It is true only in IDLE outside an enemy
        /// AI turn, and actor hover is ignored while it is false.
        /// </summary>
        private bool m_canShowSkillPreview;
        private GameObject m_spawnedEnemyNameVfx;
        /// <summary>
        /// Set once valid skills are calculated or the populate coroutine finishes, and cleared at
        /// APPLY_SKILL. Actor hover is ignored until it is set again.
        /// </summary>
        private bool m_populatedSkillBar = false;

        /// <summary>
        /// The hover bark and the actor it belongs to. They are reset together, so a new bark can
        /// be spawned only after the old one has been dismissed.
        /// </summary>
        private BarkInstanceBhv m_hoverBark = null;
        private uint m_hoverBarkActorGuid = 0;

        private bool m_isAlwaysInputSkill = false;

        public override void PreInitUI()
        {
            base.PreInitUI();
        }

        /// <summary>
        /// Resets the selection and hover state and hides every panel. The visibility calls come
        /// before RefreshSkillBackground because the background reads whether m_skillInfoGO is
        /// active.
        /// </summary>
        public override void InitUI()
        {
            base.InitUI();
            m_combatSelectOnEmptyBhv.SetGameObjectToAutoSelect(null);

            m_isAlwaysInputSkill = false;

            m_hoveredActorGuid = 0;
            m_hoveredSkillId = null;
            m_selectedSkillActorGuid = 0;
            m_selectedSkillId = null;

            m_skillPositions.Init();
            m_skillSelectionBhv.SelectedActor = null;

            SetSkillStatsVisible(false);
            SetSkillPreviewStatsVisible(false);
            SetEnemyStatsFromTargetVisible(false);
            SetEnemyResistancesVisible(false);
            SetActorPortraitVisible(false);

            RefreshSkillBackground();

            // Init this to be empty so templates don't show up late.
            m_DataContextBhv.SetStringValue("invalid_skill_label", string.Empty);

            // Routes through the setter's null branch, which also zeroes m_activeActorGuid.
            ActorDisplay = null;
        }

        public override void DestroyUI()
        {
            base.DestroyUI();
        }

        /// <summary>
        /// All handlers are added with the same arguments, and RemoveListeners mirrors each one. A
        /// new handler must be added in both methods, or it stays subscribed after teardown.
        /// </summary>
        protected override void AddInitListeners()
        {
            base.AddInitListeners();

            EventManager.AddListener<EventActorControllerCalculatedValidSkills>(HandleEventActorControllerCalculatedValidSkills, false, -1000);
            EventManager.AddListener<EventSkillSelectionChanged>(HandleEventSkillSelectionChanged, false, -1000);
            EventManager.AddListener<EventActorSelectionHoverChanged>(HandleEventActorSelectionHoverChanged, false, -1000);
            EventManager.AddListener<EventSkillSelectionHoverChanged>(HandleEventSkillSelectionHoverChanged, false, -1000);
            EventManager.AddListener<EventCombatSkillPresentation>(HandleOnEventCombatSkillPresentation, false, -1000);
            EventManager.AddListener<EventSelectActor>(HandleEventSelectActor, false, -1000);
            EventManager.AddListener<EventGameOver>(HandleEventGameOver, false, -1000);
            EventManager.AddListener<EventActOutApplied>(HandleEventActOutApplied, false, -1000);

            // The selection widget's input listeners follow this element's listener lifecycle and
            // are removed in RemoveListeners.
            m_skillSelectionBhv.AddInputListeners();
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            EventManager.RemoveListener<EventActorControllerCalculatedValidSkills>(HandleEventActorControllerCalculatedValidSkills);
            EventManager.RemoveListener<EventSkillSelectionChanged>(HandleEventSkillSelectionChanged);
            EventManager.RemoveListener<EventActorSelectionHoverChanged>(HandleEventActorSelectionHoverChanged);
            EventManager.RemoveListener<EventSkillSelectionHoverChanged>(HandleEventSkillSelectionHoverChanged);
            EventManager.RemoveListener<EventCombatSkillPresentation>(HandleOnEventCombatSkillPresentation);
            EventManager.RemoveListener<EventSelectActor>(HandleEventSelectActor);
            EventManager.RemoveListener<EventGameOver>(HandleEventGameOver);
            EventManager.RemoveListener<EventActOutApplied>(HandleEventActOutApplied);
            m_skillSelectionBhv.RemoveInputListeners();
        }

        /// <summary>
        /// Game over, OUTRO, DUNGEON_CONFIRM and OnBossEnd all deactivate the bar, so it is
        /// switched back on here.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // Must update the visible state since multiple combats now reuse it
            gameObject.SetActive(true);
        }

        /// <summary>
        /// When we get event that when the turn order has been recalculated and when we can
        /// show the active characters portrait.
        /// </summary>
        private void HandleEventActorControllerCalculatedValidSkills(EventActorControllerCalculatedValidSkills calculateValidSkillsEvent)
        {
            // Stale skill stats are hidden before the selection widget is pointed at the
            // performer. The populated flag lets actor hover previews through, and
            // SetStartTurnActorDisplays then picks the portrait or enemy view.
            SetSkillStatsVisible(false);

            var actor = SingletonMonoBehaviour<LibraryActors>.Instance.GetLibraryElement(calculateValidSkillsEvent.m_PerformerActorGuid);
            m_skillSelectionBhv.SelectedActor = actor;
            m_populatedSkillBar = true;

            SetStartTurnActorDisplays();
        }

        /// <summary>
        /// On selection, it records the skill and its owner and enters always-input mode when the
        /// skill asks for it, then shows the skill. On deselection, it clears the selection,
        /// restores the stats of any hovered skill, and hides the preview stats only when a team-0
        /// actor deselected.
        /// </summary>
        private void HandleEventSkillSelectionChanged(EventSkillSelectionChanged evt)
        {
            if (evt.m_IsSelected)
            {
                m_selectedSkillActorGuid = evt.m_ActorGuid;
                m_selectedSkillId = evt.m_SkillId;

                bool isAlwaysInputSkill = false;
                // An empty skill id is never looked up, so it counts as not always-input.
                if (!string.IsNullOrEmpty(m_selectedSkillId))
                {
                    isAlwaysInputSkill = SingletonMonoBehaviour<LibraryActorDataSkills>.Instance.GetLibraryElement(m_selectedSkillId).m_IsAlwaysInput;
                }

                if (isAlwaysInputSkill)
                {
                    // Takes the first guid of team 0's actor list. That actor's hitbox becomes the
                    // auto-select object while the always-input skill stays selected.
                    var playerTeam = QueryTeamActors.Trigger(0, true);
                    if (playerTeam.m_TeamActorGuids != null)
                    {
                        uint heroActorGuid = playerTeam.m_TeamActorGuids[0];
                        m_combatSelectOnEmptyBhv.SetGameObjectToAutoSelect(CombatUiBhv.Instance.GetActorInfo(heroActorGuid).GetHitboxObj());
                    }
                    // HandleOnEventCombatSkillPresentation turns this back off and clears the
                    // auto-select object.
                    CombatUiBhv.Instance.ToggleAlwaysInputSkill(true);
                }

                m_isAlwaysInputSkill = isAlwaysInputSkill;

                ShowSelectedSkill();
            }
            else
            {
                m_selectedSkillActorGuid = 0;
                m_selectedSkillId = null;

                // This will erase the hover from skill selection removal if not quick enough
                if (m_hoveredSkillId != evt.m_SkillId)
                {
                    if (!string.IsNullOrEmpty(m_hoveredSkillId))
                    {
                        var actorSkillData = SingletonMonoBehaviour<LibraryActorDataSkills>.Instance.GetLibraryElement(m_hoveredSkillId);
                        SetSkillStats(actorSkillData);
                    } 
                    else
                    {
                        SetSkillStatsVisible(false);
                    }
                }

                // Enemy deselections leave the preview numbers untouched.
                var source = SingletonMonoBehaviour<LibraryActors>.Instance.GetLibraryElement(evt.m_ActorGuid);
                if (source.TeamIndex == 0)
                {
                    SetSkillPreviewStatsVisible(false);
                }
            }
        }

        /// <summary>
        /// Needs both a skill id and an owner guid. A team-0 owner that accepts input gets the full
        /// stats and a forced preview. For any other owner, the skill stats and resistances are
        /// hidden and the party roster is scanned in order; the first member the skill targets
        /// becomes the portrait. If no member is targeted, the portrait is left unchanged.
        /// </summary>
        private void ShowSelectedSkill()
        {
            if (!string.IsNullOrEmpty(m_selectedSkillId) && m_selectedSkillActorGuid.IsValid())
            {
                var actor = SingletonMonoBehaviour<LibraryActors>.Instance.GetLibraryElement(m_selectedSkillActorGuid);

                // We should not show this for enemies, they manage display their own way
                if (actor.TeamIndex == 0 && actor.Controller.GetIsInputValid())
                {
                    var actorSkillData = SingletonMonoBehaviour<LibraryActorDataSkills>.Instance.GetLibraryElement(m_selectedSkillId);

                    SetSkillStats(actorSkillData);
                    // The forced query picks up an actor that was hovered before the skill was
                    // chosen, so its preview appears without moving the pointer.
                    SetStatPreviews(true);
                    SetSkillStatsVisible(true);
                }
                else
                {

                    SetEnemyResistancesVisible(false);

                    SetSkillStatsVisible(false);
                    //Get first targeted party member
                    var partyGuids = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
                    foreach (var guid in partyGuids)
                    {
                        var inputInvalreason = QueryIsSelectedSkillTarget.Trigger(m_selectedSkillActorGuid, guid);
                        if (inputInvalreason.m_IsValidTarget)
                        {
                            SetActorPortraitVisible(true);
                            // The setter only updates the display for a team-0 or INPUT-controlled
                            // actor and logs a warning for anything else.
                            ActorDisplay = SingletonMonoBehaviour<LibraryActors>.Instance.GetLibraryElement(guid);
                            break;
                        }
                    }
                }
            }
            else
            {
                SetSkillStatsVisible(false);
            }
        }

        /// <summary>
        /// Does nothing when no bark is showing. Otherwise it releases the bark's indefinite hold
        /// before dismissing it, then clears both fields so a later hover can spawn a new one.
        /// </summary>
        private void DismissHoverBark()
        {
            if (m_hoverBark != null)
            {
                m_hoverBark.SetIndefinite(false);
                m_hoverBark.Dismiss();
                m_hoverBark = null;
                m_hoverBarkActorGuid = 0;
            }
        }

        /// <summary>
        /// Ignored until previews are allowed and the bar is populated. On hover in, it records the
        /// actor, recomputes previews, and may spawn a lasting bark for an always-input skill. On
        /// hover out, it dismisses the bark, hides the enemy panels for a non-team-0 actor, empties
        /// the conditional-effect list and rebuilds the selected skill's stats.
        /// </summary>
        private void HandleEventActorSelectionHoverChanged(EventActorSelectionHoverChanged evt)
        {
            if (!m_canShowSkillPreview || !m_populatedSkillBar)
            {
                return;
            }
            var hoveredActorGuid = evt.m_ActorBhv.GetActorGuid();
            if (evt.m_IsHovered)
            {
                m_hoveredActorGuid = hoveredActorGuid;
                // The hover guid has just been set, so the query for the hovered actor inside is
                // skipped.
                SetStatPreviews();
                if (hoveredActorGuid != m_hoverBarkActorGuid)
                {
                    DismissHoverBark();
                }

                // A bark spawns only when the selected skill is always-input, no bark is showing,
                // and the hovered actor is a valid target of that skill.
                if (!string.IsNullOrEmpty(m_selectedSkillId)
                    && m_hoverBark == null
                    && SingletonMonoBehaviour<LibraryActorDataSkills>.Instance.GetLibraryElement(m_selectedSkillId).m_IsAlwaysInput)
                {
                    var inputInvalreason = QueryIsSelectedSkillTarget.Trigger(m_selectedSkillActorGuid, hoveredActorGuid);
                    if (inputInvalreason.m_IsValidTarget)
                    {
                        // The key is looked up from "skill_hover_bark", the selected skill id and
                        // the hovered actor's data id.
                        var barkLocKey = LocalizationCascadingLookup.GetLocKey("skill_hover_bark", m_selectedSkillId, evt.m_ActorBhv.ActorInstance.ActorDataId);
                        m_hoverBark = SingletonMonoBehaviour<BarkSpawnerSingleton>.Instance.SpawnBark(hoveredActorGuid, barkLocKey, BarkDisplayType.NEGATIVE, SourceType.SKILL, m_selectedSkillId);
                        // Held open until DismissHoverBark runs or a skill presentation starts.
                        m_hoverBark.SetIndefinite(true);
                        m_hoverBarkActorGuid = hoveredActorGuid;
                    }
                }
            }
            else
            {
                DismissHoverBark();

                var actor = SingletonMonoBehaviour<LibraryActors>.Instance.GetLibraryElement(hoveredActorGuid);
                if (actor.TeamIndex != 0)
                {
                    SetSkillPreviewStatsVisible(false);
                    SetEnemyStatsFromTargetVisible(false);
                    SetEnemyResistancesVisible(false);
                    m_enemyResistHighlighter.ClearHighlights();
                }

                // Emptied before SetSkillStats, so the target labels it rebuilds come after the
                // clear.
                m_targetConditionalEffectedIds.Clear();
                if (!string.IsNullOrEmpty(m_selectedSkillId))
                {
                    var actorSkillData = SingletonMonoBehaviour<LibraryActorDataSkills>.Instance.GetLibraryElement(m_selectedSkillId);
                    SetSkillStats(actorSkillData);
                    EventDehighlightActorTrayToken.Trigger();
                }

                m_hoveredActorGuid = 0;
            }
        }

        /// <summary>
        /// Hover events arrive only from COMBAT sources and are dropped while CombatUiBhv blocks
        /// rollovers. A hovered skill's stats override the selected skill's stats until hover ends.
        /// </summary>
        private void HandleEventSkillSelectionHoverChanged(EventSkillSelectionHoverChanged evt)
        {
            if (CombatUiBhv.Instance.IsUIRolloverBlocked)
            {
                return;
            }

            if (evt.m_sourceType == SourceType.COMBAT)
            {
                if (evt.m_isHovered)
                {
                    m_hoveredSkillId = evt.m_skillId;

                    var actorSkillData = SingletonMonoBehaviour<LibraryActorDataSkills>.Instance.GetLibraryElement(evt.m_skillId);
                    SetSkillStats(actorSkillData);

                    SetSkillStatsVisible(true);
                }
                else
                {
                    m_hoveredSkillId = null;
                    // Clearing this label stops the hovered skill's invalid reason from lingering
                    // after the pointer leaves.
                    m_DataContextBhv.SetStringValue("invalid_skill_label", string.Empty);

                    // We don't want to show anything if neither a skill is selected nor a skill is being hovered over.
                    if (!m_selectedSkillActorGuid.IsValid())
                    {
                        SetSkillStatsVisible(false);
                    }
                    else if (!string.IsNullOrEmpty(m_selectedSkillId))
                    {
                        // When the owner guid is set but the skill id is empty, neither branch
                        // runs and the stats stay as they were.
                        ShowSelectedSkill();
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a skill starts presenting. It drops the hover bark with the same steps as
        /// DismissHoverBark and leaves always-input mode. It hides the skill stats for a non-team-0
        /// performer and clears the token, resistance and conditional-effect highlights left over
        /// from previewing.
        /// </summary>
        private void HandleOnEventCombatSkillPresentation(EventCombatSkillPresentation evt)
        {
            if (m_hoverBark != null)
            {
                m_hoverBark.SetIndefinite(false);
                m_hoverBark.Dismiss();
                m_hoverBark = null;
                m_hoverBarkActorGuid = 0;
            }

            if (m_isAlwaysInputSkill)
            {
                m_isAlwaysInputSkill = false;
                CombatUiBhv.Instance.ToggleAlwaysInputSkill(false);
                m_combatSelectOnEmptyBhv.SetGameObjectToAutoSelect(null);
            }

            var performer = SingletonMonoBehaviour<LibraryActors>.Instance.GetLibraryElement(evt.m_SkillPresentationData.PerformerGuid);
            if (performer.TeamIndex != 0)
            {
                SetSkillStatsVisible(false);
            }

            EventDehighlightActorTrayToken.Trigger();
            m_enemyResistHighlighter.ClearHighlights();
            m_targetConditionalEffectedIds.Clear();
        }

        /// <summary>
        /// Reacts only to selections made without user input. A team-0 actor that the selected
        /// skill targets is shown in the actor display, and enemy targets are ignored.
        /// </summary>
        private void HandleEventSelectActor(EventSelectActor evt)
        {
            if (!evt.m_IsUserInput)
            {
                var targeted = QueryIsSelectedSkillTarget.Trigger(m_selectedSkillActorGuid, evt.m_ActorGuid);
                if (targeted.m_IsValidTarget)
                {
                    var actor = SingletonMonoBehaviour<LibraryActors>.Instance.GetLibraryElement(evt.m_ActorGuid);
                    if (actor.TeamIndex != 0)
                    {
                        return;
                    }

                    ActorDisplay = actor;
                }
            }
        }

        private void HandleEventGameOver(EventGameOver obj)
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Act-outs whose type is marked to clear the skill selection reset the selection, hide the
        /// stats and previews and refresh the widget's buttons. The hovered actor and skill are
        /// left as they were.
        /// </summary>
        private void HandleEventActOutApplied(EventActOutApplied actOutAppliedEvent)
        {
            if (actOutAppliedEvent.m_SourceActOut.Definition.m_Type.m_IsClearSkillSelection)
            {
                m_selectedSkillActorGuid = 0;
                m_selectedSkillId = null;

                SetSkillStatsVisible(false);
                SetSkillPreviewStatsVisible(false);

                m_skillSelectionBhv.ClearSelectedOverlays();
                m_skillSelectionBhv.RefreshButtons();
                EventDehighlightActorTrayToken.Trigger();
            }
        }

        /// <summary>
        /// Does nothing on an enemy AI turn, and the populated flag stays unchanged when no actor
        /// is selected. If the widget is active, it is made invisible first and the show timeline
        /// plays from the start; the routine holds until the director's time reaches its duration.
        /// Only then is the bar marked populated.
        /// </summary>
        private IEnumerator PopulateSkillBarCoroutine()
        {
            if (CommonCombatQueriesUtil.IsAnEnemyAITurn())
            {
                yield break;
            }

            var queryResult = QuerySelectedActor.Trigger();
            var selectedActor = queryResult.SelectedActor;
            if (selectedActor != null)
            {
                PopulateSkillbar(selectedActor);

                SetStartTurnActorDisplays();

                if (m_skillSelectionBhv.IsActive)
                {
                    //anim out first.
                    m_skillSelectionBhv.SetAlpha(0);
                    // The wrap mode is set before Play so that it applies to this playback of the
                    // show timeline.
                    m_SkillBarPlayableDirector.extrapolationMode = DirectorWrapMode.None;
                    PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_SkillBarPlayableDirector);
                    m_SkillBarPlayableDirector.Play(m_ShowSkillBarTimeline);

                    // Yields one frame per check, so the presentation routine wrapping this
                    // coroutine stays unfinished until the show timeline has run its full
                    // duration.
                    while (m_SkillBarPlayableDirector.time < m_SkillBarPlayableDirector.duration)
                    {
                        yield return null;
                    }
                }

                m_populatedSkillBar = true;
            }
        }

        /// <summary>
        /// The always-input check uses the skill still selected from before, and only then does a
        /// player turn clear the selection. A team-0 actor gets the widget if it accepts input.
        /// Another actor also needs a turn type other than END_ROUND. On a player turn the actor's
        /// name and portrait are shown. On any other turn the actor display is cleared and the
        /// acting actor's stats fill the enemy panel.
        /// </summary>
        private void PopulateSkillbar(ActorInstance actor)
        {
            if (!string.IsNullOrEmpty(m_selectedSkillId))
            {
                EventDehighlightActorTrayToken.Trigger();
            }

            SetSkillStatsVisible(false);

            bool isAlwaysInputSkill = false;
            if(!string.IsNullOrEmpty(m_selectedSkillId))
            {
                isAlwaysInputSkill = SingletonMonoBehaviour<LibraryActorDataSkills>.Instance.GetLibraryElement(m_selectedSkillId).m_IsAlwaysInput;
            }

            if(!isAlwaysInputSkill)
            {
                // The banner is kept for an always-input skill and deactivated otherwise.
                m_combatSkillBanner.Deactivate(false);
            }
            else
            {

                var playerTeam = QueryTeamActors.Trigger(0, true);
                if (playerTeam.m_TeamActorGuids != null)
                {
                    uint heroActorGuid = playerTeam.m_TeamActorGuids[0];
                    m_combatSelectOnEmptyBhv.SetGameObjectToAutoSelect(CombatUiBhv.Instance.GetActorInfo(heroActorGuid).GetHitboxObj());
                }
                CombatUiBhv.Instance.ToggleAlwaysInputSkill(true);
            }

            m_isAlwaysInputSkill = isAlwaysInputSkill;

            var isPlayerTurn = actor.TeamIndex == 0;

            ActorInstance skillSelectionActor = null;
            if (isPlayerTurn)
            {
                if(actor.Controller.GetIsInputValid())
                {
                    skillSelectionActor = actor;
                }
            }
            else if(actor.Controller.GetIsInputValid() && actor.Controller.GetCurrentTurnType() != BattleTurnType.END_ROUND)
            {
                skillSelectionActor = actor;
            }

            m_skillSelectionBhv.SelectedActor = skillSelectionActor;

            if (isPlayerTurn)
            {
                m_selectedSkillActorGuid = 0;
                m_selectedSkillId = null;

                m_hoveredSkillId = null;

                ActorDisplay = actor;
            }
            else
            {
                ActorDisplay = null;

                SetEnemyStatsFromTarget(actor, null);
                SetEnemyStatsFromTargetVisible(true);
            }

            SetSkillPreviewStatsVisible(false);

            RefreshSkillBackground();
        }

        private void SetActorPortraitVisible(bool visible)
        {
            m_HeroDisplay.SetActive(visible);
        }
        /// <summary>
        /// m_skillTypeGO is not toggled here; SetSkillStats shows or hides it from the skill's
        /// melee and ranged tags.
        /// </summary>
        private void SetSkillStatsVisible(bool visible)
        {
            m_skillNameGO.SetActive(visible);
            m_skillInfoGO.SetActive(visible);
            m_skillPositions.gameObject.SetActive(visible);
            m_skillTargetLabelPool.gameObject.SetActive(visible);
        }

        private void SetSkillPreviewStatsVisible(bool visible)
        {
            m_attackStatsParent.SetActive(visible);

            // Hiding also stops, rebuilds and rewinds the director, so the next reveal animates
            // from the beginning.
            if (!visible)
            {
                m_attackStatDirector.Stop();
                if (m_attackStatDirector.playableGraph.IsValid())
                {
                    m_attackStatDirector.RebuildGraph();
                }

                PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_attackStatDirector);
            }
        }

        private void SetEnemyStatsFromTargetVisible(bool visible)
        {
            m_EnemyDisplay.SetActive(visible);
            // Resistances are never shown through this path during an enemy AI turn. Callers that
            // want them anyway call SetEnemyResistancesVisible afterwards.
            SetEnemyResistancesVisible(CommonCombatQueriesUtil.IsAnEnemyAITurn() == false && visible);
        }

        private void SetEnemyResistancesVisible(bool visible)
        {
            m_resistancesGO.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Builds the top-bar text while the static icon-description capture is on. It then joins
        /// the captured descriptions into the tooltip and empties the capture list. After that it
        /// fills the positions, the distance tag, the target labels and the invalid-reason label. A
        /// null skill only gets a placeholder name and an empty invalid label.
        /// </summary>
        private void SetSkillStats(ActorDataSkill actorDataSkill)
        {
            if (actorDataSkill != null)
            {
                m_DataContextBhv.SetStringValue("skill_name", SkillDescription.GetNameText(actorDataSkill));

                // Must be switched on before GetTopBarString so the icon descriptions it produces
                // are stored in s_StoredIconDescs. It is switched off again below.
                EffectDescription.s_StoreIconDescs = true;

                ActorInstance activeActor = SingletonMonoBehaviour<LibraryActors>.Instance.GetLibraryElement(m_activeActorGuid);
                var skillDescTopBarString = SkillDescription.GetTopBarString(actorDataSkill, activeActor);

                int numOfActiveItems = 0;
                if (activeActor != null)
                {
                    numOfActiveItems = activeActor.GetItemCountFromSkillId(actorDataSkill.Id);
                }

                // The localized quantity is appended after a space, with no space when the top-bar
                // string is empty. For example, a skill backed by 2 items on the active actor ends
                // with the quantity string formatted with 2.
                if (numOfActiveItems > 0)
                {
                    if (!string.IsNullOrEmpty(skillDescTopBarString))
                    {
                        skillDescTopBarString += " ";
                    }
                    skillDescTopBarString += string.Format(Localization.Instance.GetString("combat_item_display_quantity"), numOfActiveItems);
                }

                m_DataContextBhv.SetStringValue("skill_info", skillDescTopBarString);

                var finalTooltip = string.Empty;
                if (EffectDescription.s_StoreIconDescs)
                {
                    foreach (string desc in EffectDescription.s_StoredIconDescs)
                    {
                        if (!string.IsNullOrEmpty(finalTooltip))
                        {
                            finalTooltip += "\n";
                        }
                        finalTooltip += desc;
                    }
                    // Emptied here so the next skill's descriptions do not mix with this one's.
                    EffectDescription.s_StoredIconDescs.Clear();
                }

                EffectDescription.s_StoreIconDescs = false;

                // The tooltip is filled through a post-start callback that captures this call's
                // own finalTooltip.
                m_TopBarTooltip.AddPostStartCallback(() => 
                {
                    m_TopBarTooltip.Populate(finalTooltip);
                });

                m_skillPositions.PopulateSkillPositionGroups(actorDataSkill);

                // The melee tag is checked first, so a skill tagged both melee and ranged shows as
                // melee.
                if (actorDataSkill.m_Tags.Contains("melee"))
                {
                    m_DataContextBhv.SetSpriteValue("skill_distance_icon", m_meleeSprite);
                    var meleeLocKey = Localization.Instance.GetString("skill_tag_melee");
                    m_skillDistanceText.text = meleeLocKey;

                    m_skillTypeGO.SetActive(true);
                }
                else if (actorDataSkill.m_Tags.Contains("ranged"))
                {
                    m_DataContextBhv.SetSpriteValue("skill_distance_icon", m_rangedSprite);
                    var rangeKey = Localization.Instance.GetString("skill_tag_ranged");
                    m_skillDistanceText.text = rangeKey;

                    m_skillTypeGO.SetActive(true);
                }
                else
                {
                    m_skillTypeGO.SetActive(false);
                }

                RepopulateSkillTargetLabels(actorDataSkill);

                // Validity is checked for the active actor. A null validity type counts as valid
                // and clears the label. An invalid result is looked up under
                // "invalid_skill_reason_" followed by the type's string form.
                var validityResult = QueryIsValidSkill.Trigger(m_activeActorGuid, actorDataSkill.Id);

                if (validityResult.m_ValidityType != null && !validityResult.m_ValidityType.m_IsValid)
                {
                    var locKey = string.Format("invalid_skill_reason_{0}", validityResult.m_ValidityType);
                    var locString = Localization.Instance.GetString(locKey);
                    m_DataContextBhv.SetStringValue("invalid_skill_label", locString);
                }
                else
                {
                    m_DataContextBhv.SetStringValue("invalid_skill_label", string.Empty);
                }
            }
            else
            {
                m_DataContextBhv.SetStringValue("invalid_skill_label", string.Empty);
                m_DataContextBhv.SetStringValue("skill_name", "MISSING ACTOR DATA SKILL");
            }
        }

        /// <summary>
        /// Earlier panels are always recycled first. New ones are built only when the active actor
        /// has a controller and a non-null turn type, accepts input, and is not in END_ROUND.
        /// Otherwise the labels simply stay empty.
        /// </summary>
        private void RepopulateSkillTargetLabels(ActorDataSkill actorDataSkill)
        {
            ClearCreatedSkillTargets();
            bool showTargets = false;
            var activeAction = SingletonMonoBehaviour<LibraryActors>.Instance.GetLibraryElement(m_activeActorGuid);
            if (activeAction != null)
            {
                var activeCombat = activeAction.Controller;
                if (activeCombat != null)
                {
                    var turnType = activeCombat.GetCurrentTurnType();
                    if(turnType != null)
                    {
                        showTargets = activeCombat.GetIsInputValid() && turnType != BattleTurnType.END_ROUND;
                    }
                }
            }

            if (showTargets)
            {
                List<System.Tuple<string, string>> targetTuples = SkillDescription.GetResultStringsAndTooltipsByTargetType(actorDataSkill, m_activeActorGuid);
                for (int i = 0; i < targetTuples.Count; i++)
                {
                    GameObject targetPanel = m_skillTargetLabelPool.Spawn(m_skillTargetLabelPool.transform);
                    // Child 1 is shown on every panel except the first.
                    targetPanel.transform.GetChild(1).gameObject.SetActive(i > 0);
                    targetPanel.GetComponentInChildren<TextMeshProUGUI>().text = targetTuples[i].Item1;

                    var textTooltip = targetPanel.GetComponent<Tooltips.TextTooltipBhv>();
                    var tooltipString = targetTuples[i].Item2;
                    // Each iteration captures its own tooltipString and textTooltip, so every
                    // panel gets its own text once it has started.
                    textTooltip.AddPostStartCallback(() => 
                    {
                        textTooltip.Populate(tooltipString);
                    });
                    // Sibling index i keeps the panels in the order of the returned tuples.
                    targetPanel.transform.SetSiblingIndex(i);
                    m_skillTargetsCreated.Add(targetPanel);
                }
                // The container is switched off and on again before the layout is rebuilt
                // immediately, so the new panels are laid out this frame.
                m_skillTargetLabelPool.gameObject.SetActive(false);
                m_skillTargetLabelPool.gameObject.SetActive(true);

                LayoutRebuilder.ForceRebuildLayoutImmediate(m_skillTargetLabelPool.transform.GetComponent<RectTransform>());
            }
        }

        private void ClearCreatedSkillTargets()
        {
            foreach (var createGo in m_skillTargetsCreated)
            {
                m_skillTargetLabelPool.Recycle(createGo);
            }
            m_skillTargetsCreated.Clear();
        }

        /// <summary>
        /// Resets the stat colours, clears the token highlights and queries previews for the
        /// selected skill against the hovered actor. It highlights the tokens and heals each
        /// preview touches, fills the hit, crit and damage numbers and the target's resistances,
        /// and rebuilds the target labels when conditional effects turn up. With no valid preview,
        /// it falls back to the bare enemy view with dash placeholders.
        /// </summary>
        private void SetStatPreviews(bool forceHoverQuery = false)
        {
            // The hovered actor is queried when none is recorded or a refresh is forced. A failed
            // query leaves the recorded guid unchanged.
            if (m_hoveredActorGuid.IsValid() == false || forceHoverQuery)
            { 
                var queryHovered = QueryHoveredActor.Trigger(true);
                if (queryHovered.m_actorGuid.IsValid())
                {
                    m_hoveredActorGuid = queryHovered.m_actorGuid;
                }
            }

            m_DataContextBhv.SetColorValue("stat_preview_colour", m_attackStatInactiveColour);
            m_DataContextBhv.SetColorValue("stat_glow_colour", m_attackStatGlowInactiveColour);

            bool isValidAction = false;
            var selectedActorSkill = SingletonMonoBehaviour<LibraryActors>.Instance.GetLibraryElement(m_selectedSkillActorGuid);
            if (selectedActorSkill != null)
            {
                // The action counts only while the skill's owner accepts input and is not in
                // END_ROUND.
                isValidAction = selectedActorSkill.Controller.GetIsInputValid() && selectedActorSkill.Controller.GetCurrentTurnType() != BattleTurnType.END_ROUND;
            }

            // Old highlights are cleared before the query, so only this preview's tokens stay lit.
            EventDehighlightActorTrayToken.Trigger();
            var skillPreviewQuery = QuerySkillPreview.Trigger(m_selectedSkillActorGuid, m_selectedSkillId, m_hoveredActorGuid);
            if (skillPreviewQuery.IsValid && isValidAction)
            {
                foreach (var skillPreview in skillPreviewQuery.m_SkillPreviews)
                {
                    if(skillPreview.PerformerAttemptedTokenConsumeIds.Count > 0)
                    {
                        EventHighlightActorTrayToken.Trigger(skillPreview.m_PerformerActorGuid, skillPreview.PerformerAttemptedTokenConsumeIds, true);
                    }

                    if(skillPreview.TargetAttemptedTokenConsumeIds.Count > 0)
                    {
                        EventHighlightActorTrayToken.Trigger(skillPreview.m_TargetActorGuid, skillPreview.TargetAttemptedTokenConsumeIds, true);
                    }

                    if (skillPreview.TargetTokenRemoveIds.Count > 0)
                    {
                        EventHighlightActorTrayToken.Trigger(skillPreview.m_TargetActorGuid, skillPreview.TargetTokenRemoveIds, true);
                    }

                    if(skillPreview.TargetTokenRemoveTags.Count > 0)
                    {
                        // Tags are passed with false where the id lists pass true.
                        EventHighlightActorTrayToken.Trigger(skillPreview.m_TargetActorGuid, skillPreview.TargetTokenRemoveTags, false);
                    }

                    // The guard's tokens are highlighted and the guard link is triggered only when
                    // a guard exists and has tokens to consume.
                    if (skillPreview.m_GuardingActorGuid.IsValid() 
                        && skillPreview.GuardAttemptedTokenConsumeIds.Count > 0)
                    {
                        EventHighlightActorTrayToken.Trigger(skillPreview.m_GuardingActorGuid, skillPreview.GuardAttemptedTokenConsumeIds, true);
                        EventGuardingActorHighlight.Trigger(skillPreview.m_TargetActorGuid, skillPreview.m_GuardingActorGuid);
                    }

                    if(skillPreview.m_TargetHealthHealBase > 0f || skillPreview.m_TargetHealthHealRange > 0f)
                    {
                        EventActorHealthHealPreview.Trigger(skillPreview.m_TargetActorGuid, skillPreview.m_TargetHealthHealBase, skillPreview.m_TargetHealthHealRange);
                    }

                    // The list is appended to without being cleared, so repeated previews add up
                    // until hover ends or a skill presents.
                    if(skillPreview.TargetConditionValidEffectIds.Count > 0 && m_selectedSkillId != null)
                    {
                        ListUtils.AddRange(m_targetConditionalEffectedIds, skillPreview.TargetConditionValidEffectIds);
                    }

                    // Stat numbers are shown only for target results from the selecting actor that
                    // involve the hovered actor, either directly or as the guard.
                    if (skillPreview.m_ResultType == SkillCalculation.ResultType.TARGET && skillPreview.m_PerformerActorGuid == m_selectedSkillActorGuid)
                    {
                        if (skillPreview.m_TargetActorGuid == m_hoveredActorGuid
                            || skillPreview.m_GuardingActorGuid == m_hoveredActorGuid)
                        {
                            bool hasStats = false;
                            if (skillPreview.m_IsToHitValid)
                            {
                                m_attackStatsHitChanceGO.SetActive(true);

                                // The first decimal of the percentage is rounded with "F0". A
                                // chance of 0.125 gives 12.5 and displays "12.5%". If the first
                                // decimal rounds to "0" or "10", as for 12.04 or 12.96, the whole
                                // number is shown instead, here 12% and 13%.
                                float percentage = skillPreview.m_ToHitChance * 100;
                                string pointString = ((percentage % 1) * 10).ToString("F0");
                                if ((percentage % 1) > 0 && pointString != "0" && pointString != "10")
                                {
                                    string hitChangeString = string.Format("{0}.{1}", Mathf.FloorToInt(percentage), pointString);
                                    m_DataContextBhv.SetStringValue(
                                        "hit_chance", 
                                        string.Format("{0}%\n{1}", 
                                            hitChangeString, 
                                            Localization.Instance.GetString("attack_stats_hit_chance")));
                                }
                                else
                                {
                                    m_DataContextBhv.SetStringValue(
                                        "hit_chance", 
                                        string.Format("{0}%\n{1}", 
                                            MathUtils.RoundToInt(skillPreview.m_ToHitChance * 100), 
                                            Localization.Instance.GetString("attack_stats_hit_chance")));
                                }
                                hasStats = true;
                            }
                            else
                            {
                                m_attackStatsHitChanceGO.SetActive(false);
                            }

                            if (skillPreview.m_IsCritValid)
                            {
                                m_attackStatsCritChanceGO.SetActive(true);
                                float percentage = skillPreview.m_CritChance * 100;
                                // The remainder is cast to decimal and the digits are truncated,
                                // not rounded, to two places.
                                decimal remainder = (decimal)percentage % 1;
                                int pointString = (int)(remainder * 100);
                                // Remainders that truncate to 0 or to 99 and above fall back to a
                                // rounded whole number, so values like 12.999 show "13%" and not
                                // "12.99%". A value such as 12.05 gives 5, so it displays "12.05".
                                if (percentage % 1 > 0 && pointString > 0 && pointString < 99)
                                {
                                    string pointFormat = string.Format("{0}.{1:D2}", Mathf.FloorToInt(percentage), pointString);
                                    m_DataContextBhv.SetStringValue(
                                        "crit_chance", 
                                        string.Format("{0}%\n{1}", 
                                            pointFormat, 
                                            Localization.Instance.GetString("attack_stats_crit_chance")));
                                }
                                else
                                {
                                    m_DataContextBhv.SetStringValue(
                                        "crit_chance", 
                                        string.Format("{0}%\n{1}", 
                                            MathUtils.Round(Mathf.Clamp(skillPreview.m_CritChance, 0.0f, 1.0f) * 100), 
                                            Localization.Instance.GetString("attack_stats_crit_chance")));
                                }
                            }
                            else
                            {
                                m_attackStatsCritChanceGO.SetActive(false);
                            }

                            if (skillPreview.m_IsDamageValid)
                            {
                                m_attackStatsDamageGO.SetActive(true);
                                // A crit chance of 1 or more shows the single crit damage value.
                                // Anything less shows the range from low to high.
                                if (skillPreview.m_CritChance >= 1.0f)
                                {
                                    m_DataContextBhv.SetStringValue(
                                        "damage_amt", 
                                        string.Format("{0}\n{1}", 
                                            skillPreview.m_CritDamage, 
                                            Localization.Instance.GetString("attack_stats_damage")));
                                }
                                else
                                {
                                    m_DataContextBhv.SetStringValue(
                                        "damage_amt", 
                                        string.Format("{0}-{1}\n{2}", 
                                            skillPreview.m_DamageLow, 
                                            skillPreview.m_DamageHigh, 
                                            Localization.Instance.GetString("attack_stats_damage")));
                                }
                                // Only a preview with valid damage turns the stat colours active.
                                m_DataContextBhv.SetColorValue("stat_preview_colour", m_attackStatActiveColour);
                                m_DataContextBhv.SetColorValue("stat_glow_colour", m_attackStatGlowActiveColour);
                                hasStats = true;
                            }
                            else
                            {
                                m_attackStatsDamageGO.SetActive(false);
                            }

                            if (skillPreview.HasResistanceStatValues)
                            {
                                var targetActor = SingletonMonoBehaviour<LibraryActors>.Instance.GetLibraryElement(skillPreview.m_TargetActorGuid);
                                SetEnemyResistancesVisible(true);
                                SetEnemyStatsFromTarget(targetActor, skillPreview);
                                SetEnemyStatsFromTargetVisible(true);
                                // The resistance panel is filled whenever the preview has
                                // resistance values, but highlights are applied only when the
                                // target's list is non-empty.
                                if (skillPreview.TargetResistanceStatValues.Count > 0)
                                {
                                    m_enemyResistHighlighter.HighlightResistances(targetActor, skillPreview.TargetResists);
                                }
                            }
                            // The panel is shown and its director played only when one of the stat
                            // branches above set hasStats.
                            if (hasStats)
                            {
                                SetSkillPreviewStatsVisible(true);
                                m_attackStatDirector.Play();
                            }
                        }
                    }
                }
                // Target labels are rebuilt once after the loop, after every preview has added its
                // conditional effects.
                if (m_targetConditionalEffectedIds.Count > 0 && m_selectedSkillId != null)
                {
                    ActorDataSkill actorDataSkill = SingletonMonoBehaviour<LibraryActorDataSkills>.Instance.GetLibraryElement(m_selectedSkillId);
                    RepopulateSkillTargetLabels(actorDataSkill);
                }
            }
            else
            {
                var hoverActorInstance = SingletonMonoBehaviour<LibraryActors>.Instance.GetLibraryElement(m_hoveredActorGuid);
                // Only non-team-0 actors whose class is marked combat-hoverable get the bare enemy
                // view. When no skill is selected, the preview panel is left as it was.
                if (hoverActorInstance != null
                    && hoverActorInstance.TeamIndex != 0 
                    && hoverActorInstance.ActorDataClass.m_IsCombatHoverable)
                {
                    SetEnemyStatsFromTarget(hoverActorInstance, null);
                    SetEnemyStatsFromTargetVisible(true);
                    SetEnemyResistancesVisible(true);

                    // With a skill selected and a valid action but no usable preview, all three
                    // stats show a dash.
                    if (!string.IsNullOrEmpty(m_selectedSkillId) && isValidAction)
                    {
                        m_attackStatsDamageGO.SetActive(true);
                        m_attackStatsCritChanceGO.SetActive(true);
                        m_attackStatsHitChanceGO.SetActive(true);
                        m_DataContextBhv.SetStringValue(
                            "hit_chance", 
                            "-\n" + Localization.Instance.GetString("attack_stats_hit_chance"));
                        m_DataContextBhv.SetStringValue(
                            "damage_amt", 
                            "-\n" + Localization.Instance.GetString("attack_stats_damage"));
                        m_DataContextBhv.SetStringValue(
                            "crit_chance", 
                            "-\n" + Localization.Instance.GetString("attack_stats_crit_chance"));
                        SetSkillPreviewStatsVisible(true);
                        m_attackStatDirector.Play();
                    }
                }
                else
                {
                    SetSkillPreviewStatsVisible(false);
                }
            }

            RefreshSkillBackground();
        }

        /// <summary>
        /// Accepts a null skillPreview, which every caller other than SetStatPreviews passes. The
        /// portrait comes from the target's own resource. An unnamed target uses its localized data
        /// id. Any previous name VFX is destroyed before a new one spawns, and a boss blessing
        /// shows the run boss's small blessing sprite.
        /// </summary>
        private void SetEnemyStatsFromTarget(ActorInstance target, SkillCalculation.ActorResult.SkillPreview skillPreview)
        {
            var targetActor = target;

            var resource = Singleton<ResourceDatabaseActors>.Instance.GetResource(target.ActorDataId);
            m_DataContextBhv.SetSpriteValue("enemy_portrait", resource.m_CombatBarPortrait);
             
            m_enemyNameText.text = !string.IsNullOrEmpty(target.ActorName) ? target.ActorName : Localization.Instance.GetString(target.ActorDataId);

            var academicViewPromptEnabled = target.ActorDataClass == null || target.ActorDataClass.m_IsBattleComplete;
            m_academicViewButtonPrompt.SetActive(academicViewPromptEnabled == false);

            if (resource.m_CombatEnemyFontMaterialOverride != null)
            {
                m_enemyNameText.fontSharedMaterial = resource.m_CombatEnemyFontMaterialOverride;
            }
            else
            {
                m_enemyNameText.fontSharedMaterial = Localization.Instance.GetLanguage().IsFallbackReliant ? m_cjkEnemyNameMaterial : m_defaultEnemyNameMaterial;
            }

            if (m_spawnedEnemyNameVfx != null)
            {
                Destroy(m_spawnedEnemyNameVfx);
                m_spawnedEnemyNameVfx = null;
            }

            var hasBlessing = targetActor.BossModifier != null;
            var hasNameVfx = false;
            if (hasBlessing)
            {
                var bossId = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.m_Id;
                var bossResource = CombatUiBhv.Instance.BossDatabase.GetResource(bossId);
                m_DataContextBhv.SetSpriteValue("blessed_icon", bossResource.m_BlessingSprite_Small);
                m_blessedEnemyNameVfx.SetActive(true);

                hasNameVfx = true;

                // The boss resource is released right after its sprite is read.
                CombatUiBhv.Instance.BossDatabase.CleanAssetReference(bossId);
            }
            else
            {
                m_blessedEnemyNameVfx.SetActive(false);
            }
            m_enemyBlessingObj.SetActive(hasBlessing);

            if(resource.m_CombatEnemyNameVfxSpawn != null)
            {
                m_spawnedEnemyNameVfx = Instantiate(resource.m_CombatEnemyNameVfxSpawn, m_enemyNameVfxContainer);
                hasNameVfx = true;
            }

            // The name text's LayoutElement is turned off whenever either kind of name VFX is
            // present.
            m_enemyNameText.GetComponent<LayoutElement>().enabled = !hasNameVfx;

            // Tags with no localization are skipped and the rest are joined with the localized
            // separator. With no data class, monster_type keeps its previous value.
            if (targetActor.ActorDataClass != null)
            {
                var potentialTags = targetActor.ActorDataClass.GetPotentialTags();
                string monsterTypes = null;
                foreach (var tag in potentialTags)
                {
                    var tagLoc = Localization.Instance.TryGetString("tag_" + tag);
                    if (tagLoc != null)
                    {
                        if (!string.IsNullOrEmpty(monsterTypes))
                        {
                            monsterTypes += Localization.Instance.GetString("monster_tag_seperator");
                        }
                        monsterTypes += tagLoc;
                    }
                }
                m_DataContextBhv.SetStringValue("monster_type", monsterTypes);
            }

            // HP is truncated to int before both the label and the bar. Displayed HP of 37.8 out
            // of 120 shows "37" and fills 37/120, about 0.31.
            int actorHealth = (int)targetActor.DisplayedHp;
            int actorHealthMax = (int)targetActor.DisplayedHpMax;
            m_DataContextBhv.SetStringValue("enemy_health_label", string.Format(Localization.Instance.GetString("enemy_stats_hp"), actorHealth, actorHealthMax));

            float health = actorHealth;
            float healthMax = actorHealthMax;
            float fill = health / healthMax;
            m_enemyHealthBar.value = fill;

            int speed = (int)targetActor.GetClampedStatValue(ActorStatType.SPEED);
            m_DataContextBhv.SetIntValue("enemy_speed", speed);

            ActorDataContextUtil.PopulateStatsDataContextFromActor(m_enemyDataContext, targetActor, skillPreview);
        }

        /// <summary>
        /// Hides every panel and detaches the widget's actor before the skill plays, and returns no
        /// routine.
        /// </summary>
        public CombatPresentationRoutine BeforeSkillPresentation(IList<SkillPresentationData> skillPresentationData)
        {
            SetEnemyStatsFromTargetVisible(false);
            SetActorPortraitVisible(false);
            SetSkillStatsVisible(false);
            SetSkillPreviewStatsVisible(false);

            RefreshSkillBackground();
            m_skillSelectionBhv.SelectedActor = null;
            return null;
        }

        /// <summary>
        /// Repeats the widget detach and stats hide as the presentation starts, so nothing
        /// selectable shows during the skill.
        /// </summary>
        public void StartSkillPresentation(IList<SkillPresentationData> skillPresentations, CombatPresentationBhv combatPresentation)
        {
            m_skillSelectionBhv.SelectedActor = null;

            SetSkillStatsVisible(false);

            RefreshSkillBackground();
        }

        public CombatPresentationRoutine AfterSkillPresentation(IList<SkillPresentationData> skillPresentationData)
        {
            return null;
        }

        /// <summary>
        /// Ignored outside play mode. The preview flag is refreshed on every state change. The
        /// switch handles per-state cleanup. The three beat checks after it are independent of the
        /// switch and of each other, so one state can queue several routines.
        /// </summary>
        public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
        {
            if (!Application.IsPlaying(this))
            {
                return;
            }

            m_canShowSkillPreview = enterState == CombatPresentationState.IDLE && !CommonCombatQueriesUtil.IsAnEnemyAITurn();
            switch (enterState)
            {
                case CombatPresentationState.BEFORE_TURN:
                    SetActorPortraitVisible(false);
                    SetEnemyStatsFromTargetVisible(false);
                    SetEnemyResistancesVisible(false);

                    PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_EnemyStatsDisplayTimeline);
                    break;
                case CombatPresentationState.IDLE:
                    {
                        var queryResult = QuerySelectedActor.Trigger();
                        // On an enemy AI turn, the acting actor's stats fill the enemy panel.
                        // Otherwise previews are recomputed against whatever is hovered now.
                        if (CommonCombatQueriesUtil.IsAnEnemyAITurn() && queryResult.SelectedActor != null)
                        {
                            SetEnemyStatsFromTarget(queryResult.SelectedActor, null);
                            SetEnemyStatsFromTargetVisible(true);
                        }
                        else
                        {
                            SetStatPreviews(true);
                        }

                        break;
                    }
                case CombatPresentationState.APPLY_SKILL:
                    m_DataContextBhv.SetStringValue("invalid_skill_label", string.Empty);

                    m_populatedSkillBar = false;
                    m_skillSelectionBhv.SelectedActor = null;
                    
                    // Clearing the selection is left to the queued routine and not done here, and
                    // the populated flag drops immediately so hovers are ignored until the bar is
                    // refilled.
                    combatPresentationBhv.AddRoutine(new CombatPresentationRoutine(PlayEndOfTurnCleanup(), "CombatInterfaceBar End of Turn", gameObject, -1000));
                    break;
                case CombatPresentationState.AFTER_TURN:
                    m_skillSelectionBhv.SelectedActor = null;
                    SetSkillStatsVisible(false);
                    break;
                case CombatPresentationState.OUTRO:
                case CombatPresentationState.DUNGEON_CONFIRM:
                    {
                        gameObject.SetActive(false);
                        break;
                    }
                case CombatPresentationState.INTRO:
                    break;
                case CombatPresentationState.NEW_ROUND:
                    break;
                case CombatPresentationState.START_TURN:
                    break;
                case CombatPresentationState.RETREAT:
                    break;
                case CombatPresentationState.POST_OUTRO:
                    break;
            }

            //Routine
            if (m_StartTurnShowUIBeat.combatPresentationState == enterState)
            {
                var beatPlayableDirectorPlayer = new CombatPresentationRoutine(PlayStartTurn(), "Combat Interface Start Turn", gameObject, m_StartTurnShowUIBeat.Priority);
                combatPresentationBhv.AddRoutine(beatPlayableDirectorPlayer);
            }

            if (m_ActivateSkillBarBeat.combatPresentationState == enterState && !CommonCombatQueriesUtil.IsAnEnemyAITurn())
            {
                var beatPlayableDirectorPlayer = new CombatPresentationRoutine(ActivateSkills(), "Active Skills on Bar", gameObject, m_ActivateSkillBarBeat.Priority);
                combatPresentationBhv.AddRoutine(beatPlayableDirectorPlayer);
            }


            // The skill bar is repopulated only when this optional beat is assigned, it is not an
            // enemy AI turn, and the widget is not already active.
            if (m_ReshowSkillBarBeat != null && m_ReshowSkillBarBeat.combatPresentationState == enterState && !CommonCombatQueriesUtil.IsAnEnemyAITurn() && !m_skillSelectionBhv.IsActive)
            {
                var beatPlayableDirectorPlayer = new CombatPresentationRoutine(PopulateSkillBarCoroutine(), "Populate Skill Bar", gameObject, m_ReshowSkillBarBeat.Priority);
                combatPresentationBhv.AddRoutine(beatPlayableDirectorPlayer);
            }

            RefreshSkillBackground();
        }

        /// <summary>
        /// The portrait shows only for a selected actor that accepts input and is not in END_ROUND.
        /// Any other selected actor fills the enemy panel without changing its visibility, and no
        /// selection clears the actor display.
        /// </summary>
        private void SetStartTurnActorDisplays()
        {
            var queryResult = QuerySelectedActor.Trigger();
            var start = queryResult.SelectedActor != null && queryResult.SelectedActor.Controller.GetIsInputValid() && queryResult.SelectedActor.Controller.GetCurrentTurnType() != BattleTurnType.END_ROUND;
            SetActorPortraitVisible(start);
            RefreshSkillBackground();

            if (queryResult.SelectedActor == null)
            {
                ActorDisplay = null;
            }
            else
            {
                if (!start)
                {
                    SetEnemyStatsFromTarget(queryResult.SelectedActor, null);
                }
                else
                {
                    ActorDisplay = queryResult.SelectedActor;
                }
            }
        }

        /// <summary>
        /// The enemy stats timeline is rewound and played, then PopulateSkillBarCoroutine's
        /// enumerator is yielded. On an enemy AI turn that coroutine ends at once.
        /// </summary>
        private IEnumerator PlayStartTurn()
        {
            PlayableDirectorUtil.ResetPlayableDirectorToBeginning(m_EnemyStatsDisplayTimeline);
            m_EnemyStatsDisplayTimeline.Play();

            yield return PopulateSkillBarCoroutine();
        }

        private IEnumerator ActivateSkills()
        {

            bool isAlwaysInputSkill = false;
            

            if(!string.IsNullOrEmpty(m_selectedSkillId))
            {
                isAlwaysInputSkill = SingletonMonoBehaviour<LibraryActorDataSkills>.Instance.GetLibraryElement(m_selectedSkillId).m_IsAlwaysInput;
            }

            if(!isAlwaysInputSkill)
            {
                m_combatSkillBanner.Deactivate(false);
            }

            // A show timeline caught mid-playback, strictly between 0 and its duration, is forced
            // to its end so the activate timeline starts from the fully shown state.
            if (m_SkillBarPlayableDirector.time < m_SkillBarPlayableDirector.duration && m_SkillBarPlayableDirector.time > 0)
            {
                PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_SkillBarPlayableDirector, null, false);
            }

            m_SkillBarPlayableDirector.extrapolationMode = DirectorWrapMode.None;
            m_SkillBarPlayableDirector.Play(m_ActivateSkillBarTimeline);

            // The routine holds until the activation beat's wait finishes.
            yield return m_ActivateSkillBarBeat.WaitForBeat();
        }

        /// <summary>
        /// Waits one yield before clearing the selection and hover state, then hides the portrait
        /// and the enemy panel.
        /// </summary>
        private IEnumerator PlayEndOfTurnCleanup()
        {
            yield return null;

            //Clear selected skill when actor loses turn
            m_selectedSkillActorGuid = 0;
            m_selectedSkillId = null;

            m_hoveredActorGuid = 0;
            m_hoveredSkillId = null;

            RefreshSkillBackground();

            SetActorPortraitVisible(false);
            SetEnemyStatsFromTargetVisible(false);
            
        }

        public void RefreshSkillBackground()
        {
            // Non-short-circuit OR evaluates all three operands. activeInHierarchy means a piece
            // under an inactive parent counts as hidden.
            var foregroundVisible = m_skillInfoGO.activeInHierarchy | m_skillSelectionBhv.gameObject.activeInHierarchy | m_combatSkillBanner.IsActivated();
            m_SkillBackground.SetActive(foregroundVisible);
        }

        public IReadOnlyList<string> GetCombatTargetConditionalEffectIds()
        {
            // The live list is returned, so callers see later additions and clears.
            return m_targetConditionalEffectedIds;
        }

        public void OnBossEnd()
        {
            m_combatSkillBanner.Deactivate(false);
            gameObject.SetActive(false);
        }

        public void SerializedFieldValidationTest()
        {
        }

        /// <summary>
        /// Enabling more-info clears the selected skill and hides its stats before forwarding.
        /// Disabling it only forwards.
        /// </summary>
        public void ToggleMoreInfo(bool moreInforActive)
        {
            if (moreInforActive)
            {
                m_selectedSkillActorGuid = 0;
                m_selectedSkillId = null;

                SetSkillStatsVisible(false);
            }

            m_skillSelectionBhv.ToggleMoreInfo(moreInforActive);
        }
        public void ToggleAlwaysInputSkill(bool alwaysInputActive)
        {
            m_skillSelectionBhv.ToggleMoreInfo(alwaysInputActive);
        }

        /// <summary>
        /// Only alpha changes and the widget stays active, so RefreshSkillBackground still counts
        /// it as visible.
        /// </summary>
        public void SetSkillSectionVisible(bool active)
        {
            float alpha = active ? 1f : 0;
            m_skillSelectionBhv.SetAlpha(alpha);
        }

        public void CancelTargetSelection()
        {
            // Only the skill id is cleared. The owner guid stays set, and ShowSelectedSkill, which
            // needs both, hides the stats.
            m_selectedSkillId = null;
            m_skillSelectionBhv.CancelTargetSelection();
            EventDehighlightActorTrayToken.Trigger();
        }
    }
}
