/*
 * Runs the hero-selection game mode. On entry it moves every party and reserve hero to idle and
 * preloads their art. It then builds a card for each idle hero, plus cards for locked classes and
 * unowned DLC heroes, and shows the chosen hero as a spawned model with stats, description, rank
 * pips, paths and cosmetics. The player fills four roster slots held in m_SelectedActorGuids,
 * where 0 marks an empty slot; SetHeroSelection, the clear methods and the swap keep that list,
 * the slot widgets and the card states in step. The path and party-loadout panels toggle open and
 * closed and lock the other selectables while open. Listeners are added when the mode starts and
 * removed when it exits, and confirming the roster fires the party event and switches the game to
 * driving mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using Cinemachine;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Campaign.Events;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Events;
using Assets.Code.Utils;
using Assets.Code.Presentation;
using Assets.Code.Presentation.Events;
using Assets.Code.Game;
using Assets.Code.UI;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Events;
using Assets.Code.UI.HeroSelect;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Queries;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Profile;
using Assets.Code.UI.Tooltips;
using Assets.Code.Data;
using Assets.Code.Data.Utils;
using Assets.Code.Loadout;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Rules;
using Assets.Code.Inputs;
using Assets.Code.Tests;
using UnityEngine.UI;
using Assets.Code.Platform;
using TMPro;
using Assets.Code.DLC;
using Assets.Code.Unlock;
using Assets.Code.Run;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Campaign 
{
    public class HeroSelectBhv : MonoBehaviour, IGameModeEnterAsyncPreStart, IGameModeEnterStart, IGameModeExitComplete, IMonobehaviourValidationTest, IActorSpawnSource
    {
        /// <summary>
        /// Enabled when the mode starts and disabled when it exits; it is also the one reference
        /// SerializedFieldValidationTest asserts.
        /// </summary>
        [SerializeField]
        [Tooltip("The Camera to enable when the Hero Select game mode starts")]
        private CinemachineVirtualCamera m_DefaultCamera;

        /// <summary>
        /// Handed to CreateActorGameObject as the animator state every spawned hero model starts
        /// in.
        /// </summary>
        [SerializeField]
        private string m_StartingAnimatorState = "idle_neutral";

        [SerializeField]
        private Transform m_SpawnPosition;

        /// <summary>
        /// Reset after each spawn, so a newly selected hero does not inherit the rotation the
        /// player dragged onto the previous model.
        /// </summary>
        [SerializeField]
        private DragRotatingModelBhv m_actorDragRotation;

        /// <summary>
        /// Optional: Routine_PlaySpawnTimelineAfterCharacterLoad checks it for null before
        /// restarting it.
        /// </summary>
        [SerializeField]
        private PlayableDirector m_ActorSpawnDirector;

        [Header("UI")]
        [SerializeField]
        private DataContextBhv m_DataContextBhv;

        /// <summary>
        /// Template cloned under m_HeroSelectContainer for every hero card, locked class card and
        /// unowned DLC card.
        /// </summary>
        [SerializeField]
        private HeroSelectActorUIBhv m_HeroSelectTopActorPrefab;
        
        [SerializeField]
        private Transform m_HeroSelectContainer;

        /// <summary>
        /// Slot widgets for the party. Index i displays m_SelectedActorGuids[i], and several
        /// methods index both lists with the same value, so this list needs at least as many
        /// entries as there are slots.
        /// </summary>
        [SerializeField]
        private List<HeroSelectActorUIBhv> m_HeroSelectRosterObjects;

        [SerializeField]
        private TMP_InputField m_textInput;

        /// <summary>
        /// Drop target shown only while a roster slot is being dragged, between
        /// OnRosterSlotDragStart and OnRosterSlotDragStop.
        /// </summary>
        [SerializeField]
        private GameObject m_droppableRemoveHeroObj;

        [SerializeField]
        private Transform m_launchPipParent;

        [SerializeField]
        private Transform m_targetPipParent;

        /// <summary>
        /// Both pip pools are initialised and filled once in Awake; PopulateRankPips then only
        /// refreshes the pips already spawned.
        /// </summary>
        [SerializeField]
        private GameObjectPoolBhv m_skillsLaunchPipPoolBhv;

        [SerializeField]
        private GameObjectPoolBhv m_skillsTargetPipPoolBhv;

        [SerializeField]
        private TextMeshProUGUI m_actorDescriptionLabel;

        [SerializeField]
        private TextMeshProUGUI m_actorDescriptorLabel;

        [SerializeField]
        private ScrollRect m_actorDescriptionScroll;

        [SerializeField]
        private TextTooltipBhv m_heroSealTooltip;

        [SerializeField]
        private GameObject m_objectiveObj;

        [SerializeField]
        private GameObject m_resetButton;

        [SerializeField]
        private GameObject m_editNameButton;
        
        [SerializeField]
        private GameObject m_randomNameButton;

        [SerializeField]
        private PlayableDirector m_pathSelectedDirector;

        [SerializeField]
        private GameObject m_classNameMemoryObj;

        /// <summary>
        /// Images whose fill tracks how long the rename input has been held; Update drives them and
        /// they are reset to 0 when the hold ends.
        /// </summary>
        [SerializeField]
        private List<Image> m_renameResetFills;

        [SerializeField]
        private GameObject m_controllerButtonLegend;

        [Header("UI - Party Loadout")]
        [SerializeField]
        private PlayableDirector m_partyLoadoutPanelDirector;

        [SerializeField]
        private GameObjectPoolBhv m_partyLoadoutPoolBhv;

        [SerializeField]
        private Button m_saveLoadoutButton;

        [Header("UI - Actor Path Selection")]

        [SerializeField]
        private GameObjectPoolBhv m_pathPoolBhv;

        [SerializeField]
        private PlayableDirector m_pathSelectionPanelDirector;

        [SerializeField]
        private Button m_pathSelectCloseButton;

        [SerializeField]
        private GameObject m_pathRibbonButtonPrompt;

        [SerializeField]
        private PlayableDirector m_sealDirector;

        [Header("UI - Buttons")]

        [SerializeField]
        private Button m_ConfirmButton;

        [SerializeField]
        private PlayableAsset m_confirmBtnAppearTimeline;

        [SerializeField]
        private PlayableAsset m_confirmBtnPressedTimeline;

        [SerializeField]
        private GameObject m_randomButton;

        [SerializeField]
        private Color m_randomEnterColor;
        
        [SerializeField]
        private Color m_randomDefaultColor;

        [SerializeField]
        private TextTooltipBhv m_weaponKitTooltip;

        [SerializeField]
        private TextTooltipBhv m_heroPaletteTooltip;

        [SerializeField]
        private GameObject m_weaponKitBtnNotification;

        [SerializeField]
        private GameObject m_heroPaletteBtnNotification;

        [SerializeField]
        private CanvasGroup m_selectedActorUiGroup;

        [SerializeField]
        private Button m_partyLoadoutButton;

        private ActorBhv m_SpawnedActor;
        /// <summary>
        /// One guid per party slot, four slots, with 0 meaning empty. CheckToSetConfirmButtonActive
        /// and ConfirmRosterSelection treat any 0 as an incomplete party.
        /// </summary>
        private List<uint> m_SelectedActorGuids = new List<uint>(4) { 0, 0, 0, 0 };
        /// <summary>
        /// Guid of the hero whose model and details are shown. OnActorSelected skips a hero whose
        /// guid already matches, so setting this to 0 forces the next selection to refresh.
        /// </summary>
        private uint m_SpawnedActorGuid = 0;
        /// <summary>
        /// Set when the confirm action runs and cleared in Init, so a second embark or confirm
        /// press cannot fire the party event twice.
        /// </summary>
        private bool m_RosterConfirmed = false;
        /// <summary>
        /// Taken from the confirm button in Awake; it plays the appear timeline and the pressed
        /// timeline.
        /// </summary>
        private PlayableDirector m_confirmDirector;

        /// <summary>
        /// Name shown before editing began; OnEditNameComplete falls back to it when the edited
        /// text is blank.
        /// </summary>
        private string m_lastValidName;

        /// <summary>
        /// Null between visits to the mode. GameModeEnterAsyncPreStart runs PreInit only while it
        /// is null, and exit clears it again, so preloading happens once per entry.
        /// </summary>
        private List<IResourceActorArt> m_HeroArtPreload;
        /// <summary>
        /// Invoked with each new model in SpawnActor, after its cosmetics have been set up.
        /// </summary>
        private LightweightAction<ActorBhv> m_SpawnListeners = new LightweightAction<ActorBhv>();

        /// <summary>
        /// Cosmetic lists for the displayed hero. UpdateCosmeticsForActor replaces them on each
        /// spawn, and they start out empty rather than null so the cycling code can read Count
        /// safely.
        /// </summary>
        private IReadOnlyList<ResourceActorWeaponKit> m_SpawnedActorWeaponKits = new List<ResourceActorWeaponKit>();
        private IReadOnlyList<ResourceActorPalette> m_SpawnedActorPalettes = new List<ResourceActorPalette>();

        /// <summary>
        /// Cards for selectable heroes keyed by actor guid. Locked class cards and DLC cards are
        /// tracked only in the two lists below, so guid lookups here never return them.
        /// </summary>
        private Dictionary<uint, HeroSelectActorUIBhv> m_heroSelectActorBhvs = new Dictionary<uint, HeroSelectActorUIBhv>();
        private List<GameObject> m_lockedActors = new List<GameObject>();
        private List<GameObject> m_dlcLockedActors = new List<GameObject>();

        /// <summary>
        /// The four launch and four target pips spawned in Awake. PopulateRankPips indexes them 0
        /// to 3, matching its fixed pip counts.
        /// </summary>
        private List<GameObject> m_launchPipsAdded = new List<GameObject>();
        private List<GameObject> m_targetPipsAdded = new List<GameObject>();

        /// <summary>
        /// Maps each spawned path icon to the id of the path it represents; SelectPath reads the id
        /// back from the clicked icon.
        /// </summary>
        private Dictionary<GameObject, string> m_pathsAdded = new Dictionary<GameObject, string>();

        /// <summary>
        /// Tooltips that OnModelDragBegin switched off, kept so that OnModelDragEnd re-enables
        /// exactly those and no others.
        /// </summary>
        private List<TooltipUiBhv> m_disabledTooltips = new List<TooltipUiBhv>();

        /// <summary>
        /// Pooled loadout entries currently shown; RecyclePartyLoadouts returns them to the pool
        /// and empties the list.
        /// </summary>
        private List<GameObject> m_loadoutsAdded = new List<GameObject>();

        /// <summary>
        /// Both flags flip at the end of their toggle methods, so code inside a toggle still sees
        /// the state from before the toggle.
        /// </summary>
        private bool m_pathPanelOpen = false;
        private bool m_partyLoadoutOpen = false;

        /// <summary>
        /// Roster slot focused last; restored as the selection when the game unpauses mid
        /// slot-selection with a controller.
        /// </summary>
        private GameObject m_lastSelectedRosterSlot;
        /// <summary>
        /// Tracks the left trigger; while it is held, embark is blocked and rename input only
        /// proceeds if a hold is already under way.
        /// </summary>
        private bool m_leftTriggerHeld = false;

        /// <summary>
        /// Focus saved when name editing starts and restored by OnEditNameComplete.
        /// </summary>
        private GameObject m_selectedObjectBeforeRename = null;
        private bool m_renameHold = false;
        /// <summary>
        /// Seconds the rename input must be held before it opens editing, or for a run survivor the
        /// reset dialog; a shorter press rolls a default name instead.
        /// </summary>
        private const float RENAME_HOLD_TIME = 0.5f;
        private float m_renameHoldTime = 0f;
        /// <summary>
        /// True when the displayed hero has survived at least one run. Such heroes cannot be
        /// renamed, and the reset option is offered to them instead.
        /// </summary>
        private bool m_isRunSurvivor = false;

        private HashSet<ResourceActorPalette> m_PreloadedPalettes = new HashSet<ResourceActorPalette>();

        /// <summary>
        /// Card waiting to be placed in a roster slot. It can be a hero card or, through
        /// OnRosterSlotSelectHero, a roster slot being moved.
        /// </summary>
        public HeroSelectActorUIBhv SelectedHero { get; private set; }
        /// <summary>
        /// True while the player is choosing a slot for SelectedHero; hero switching, path focusing
        /// and the cycle inputs are ignored during that time.
        /// </summary>
        public bool SelectingRosterSlot { get; private set; } = false;

        /// <summary>
        /// Turns every direct child of this object on or off; OnEnable and the mode enter and exit
        /// calls use it to show the whole screen only in hero select.
        /// </summary>
        private void SetChildrenActive(bool active)
        {
            for (var i = transform.childCount - 1; i > -1; i--)
            {
                transform.GetChild(i).gameObject.SetActive(active);
            }
        }

        private void OnEnable()
        {
            // Keeps the screen hidden whenever this object is enabled outside hero select, and
            // shown when it is enabled during it.
            SetChildrenActive(GameModeMgr.CurrentMode == GameModeType.HERO_SELECT);
        }

        private void Awake()
        {
            m_confirmDirector = m_ConfirmButton.GetComponent<PlayableDirector>();
            // A limit of 15 applies until the localized hero_name_limit string is read below, when
            // a localization instance exists.
            m_textInput.characterLimit = 15; // Gets changed in init if we are localized

            if (Singleton<Localization>.HasInstance())
            {
                m_textInput.characterLimit = Localization.Instance.GetString("hero_name_limit").ToInt();
            }

            // Creating the pips here means they exist before any hero is populated, since
            // PopulateRankPips only fills pips that already exist.
            SpawnRankPips();
        }

        /// <summary>
        /// Moves every party and reserve hero to idle so the whole roster can be picked from, then
        /// registers each idle hero's resource for preloading. GameModeEnterAsyncPreStart reports
        /// not ready while that preload runs.
        /// </summary>
        private void PreInit()
        {
            CampaignBhv.Instance.Roster.SetAllStatuses(RosterStatusType.PARTY, RosterStatusType.IDLE);
            CampaignBhv.Instance.Roster.SetAllStatuses(RosterStatusType.RESERVE, RosterStatusType.IDLE);
            IReadOnlyList<uint> idleActorGuids = CampaignBhv.Instance.Roster.GetActorGuids(RosterStatusType.IDLE);

            m_HeroArtPreload = new List<IResourceActorArt>(idleActorGuids.Count);
            foreach (uint idleActorGuid in idleActorGuids)
            {
                ActorInstance idleActorInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(idleActorGuid);
                ResourceActor idleResourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(idleActorInstance.ActorDataId, true, this);
                m_HeroArtPreload.Add(idleResourceActor);
                ActorCreateGameObjectBhv.Instance.AddPreloadForActor(idleResourceActor);
            }
        }

        /// <summary>
        /// Resets the screen for a new visit. Cards are cleared and slots re-initialised first,
        /// then cards are built, loadouts are listed, and the first selectable hero is displayed
        /// and, with a controller, focused.
        /// </summary>
        private void Init()
        {
            m_RosterConfirmed = false;
            m_SpawnedActorGuid = 0;
            m_weaponKitTooltip.IsVisible = false;
            m_heroPaletteTooltip.IsVisible = false;

            // Clears displayed heroes before we reset the hero select actor UI to default state in the loop below
            foreach (HeroSelectActorUIBhv heroSelectActorUI in m_heroSelectActorBhvs.Values)
            {
                heroSelectActorUI.Reset();
            }

            // Sets the display state of the roster slots
            for (int rosterIndex = 0; rosterIndex < m_HeroSelectRosterObjects.Count; rosterIndex++)
            {
                m_HeroSelectRosterObjects[rosterIndex].InitRosterSlot(this, rosterIndex);
            }

            SetHeroesInteractable(true);
            SetRosterInteractable(true);
            IReadOnlyList<uint> idleActorGuids = CampaignBhv.Instance.Roster.GetActorGuids(RosterStatusType.IDLE);

            // Class ids that appear in hero select, are still locked, and have no hero in the
            // roster. These get greyed-out cards, and their resources are fetched only when at
            // least one exists.
            IReadOnlyList<string> locked = Library<string, ActorDataClass>.Instance.GetLibraryElementKeys(
                actorDataClass => actorDataClass.IsInHeroSelect && 
                                  !actorDataClass.GetIsUnlocked() &&
                                  !CampaignBhv.Instance.Roster.GetIsActorInRoster(actorDataClass.Id));

            IReadOnlyList<ResourceActor> lockedResources = null;
            if (locked.Count > 0)
            {
                lockedResources = Singleton<ResourceDatabaseActors>.Instance.GetResourcesFromResourceIds(locked);
            }

            // Create heroes in hero select
            HeroSelectActorUIBhv firstSelectableHero = InstantiateHeroSelectActorUIBhvs(idleActorGuids, lockedResources);

            // Set the state for the party loadouts
            RepopulatePartyLoadouts();

            if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER && firstSelectableHero != null)
            {
                StartCoroutine(CommonUiBhv.WaitThenSelect(firstSelectableHero.gameObject));
            }

            // Runs for mouse users as well, so a hero model is shown as soon as the screen opens.
            if (firstSelectableHero != null)
            {
                OnActorSelected(firstSelectableHero, true);
            }

            // After Init clears the slots, this hides the confirm button until four heroes have
            // been placed.
            CheckToSetConfirmButtonActive();
        }

        /// <summary>
        /// Builds the cards in container order: unowned DLC heroes first, then locked classes, then
        /// idle heroes. Idle heroes whose class does not populate the roster are skipped, and
        /// existing cards keyed by guid are reused rather than cloned again. Returns the first idle
        /// hero card created or reused, or null when none qualifies.
        /// </summary>
        private HeroSelectActorUIBhv InstantiateHeroSelectActorUIBhvs(IReadOnlyList<uint> idleActorGuids, IEnumerable<ResourceActor> lockedActorResources)
        {
            foreach (DLCConfig dlcConfig in DLCManager.Instance.GetUnownedDLCConfigs())
            {
                foreach (string actorId in dlcConfig.ActorIDs)
                {
                    HeroSelectActorUIBhv dlcActorUI = Instantiate(m_HeroSelectTopActorPrefab, m_HeroSelectContainer);
                    dlcActorUI.InitDLCLocked(dlcConfig, this);
                    dlcActorUI.gameObject.SetActive(true);
                    m_dlcLockedActors.Add(dlcActorUI.gameObject);
                }
            }

            if (lockedActorResources != null)
            {
                foreach (ResourceActor resourceActor in lockedActorResources)
                {
                    HeroSelectActorUIBhv actorUi = Instantiate(m_HeroSelectTopActorPrefab, m_HeroSelectContainer);
                    actorUi.InitLocked(resourceActor, this);
                    actorUi.gameObject.SetActive(true);
                    m_lockedActors.Add(actorUi.gameObject);
                }
            }

            HeroSelectActorUIBhv firstSelectableHero = null;
            foreach (uint idleActorGuid in idleActorGuids)
            {
                ActorInstance idleActorInstance = Library<uint, ActorInstance>.Instance.GetLibraryElement(idleActorGuid);
                if (idleActorInstance != null)
                {
                    ResourceActor idleActorResource = Singleton<ResourceDatabaseActors>.Instance.GetResource(idleActorInstance.ActorDataId, true, this);

                    if (idleActorInstance.ActorDataClass.IsPopulateInRoster)
                    {
                        HeroSelectActorUIBhv actorUi = null;
                        if (m_heroSelectActorBhvs.ContainsKey(idleActorGuid))
                        {
                            actorUi = m_heroSelectActorBhvs[idleActorGuid];
                        }
                        else
                        {
                            actorUi = Instantiate(m_HeroSelectTopActorPrefab, m_HeroSelectContainer);
                            actorUi.Init(idleActorGuid, idleActorResource, this);

                            // Activates the Hero UI object now that it's been populated
                            actorUi.gameObject.SetActive(true);
                            m_heroSelectActorBhvs.Add(idleActorGuid, actorUi);
                        }

                        if (firstSelectableHero == null)
                        {
                            firstSelectableHero = actorUi;
                        }
                    }
                }
            }

            return firstSelectableHero;
        }

        /// <summary>
        /// Linear search over the container's children, considering only those active in the
        /// hierarchy. Returns null when no active card has the guid, so inactive cards are never
        /// returned.
        /// </summary>
        public HeroSelectActorUIBhv GetHeroSelectObject(uint actorGuid)
        {
            foreach (Transform heroSelectUI in m_HeroSelectContainer)
            {
                if (heroSelectUI.gameObject.activeInHierarchy)
                {
                    HeroSelectActorUIBhv actorUIBhv = heroSelectUI.GetComponent<HeroSelectActorUIBhv>();
                    if (actorUIBhv.ActorGuid == actorGuid)
                    {
                        return actorUIBhv;
                    }
                }
            }

            return null;
        }

        public HeroSelectActorUIBhv GetActiveHeroSelectObject()
        {
            // Assumes a model is spawned; m_SpawnedActor is dereferenced without a null check.
            return GetHeroSelectObject(m_SpawnedActor.GetActorGuid());
        }

        /// <summary>
        /// Fills the info panel from the actor: localized class name, current name, description and
        /// descriptors, run-survivor state, objective, path and seal, then scrolls the description
        /// back to the top.
        /// </summary>
        private void PopulateActorInfo(ActorInstance actor)
        {
            m_DataContextBhv.SetStringValue("actor_class_name",
                Singleton<Localization>.Instance.GetString("hero_select_" + actor.ActorDataId)
            );
            m_textInput.text = actor.ActorName;

            m_actorDescriptionLabel.text = Singleton<Localization>.Instance.GetString("actor_verbose_description_" + actor.ActorDataId);
            m_actorDescriptorLabel.text = Singleton<Localization>.Instance.GetString("actor_descriptors_" + actor.ActorDataId);
            m_actorDescriptionScroll.gameObject.SetActive(false);
            // Toggling the scroll view off and on re-runs its OnDisable and OnEnable after the new
            // text is set.
            m_actorDescriptionScroll.gameObject.SetActive(true);
            
            // Check if the actor has survived a run
            m_isRunSurvivor = actor.GetActorCount(ActorCountType.RUN_SURVIVE) > 0;
            // Run survivors get the reset button (further down) in place of the edit and
            // random-name buttons.
            m_editNameButton.SetActive(!m_isRunSurvivor);
            m_randomNameButton.SetActive(!m_isRunSurvivor);
            m_DataContextBhv.SetBoolValue("run_survivor", m_isRunSurvivor);
            m_classNameMemoryObj.SetActive(m_isRunSurvivor);

            RunGoalDefinition objectiveGoal = actor.RunGoal;
            string objectiveDesc = string.Empty;
            if (objectiveGoal != null)
            {
                objectiveDesc = RunGoalDescription.GetDescription(objectiveGoal);
            }
            // The objective block shows only when the actor has a run goal and its description
            // text is non-empty.
            bool isActorGoalValid = !string.IsNullOrEmpty(objectiveDesc);

            m_objectiveObj.SetActive(isActorGoalValid);
            if (isActorGoalValid)
            {
                m_objectiveObj.GetComponentInChildren<TextMeshProUGUI>(true).text = string.Format(Localization.Instance.GetString("hero_select_objective_label"), objectiveDesc);

                TextTooltipBhv objectiveTooltip = m_objectiveObj.GetComponentInChildren<TextTooltipBhv>();
                objectiveTooltip.AddPostStartCallback(() =>
                {
                    // The closure captures objectiveGoal, so the tooltip reads the score from that
                    // goal when the callback runs.
                    objectiveTooltip.Populate(string.Format(Localization.Instance.GetString("goal_candle_reward_tooltip"), objectiveGoal.m_Score));
                });
            }

            // Populate Actor Class Path
            ActorDataPath path = actor.ActorDataPath;
            PopulatePathUI(path, actor);

            m_resetButton.SetActive(m_isRunSurvivor);

            OnDescriptionTabPressed();

            m_weaponKitTooltip.IsVisible = false;
            m_heroPaletteTooltip.IsVisible = false;
        }

        /// <summary>
        /// Writes the path name with icon, seal sprite and seal description into the data context
        /// and seal tooltip. The sprite comes from actorInst.ActorDataPath, while the name and
        /// description come from the path argument.
        /// </summary>
        private void PopulatePathUI(ActorDataPath path, ActorInstance actorInst)
        {
            string pathName = ActorPathDescription.GetNameWithIconString(path, actorInst.ActorDataClass.m_LocalizationGender);
            m_DataContextBhv.SetStringValue("hero_path", pathName);

            ResourceActorPath pathRes = Singleton<ResourceDatabaseActorPaths>.Instance.GetResource(actorInst.ActorDataPath.Id);
            m_DataContextBhv.SetSpriteValue("seal_image", pathRes.m_SealIcon);

            //setup seal tooltip
            string sealDescription = ActorPathDescription.GetDescriptionString(path, actorInst, false);
            m_DataContextBhv.SetStringValue("seal_desc", sealDescription);
            m_heroSealTooltip.AddPostStartCallback(() =>
            {
                m_heroSealTooltip.Populate(sealDescription);
            });
        }

        /// <summary>
        /// Opens or closes the path panel. Opening pushes its screen order, locks the other
        /// selectables, cancels any pending slot selection and focuses the first path. Closing
        /// reverses these steps and, with a controller, refocuses the displayed hero's card.
        /// </summary>
        public void TogglePathSelectionPanel()
        {
            if (m_pathPanelOpen)
            {
                ScreenStackBhv.Instance.RemoveScreenFromOrder(ScreenStackBhv.ScreenOrderType.HERO_SELECT_PATH_SELECT);
                // Other selectables come back only if the character sheet is not open over the
                // screen.
                SetNonPanelSelectablesActive(!CommonUiBhv.Instance.IsCharacterSheetActive);
                foreach (GameObject pathGo in m_pathsAdded.Keys)
                {
                    pathGo.GetComponent<Selectable>().interactable = false;
                }

                m_pathRibbonButtonPrompt.SetActive(true);
                m_pathSelectCloseButton.interactable = false;
                PlayableDirectorUtil.PlayReverse(m_pathSelectionPanelDirector);
                AudioMgr.Instance.Play(AudioPathsBhv.MenuClose);

                if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
                {
                    HeroSelectActorUIBhv heroSelectActorUIBhv = GetHeroSelectObject(m_SpawnedActorGuid);
                    EventSystem.current.SetSelectedGameObject(heroSelectActorUIBhv.gameObject);
                }
            }
            else
            {
                ScreenStackBhv.Instance.AddScreenToOrder(ScreenStackBhv.ScreenOrderType.HERO_SELECT_PATH_SELECT);
                SetNonPanelSelectablesActive(false);

                // A hero waiting for a slot is dropped so the panel does not open mid-placement.
                if (SelectedHero != null)
                {
                    SelectingRosterSlot = false;
                    SelectedHero = null;
                    DragCanvasUiBhv.Instance.EndSlotSelect();
                    SetButtonsForHeroSelect();
                }

                foreach (GameObject pathGo in m_pathsAdded.Keys)
                {
                    pathGo.GetComponent<Selectable>().interactable = true;
                }

                m_pathRibbonButtonPrompt.SetActive(false);
                m_pathSelectCloseButton.interactable = true;
                m_pathSelectionPanelDirector.Play();

                SelectFirstPath();
                AudioMgr.Instance.Play(AudioPathsBhv.MenuOpen);
            }

            // Flipped last so the branches above read the state from before this call.
            m_pathPanelOpen = !m_pathPanelOpen;
        }

        /// <summary>
        /// For controller users outside slot selection, clears focus and selects the first path
        /// icon enumerated, then returns after that one entry. Nothing happens when no path icons
        /// exist.
        /// </summary>
        public void SelectFirstPath() 
        {
            if (SelectingRosterSlot || InputSystemBhv.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.CONTROLLER) 
            {
                return;
            }

            foreach (KeyValuePair<GameObject, string> pathEntry in m_pathsAdded) 
            {
                EventSystem.current.SetSelectedGameObject(null);
                StartCoroutine(CommonUiBhv.WaitThenSelect(pathEntry.Key));
                return;
            }
        }

        /// <summary>
        /// Recycling before populating keeps m_loadoutsAdded and the pool in step with the saved
        /// loadouts.
        /// </summary>
        public void RepopulatePartyLoadouts()
        {
            RecyclePartyLoadouts();
            PopulatePartyLoadouts();
        }

        /// <summary>
        /// Spawns one entry per saved loadout with its position as index. It then sets the panel's
        /// selectables to match whether the panel is open, and enables saving only while the panel
        /// is open and under the profile limit. For example, with a limit of 5 and 5 saved loadouts
        /// the save button is disabled.
        /// </summary>
        private void PopulatePartyLoadouts()
        {
            IReadOnlyList<PartyLoadout> partyLoadouts = PlayerLoadoutMgr.Instance.GetPartyLoadouts();

            int loadoutIndex = 0;
            foreach (PartyLoadout partyLoadout in partyLoadouts)
            {
                //add the party loadout
                GameObject partyLoadoutGo = m_partyLoadoutPoolBhv.Spawn(m_partyLoadoutPoolBhv.transform);
                LoadoutSelectBhv loadoutSelectBhv = partyLoadoutGo.GetComponent<LoadoutSelectBhv>();
                loadoutSelectBhv.InitPartyLoadout(partyLoadout, loadoutIndex);

                m_loadoutsAdded.Add(partyLoadoutGo);
                loadoutIndex++;
            }

            //setup panel based off shown states and profile rules
            foreach (Selectable panelSelectable in m_partyLoadoutPanelDirector.GetComponentsInChildren<Selectable>())
            {
                panelSelectable.interactable = m_partyLoadoutOpen;
            }

            ProfileRules profileRules = RulesManager.GetRules<ProfileRules>();
            if (profileRules != null)
            {
                m_saveLoadoutButton.interactable = m_partyLoadoutOpen && loadoutIndex < profileRules.m_maxNumLoadouts;
            }
        }

        /// <summary>
        /// Calls OnRecycle on each entry before returning it to the pool, then empties the tracking
        /// list.
        /// </summary>
        private void RecyclePartyLoadouts()
        {
            foreach (GameObject partyLoadout in m_loadoutsAdded)
            {
                LoadoutSelectBhv loadoutSelectBhv = partyLoadout.GetComponent<LoadoutSelectBhv>();
                loadoutSelectBhv.OnRecycle();
                m_partyLoadoutPoolBhv.Recycle(partyLoadout);
            }

            m_loadoutsAdded.Clear();
        }

        /// <summary>
        /// Applies a saved loadout slot by slot. Slot i takes loadoutGuids[i] when the loadout has
        /// that many entries; otherwise the slot is emptied and its previous hero is marked as out
        /// of the roster. For example, a two-hero loadout fills slots 0 and 1 and clears slots 2
        /// and 3. loadoutGuids must hold at least one guid, because its first hero becomes the
        /// displayed one.
        /// </summary>
        public void SetPartyLoadout(IReadOnlyList<uint> loadoutGuids)
        {
            for (int rosterIndex = 0; rosterIndex < m_SelectedActorGuids.Count; rosterIndex++)
            {
                uint guidAtIndex = 0;
                if (rosterIndex < loadoutGuids.Count)
                {
                    guidAtIndex = loadoutGuids[rosterIndex];

                    //sets the hero and data for replaced actor guids
                    SetHeroSelection(guidAtIndex, rosterIndex, false);
                }
                else
                {
                    //clears any guids over the loadout
                    uint replacedGuid = m_SelectedActorGuids[rosterIndex];
                    m_SelectedActorGuids[rosterIndex] = 0;
                    m_HeroSelectRosterObjects[rosterIndex].Populate(0, null, null);

                    //if there is an existing actor in the replaced slot make sure it's display is not set as being in the roster
                    if (m_heroSelectActorBhvs.ContainsKey(replacedGuid))
                    {
                        m_heroSelectActorBhvs[replacedGuid].OnRosterRemoved();
                        EventHeroSelectRosterChanged.Trigger(replacedGuid, false);
                    }
                }
            }

            // Zeroing the displayed guid makes OnActorSelected redisplay even if the loadout's
            // first hero is already shown.
            m_SpawnedActorGuid = 0;
            OnActorSelected(m_heroSelectActorBhvs[loadoutGuids[0]], false);
            CheckToSetConfirmButtonActive();
        }

        /// <summary>
        /// Opens or closes the party loadout panel, pushing or popping its screen order. While the
        /// panel is open, the hero cards, roster slots, reset button and button legend are locked,
        /// and its own selectables are enabled. With a controller, the loadout and random buttons
        /// are also locked, and focus moves into the panel.
        /// </summary>
        public void TogglePartyLoadoutPanel()
        {
            bool isControllerActive = InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER;
            if (m_partyLoadoutOpen)
            {
                ScreenStackBhv.Instance.RemoveScreenFromOrder(ScreenStackBhv.ScreenOrderType.HERO_SELECT_PARTY_LOADOUT);

                // Other selectables are only re-enabled when the character sheet is closed.
                bool isCharacterSheetClosed = !CommonUiBhv.Instance.IsCharacterSheetActive;
                SetHeroesInteractable(isCharacterSheetClosed);
                SetRosterInteractable(isCharacterSheetClosed);
                m_resetButton.GetComponent<Selectable>().interactable = isCharacterSheetClosed;
                m_controllerButtonLegend.SetActive(isCharacterSheetClosed);

                foreach (Selectable panelSelectable in m_partyLoadoutPanelDirector.GetComponentsInChildren<Selectable>())
                {
                    panelSelectable.interactable = false;
                }

                PlayableDirectorUtil.PlayReverse(m_partyLoadoutPanelDirector);
                AudioMgr.Instance.Play(AudioPathsBhv.MenuClose);

                // Restores the controls that opening disabled for controller users.
                if (isControllerActive)
                {
                    m_partyLoadoutButton.interactable = true;
                    m_randomButton.GetComponent<Selectable>().interactable = true;
                    SetHeroesInteractable(true);
                    SetRosterInteractable(true);
                }
            }
            else
            {
                ScreenStackBhv.Instance.AddScreenToOrder(ScreenStackBhv.ScreenOrderType.HERO_SELECT_PARTY_LOADOUT);
                SetHeroesInteractable(false);
                SetRosterInteractable(false);
                m_resetButton.GetComponent<Selectable>().interactable = false;
                m_controllerButtonLegend.SetActive(false);

                m_partyLoadoutPanelDirector.Play();
                AudioMgr.Instance.Play(AudioPathsBhv.MenuOpen);

                foreach (Selectable panelSelectable in m_partyLoadoutPanelDirector.GetComponentsInChildren<Selectable>())
                {
                    panelSelectable.interactable = true;
                }

                if (isControllerActive)
                {
                    m_partyLoadoutButton.interactable = false;
                    m_randomButton.GetComponent<Selectable>().interactable = false;
                    SetHeroesInteractable(false);
                    SetRosterInteractable(false);
                    SelectFirstPartyLoadout();
                }

                // The save button is judged against the loadouts currently listed; with no
                // ProfileRules it keeps its previous state.
                ProfileRules profileRules = RulesManager.GetRules<ProfileRules>();
                if (profileRules != null)
                {
                    m_saveLoadoutButton.interactable = m_loadoutsAdded.Count < profileRules.m_maxNumLoadouts;
                }
            }

            m_partyLoadoutOpen = !m_partyLoadoutOpen;
        }

        /// <summary>
        /// Focuses the first Selectable found under the panel director; the array is indexed
        /// directly, so the panel must contain at least one.
        /// </summary>
        public void SelectFirstPartyLoadout()
        {
            Selectable[] panelSelectables = m_partyLoadoutPanelDirector.GetComponentsInChildren<Selectable>();

            EventSystem.current.SetSelectedGameObject(null);
            StartCoroutine(CommonUiBhv.WaitThenSelect(panelSelectables[0].gameObject));
        }

        /// <summary>
        /// Saves the current four slots as a new loadout. At least one slot must be filled, and the
        /// saved count must stay under the profile limit; there is no limit when ProfileRules is
        /// absent. The list is then rebuilt to show the new entry.
        /// </summary>
        public void OnAddLoadoutButton()
        {
            bool addLoadoutValid = false;

            foreach (uint guid in m_SelectedActorGuids)
            {
                if (guid != 0)
                {
                    addLoadoutValid = true;
                    break;
                }
            }

            //another check to ensure we are not going over party loadout limit
            bool shouldAddLoadout = true;
            int currentLoadoutCount = PlayerLoadoutMgr.Instance.GetPartyLoadouts().Count;
            ProfileRules profileRules = RulesManager.GetRules<ProfileRules>();
            if (profileRules != null)
            {
                shouldAddLoadout = currentLoadoutCount < profileRules.m_maxNumLoadouts;
            }

            if (addLoadoutValid && shouldAddLoadout)
            {
                PlayerLoadoutMgr.Instance.AddPartyLoadout(m_SelectedActorGuids);
                RepopulatePartyLoadouts();
                AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
            }
        }

        /// <summary>
        /// Focus is cleared before the rebuild because the selected entry is about to be recycled.
        /// Afterwards, focus moves to the first remaining entry, if any.
        /// </summary>
        public void OnDeleteLoadoutButton(LoadoutSelectBhv loadoutSelect)
        {
            EventSystem.current.SetSelectedGameObject(null);
            PlayerLoadoutMgr.Instance.RemovePartyLoadout(loadoutSelect.PartyLoadout);
            RepopulatePartyLoadouts();

            if (m_loadoutsAdded.Count > 0)
            {
                EventSystem.current.SetSelectedGameObject(m_loadoutsAdded[0]);
            }
        }

        /// <summary>
        /// Starts slot selection for a card. Focus goes to the first empty slot, or to slot 0 when
        /// all four are filled, where placing the hero replaces the hero in that slot.
        /// </summary>
        public void OnHeroSelectSubmit(HeroSelectActorUIBhv actorSelectBhv)
        {
            int openSlotIndex = GetFirstPossibleSlotIndex();
            if (openSlotIndex == -1)
            {
                openSlotIndex = 0;
            }

            HeroSelectActorUIBhv openSlotObj = m_HeroSelectRosterObjects[openSlotIndex];
            EventSystem.current.SetSelectedGameObject(openSlotObj.gameObject);
            SetButtonsForSlotSelect();
            SelectingRosterSlot = true;
            SelectedHero = actorSelectBhv;
        }

        /// <summary>
        /// Places SelectedHero in the submitted slot and returns focus to the hero's card. When
        /// swapped is true, no assignment happens here and only the slot-selection state ends. Does
        /// nothing if no hero is pending.
        /// </summary>
        public void OnRosterSlotSubmit(HeroSelectActorUIBhv rosterSlot, bool swapped)
        {
            if(SelectedHero == null) { return; }

            if (!swapped)
            {
                int indexOfRoster = m_HeroSelectRosterObjects.IndexOf(rosterSlot);
                SetHeroSelection(SelectedHero.ActorGuid, indexOfRoster, true);
                EventSystem.current.SetSelectedGameObject(SelectedHero.gameObject);
            }
            
            SetButtonsForHeroSelect();
            SelectingRosterSlot = false;
        }

        /// <summary>
        /// Uses a roster slot itself as the pending selection, so a hero already placed can be
        /// moved to another slot.
        /// </summary>
        public void OnRosterSlotSelectHero(HeroSelectActorUIBhv rosterSlot)
        {
            SetButtonsForSlotSelect();
            SelectedHero = rosterSlot;
            SelectingRosterSlot = true;
        }

        public void OnCancel()
        {
            if(SelectedHero != null)
            {
                EventSystem.current.SetSelectedGameObject(SelectedHero.gameObject);
                SelectingRosterSlot = false;
                SelectedHero = null;
                SetButtonsForHeroSelect();
            }
        }

        /// <summary>
        /// Leaves the roster slots' interactable state alone; only the hero cards and the screen
        /// buttons are re-enabled.
        /// </summary>
        private void SetButtonsForHeroSelect()
        {
            SetHeroesInteractable(true);
            m_selectedActorUiGroup.interactable = true;
            m_ConfirmButton.interactable = true;
            m_randomButton.GetComponent<Button>().interactable = true;
            m_partyLoadoutButton.interactable = true;
        }

        /// <summary>
        /// While a slot is being chosen, only the roster slots accept input; the cards, the details
        /// group, confirm, random and loadout buttons are locked.
        /// </summary>
        private void SetButtonsForSlotSelect()
        {
            SetHeroesInteractable(false);
            SetRosterInteractable(true);
            m_selectedActorUiGroup.interactable = false;
            m_ConfirmButton.interactable = false;
            m_randomButton.GetComponent<Button>().interactable = false;
            m_partyLoadoutButton.interactable = false;
        }

        /// <summary>
        /// Covers the idle hero cards and the DLC cards; the locked class cards in m_lockedActors
        /// are not touched.
        /// </summary>
        private void SetHeroesInteractable(bool isInteractable)
        {
            foreach(KeyValuePair<uint, HeroSelectActorUIBhv> heroActorUi in m_heroSelectActorBhvs)
            {
                heroActorUi.Value.SetInteractable(isInteractable);
            }

            foreach(GameObject lockedHero in m_dlcLockedActors)
            {
                lockedHero.GetComponent<HeroSelectActorUIBhv>().SetInteractable(isInteractable);
            }
        }

        private void SetRosterInteractable(bool isInteractable)
        {
            foreach(HeroSelectActorUIBhv rosterSlot in m_HeroSelectRosterObjects)
            {
                rosterSlot.SetInteractable(isInteractable);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when all four slots are filled.
        /// </summary>
        public bool AddToFirstPossibleSlot(uint actorGuid)
        {
            int openSlotIndex = GetFirstPossibleSlotIndex();
            if (openSlotIndex >= 0)
            {
                SetHeroSelection(actorGuid, openSlotIndex, true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the index of the first slot whose guid is not valid, or -1 when all are filled.
        /// For example, slots [A, 0, B, 0] give 1.
        /// </summary>
        private int GetFirstPossibleSlotIndex()
        {
            for (int rosterIndex = 0; rosterIndex < m_SelectedActorGuids.Count; rosterIndex++)
            {
                if (!m_SelectedActorGuids[rosterIndex].IsValid())
                {
                    return rosterIndex;
                }
            }

            return -1;
        }

        /// <summary>
        /// Empties the slot holding actorGuid, clears its widget, re-evaluates the confirm button,
        /// and tells the card and listeners that the hero left the roster. The guid is expected to
        /// be present in the roster.
        /// </summary>
        public void ClearRosterSlotWithActorGuid(uint actorGuid)
        {
            int rosterIndex = m_SelectedActorGuids.FindIndex(actorGuid);
            m_SelectedActorGuids[rosterIndex] = 0;
            m_HeroSelectRosterObjects[rosterIndex].Populate(0, null, null); // Clears the actor data
            CheckToSetConfirmButtonActive();

            if (m_heroSelectActorBhvs.ContainsKey(actorGuid))
            {
                m_heroSelectActorBhvs[actorGuid].OnRosterRemoved();
                EventHeroSelectRosterChanged.Trigger(actorGuid, false);
            }
        }

        /// <summary>
        /// Unlike ClearRosterSlotWithActorGuid, this leaves the slot widget's displayed data as it
        /// is and changes only the guid list, the confirm button and the card state.
        /// </summary>
        public void ClearRosterIndex(int index)
        {
            uint actorAtIndex = m_SelectedActorGuids[index];
            m_SelectedActorGuids[index] = 0;
            CheckToSetConfirmButtonActive();

            if (m_heroSelectActorBhvs.ContainsKey(actorAtIndex))
            {
                m_heroSelectActorBhvs[actorAtIndex].OnRosterRemoved();
                EventHeroSelectRosterChanged.Trigger(actorAtIndex, false);
            }
        }

        /// <summary>
        /// Used on mode exit: clears the slot and its widget and resets the card, but fires no
        /// roster-changed event.
        /// </summary>
        private void ShutdownRosterSlotAtIndex(int index)
        {
            uint actorAtIndex = m_SelectedActorGuids[index];
            m_SelectedActorGuids[index] = 0;
            m_HeroSelectRosterObjects[index].Populate(0, null, null); // Clears the actor data
            CheckToSetConfirmButtonActive();

            if (m_heroSelectActorBhvs.ContainsKey(actorAtIndex))
            {
                m_heroSelectActorBhvs[actorAtIndex].OnRosterRemoved();
            }
        }

        /// <summary>
        /// Shows the confirm button only when no slot holds 0, and broadcasts the state with the
        /// current guids. The appear timeline plays only when the button goes from hidden to shown,
        /// not on every refill of an already full party.
        /// </summary>
        private void CheckToSetConfirmButtonActive()
        {
            if (m_SelectedActorGuids.Contains(0))
            {
                m_ConfirmButton.gameObject.SetActive(false);
                EventHeroSelectConfirmStateChanged.Trigger(false, m_SelectedActorGuids);
            }
            else
            {
                bool wasActive = m_ConfirmButton.gameObject.activeInHierarchy;
                m_ConfirmButton.gameObject.SetActive(true);

                if (!wasActive)
                {
                    m_confirmDirector.Play(m_confirmBtnAppearTimeline);
                }

                EventHeroSelectConfirmStateChanged.Trigger(true, m_SelectedActorGuids);
            }
        }
        
        /// <summary>
        /// Creates four launch and four target pips once. PopulateRankPips depends on exactly these
        /// counts and order.
        /// </summary>
        private void SpawnRankPips()
        {
            // fill pip pools
            m_skillsLaunchPipPoolBhv.Init();
            m_skillsTargetPipPoolBhv.Init();

            int pipCount = 4;

            for (int pipcreation = 0; pipcreation < pipCount; pipcreation++)
            {
                m_launchPipsAdded.Add(m_skillsLaunchPipPoolBhv.Spawn(m_launchPipParent));
            }

            for (int pipcreation = 0; pipcreation < pipCount; pipcreation++)
            {
                m_targetPipsAdded.Add(m_skillsTargetPipPoolBhv.Spawn(m_targetPipParent));
            }
        }

        /// <summary>
        /// Fills rank pips from the equipped combat skills. For each of ranks 0 to 3, it counts how
        /// many counted skills launch from or target that rank, then divides by the class skill
        /// limit minus the skills flagged as average-rank-ignored, clamped to 0 to 1. For example,
        /// with a limit 5 and one ignored skill, a rank used by 2 skills fills to 2/4 = 0.5.
        /// </summary>
        private void PopulateRankPips(ActorInstance actor, bool ignoreAverageRankIgnore = false)
        {
            void populatePipGroup(List<GameObject> pipGroupList, float[] fillPercents)
            {
                for (int i = 0; i < fillPercents.Length; i++)
                {
                    SkillAveragePositionPipBhv pip = pipGroupList[i].GetComponent<SkillAveragePositionPipBhv>();
                    float percent = fillPercents[i];

                    pip.Populate(percent);
                }
            }

            bool isRankUsed(IReadOnlyList<int> ranks, int rank)
            {
                return ranks.Contains(rank);
            }

            int numberOfLaunchPips = 4;
            int numberOfTargetPips = 4;

            float[] launchRankCounts = new float[numberOfLaunchPips];
            float[] targetRankCounts = new float[numberOfTargetPips];

            IReadOnlyList<string> equippedCombatSkills = actor.GetEquippedCombatSkillIds();
            int numberOfAverageRankIgnoredSkills = 0;

            foreach(string equippedSkillId in equippedCombatSkills)
            {
                ActorDataSkill equippedSkillData = Library<string, ActorDataSkill>.Instance.GetLibraryElement(equippedSkillId);
                if (equippedSkillData == null)
                {
                    continue;
                }

                // Flagged skills are left out of the first pass, and the divisor shrinks by one
                // for each of them.
                if (equippedSkillData.m_AverageRankIgnored && !ignoreAverageRankIgnore)
                {
                    numberOfAverageRankIgnoredSkills++;
                    continue;
                }

                IReadOnlyList<int> launchRanks = equippedSkillData.LaunchRanks;
                IReadOnlyList<int> targetRanks = equippedSkillData.GetTargetRanks(null);

                for (int rankIndex = 0; rankIndex < launchRankCounts.Length; rankIndex++)
                {
                    if (isRankUsed(launchRanks, rankIndex))
                    {
                        launchRankCounts[rankIndex]++;
                    }
                }

                for (int rankIndex = 0; rankIndex < targetRankCounts.Length; rankIndex++)
                {
                    if (isRankUsed(targetRanks, rankIndex))
                    {
                        targetRankCounts[rankIndex]++;
                    }
                }
            }

            void normalizePercents(float[] fillPercents)
            {
                int max = actor.ActorDataClass.m_EquippedCombatSkillLimit - numberOfAverageRankIgnoredSkills;
                for (int rankIndex = 0; rankIndex < fillPercents.Length; rankIndex++)
                {
                    // A divisor of zero or less, for example when every slot is taken by ignored
                    // skills, yields empty pips rather than a division by zero.
                    if (max <= 0)
                    {
                        fillPercents[rankIndex] = 0f;
                    }
                    else
                    {
                        fillPercents[rankIndex] = Mathf.Clamp01(fillPercents[rankIndex] / max);
                    }
                }
            }

            normalizePercents(launchRankCounts);
            normalizePercents(targetRankCounts);

            bool anyToShow = false;

            foreach (float count in launchRankCounts)
            {
                if (count > 0f)
                {
                    anyToShow = true;
                    break;
                }
            }

            foreach (float count in targetRankCounts)
            {
                if (count > 0)
                {
                    anyToShow = true;
                    break;
                }
            }

            // If nothing would show, the pips are recomputed once with flagged skills counted; the
            // flag stops a second retry, and on that pass the divisor is the full skill limit.
            if (!anyToShow && !ignoreAverageRankIgnore)
            {
                PopulateRankPips(actor, ignoreAverageRankIgnore: true);
                return;
            }

            // Launch values are reversed before display, so the launch row shows rank 0 at its
            // last pip while the target row keeps rank 0 first.
            Array.Reverse(launchRankCounts);
            populatePipGroup(m_launchPipsAdded, launchRankCounts);
            populatePipGroup(m_targetPipsAdded, targetRankCounts);
        }

        /// <summary>
        /// Rebuilds the path icons: old icons go back to the pool, then one icon is spawned for
        /// each unlocked path. New icons are interactable only if the panel is already open.
        /// Default-viewed paths are marked as viewed first, so they never show a notification.
        /// </summary>
        private void PopulatePaths(ActorInstance actor)
        {
            foreach (KeyValuePair<GameObject, string> KvP in m_pathsAdded) 
            {
                GameObject pathGo = KvP.Key;
                m_pathPoolBhv.Recycle(pathGo);
            }

            m_pathsAdded.Clear();

            IReadOnlyList<ActorDataPath> paths = ActorPathCalculation.GetActorDataPaths(actor.ActorDataClass);
            foreach (ActorDataPath path in paths)
            {
                if (!path.GetIsUnlocked())
                {
                    continue;
                }

                GameObject pathSelectIconGo = m_pathPoolBhv.Spawn(m_pathPoolBhv.transform);
                ActorPathSelectBhv pathSelectBhv = pathSelectIconGo.GetComponent<ActorPathSelectBhv>();

                pathSelectIconGo.GetComponent<Selectable>().interactable = m_pathPanelOpen;

                pathSelectBhv.Init(path, actor);
                if (path.m_ViewedByDefault) 
                {
                    ProfileBhv.Instance.GetCurrentProfile().ViewActorPath(path.Id);
                }
                pathSelectBhv.SetNotificationActive(!ProfileBhv.Instance.GetCurrentProfile().ViewedActorPath(path.Id));

                m_pathsAdded[pathSelectIconGo] = path.Id;
            }
        }

        /// <summary>
        /// True when any unlocked path has not been viewed in the current profile; locked paths are
        /// ignored.
        /// </summary>
        private bool GetHasUnviewedActorPaths(IReadOnlyList<ActorDataPath> paths)
        {
            foreach (ActorDataPath path in paths)
            {
                if (!path.GetIsUnlocked())
                {
                    continue;
                }

                if (!ProfileBhv.Instance.GetCurrentProfile().ViewedActorPath(path.Id)) 
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stops and clears any queued narration before queueing the hero story lines for this
        /// actor and index, so lines from the previous hero do not play first.
        /// </summary>
        private void PlayNarration(string actorDataId, int index)
        {
            NarrationMgr.Instance.ClearQueue();
            NarrationMgr.Instance.Stop();
            IReadOnlyList<string> tags = NarrationUtils.MakeHeroStoryTagsForNonCombat(actorDataId, index);
            NarrationMgr.Instance.Queue(NarrationType.HERO_STORY_TEXT, tags);
        }

        /// <summary>
        /// Registered on mode start and removed on mode exit. Three event handlers use explicit
        /// priorities: language fallbacks and input device changes at -1000, and pause changes at
        /// 1000.
        /// </summary>
        private void AddListeners()
        {
            InputSystemBhv.AddListener("CharacterSheet", HandleInputCharacterSheetUi);
            EventManager.AddListener<EventActorChangeSkillEquipped>(HandleEventActorChangeSkillEquipped);
            EventManager.AddListener<EventCancelHeroSelectSelection>(HandleEventCancelHeroSelectSelection);
            EventManager.AddListener<QueryHeroSelectPathSelecting>(HandleQueryHeroSelectPathSelecting);
            EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, false, -1000);
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged, false, -1000);
            EventManager.AddListener<EventGamePauseChanged>(HandleEventGamePauseChanged, false, 1000);
            EventManager.AddListener<EventOnUiScreenWidgetToggle>(HandleUiWidgetToggled);
            EventManager.AddListener<EventCharacterSheetActorView>(HandleEventCharacterSheetActorView);
            EventManager.AddListener<EventHeroSelectPathChange>(HandleEventHeroSelectPathChange);
            EventManager.AddListener<QueryHeroSelectPartyActors>(HandleQueryHeroSelectPartyActors);
            EventManager.AddListener<EventHeroSelectPanelFirstObjectSelection>(HandleEventHeroSelectPanelFirstObjectSelection);

            InputSystemBhv.AddListener("LeftTrigger", HandleLeftTrigger);
            InputSystemBhv.AddListener("TokenReferenceView", HandleInputTokenReferenceView);
            InputSystemBhv.AddListener("RenamePet", HandleRenameInput);
            InputSystemBhv.AddListener("CycleWeaponSkinLeft", HandleInputWeaponKitPrev);
            InputSystemBhv.AddListener("CycleWeaponSkinRight", HandleInputWeaponKitNext);
            InputSystemBhv.AddListener("CycleActorPaletteLeft", HandleInputPalettePrev);
            InputSystemBhv.AddListener("CycleActorPaletteRight", HandleInputPaletteNext);
            InputSystemBhv.AddListener("CycleLeftPanel", HandleInputActorPrevious);
            InputSystemBhv.AddListener("CycleRightPanel", HandleInputActorNext);
            InputSystemBhv.AddListener("PathPanel", HandleInputPathPanel);
            InputSystemBhv.AddListener("HeroSelectEmbark", HandleEmbark);
        }

        private void RemoveListeners()
        {
            InputSystemBhv.RemoveListener("CharacterSheet", HandleInputCharacterSheetUi);
            EventManager.RemoveListener<EventActorChangeSkillEquipped>(HandleEventActorChangeSkillEquipped);
            EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);
            EventManager.RemoveListener<EventCancelHeroSelectSelection>(HandleEventCancelHeroSelectSelection);
            EventManager.RemoveListener<QueryHeroSelectPathSelecting>(HandleQueryHeroSelectPathSelecting);
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
            EventManager.RemoveListener<EventGamePauseChanged>(HandleEventGamePauseChanged);
            EventManager.RemoveListener<EventOnUiScreenWidgetToggle>(HandleUiWidgetToggled);
            EventManager.RemoveListener<EventCharacterSheetActorView>(HandleEventCharacterSheetActorView);
            EventManager.RemoveListener<EventHeroSelectPathChange>(HandleEventHeroSelectPathChange);
            EventManager.RemoveListener<QueryHeroSelectPartyActors>(HandleQueryHeroSelectPartyActors);
            EventManager.RemoveListener<EventHeroSelectPanelFirstObjectSelection>(HandleEventHeroSelectPanelFirstObjectSelection);

            InputSystemBhv.RemoveListener("TokenReferenceView", HandleInputTokenReferenceView);
            InputSystemBhv.RemoveListener("RenamePet", HandleRenameInput);
            InputSystemBhv.RemoveListener("CycleWeaponSkinLeft", HandleInputWeaponKitPrev);
            InputSystemBhv.RemoveListener("CycleWeaponSkinRight", HandleInputWeaponKitNext);
            InputSystemBhv.RemoveListener("CycleActorPaletteLeft", HandleInputPalettePrev);
            InputSystemBhv.RemoveListener("CycleActorPaletteRight", HandleInputPaletteNext);
            InputSystemBhv.RemoveListener("LeftTrigger", HandleLeftTrigger);
            InputSystemBhv.RemoveListener("CycleLeftPanel", HandleInputActorPrevious);
            InputSystemBhv.RemoveListener("CycleRightPanel", HandleInputActorNext);
            InputSystemBhv.RemoveListener("PathPanel", HandleInputPathPanel);
            InputSystemBhv.RemoveListener("HeroSelectEmbark", HandleEmbark);
        }

        /// <summary>
        /// Embark confirms the roster only on a performed action, and is blocked while the left
        /// trigger is held or the character sheet is open.
        /// </summary>
        private void HandleEmbark(string actionname, InputActionDelegateValues values)
        {
            if (m_leftTriggerHeld || CommonUiBhv.Instance.IsCharacterSheetActive)
            {
                return;
            }

            if (values.m_performed)
            {
                ConfirmRosterSelection();
            }
        }

        /// <summary>
        /// Tap and hold share one input. When the loadout panel is open, the press renames the
        /// focused loadout. Otherwise, a performed action starts the hold that Update times. A
        /// release before RENAME_HOLD_TIME rolls a default name for non-survivors and resets the
        /// fills. The input is ignored while the path panel is open, while a skill button is
        /// focused, and while the left trigger is held unless a hold was already started.
        /// </summary>
        private void HandleRenameInput(string actionname, InputActionDelegateValues values)
        {
            if (m_leftTriggerHeld && !m_renameHold) return;
            if (m_pathPanelOpen) return;

            GameObject currentSelectedObj = EventSystem.current.currentSelectedGameObject;
            if (m_partyLoadoutOpen)
            {
                LoadoutSelectBhv selectBhv = currentSelectedObj.GetComponent<LoadoutSelectBhv>();
                if (selectBhv != null)
                {
                    selectBhv.OnEditNameButtonPressed();
                }
                return;
            }
            
            if (currentSelectedObj != null && currentSelectedObj.GetComponent<SkillButtonBhv>() != null) return;

            if (values.m_performed)
            {
                m_renameHold = true;
            }

            if (values.m_canceled && m_renameHold)
            {
                if (!m_isRunSurvivor)
                    RollNewActorName();

                m_renameHold = false;
                foreach (Image fill in m_renameResetFills)
                {
                    fill.fillAmount = 0f;
                }

                m_renameHoldTime = 0f;
            }
        }

        /// <summary>
        /// Cancels a pending slot placement and plays the back click; does nothing when no hero is
        /// pending.
        /// </summary>
        private void HandleEventCancelHeroSelectSelection(EventCancelHeroSelectSelection obj)
        {
            if (SelectedHero != null)
            {
                SelectingRosterSlot = false;
                SelectedHero = null;
                SetButtonsForHeroSelect();

                AudioMgr.Instance.Play(AudioPathsBhv.MinorClickBack);
            }
        }

        /// <summary>
        /// Answers whether either panel is open and closes any open panel in the same call, so a
        /// back request closes panels before anything else.
        /// </summary>
        private void HandleQueryHeroSelectPathSelecting(QueryHeroSelectPathSelecting obj)
        {
            obj.m_pathSelecting = m_pathPanelOpen || m_partyLoadoutOpen;

            if (m_pathPanelOpen) 
            {
                TogglePathSelectionPanel();
            }

            if (m_partyLoadoutOpen)
            {
                TogglePartyLoadoutPanel();
            }
        }

        /// <summary>
        /// Hides the cosmetic tooltips and lets every slot and card refresh for the new device; DLC
        /// and locked class cards are not notified here.
        /// </summary>
        private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
            m_heroPaletteTooltip.IsVisible = false;
            m_weaponKitTooltip.IsVisible = false;

            foreach (HeroSelectActorUIBhv rosterSlot in m_HeroSelectRosterObjects)
            {
                rosterSlot.OnActiveInputDeviceChanged();
            }

            foreach (HeroSelectActorUIBhv actorSlot in m_heroSelectActorBhvs.Values)
            {
                actorSlot.OnActiveInputDeviceChanged();
            }
        }

        /// <summary>
        /// After unpausing with a controller during slot selection, focus goes back to the roster
        /// slot last focused.
        /// </summary>
        private void HandleEventGamePauseChanged(EventGamePauseChanged obj)
        {
            if (!obj.m_isPaused && InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER && SelectingRosterSlot && m_lastSelectedRosterSlot != null)
            {
                EventSystem.current.SetSelectedGameObject(m_lastSelectedRosterSlot);
            }
        }

        private void HandleUiWidgetToggled(EventOnUiScreenWidgetToggle evt)
        {
            // isAnyOpen is true when the widget is closing. So when the character sheet closes,
            // the non-panel selectables are re-enabled, and when it opens they are disabled and
            // any pending placement is dropped.
            bool isAnyOpen = !evt.m_opening;
            if (evt.m_screenFocus == InputSystemBhv.InputFocus.CHARACTER_SHEET)
            {
                m_heroPaletteTooltip.IsVisible = false;
                m_weaponKitTooltip.IsVisible = false;

                if (SelectedHero != null)
                {
                    SelectingRosterSlot = false;
                    SelectedHero = null;
                    DragCanvasUiBhv.Instance.EndSlotSelect();
                    SetButtonsForHeroSelect();
                }

                SetNonPanelSelectablesActive(isAnyOpen);
            }
        }

        /// <summary>
        /// Locks or unlocks everything outside the two side panels: cards, slots, random, reset and
        /// loadout buttons, and the controller legend.
        /// </summary>
        private void SetNonPanelSelectablesActive(bool active)
        {
            SetHeroesInteractable(active);
            SetRosterInteractable(active);
            m_randomButton.GetComponent<Selectable>().interactable = active;
            m_resetButton.GetComponent<Selectable>().interactable = active;
            m_controllerButtonLegend.SetActive(active);
            m_partyLoadoutButton.interactable = active;    
        }

        /// <summary>
        /// Keeps the model and details in step when the character sheet switches to another hero.
        /// </summary>
        private void HandleEventCharacterSheetActorView(EventCharacterSheetActorView obj)
        {
            OnActorSelected(GetHeroSelectObject(obj.m_actorGuid), false);
        }

        /// <summary>
        /// Refreshes the seal and path text from the displayed hero's current path. This also runs
        /// after this class's own SelectPath fires the same event.
        /// </summary>
        private void HandleEventHeroSelectPathChange(EventHeroSelectPathChange obj)
        {
            HeroSelectActorUIBhv heroSelectActor = GetHeroSelectObject(m_SpawnedActorGuid);
            PopulatePathUI(heroSelectActor.ActorInstance.ActorDataPath, heroSelectActor.ActorInstance);
        }

        /// <summary>
        /// Fills the query with the non-empty slots in slot order; empty slots are skipped, so the
        /// list can hold fewer than four guids.
        /// </summary>
        private void HandleQueryHeroSelectPartyActors(QueryHeroSelectPartyActors obj)
        {
            List<uint> loadoutActors = new List<uint>();
            foreach(uint actorGuid in m_SelectedActorGuids)
            {
                if (actorGuid != 0)
                {
                    loadoutActors.Add(actorGuid);
                }
            }

            obj.m_heroSelectPartyActors = loadoutActors;
        }

        private void HandleEventHeroSelectPanelFirstObjectSelection(EventHeroSelectPanelFirstObjectSelection obj)
        {
            if (obj.m_type == ScreenStackBhv.ScreenOrderType.HERO_SELECT_PATH_SELECT)
            {
                SelectFirstPath();
            }
            else if (obj.m_type == ScreenStackBhv.ScreenOrderType.HERO_SELECT_PARTY_LOADOUT)
            {
                SelectFirstPartyLoadout();
            }
        }

        public void SetLastSelectedRosterSlot(HeroSelectActorUIBhv rosterSlot)
        {
            m_lastSelectedRosterSlot = rosterSlot.gameObject;
        }

        /// <summary>
        /// Advances the rename hold. For example, after 0.25 s the fills read 0.25 / 0.5 = 0.5.
        /// Once RENAME_HOLD_TIME is exceeded, the hold ends and the fills reset. A run survivor
        /// then gets the reset dialog; any other hero starts name editing.
        /// </summary>
        private void Update()
        {
            if (m_renameHold)
            {
                m_renameHoldTime += Time.deltaTime;
                foreach (Image fill in m_renameResetFills)
                {
                    fill.fillAmount = m_renameHoldTime / RENAME_HOLD_TIME;
                }

                if (m_renameHoldTime > RENAME_HOLD_TIME)
                {
                    m_renameHold = false;
                    m_renameHoldTime = 0f;

                    foreach (Image fill in m_renameResetFills)
                    {
                        fill.fillAmount = 0f;
                    }

                    if (m_isRunSurvivor)
                    {
                        OnResetButtonPressed();
                    }
                    else
                    {
                        OnEditNameButtonPressed();
                    }
                }
            }

            // A negative CancelAxis reading ends text entry, but only when typing through the
            // on-screen field and not through the platform virtual keyboard.
            if (InputSystemBhv.HasInstance(false) && InputSystemBhv.Instance.GetAxis("CancelAxis") < 0f)
            {
                if (!PlatformMgr.Instance.VirtualKeyboardActive && CommonUiBhv.Instance.IsInputtingText)
                {
                    m_textInput.DeactivateInputField(false);
                }
            }
        }

        private void HandleInputPathPanel(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                if (m_partyLoadoutOpen)
                {
                    OnAddLoadoutButton();
                    return;
                }

                if (!m_pathPanelOpen)
                {
                    TogglePathSelectionPanel();
                }
            }
        }

        /// <summary>
        /// Moves the display to the card at the next higher sibling index, wrapping from the last
        /// child to child index 1. A locked target is not skipped: the display just stays put. The
        /// cosmetic tooltips are hidden either way.
        /// </summary>
        private void HandleInputActorPrevious(string actionname, InputActionDelegateValues values)
        {
            if (SelectingRosterSlot || CommonUiBhv.Instance.IsCharacterSheetActive) return;

            if (values.m_performed)
            {
                HeroSelectActorUIBhv hero = GetHeroSelectObject(m_SpawnedActorGuid);
                int numOfUI = hero.transform.parent.childCount;
                int sibIdx = hero.transform.GetSiblingIndex();
                if (sibIdx + 1 == numOfUI)
                {
                    HeroSelectActorUIBhv firstSelectableHero = hero.transform.parent.GetChild(1).GetComponent<HeroSelectActorUIBhv>();
                    if (!firstSelectableHero.IsLocked())
                    {
                        firstSelectableHero.OnSelect(new BaseEventData(EventSystem.current));
                        EventSystem.current.SetSelectedGameObject(firstSelectableHero.gameObject);
                    }
                }
                else
                {
                    HeroSelectActorUIBhv nextOption = hero.transform.parent.GetChild(sibIdx + 1).GetComponent<HeroSelectActorUIBhv>();
                    if (!nextOption.IsLocked())
                    {
                        nextOption.OnSelect(new BaseEventData(EventSystem.current));
                        EventSystem.current.SetSelectedGameObject(nextOption.gameObject);
                    }
                }

                m_weaponKitTooltip.IsVisible = false;
                m_heroPaletteTooltip.IsVisible = false;
            }
        }

        /// <summary>
        /// Moves the display to the card at the next lower sibling index, wrapping from child index
        /// 1 to the last child. A locked target leaves the display unchanged.
        /// </summary>
        private void HandleInputActorNext(string actionname, InputActionDelegateValues values)
        {
            if (SelectingRosterSlot || CommonUiBhv.Instance.IsCharacterSheetActive) return;

            if (values.m_performed)
            {
                HeroSelectActorUIBhv hero = GetHeroSelectObject(m_SpawnedActorGuid);
                int sibIdx = hero.transform.GetSiblingIndex();
                if (sibIdx == 1)
                {
                    HeroSelectActorUIBhv lastOption = hero.transform.parent.GetLastChild().GetComponent<HeroSelectActorUIBhv>();
                    if (!lastOption.IsLocked())
                    {
                        lastOption.OnSelect(new BaseEventData(EventSystem.current));
                        EventSystem.current.SetSelectedGameObject(lastOption.gameObject);
                    }
                }
                else
                {
                    HeroSelectActorUIBhv nextOption = hero.transform.parent.GetChild(sibIdx - 1).GetComponent<HeroSelectActorUIBhv>();

                    if (!nextOption.IsLocked())
                    {
                        nextOption.OnSelect(new BaseEventData(EventSystem.current));
                        EventSystem.current.SetSelectedGameObject(nextOption.gameObject);
                    }
                }

                m_weaponKitTooltip.IsVisible = false;
                m_heroPaletteTooltip.IsVisible = false;
            }
        }

        /// <summary>
        /// Palette cycling works only while the palette button is shown and the sheet is closed;
        /// the palette tooltip is brought up to show the new choice, and the weapon kit one is
        /// hidden.
        /// </summary>
        private void HandleInputPalettePrev(string actionname, InputActionDelegateValues values)
        {
            if (values.m_performed && m_heroPaletteTooltip.gameObject.activeSelf && !CommonUiBhv.Instance.IsCharacterSheetActive)
            {
                PreviousActorPalette();
                m_heroPaletteTooltip.UpdateDisplayPosition();
                m_heroPaletteTooltip.IsVisible = true;
                m_weaponKitTooltip.IsVisible = false;
            }
        }

        private void HandleInputPaletteNext(string actionname, InputActionDelegateValues values)
        {
            if (values.m_performed && m_heroPaletteTooltip.gameObject.activeSelf && !CommonUiBhv.Instance.IsCharacterSheetActive)
            {
                NextActorPalette();
                m_heroPaletteTooltip.UpdateDisplayPosition();
                m_heroPaletteTooltip.IsVisible = true;
                m_weaponKitTooltip.IsVisible = false;
            }
        }

        /// <summary>
        /// Any non-performed callback, such as a release, counts as the trigger being let go.
        /// </summary>
        private void HandleLeftTrigger(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                m_leftTriggerHeld = true;
            }
            else
            {
                m_leftTriggerHeld = false;
            }
        }

        /// <summary>
        /// Toggles the character sheet on the Skills tab for the displayed hero. The sheet is
        /// filtered to the party when the focused object is a roster slot and the displayed hero is
        /// in the roster.
        /// </summary>
        private void HandleInputCharacterSheetUi(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                bool showRankUpPing = true;

                GameObject selectedGO = EventSystem.current.currentSelectedGameObject;
                bool IsSelectedRoster = false;
                if (selectedGO != null)
                {
                    HeroSelectActorUIBhv heroSelectActorUIBhv = selectedGO.GetComponent<HeroSelectActorUIBhv>();
                    if (heroSelectActorUIBhv != null)
                    {
                        IsSelectedRoster = heroSelectActorUIBhv.IsRosterSlot && m_SelectedActorGuids.Contains(m_SpawnedActorGuid);
                    }
                }

                CommonUiBhv.Instance.ToggleCharacterSheet(CharacterSheetUiBhv.Tab.Skills, m_SpawnedActorGuid, showRankUpPing, heroSelectFilterParty: IsSelectedRoster);
            }
        }

        private void HandleInputWeaponKitPrev(string actionname, InputActionDelegateValues values)
        {
            if (values.m_performed && m_weaponKitTooltip.gameObject.activeSelf && !CommonUiBhv.Instance.IsCharacterSheetActive)
            {
                PreviousWeaponKit();
                m_weaponKitTooltip.UpdateDisplayPosition();
                m_weaponKitTooltip.IsVisible = true;
                m_heroPaletteTooltip.IsVisible = false;
            }
        }

        private void HandleInputWeaponKitNext(string actionname, InputActionDelegateValues values)
        {
            if (values.m_performed && m_weaponKitTooltip.gameObject.activeSelf && !CommonUiBhv.Instance.IsCharacterSheetActive)
            {
                NextWeaponKit();
                m_weaponKitTooltip.UpdateDisplayPosition();
                m_weaponKitTooltip.IsVisible = true;
                m_heroPaletteTooltip.IsVisible = false;
            }
        }

        /// <summary>
        /// After a language change, the displayed hero's texts and the locked and DLC cards are
        /// rebuilt so every string uses the new language; the outline is set again on the displayed
        /// card.
        /// </summary>
        private void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            HeroSelectActorUIBhv spawnActor = GetHeroSelectObject(m_SpawnedActorGuid);
            spawnActor.SetActiveOutline(true);
            PopulateActor(spawnActor.ActorInstance);
            
            foreach (GameObject lockedHero in m_lockedActors)
            {
                lockedHero.GetComponent<HeroSelectActorUIBhv>().RefreshLocked();
            }

            foreach (GameObject lockedDLCHero in m_dlcLockedActors)
            {
                lockedDLCHero.GetComponent<HeroSelectActorUIBhv>().RefreshDLCLocked();
            }
        }

        /// <summary>
        /// Rank pips depend on equipped skills, so any equip change recomputes them for the
        /// displayed hero.
        /// </summary>
        private void HandleEventActorChangeSkillEquipped(EventActorChangeSkillEquipped evt)
        {
            ActorInstance spawned = Library<uint, ActorInstance>.Instance.GetLibraryElement(m_SpawnedActorGuid);
            PopulateRankPips(spawned);
        }

        /// <summary>
        /// Mouse and keyboard only: the glossary shows while the input is held and hides on
        /// release.
        /// </summary>
        private void HandleInputTokenReferenceView(string actionName, InputActionDelegateValues values)
        {
            if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                return;
            }

            if (values.m_performed)
            {
                StartCoroutine(CommonUiBhv.Instance.ShowTokenGlossary(ScreenStackBhv.Layer.Modal));
            }
            else if (values.m_canceled)
            {
                CommonUiBhv.Instance.HideTokenGlossary();
            }
        }

        /// <summary>
        /// Unloads cosmetics loaded for the previous hero, then loads the weapon kit and palette
        /// lists for the new one; a null resource gives empty lists. Each cosmetic button is shown
        /// only if at least one of its entries is unlocked in the current profile. Notification
        /// dots are refreshed at the end.
        /// </summary>
        private void UpdateCosmeticsForActor(ResourceActor resourceActor)
        {
            CleanupLoadedPalettes();
            CleanupLoadedWeaponKits();

            if (resourceActor == null)
            {
                m_SpawnedActorWeaponKits = new List<ResourceActorWeaponKit>();
                m_SpawnedActorPalettes = new List<ResourceActorPalette>();
            }
            else
            {
                m_SpawnedActorWeaponKits = Singleton<ResourceDatabaseActorWeaponKits>.Instance.GetCosmeticsForActor(resourceActor);
                m_SpawnedActorPalettes = Singleton<ResourceDatabaseActorPalettes>.Instance.GetCosmeticsForActor(resourceActor);
            }

            bool weaponKitUnlocked = false;
            bool paletteUnlocked = false;
            ProfileInstance binder = ProfileBhv.Instance.GetCurrentProfile();
            foreach (ResourceActorWeaponKit weaponKit in m_SpawnedActorWeaponKits)
            {
                if (binder.GetIsUnlocked(weaponKit.name))
                {
                    weaponKitUnlocked = true;
                }
            }

            foreach (ResourceActorPalette palette in m_SpawnedActorPalettes)
            {
                if (binder.GetIsUnlocked(palette.name))
                {
                    paletteUnlocked = true;
                }
            }

            m_weaponKitTooltip.gameObject.SetActive(weaponKitUnlocked);
            m_heroPaletteTooltip.gameObject.SetActive(paletteUnlocked);

            CheckForUnviewedCosmetics();
        }

        /// <summary>
        /// Shows a notification dot on each cosmetic button when any entry is unlocked but not yet
        /// marked viewed in the profile.
        /// </summary>
        private void CheckForUnviewedCosmetics()
        {
            bool weaponKitBtnNotify = false;
            bool paletteBtnNotify = false;
            ProfileInstance binder = ProfileBhv.Instance.GetCurrentProfile();
            foreach (ResourceActorWeaponKit weaponKit in m_SpawnedActorWeaponKits)
            {
                if (binder.GetIsUnlocked(weaponKit.name) && !binder.ViewedWeaponKit(weaponKit.name))
                {
                    weaponKitBtnNotify = true;
                }
            }

            foreach (ResourceActorPalette palette in m_SpawnedActorPalettes)
            {
                if (binder.GetIsUnlocked(palette.name) && !binder.ViewedHeroPalette(palette.name))
                {
                    paletteBtnNotify = true;
                }
            }

            m_weaponKitBtnNotification.SetActive(weaponKitBtnNotify);
            m_heroPaletteBtnNotification.SetActive(paletteBtnNotify);
        }

        /// <summary>
        /// Returns the next unlocked index in either direction, where -1 stands for the default
        /// look and is always treated as unlocked. Entries with no unlock definition count as
        /// unlocked. For example, with 3 entries going forward from index 2, the index becomes 3,
        /// equals Count and wraps to -1. Going back from -1 gives -2, which wraps to 2. Returns -1
        /// early when nothing is spawned or the list is empty.
        /// </summary>
        private int CycleActorCosmetics<ResourceType>(bool cycleNext, IReadOnlyList<ResourceType> resourceList, ResourceType currentResource) where ResourceType : UnityEngine.Object
        {
            if (m_SpawnedActor == null || resourceList.Count == 0)
            {
                return -1;
            }

            int curWeaponKitIndex = resourceList.FindIndex(currentResource);

            int newWeaponKitIndex = curWeaponKitIndex;
            int amountCycled = 0;
            bool isUnlocked;
            do
            {
                if (cycleNext)
                {
                    newWeaponKitIndex++;
                    if (newWeaponKitIndex == resourceList.Count)
                    {
                        newWeaponKitIndex = -1;
                    }
                }
                else
                {
                    newWeaponKitIndex--;
                    if (newWeaponKitIndex < (-1))
                    {
                        newWeaponKitIndex = resourceList.Count - 1;
                    }
                }

                //check unlock
                isUnlocked = true;
                if (newWeaponKitIndex >= 0)
                {
                    ResourceType weaponKit = resourceList[newWeaponKitIndex];
                    if (Library<string, UnlockDefinition>.Instance.GetHasLibraryKey(weaponKit.name))
                    {
                        isUnlocked = ProfileBhv.Instance.GetCurrentProfile().GetIsUnlocked(weaponKit.name);
                    }
                }

                amountCycled++;

            } while (!isUnlocked && curWeaponKitIndex != newWeaponKitIndex && amountCycled <= resourceList.Count);

            return newWeaponKitIndex;
        }

        /// <summary>
        /// Any index outside the list, including -1, restores the model's base art and clears the
        /// stored weapon kit. Otherwise, the kit is applied to both the model and the actor
        /// instance.
        /// </summary>
        private void SetWeaponKitByIndex(int index, bool playSfx)
        {
            if (index >= 0 && index < m_SpawnedActorWeaponKits.Count)
            {
                ResourceActorWeaponKit weaponKit = m_SpawnedActorWeaponKits[index];
                m_SpawnedActor.SetActorArt(weaponKit);
                UpdateDataContextByActorArt(weaponKit);
                m_SpawnedActor.ActorInstance.SetWeaponKit(weaponKit);
            }
            else
            {
                m_SpawnedActor.SetActorArt(m_SpawnedActor.CurrentResource);
                UpdateDataContextByActorArt(m_SpawnedActor.CurrentResource);
                m_SpawnedActor.ActorInstance.SetWeaponKit(null);
            }

            if (playSfx)
            {
                AudioMgr.Instance.Play(AudioPathsBhv.MinorClick);
            }
        }

        /// <summary>
        /// Any index outside the list, including -1, clears the palette on both the model and the
        /// actor instance.
        /// </summary>
        private void SetActorPaletteByIndex(int index, bool playSfx)
        {
            if (index >= 0 && index < m_SpawnedActorPalettes.Count)
            {
                ResourceActorPalette actorPalette = m_SpawnedActorPalettes[index];
                m_SpawnedActor.SetActorPalette(actorPalette);
                UpdateDataContextByActorPalette(actorPalette);
                m_SpawnedActor.ActorInstance.SetActorPalette(actorPalette);
            }
            else
            {
                m_SpawnedActor.SetActorPalette(null);
                UpdateDataContextByActorPalette(null);
                m_SpawnedActor.ActorInstance.SetActorPalette((ResourceActorPalette)null);
            }

            if (playSfx)
            {
                AudioMgr.Instance.Play(AudioPathsBhv.MinorClick);
            }
        }

        /// <summary>
        /// Builds the weapon kit tooltip as a header line plus either the default label or the
        /// kit's localized name. Showing a kit marks it as viewed in the profile. Nothing happens
        /// while the button is hidden, so hidden kits are never marked viewed.
        /// </summary>
        private void UpdateDataContextByActorArt(IResourceActorArt resourceActorArt)
        {
            if (!m_weaponKitTooltip.gameObject.activeSelf)
            {
                return;
            }

            string tooltipString  = Localization.Instance.GetString("hero_select_weapon_kit_button");
            tooltipString += "\n";

            if (resourceActorArt is ResourceActor)
            {
                tooltipString += Localization.Instance.GetString("default_label");
            }
            else if (resourceActorArt is ResourceActorWeaponKit)
            {
                ResourceActorWeaponKit weaponKit = resourceActorArt as ResourceActorWeaponKit;
                tooltipString += Localization.Instance.GetString(weaponKit.name);
                ProfileBhv.Instance.GetCurrentProfile().ViewWeaponKit(weaponKit.name);
            }

            m_weaponKitTooltip.AddPostStartCallback(() =>
            {
                m_weaponKitTooltip.Populate(tooltipString);
            });

            CheckForUnviewedCosmetics();
        }

        /// <summary>
        /// Same pattern as the weapon kit tooltip: a null palette shows the default label, and a
        /// real one is marked viewed before the notification dots are rechecked.
        /// </summary>
        private void UpdateDataContextByActorPalette(ResourceActorPalette actorPalette)
        {
            if (!m_heroPaletteTooltip.gameObject.activeSelf)
            {
                return;
            }

            string tooltipString = Localization.Instance.GetString("hero_select_palette_button");
            tooltipString += "\n";

            if (actorPalette == null)
            {
                tooltipString += Localization.Instance.GetString("default_label");
            }
            else
            {
                tooltipString += Localization.Instance.GetString(actorPalette.name);
                ProfileBhv.Instance.GetCurrentProfile().ViewHeroPalette(actorPalette.name);
            }

            m_heroPaletteTooltip.AddPostStartCallback(() =>
            {
                m_heroPaletteTooltip.Populate(tooltipString);
            });

            CheckForUnviewedCosmetics();
        }

        /// <summary>
        /// Switches the displayed hero: moves the outline, repopulates the details, destroys the
        /// old model, fires the selection event and spawns the new model. Does nothing if the hero
        /// is already displayed or a slot is being chosen.
        /// </summary>
        public void OnActorSelected(HeroSelectActorUIBhv selectedHero, bool playAudio)
        {
            if (m_SpawnedActorGuid == selectedHero.ActorGuid)
            {
                return;
            }

            if (SelectingRosterSlot)
            {
                return;
            }

            // Guid 0 means nothing was shown yet, so there is no old outline to remove.
            if (m_SpawnedActorGuid.IsValid())
            {
                GetHeroSelectObject(m_SpawnedActorGuid).SetActiveOutline(false);
            }

            m_SpawnedActorGuid = selectedHero.ActorGuid;
            GetHeroSelectObject(m_SpawnedActorGuid).SetActiveOutline(true);

            ActorInstance actorInstance = selectedHero.ActorInstance;
            PopulateActor(actorInstance);

            if (m_SpawnedActor != null)
            {
                Destroy(m_SpawnedActor.gameObject);
            }
            EventHeroSelectActorSelected.Trigger(m_SpawnedActorGuid, playAudio);
            SpawnActor(m_SpawnedActorGuid);
        }

        /// <summary>
        /// Fills the stats data context first, then the text info, rank pips and path icons, all
        /// from the same actor instance.
        /// </summary>
        private void PopulateActor(ActorInstance actorInstance)
        {
            ActorDataContextUtil.PopulateStatsDataContextFromActor(m_DataContextBhv, actorInstance);

            PopulateActorInfo(actorInstance);
            PopulateRankPips(actorInstance);
            PopulatePaths(actorInstance);
        }

        public void OnDescriptionTabPressed()
        {
            m_actorDescriptionScroll.verticalNormalizedPosition = 1f;
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_actorDescriptionScroll.GetComponent<RectTransform>());
        }

        /// <summary>
        /// Applies a clicked path to the displayed hero. Clicking the already selected icon does
        /// nothing. Otherwise, the other icons are deselected, the path is set on the actor, the
        /// seal UI is refreshed, the icon's notification is cleared, the path is marked viewed, the
        /// change event fires and the selection timeline plays.
        /// </summary>
        public void SelectPath(GameObject gameObject)
        {
            HighlightableIconButtonBhv selectableObj = gameObject.GetComponent<HighlightableIconButtonBhv>();

            if (selectableObj.Selected)
            {
                return;
            }

            selectableObj.Select();
            foreach (GameObject pathObj in m_pathsAdded.Keys)
            {
                if (pathObj != gameObject)
                {
                    pathObj.GetComponent<HighlightableIconButtonBhv>().Deselect();
                }
            }

            string pathId = m_pathsAdded[gameObject];
            ActorDataPath path = Library<string, ActorDataPath>.Instance.GetLibraryElement(pathId);
            ActorInstance actornst = GetHeroSelectObject(m_SpawnedActorGuid).ActorInstance;
            actornst.SetActorPath(path, false);
            PopulatePathUI(path, actornst);

            gameObject.GetComponent<ActorPathSelectBhv>().SetNotificationActive(false);
            ProfileBhv.Instance.GetCurrentProfile().ViewActorPath(pathId);

            EventHeroSelectPathChange.Trigger(pathId);
            m_pathSelectedDirector.Play();

            AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
            AudioMgr.Instance.Play(AudioPathsBhv.HeroPathSelect);
        }

        /// <summary>
        /// Sets both the field and the actor name to the localized hero_name string.
        /// </summary>
        public void RollNewActorName()
        {
            ActorInstance actor = GetHeroSelectObject(m_SpawnedActorGuid).ActorInstance;
            string defaultName = Localization.Instance.GetString("hero_name");
            m_textInput.text = defaultName;
            actor.SetActorName(m_textInput.text);
        }

        /// <summary>
        /// Starts editing: saves the current focus and name, then empties the field for typing.
        /// With a controller, it opens the platform virtual keyboard using the localized length
        /// limit and the saved name, and a coroutine waits for it to close.
        /// </summary>
        public void OnEditNameButtonPressed()
        {
            CommonUiBhv.Instance.SetIsInputtingText(true);
            m_selectedObjectBeforeRename = EventSystem.current.currentSelectedGameObject;
            m_textInput.ActivateInputField();
            m_lastValidName = m_textInput.text;
            m_textInput.text = "";
            m_textInput.caretPosition = 0;

            // Invoke out the virtual keyboard for controller players
            if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                uint characterLimit;
                ParseInvariantUtils.TryParse(Localization.Instance.GetString("hero_name_limit"), out characterLimit);

                if (PlatformMgr.Instance.ShowVirtualKeyboard(characterLimit, m_lastValidName))
                {
                    this.StartCoroutine(SetInputFieldOnVirtualKeyboard());
                }
            }
        }

        /// <summary>
        /// Waits until the virtual keyboard closes. Empty input leaves the field blank, which
        /// OnEditNameComplete then reverts to the last valid name; otherwise the keyboard text is
        /// copied in first.
        /// </summary>
        private IEnumerator SetInputFieldOnVirtualKeyboard()
        {
            while (PlatformMgr.Instance.VirtualKeyboardActive)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(PlatformMgr.Instance.LastVirtualKeyboardInput))
            {
                OnEditNameComplete();
            }
            else
            {
                m_textInput.text = PlatformMgr.Instance.LastVirtualKeyboardInput;
                OnEditNameComplete();
            }
        }

        /// <summary>
        /// Finishes editing. For example, a name typed as three spaces reverts to the saved name.
        /// The result is then written to the displayed hero, announced, and focus returns to where
        /// it was before the rename began.
        /// </summary>
        public void OnEditNameComplete()
        {
            CommonUiBhv.Instance.SetIsInputtingText(false);
            if (string.IsNullOrWhiteSpace(m_textInput.text))
            {
                m_textInput.text = m_lastValidName;
            }
            
            HeroSelectActorUIBhv heroSelectActorUIBhv = GetHeroSelectObject(m_SpawnedActorGuid);
            heroSelectActorUIBhv.ActorInstance.SetActorName(m_textInput.text);
            EventHeroNameChanged.Trigger(m_SpawnedActorGuid);
            AudioMgr.Instance.Play(AudioPathsBhv.MinorClickBack);
            EventSystem.current.SetSelectedGameObject(m_selectedObjectBeforeRename);
        }

        /// <summary>
        /// Asks for confirmation, then resets the displayed hero in the actor library. The details
        /// are repopulated, and the model's weapon kit and palette are returned to their defaults
        /// on both the model and the instance. Blocked while the character sheet is open.
        /// </summary>
        public void OnResetButtonPressed()
        {
            if (CommonUiBhv.Instance.IsCharacterSheetActive) 
            {
                return;
            }

            System.Action resetActorAction = new System.Action(() =>
            {
                LibraryActors.LibraryActorsInstance.ResetActor(m_SpawnedActorGuid);
                ActorInstance actor = Library<uint, ActorInstance>.Instance.GetLibraryElement(m_SpawnedActorGuid);
                m_heroSelectActorBhvs[m_SpawnedActorGuid].ResetMemoryObj();
                PopulateActor(actor);
                m_SpawnedActor.SetActorArt(m_SpawnedActor.CurrentResource);
                UpdateDataContextByActorArt(m_SpawnedActor.CurrentResource);
                m_SpawnedActor.ActorInstance.SetWeaponKit(null);
                
                m_SpawnedActor.SetActorPalette(null);
                UpdateDataContextByActorPalette(null);
                m_SpawnedActor.ActorInstance.SetActorPalette((ResourceActorPalette)null);
            });

            CommonUiBhv.Instance.ShowConfirmationDialog(CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, "", Localization.Instance.GetString("hero_select_reset_dialog"),
                resetActorAction, Localization.Instance.GetString("hero_select_ui_confirm_button"), FunctionUtils.DoNothing, Localization.Instance.GetString("cancel_label"));
        }

        /// <summary>
        /// Confirms the party once all four slots are filled and it has not been confirmed already.
        /// If any selected hero can still equip combat skills, the first such hero raises a warning
        /// dialog whose confirm runs the same action, and the loop stops there so only one dialog
        /// appears. Cancelling only plays a click.
        /// </summary>
        public void ConfirmRosterSelection()
        {
            if(m_SelectedActorGuids.Contains(0) || m_RosterConfirmed)
            {
                return;
            }

            System.Action confirmRosterSelection = new System.Action(() =>
            {
                m_RosterConfirmed = true;
                m_confirmDirector.Play(m_confirmBtnPressedTimeline);
                EventRosterConfirmParty.Trigger(m_SelectedActorGuids);
                Debug.Log("Set To Driving : HeroSelectBhv");
                GameModeMgr.Instance.SetMode(GameModeType.DRIVING);
                AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
            });

            System.Action cancelSelection = new System.Action(() =>
            {
                AudioMgr.Instance.Play(AudioPathsBhv.ClickConfirm);
            });

            foreach (uint guid in m_SelectedActorGuids)
            {
                ActorInstance actorInst = Library<uint, ActorInstance>.Instance.GetLibraryElement(guid);
                
                if (actorInst.CanEquipCombatSkills())
                {
                    CommonUiBhv.Instance.ShowConfirmationDialog(CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, Localization.Instance.GetString("character_sheet_can_equip_skills_prompt_title"), 
                        Localization.Instance.GetString("hero_select_can_equip_skills_prompt_desc"), confirmRosterSelection, 
                        Localization.Instance.GetString("character_sheet_can_equip_skills_prompt_yes_label"), cancelSelection, Localization.Instance.GetString("character_sheet_can_equip_skills_prompt_no_label"));
                    return;
                }
            }

            confirmRosterSelection();
        }

        /// <summary>
        /// Puts a hero into slot index. The hero is first removed from any other slot so it appears
        /// only once. The slot's previous occupant is then marked out of the roster, and the slot
        /// widget gets the new hero's portrait. For example, [A, B, 0, 0] with A placed at index 2
        /// becomes [0, B, A, 0].
        /// </summary>
        public void SetHeroSelection(uint replaceActorGuid, int index, bool playNarration)
        {
            if (m_SelectedActorGuids.Contains(replaceActorGuid))
            {
                ClearRosterSlotWithActorGuid(replaceActorGuid);
            }

            uint previousRosterActorGuid = m_SelectedActorGuids[index];
            if (previousRosterActorGuid.IsValid())
            {
                m_heroSelectActorBhvs[previousRosterActorGuid].OnRosterRemoved();
                EventHeroSelectRosterChanged.Trigger(previousRosterActorGuid, false);
            }

            if (replaceActorGuid != 0)
            {
                m_heroSelectActorBhvs[replaceActorGuid].OnRosterAdded();
            }

            m_SelectedActorGuids[index] = replaceActorGuid;
            HeroSelectActorUIBhv replacingActorBhv = GetHeroSelectObject(replaceActorGuid);

            ResourceActor resourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(replacingActorBhv.ActorInstance.ActorDataId);
            m_HeroSelectRosterObjects[index].Populate(replacingActorBhv.ActorGuid, replacingActorBhv.ActorInstance, resourceActor.m_ColorPortrait);

            EventHeroSelectRosterChanged.Trigger(replaceActorGuid, true, playNarration);
            CheckToSetConfirmButtonActive();
        }

        /// <summary>
        /// Swaps only the guids in the list using each slot's own index and re-evaluates the
        /// confirm button; the slot widgets are not changed here.
        /// </summary>
        public void SwapActorGuidsAtRosterIndexes(HeroSelectActorUIBhv rosterSlot1, HeroSelectActorUIBhv rosterSlot2)
        {
            m_SelectedActorGuids[rosterSlot1.RosterIndex] = rosterSlot2.ActorGuid;
            m_SelectedActorGuids[rosterSlot2.RosterIndex] = rosterSlot1.ActorGuid;
            CheckToSetConfirmButtonActive();
        }

        public bool IsSelected(uint actorGuid)
        {
            return m_SelectedActorGuids.Contains(actorGuid);
        }

        public uint GetGuidAtRosterIndex(int index)
        {
            return m_SelectedActorGuids[index];
        }

        /// <summary>
        /// Called for every mode change; only entering hero select runs PreInit, once per entry. It
        /// reports not ready while the actor preload is running, and reports ready for any other
        /// target mode.
        /// </summary>
        public bool GameModeEnterAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode, bool isLoad)
        {
            bool entering = nextGameMode == GameModeType.HERO_SELECT;
            if (entering)
            {
                if (m_HeroArtPreload == null)
                {
                    PreInit();
                }

                return (!ActorCreateGameObjectBhv.Instance.IsPreloadRunning);
            }
            return true;
        }

        /// <summary>
        /// Order matters: the children are shown before Init touches the UI, and listeners are
        /// added after Init so no handler runs on a half-built screen.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode != GameModeType.HERO_SELECT)
            {
                return;
            }

            SetChildrenActive(true);
            m_DefaultCamera.gameObject.SetActive(true);
            Init();
            AddListeners();
        }

        /// <summary>
        /// Tears down the visit: listeners are removed first, then the model is destroyed. The
        /// slots are cleared without roster events, every card is destroyed, the loaded cosmetics
        /// are unloaded, and the preload marker is cleared so the next entry runs PreInit again.
        /// </summary>
        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode != GameModeType.HERO_SELECT)
            {
                return;
            }

            RemoveListeners();

            if (m_SpawnedActor)
            {
                Destroy(m_SpawnedActor.gameObject);
                m_SpawnedActor = null;
            }

            SetChildrenActive(false);
            
            m_DefaultCamera.gameObject.SetActive(false);

            for (int i = 0; i < m_SelectedActorGuids.Count; i++)
            {
                ShutdownRosterSlotAtIndex(i);
            }

            foreach(HeroSelectActorUIBhv heroSelectActorBhv in m_heroSelectActorBhvs.Values)
            {
                Destroy(heroSelectActorBhv.gameObject);
            }
            m_heroSelectActorBhvs.Clear();

            foreach(GameObject locked in m_lockedActors)
            {
                Destroy(locked);
            }
            m_lockedActors.Clear();

            foreach(GameObject lockedDLC in m_dlcLockedActors)
            {
                Destroy(lockedDLC);
            }
            m_dlcLockedActors.Clear();

            CleanupLoadedPalettes();
            CleanupLoadedWeaponKits();

            m_HeroArtPreload = null;
        }

        /// <summary>
        /// Unloads palette assets that were loaded with this object as owner;
        /// UpdateCosmeticsForActor calls it before loading the next hero's list.
        /// </summary>
        private void CleanupLoadedPalettes()
        {
            //unload loaded assets here
            Singleton<ResourceDatabaseActorPalettes>.Instance.UnloadLoadedAssets(this);
        }

        private void CleanupLoadedWeaponKits()
        {
            //unload loaded assets here
            Singleton<ResourceDatabaseActorWeaponKits>.Instance.UnloadLoadedAssets(this);
        }

        /// <summary>
        /// Hover plays the icon timeline forward; if it was playing in reverse, the reverse is
        /// stopped and playback resumed first. Ignored while the icon's button is not interactable.
        /// </summary>
        public void OnPathHoverEnter(PlayableDirector director)
        {
            if (!director.GetComponent<Button>().interactable)
            {
                return;
            }

            if (PlayableDirectorUtil.IsPlayingReverse(director))
            {
                PlayableDirectorUtil.StopPlayReverse(director);
                director.Resume();
            }

            director.Play();
        }

        public void OnPathHoverExit(PlayableDirector director)
        {
            if (!director.GetComponent<Button>().interactable)
            {
                return;
            }

            PlayableDirectorUtil.PlayReverse(director);
        }

        public uint GetSpawnedActorGuid()
        {
            return m_SpawnedActorGuid;
        }

        private void SpawnActor(uint actorGuid)
        {
            // The model is placed at m_SpawnPosition on that transform's layer. Cosmetics and both
            // tooltips are set up before spawn listeners run, and the drag rotation is then reset.
            m_SpawnedActor = ActorCreateGameObjectBhv.Instance.CreateActorGameObject(actorGuid, m_SpawnPosition, m_SpawnPosition.gameObject.layer, m_StartingAnimatorState, false);
            UpdateCosmeticsForActor(m_SpawnedActor.CurrentResource);
            UpdateDataContextByActorArt(m_SpawnedActor.CurrentResourceActorArt);
            UpdateDataContextByActorPalette(m_SpawnedActor.CurrentPalette);
            m_SpawnListeners.Invoke(m_SpawnedActor);
            m_actorDragRotation.Reset();

            StartCoroutine(Routine_PlaySpawnTimelineAfterCharacterLoad(m_SpawnedActor));
        }

        /// <summary>
        /// Waits until the model finishes loading, then restarts the spawn timeline. It stops if
        /// the model was destroyed or replaced by a newer selection meanwhile, so a stale hero's
        /// load never plays the timeline.
        /// </summary>
        private IEnumerator Routine_PlaySpawnTimelineAfterCharacterLoad(ActorBhv spawnActor)
        {
            while (spawnActor != null && spawnActor.IsLoading)
            {
                yield return null;
            }

            if(spawnActor == null || m_SpawnedActor != spawnActor)
            {
                yield break;
            }

            if (m_ActorSpawnDirector != null)
            {
                m_ActorSpawnDirector.Stop();
                m_ActorSpawnDirector.Play();
            }
        }

        public void SerializedFieldValidationTest()
        {
            MonobehaviourTestHelpers.AssertReferenceHelper(this, m_DefaultCamera, nameof(m_DefaultCamera));
        }

        /// <summary>
        /// Returns a new list holding the spawned model, or an empty list when none exists.
        /// </summary>
        public ICollection<ActorBhv> GetActors()
        {
            if (m_SpawnedActor != null)
            {
                return new List<ActorBhv>() {m_SpawnedActor};
            }

            return new List<ActorBhv>();
        }

        public void RegisterSpawnHandler(LightweightListener<ActorBhv> handler)
        {
            m_SpawnListeners.AddListener(handler);
        }

        public void UnregisterSpawnHandler(LightweightListener<ActorBhv> handler)
        {
            m_SpawnListeners.RemoveListener(handler);
        }
        
        public void OnRosterSlotDragStart()
        {
            m_droppableRemoveHeroObj.SetActive(true);
        }

        public void OnRosterSlotDragStop()
        {
            m_droppableRemoveHeroObj.SetActive(false);
        }

        // tooltips hide the dragging actor so we need to close them
        public void OnModelDragBegin()
        {
            foreach (TooltipUiBhv tooltipUiBhv in GetComponentsInChildren<TooltipUiBhv>())
            {
                if(tooltipUiBhv.enabled)
                {
                    m_disabledTooltips.Add(tooltipUiBhv);
                    tooltipUiBhv.enabled = false;
                }
            }
        }

        public void OnModelDragEnd()
        {
            foreach(TooltipUiBhv tooltipUiBhv in m_disabledTooltips)
            {
                tooltipUiBhv.enabled = true;
            }
            m_disabledTooltips.Clear();
        }

        /// <summary>
        /// Fills each slot with a different random idle hero, removing each pick from the candidate
        /// list. This needs at least four idle heroes. If all four picks match the previous slots
        /// exactly, it rolls again. Otherwise, the slot 0 hero is displayed and the random-recruit
        /// narration is queued.
        /// </summary>
        public void OnRandomCompositionButton()
        {
            List<uint> intersectGuids = CampaignBhv.Instance.Roster.GetActorGuids(RosterStatusType.IDLE) as List<uint>;

            bool sameResult = true;
            for (int i = 0; i < m_SelectedActorGuids.Count; i++)
            {
                uint initGuid = m_SelectedActorGuids[i];

                int selection = RandomContainer.Range(RandomIdentifier.UI, 0, intersectGuids.Count);
                uint randomGuid = intersectGuids[selection];

                if (initGuid != randomGuid)
                {
                    sameResult = false;
                }

                intersectGuids.Remove(randomGuid);

                SetHeroSelection(randomGuid, i, false);
            }

            if (sameResult)
            {
                OnRandomCompositionButton();
            }
            else
            {
                OnActorSelected(m_heroSelectActorBhvs[m_SelectedActorGuids[0]], false);

                NarrationMgr.Instance.Queue(NarrationType.RECRUIT_RANDOM_HERO, null);
            }
        }

        public void OnRandomButtonEnter()
        {
            m_randomButton.SetColor(m_randomEnterColor);
        }

        public void OnRandomButtonExit()
        {
            m_randomButton.SetColor(m_randomDefaultColor);
        }

        public void NextWeaponKit()
        {
            // When the model shows its base art, the cast yields null and cycling starts from the
            // default position.
            int newIndex = CycleActorCosmetics<ResourceActorWeaponKit>(true, m_SpawnedActorWeaponKits, m_SpawnedActor.CurrentResourceActorArt as ResourceActorWeaponKit);
            SetWeaponKitByIndex(newIndex, true);
        }

        public void PreviousWeaponKit()
        {
            int newIndex = CycleActorCosmetics<ResourceActorWeaponKit>(false, m_SpawnedActorWeaponKits, m_SpawnedActor.CurrentResourceActorArt as ResourceActorWeaponKit);
            SetWeaponKitByIndex(newIndex, true);
        }

        public void SetDefaultWeaponKit()
        {
            SetWeaponKitByIndex(-1, false);
        }

        public void NextActorPalette()
        {
            int newIndex = CycleActorCosmetics<ResourceActorPalette>(true, m_SpawnedActorPalettes, m_SpawnedActor.CurrentPalette);
            SetActorPaletteByIndex(newIndex, true);
        }

        public void PreviousActorPalette()
        {
            int newIndex = CycleActorCosmetics<ResourceActorPalette>(false, m_SpawnedActorPalettes, m_SpawnedActor.CurrentPalette);
            SetActorPaletteByIndex(newIndex, true);
        }

        public void SetDefaultActorPalette()
        {
            SetActorPaletteByIndex(-1, false);
        }

        /// <summary>
        /// Starts keyboard or controller placement of the displayed hero. The loop runs from the
        /// last slot down and keeps overwriting, so it ends on the lowest empty slot, or the last
        /// slot when all are full. For example, [A, 0, B, 0] focuses index 1. This focus replaces
        /// the one OnHeroSelectSubmit chose.
        /// </summary>
        public void OnRosterSectionSubmit()
        {
            HeroSelectActorUIBhv activeHero = GetActiveHeroSelectObject();
            DragCanvasUiBhv.Instance.BeginSlotSelect(activeHero);
            OnHeroSelectSubmit(activeHero);

            GameObject toSelectObj = null;
            for (int i = m_HeroSelectRosterObjects.Count - 1; i >= 0; i--)
            {
                HeroSelectActorUIBhv heroSelectActorUIBhv = m_HeroSelectRosterObjects[i];
                if (heroSelectActorUIBhv.ActorGuid == 0)
                {
                    toSelectObj = heroSelectActorUIBhv.gameObject;
                }
            }

            if (toSelectObj == null)
            {
                toSelectObj = m_HeroSelectRosterObjects[m_HeroSelectRosterObjects.Count - 1].gameObject;
            }

            EventSystem.current.SetSelectedGameObject(toSelectObj);
            AudioMgr.Instance.Play(AudioPathsBhv.ItemDragStart);
        }

        public void OnHeroSealHoverEnter()
        {
            // Plays the seal hover timeline forward; leaving the seal plays it in reverse.
            m_sealDirector.Play();
        }

        public void OnHeroSealHoverExit()
        {
            PlayableDirectorUtil.PlayReverse(m_sealDirector);
        }
    }
}
