/*
 * Drives the character sheet screen, which shows one actor at a time across tabbed panels (skills,
 * relationships, conditions, hero story). Opening reads the push parameters, sets the actor
 * through the ActorGuid property and picks a tab. Setting ActorGuid writes the guid into the
 * DataContextBhv and fills the top bar, stats panel, seal tooltip and memory icons. Input and
 * event handlers step between actors of a mode-dependent list, cycle tabs and toggle a controller
 * "tooltip view". Actors whose skills tab was seen are collected while open and marked as viewed
 * when the screen starts closing.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Boss;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Locale.Events;
using Assets.Code.Map;
using Assets.Code.Math;
using Assets.Code.Options;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Options;
using Assets.Code.UI.Queries;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI.Widgets
{
    [RequireComponent(typeof(DataContextBhv))]
    public class CharacterSheetUiBhv : UiScreenWidgetBhv
    {
        /// <summary>
        /// Tabs are matched to CharacterSheetTabBhv entries by value. SetPanelActive builds the tab
        /// title key from each name lowercased, so renaming a member changes its localisation key.
        /// </summary>
        public enum Tab
        {
            Skills,
            Relationships,
            Conditions,
            HeroStory
        }

        [Header("Character Sheet")]
        [SerializeField] private UiScreenBhv m_screenBhv = null;
        [SerializeField] private DataContextBhv m_dataContextBhv = null;
        [SerializeField] private CanvasGroup m_canvasGroup = null;
        [SerializeField] private GameObject m_heroSelectBackgroundObject = null;
        /// <summary>
        /// Tab prompt objects, shown only while a controller is active and the character sheet has
        /// input focus.
        /// </summary>
        [SerializeField] private List<GameObject> m_tabPrompts = new();

        [Header("Character Sheet - Top Bar")]
        [SerializeField] private CharacterSheetTopBarUiBhv m_characterSheetTopBarBhv = null;

        [Header("Character Sheet - Panels")]
        [SerializeField] private CharacterSheetStatsUiBhv m_characterSheetStatsBhv = null;
        [SerializeField] private DragRotatingModelBhv m_characterSheetRotatingModelBhv = null;
        /// <summary>
        /// Memory icons, matched by position to the boss definitions that have an end biome.
        /// </summary>
        [SerializeField] private List<GameObject> m_memoryObjects = null;
        [SerializeField] private TextTooltipBhv m_heroSealTooltip = null;
        [SerializeField] private GameObject m_skillLoadoutButtonContainer = null;
        [SerializeField] private Button m_skillLoadoutButton = null;
        [SerializeField] private GameObject m_editNamePrompt = null;

        [Header("Tooltip View")]
        [SerializeField] private List<GameObject> m_tooltipViewContainers = new();
        [SerializeField] private GameObject m_tooltipViewOverlay = null;
        [SerializeField] private RectTransform m_tooltipPointerObj = null;
        /// <summary>
        /// Offset applied to the tooltip pointer after it is reparented under the selected tooltip.
        /// </summary>
        [SerializeField] private Vector2 m_tooltipPointerAnchorPos = new Vector2(-25f, 0f);

        /// <summary>
        /// Index into the top bar's tab order, not a Tab enum value; MoveToTab steps it and
        /// language refresh reuses it.
        /// </summary>
        private int m_currentTab;
        public const string INPUT_ACTION_ID_STATS = "CharacterSheet";
        public const string INPUT_ACTION_ID_RELATIONSHIPS = "Relationships";
        /// <summary>
        /// Key under which the current actor guid is stored in the DataContextBhv, so bound child
        /// widgets can read it.
        /// </summary>
        private const string DATA_KEY_ACTOR_GUID = "actor_guid";
        private uint m_actorGuid;
        private bool m_inTooltipView;
        /// <summary>
        /// Selection to restore when leaving the tooltip view.
        /// </summary>
        private GameObject m_lastSelectedGameObject;
        protected override InputSystemBhv.InputFocus ActiveFocus => InputSystemBhv.InputFocus.CHARACTER_SHEET;
        /// <summary>
        /// True only while the global input focus is CHARACTER_SHEET; the tab cycling handlers
        /// check it.
        /// </summary>
        protected override bool HasFocus => SingletonMonoBehaviour<InputSystemBhv>.Instance.Focus == ActiveFocus;
        /// <summary>
        /// Actors seen on the skills tab while the screen is open. Contains checks keep it free of
        /// duplicates, and OnScreenCloseStart flushes and clears it.
        /// </summary>
        private List<uint> m_viewedSkillsActorGuids = new();

        /// <summary>
        /// Setting the guid records a skills-tab view even when the value is unchanged.
        /// Repopulating, model reset and the view event happen only when it differs.
        /// </summary>
        public uint ActorGuid
        {
            get => m_actorGuid;
            set
            {
                // ActiveTab reads which panel is active. During OnScreenOpenStart this runs before
                // the new tab's panel is chosen, so it sees the previous panel, or the first tab
                // after Awake.
                if (ActiveTab == Tab.Skills && !m_viewedSkillsActorGuids.Contains(value))
                {
                    m_viewedSkillsActorGuids.Add(value);
                }

                if (m_actorGuid != value)
                {
                    m_actorGuid = value;
                    // Written before PopulateSheet so bound widgets see the new actor. The uint is
                    // cast unchecked, so a guid above int.MaxValue is stored negative (for example
                    // 3000000000 becomes -1294967296).
                    m_dataContextBhv.SetIntValue(DATA_KEY_ACTOR_GUID, (int)m_actorGuid);
                    PopulateSheet();

                    // Reset any previous model rotation
                    m_characterSheetRotatingModelBhv.Reset();
                    EventCharacterSheetActorView.Trigger(m_actorGuid);
                }
            }
        }

        public bool IsEditable { get; private set; } = false;
        public bool IsInputtingText => m_characterSheetTopBarBhv.IsInputtingText;
        public bool InTooltipView => m_inTooltipView;
        /// <summary>
        /// Reads the hero select party filter flag from the push parameters of the current screen
        /// push.
        /// </summary>
        public bool IsHeroSelectParty => ((CharacterSheetUiPushParams)m_screenBhv.PushParams).m_heroSelectFilterParty;


        /// <summary>
        /// The list of actors that next and previous step through, depending on the game mode.
        /// Altar of Hope gives actors that survived at least one run. The Inn hero replacement
        /// screen gives reserve actors, and hero select gives idle actors, possibly filtered. Any
        /// other case gives the party.
        /// </summary>
        private static IReadOnlyList<uint> PartyActorGuids
        {
            get
            {
                var currentMode = GameModeMgr.CurrentMode;
                if (currentMode == GameModeType.ALTAR_OF_HOPE)
                {
                    // Stays null when no actor qualifies, so callers must handle a null list;
                    // GetNext/GetPreviousActorGuid do so through IsNullOrEmpty.
                    List<uint> returnGuids = null;
                    SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElements(actor =>
                    {
                        var shouldAdd = actor.GetActorCount(ActorCountType.RUN_SURVIVE) > 0;
                        if (shouldAdd)
                        {
                            returnGuids ??= new List<uint>();
                            returnGuids.Add(actor.ActorGuid);
                        }

                        return shouldAdd;
                    });
                    return returnGuids;
                }
                else if (currentMode == GameModeType.INN && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInnHeroReplacementScreenActive())
                {
                    return SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.RESERVE);
                }
                else if (currentMode == GameModeType.HERO_SELECT)
                {
                    Roster roster = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster;
                    if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsHeroSelectPartyFiltered)
                    {
                        var queryResult = QueryHeroSelectPartyActors.Trigger();
                        if (queryResult.m_heroSelectPartyActors is { } partyActorGuids)
                        {
                            // When the actor on the sheet is in the filtered hero select party,
                            // cycling stays within that party.
                            if (partyActorGuids.Contains(SingletonMonoBehaviour<CommonUiBhv>.Instance.ActiveCharacterSheetActorGuid.Value))
                            {
                                return queryResult.m_heroSelectPartyActors;
                            }

                            // Otherwise cycling runs over the idle roster with each party member
                            // removed from the list it got back, keeping roster order.
                            var orderedIdleActors = (List<uint>)roster.GetActorGuids(RosterStatusType.IDLE);
                            foreach (var partyActorGuid in queryResult.m_heroSelectPartyActors)
                            {
                                orderedIdleActors.Remove(partyActorGuid);
                            }


                            return orderedIdleActors;
                        }
                    }

                    return roster.GetActorGuids(RosterStatusType.IDLE);
                }

                return SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
            }
        }



        /// <summary>
        /// Steps forward through PartyActorGuids, wrapping from the last entry to the first. For
        /// list [10, 20, 30] and guid 30, index 2 is Count - 1, so it returns 10. It returns 0 when
        /// the list is null or empty or the guid is not in it.
        /// </summary>
        private static uint GetNextActorGuid(uint actorGuid)
        {
            var partyActorGuids = PartyActorGuids;
            if (partyActorGuids.IsNullOrEmpty())
            {
                return 0;
            }

            var index = partyActorGuids.FindIndex(actorGuid);
            if (index == -1)
            {
                return 0;
            }

            return index >= partyActorGuids.Count - 1 ? partyActorGuids[0] : partyActorGuids[index + 1];
        }

        /// <summary>
        /// Mirror of GetNextActorGuid, wrapping from the first entry to the last: for [10, 20, 30]
        /// and guid 10, index 0 gives partyActorGuids[^1], which is 30. It returns 0 on an empty or
        /// null list or a missing guid.
        /// </summary>
        private static uint GetPreviousActorGuid(uint actorGuid)
        {
            var partyActorGuids = PartyActorGuids;
            if (partyActorGuids.IsNullOrEmpty())
            {
                return 0;
            }

            var index = partyActorGuids.FindIndex(actorGuid);
            if (index == -1)
            {
                return 0;
            }

            return index <= 0 ? partyActorGuids[^1] : partyActorGuids[index - 1];
        }

        /// <summary>
        /// Linear search over the top bar's tabs; returns null when no tab carries the given value.
        /// </summary>
        private CharacterSheetTabBhv GetTabBhv(Tab tab)
        {
            for (var i = 0; i < m_characterSheetTopBarBhv.TabCount; i++)
            {
                var tabBhv = m_characterSheetTopBarBhv.GetTab(i);
                if (tabBhv.Tab == tab)
                {
                    return tabBhv;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the panel of the first tab with the given value, or null when none matches.
        /// </summary>
        public GameObject GetTabPanel(Tab tab)
        {
            for (var i = 0; i < m_characterSheetTopBarBhv.TabCount; i++)
            {
                var tabBhv = m_characterSheetTopBarBhv.GetTab(i);
                if (tabBhv.Tab == tab)
                {
                    return tabBhv.CharacterSheetPanel;
                }
            }

            return null;
        }

        /// <summary>
        /// Selects the matching tab and deselects every other one, then stores its top bar index in
        /// m_currentTab. If no tab matches, all are deselected and m_currentTab keeps its old
        /// value. Panel visibility is left to SetPanelActive.
        /// </summary>
        public void SelectTab(Tab tab)
        {
            for (var i = 0; i < m_characterSheetTopBarBhv.TabCount; i++)
            {
                var tabBhv = m_characterSheetTopBarBhv.GetTab(i);
                if (tabBhv.Tab == tab)
                {
                    tabBhv.Select();
                    m_currentTab = i;

                    // The panel's PlayableDirector is optional; it plays the tab opening sequence
                    // when present.
                    PlayableDirector tabOpenDirector = GetTabPanel(tab).GetComponent<PlayableDirector>();
                    if (tabOpenDirector != null)
                        tabOpenDirector.Play();

                    if (tab == Tab.Skills && !m_viewedSkillsActorGuids.Contains(ActorGuid))
                    {
                        m_viewedSkillsActorGuids.Add(this.ActorGuid);
                    }

                    CheckForNotificationsInActiveTab();
                }
                else
                {
                    tabBhv.Deselect();
                }
            }
        }

        /// <summary>
        /// Converts a top bar index to its tab. The panel is activated before SelectTab, which then
        /// plays that panel's director and refreshes notifications.
        /// </summary>
        public void SelectTabByIndex(int index)
        {
            var tabBhv = m_characterSheetTopBarBhv.GetTab(index);
            var panel = GetTabPanel(tabBhv.Tab);
            SetPanelActive(panel);
            SelectTab(tabBhv.Tab);

        }

        /// <summary>
        /// Notification icons are refreshed on the top bar as a whole, not per panel.
        /// </summary>
        public void CheckForNotificationsInActiveTab()
        {
            m_characterSheetTopBarBhv.CheckForNotificationIcons();
        }

        /// <summary>
        /// Returns the tab of the first panel in top bar order whose GameObject is active. Awake
        /// activates all panels, so until SetPanelActive narrows them this gives the first tab.
        /// With no active panel it logs an error and falls back to Skills.
        /// </summary>
        public Tab ActiveTab
        {
            get
            {
                for (var i = 0; i < m_characterSheetTopBarBhv.TabCount; i++)
                {
                    var tabBhv = m_characterSheetTopBarBhv.GetTab(i);
                    if (tabBhv.CharacterSheetPanel.activeSelf)
                    {
                        return tabBhv.Tab;
                    }
                }

                Debug.LogError("No active character sheet tab.", gameObject);
                return Tab.Skills;
            }
        }

        #region Button Callbacks

        /// <summary>
        /// Every panel starts active, so ActiveTab has a panel to find before the first
        /// SetPanelActive call.
        /// </summary>
        protected override void Awake()
        {
            m_actorGuid = 0;
            IsEditable = false;

            SetAllPanelsActive();
            base.Awake();
        }

        public override void OnScreenOpenStart()
        {
            base.OnScreenOpenStart();

            // Resets state that a drag or the tooltip view may have changed during an earlier
            // opening.
            SetCanvasGroupInteractable(true);

            // GetComponentsInChildren without includeInactive only returns components on active
            // objects, so tooltips under inactive children are not re-enabled here.
            foreach (TooltipUiBhv tooltip in GetComponentsInChildren<TooltipUiBhv>())
            {
                tooltip.enabled = true;
            }

            // Tooltip view selectables stay disabled so normal navigation skips them until
            // ToggleTooltipView turns them on.
            foreach (var container in m_tooltipViewContainers)
            {
                foreach (Selectable selectable in container.GetComponentsInChildren<Selectable>())
                {
                    selectable.enabled = false;
                }
            }

            m_tooltipPointerObj.gameObject.SetActive(false);
            m_heroSelectBackgroundObject.SetActive(GameModeMgr.CurrentMode == GameModeType.HERO_SELECT);

            if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
            {
                // When loading from a save file in the stagecoach room, we can end up here with active driving
                IVehicleControl vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
                // Stops the coach from turning while the sheet is open. When the profile option is
                // on, it also registers Delegate_RestrictDriving, which answers false;
                // OnScreenCloseStart reverses both.
                if (vehicleControl != null)
                {
                    (vehicleControl.GetInternalState() as Game.StageCoach.StageCoachInternalState).DisableTurning();

                    var optionsGame = OptionsGame.Instance;
                    if (optionsGame.ProfileOptions.GetBoolValue(OptionsValue.CHARACTER_SHEET_STOP_DRIVING))
                    {
                        vehicleControl.RegisterCanDriveDelegate(Delegate_RestrictDriving);
                    }
                }
            }

            var params_ = (CharacterSheetUiPushParams)m_screenBhv.PushParams;
            // IsEditable is set before ActorGuid so the PopulateSheet that the setter may trigger
            // passes the new value to the stats panel.
            IsEditable = params_.m_isEditable;
            m_skillLoadoutButtonContainer.SetActive(IsEditable);
            ActorGuid = params_.m_actorGuid;

            // The panel is activated before SelectTab so the tab's director and notification check
            // run against the shown panel.
            var panel = GetTabPanel(params_.m_tab);
            SetPanelActive(panel);
            SelectTab(params_.m_tab);
        }

        public override void OnScreenOpenCompleted()
        {
            base.OnScreenOpenCompleted();

            // Marks the actor as viewed once opening completes; a guid missing from the library
            // only logs a warning.
            var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_actorGuid);
            if (actor == null)
            {
                RedExternal.RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"Actor \"{m_actorGuid}\" not found.", gameObject);
                return;
            }

            actor.SetCharacterSheetViewed();
        }

        /// <summary>
        /// Controller only. Trinket autoselect from the push parameters takes priority over
        /// selecting the first skill, which only happens on the skills tab.
        /// </summary>
        public void SetSelectedObjectByTab()
        {
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                if (((CharacterSheetUiPushParams)m_screenBhv.PushParams).m_autoselectTrinket)
                {
                    SetTrinketItemSelected();
                }
                else if (ActiveTab == Tab.Skills)
                {
                    m_characterSheetStatsBhv.SetFirstSkillSelected();
                }
            }
        }

        public void SetCombatItemSelected()
        {
            m_characterSheetStatsBhv.SetCombatItemSelected();
        }

        public void SetTrinketItemSelected()
        {
            m_characterSheetStatsBhv.SetTrinketItemSelected();
        }

        /// <summary>
        /// Undoes OnScreenOpenStart: listeners are removed, the tooltip view is dropped without
        /// restoring the saved selection, and turning and the drive delegate are restored.
        /// </summary>
        public override void OnScreenCloseStart()
        {
            base.OnScreenCloseStart();

            RemoveListeners();
            m_tooltipViewOverlay.SetActive(false);
            m_inTooltipView = false;

            if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
            {
                IVehicleControl vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
                if (vehicleControl != null)
                {
                    (vehicleControl.GetInternalState() as Game.StageCoach.StageCoachInternalState).EnableTurning();
                    
                    var optionsGame = OptionsGame.Instance;
                    if (optionsGame.ProfileOptions.GetBoolValue(OptionsValue.CHARACTER_SHEET_STOP_DRIVING))
                    {
                        vehicleControl.UnregisterCanDriveDelegate(Delegate_RestrictDriving);
                    }
                }
            }

            // Closes any open skill loadout screen along with the sheet.
            SingletonMonoBehaviour<CommonUiBhv>.Instance.CloseSkillLoadoutScreen();

            // Each actor seen on the skills tab during this opening is marked, then the list is
            // cleared for the next opening.
            foreach (var actorGuid in m_viewedSkillsActorGuids)
            {
                SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorGuid)
                    .SetCharacterSheetSkillsTabViewed();
            }

            m_viewedSkillsActorGuids.Clear();

            // Focus is released only if the sheet still holds it, so another screen's focus is not
            // cleared.
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.Focus == InputSystemBhv.InputFocus.CHARACTER_SHEET)
            {
                EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.NO_FOCUS);
            }
        }

        protected override void AddListeners()
        {
            base.AddListeners();

            // The last argument is the listener priority: hero ribbon and inventory quantity use
            // 0, the other events -100.
            EventManager.AddListener<EventHeroRibbonSelect>(HandleEventHeroRibbonSelect, false, 0);
            EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryQtyChange, false, 0);
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleInputDeviceChanged, false, -100);
            EventManager.AddListener<EventInputFocusChanged>(HandleEventInputFocusChanged, false, -100);
            EventManager.AddListener<EventHeroSelectPathChange>(HandleEventHeroSelectPathChange, false, -100);
            EventManager.AddListener<EventBeginInventoryItemSlotSelect>(HandleBeginInventoryItemSlotSelect, false, -100);
            EventManager.AddListener<EventEndInventoryItemSlotSelect>(HandleEndInventoryItemSlotSelect, false, -100);

            // Input actions are bound by name; RemoveListeners must release each of these with the
            // same name and handler.
            InputSystemBhv.AddListener("SelectLeft", HandleInputSelectLeftPressed);
            InputSystemBhv.AddListener("SelectRight", HandleInputSelectRightPressed);
            InputSystemBhv.AddListener("CycleLeftPanel", HandleInputLeftPressed);
            InputSystemBhv.AddListener("CycleRightPanel", HandleInputRightPressed);
            InputSystemBhv.AddListener("PrevTab", HandleInputPrevTab);
            InputSystemBhv.AddListener("NextTab", HandleInputNextTab);
            InputSystemBhv.AddListener("MoreInfo", HandleInputTooltipView);
        }

        /// <summary>
        /// Mirrors AddListeners one for one; an entry missing here would keep a handler alive after
        /// the screen closes.
        /// </summary>
        protected override void RemoveListeners()
        {
            base.RemoveListeners();

            EventManager.RemoveListener<EventHeroRibbonSelect>(HandleEventHeroRibbonSelect);
            EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryQtyChange);
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleInputDeviceChanged);
            EventManager.RemoveListener<EventInputFocusChanged>(HandleEventInputFocusChanged);
            EventManager.RemoveListener<EventHeroSelectPathChange>(HandleEventHeroSelectPathChange);
            EventManager.RemoveListener<EventBeginInventoryItemSlotSelect>(HandleBeginInventoryItemSlotSelect);
            EventManager.RemoveListener<EventEndInventoryItemSlotSelect>(HandleEndInventoryItemSlotSelect);

            InputSystemBhv.RemoveListener("SelectLeft", HandleInputSelectLeftPressed);
            InputSystemBhv.RemoveListener("SelectRight", HandleInputSelectRightPressed);
            InputSystemBhv.RemoveListener("CycleLeftPanel", HandleInputLeftPressed);
            InputSystemBhv.RemoveListener("CycleRightPanel", HandleInputRightPressed);
            InputSystemBhv.RemoveListener("PrevTab", HandleInputPrevTab);
            InputSystemBhv.RemoveListener("NextTab", HandleInputNextTab);
            InputSystemBhv.RemoveListener("MoreInfo", HandleInputTooltipView);
        }

        /// <summary>
        /// On a language change the sheet is rebuilt for the same actor. The current tab's panel is
        /// then re-activated so its title key is written again.
        /// </summary>
        protected override void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
        {
            base.HandleEventLanguageFallbacksSet(obj);

            // Ensure the value is updated before PopulateSheet
            m_dataContextBhv.SetIntValue(DATA_KEY_ACTOR_GUID, (int)m_actorGuid);
            PopulateSheet();

            var tabBhv = m_characterSheetTopBarBhv.GetTab(m_currentTab);
            SetPanelActive(GetTabPanel(tabBhv.Tab));
        }

        private void HandleEventInputFocusChanged(EventInputFocusChanged obj)
        {
            // Prompts are shown only for a controller while the sheet has focus; any other focus
            // or device hides them.
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER &&
                obj.m_inputFocus == InputSystemBhv.InputFocus.CHARACTER_SHEET)
            {
                foreach (var prompt in m_tabPrompts)
                {
                    prompt.SetActive(true);
                }
                return;
            }

            foreach (var prompt in m_tabPrompts)
            {
                prompt.SetActive(false);
            }
        }

        /// <summary>
        /// Refreshes only the seal name, image and tooltip text, the same steps PopulateSheet
        /// takes, since a path change affects the seal.
        /// </summary>
        private void HandleEventHeroSelectPathChange(EventHeroSelectPathChange obj)
        {
            var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_actorGuid);
            if (actor == null)
            {
                RedExternal.RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"Actor \"{m_actorGuid}\" not found.", gameObject);
                return;
            }

            Singleton<ResourceDatabaseActors>.Instance.GetResource(actor.ActorDataId, true, null).GetTopMostParent();

            m_dataContextBhv.SetStringValue("seal_name", ActorPathDescription.GetNameString(actor.ActorDataPath, actor.ActorDataClass.m_LocalizationGender, false));
            m_dataContextBhv.SetSpriteValue("seal_image", Singleton<ResourceDatabaseActorPaths>.Instance.GetResource(actor.ActorDataPath.Id, true, null).m_SealIcon);
            string sealDescription = ActorPathDescription.GetDescriptionString(actor.ActorDataPath, actor);
            m_heroSealTooltip.AddPostStartCallback(() => m_heroSealTooltip.Populate(sealDescription));
        }

        private void HandleInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
            // The tooltip view is controller navigation, so switching to mouse and keyboard leaves
            // it.
            if (obj.m_inputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD && InTooltipView)
            {
                ToggleTooltipView();
            }
        }

        private void HandleEventHeroRibbonSelect(EventHeroRibbonSelect obj)
        {
            // Goes through the ActorGuid setter, so the sheet repopulates only when the ribbon
            // picks a different actor.
            ActorGuid = obj.m_ActorGuid;
        }

        private void HandleEventInventoryQtyChange(EventInventoryItemQtyChange evt)
        {
            m_characterSheetTopBarBhv.CheckForNotificationIcons();
        }

        /// <summary>
        /// Mouse and keyboard only: SelectRight steps to the previous actor and SelectLeft to the
        /// next.
        /// </summary>
        private void HandleInputSelectRightPressed(string action, InputActionDelegateValues values)
        {
            if (values.m_performed && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD)
            {
                HandlePreviousActorButton();
            }
        }

        private void HandleInputSelectLeftPressed(string action, InputActionDelegateValues values)
        {
            if (values.m_performed && SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD)
            {
                HandleNextActorButton();
            }
        }

        /// <summary>
        /// The CyclePanel actions apply to every device: CycleRightPanel steps to the previous
        /// actor and CycleLeftPanel to the next.
        /// </summary>
        private void HandleInputRightPressed(string action, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                HandlePreviousActorButton();
            }
        }

        private void HandleInputLeftPressed(string action, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                HandleNextActorButton();
            }
        }

        /// <summary>
        /// Only acts while the sheet holds input focus, so tab cycling does not fire under another
        /// focused screen.
        /// </summary>
        private void HandleInputPrevTab(string actionname, InputActionDelegateValues values)
        {
            if (HasFocus && values.m_performed)
            {
                MoveToTab(m_currentTab - 1);
            }
        }

        private void HandleInputNextTab(string actionname, InputActionDelegateValues values)
        {
            if (HasFocus && values.m_performed)
            {
                MoveToTab(m_currentTab + 1);
            }
        }

        /// <summary>
        /// The stepped index may be -1 or TabCount. WrapInt with TabCount brings it back into range
        /// before it is stored, used to select the tab and followed by a click sound.
        /// </summary>
        private void MoveToTab(int index)
        {
            m_currentTab = MathUtils.WrapInt(index, m_characterSheetTopBarBhv.TabCount);
            SelectTabByIndex(m_currentTab);
            SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MinorClick);
        }

        /// <summary>
        /// On the Inn hero replacement screen the direction is reversed and next takes the previous
        /// guid in the list; elsewhere it takes the next one.
        /// </summary>
        public void HandleNextActorButton()
        {
            uint actorGuidCandidate;
            if (GameModeMgr.CurrentMode == GameModeType.INN && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInnHeroReplacementScreenActive())
            {
                actorGuidCandidate = GetPreviousActorGuid(m_actorGuid);
            }
            else
            {
                actorGuidCandidate = GetNextActorGuid(m_actorGuid);
            }
            TrySwitchToNewActor(actorGuidCandidate);
        }

        /// <summary>
        /// Reverse of HandleNextActorButton, with the same Inn replacement swap.
        /// </summary>
        public void HandlePreviousActorButton()
        {
            uint actorGuidCandidate;
            if (GameModeMgr.CurrentMode == GameModeType.INN && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInnHeroReplacementScreenActive())
            {
                actorGuidCandidate = GetNextActorGuid(m_actorGuid);
            }
            else
            {
                actorGuidCandidate = GetPreviousActorGuid(m_actorGuid);
            }
            TrySwitchToNewActor(actorGuidCandidate);
        }

        private void HandleInputTooltipView(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                ToggleTooltipView();
            }
        }

        /// <summary>
        /// The skill loadout button is disabled while an inventory slot selection is in progress
        /// and re-enabled when it ends.
        /// </summary>
        private void HandleBeginInventoryItemSlotSelect(EventBeginInventoryItemSlotSelect evt)
        {
            m_skillLoadoutButton.interactable = false;
        }

        private void HandleEndInventoryItemSlotSelect(EventEndInventoryItemSlotSelect evt)
        {
            m_skillLoadoutButton.interactable = true;
        }

        /// <summary>
        /// Toggles only when something is selected; with no selection, or while the token reference
        /// view is active, nothing changes. Entering saves the selection and enables the tooltip
        /// view selectables. It selects the first one, points the hero seal's left navigation at it
        /// and takes input focus. Leaving hides the pointer, disables them again and restores the
        /// saved selection.
        /// </summary>
        public void ToggleTooltipView()
        {
            if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsTokenReferenceViewActive)
            {
                return;
            }

            GameObject lastSelected = EventSystem.current.currentSelectedGameObject;
            if (lastSelected != null)
            {                
                m_inTooltipView = !m_inTooltipView;
                m_editNamePrompt.SetActive(m_inTooltipView);
                m_tooltipViewOverlay.SetActive(m_inTooltipView);

                if (m_inTooltipView)
                {
                    m_lastSelectedGameObject = lastSelected;
                    bool isFirstSelect = false;

                    foreach (GameObject obj in m_tooltipViewContainers)
                    {
                        Selectable[] selectables = obj.GetComponentsInChildren<Selectable>();
                        foreach (Selectable selectable in selectables)
                        {
                            // The first selectable over all containers, in list order, becomes the
                            // selection and the hero seal's left neighbour.
                            if(!isFirstSelect)
                            {
                                isFirstSelect = true;

                                Selectable hero_seal_selectable = m_heroSealTooltip.GetComponent<Selectable>();
                                Navigation hero_seal_nav = hero_seal_selectable.navigation;
                                hero_seal_nav.selectOnLeft = selectable;
                                hero_seal_selectable.navigation = hero_seal_nav;

                                EventSystem.current.SetSelectedGameObject(selectable.gameObject);
                            }

                            selectable.enabled = true;
                        }
                    }

                    EventInputFocusChanged.Trigger(InputSystemBhv.InputFocus.CHARACTER_SHEET);
                }
                else
                {
                    m_tooltipPointerObj.gameObject.SetActive(false);
                    foreach (var obj in m_tooltipViewContainers)
                    {
                        Selectable[] selectables = obj.GetComponentsInChildren<Selectable>();
                        foreach (Selectable selectable in selectables)
                        {
                            selectable.enabled = false;
                        }
                    }

                    EventSystem.current.SetSelectedGameObject(m_lastSelectedGameObject);
                }
            }
        }

        #endregion

        /// <summary>
        /// Does nothing unless ActorUtils.IsValid accepts the guid, which covers the 0 that the
        /// next and previous lookups return. Any drag is ended before the actor changes. The setter
        /// repopulates, then the actor is marked viewed and an open skill loadout follows the new
        /// actor.
        /// </summary>
        private void TrySwitchToNewActor(uint newActorGuid)
        {
            if (ActorUtils.IsValid(newActorGuid))
            {
                SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndDragging();

                ActorGuid = newActorGuid;
                SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_actorGuid).SetCharacterSheetViewed();

                SingletonMonoBehaviour<CommonUiBhv>.Instance.SwitchSkillLoadoutActorIfActive(m_actorGuid);

                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.CharacterSheetSwitchActor);

                // NOTE: This is currently only relevant during the INN Replacement screen
                if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
                {
                    SingletonMonoBehaviour<CommonUiBhv>.Instance.AttemptToSelectInnReplacementActor(newActorGuid);
                }
            }
        }

        /// <summary>
        /// Lets other code reuse an open sheet. The panel is changed only when the screen is not
        /// closed, and IsEditable is set before ActorGuid. If actorGuid equals the current actor,
        /// no repopulate occurs.
        /// </summary>
        public void Populate(Tab tab, uint actorGuid, bool isEditable)
        {
            SelectTab(tab);

            if (m_screenBhv.ScreenState != UiScreenState.Closed)
            {
                SetPanelActive(GetTabPanel(tab));
            }

            IsEditable = isEditable;
            ActorGuid = actorGuid;
        }

        /// <summary>
        /// Builds the sheet for m_actorGuid and stops with a warning if the actor is not in the
        /// library. The stats panel receives the top-most parent resource of the actor's data. Top
        /// bar, stats and seal tooltip are filled through AddPostStartCallback, each lambda
        /// capturing this actor.
        /// </summary>
        private void PopulateSheet()
        {
            var actor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_actorGuid);
            if (actor == null)
            {
                RedExternal.RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"Actor \"{m_actorGuid}\" not found.", gameObject);
                return;
            }

            CheckForNotificationsInActiveTab();
            ResourceActor actorResource = Singleton<ResourceDatabaseActors>.Instance.GetResource(actor.ActorDataId, true, null).GetTopMostParent();

            m_dataContextBhv.SetStringValue("seal_name", ActorPathDescription.GetNameString(actor.ActorDataPath, actor.ActorDataClass.m_LocalizationGender, false));
            m_dataContextBhv.SetSpriteValue("seal_image", Singleton<ResourceDatabaseActorPaths>.Instance.GetResource(actor.ActorDataPath.Id, true, null).m_SealIcon);
            string sealDescription = ActorPathDescription.GetDescriptionString(actor.ActorDataPath, actor);
            m_heroSealTooltip.AddPostStartCallback(() => m_heroSealTooltip.Populate(sealDescription));

            m_characterSheetTopBarBhv.AddPostStartCallback(() => m_characterSheetTopBarBhv.Populate(actor));
            m_characterSheetStatsBhv.AddPostStartCallback(() => m_characterSheetStatsBhv.Populate(actor, actorResource, IsEditable));

            // Only bosses with an end biome type count as memories.
            bool MemoryBossPredicate(BossDefinition bossDefinition)
            {
                return bossDefinition.m_EndBiomeType != null;
            }
            IReadOnlyList<BossDefinition> bossDefinitions = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetLibraryElements(MemoryBossPredicate);

            // Memory icons pair with bosses by index. Icons past the boss count stay hidden: with
            // 3 icons and 2 such bosses, the third is always inactive.
            for (var i = 0; i < m_memoryObjects.Count; ++i)
            {
                bool defeated = false;
                if (i < bossDefinitions.Count)
                {
                    var bossDefinition = bossDefinitions[i];
                    if (bossDefinition != null)
                    {
                        // Shown if the actor has a run survive count above zero for this boss id,
                        // or when the ALTAR_OF_HOPE_ALL_MEMORIES editor pref is set.
                        defeated = actor.GetActorCount(ActorCountType.RUN_SURVIVE, bossDefinition.m_Id) > 0
                                   || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.ALTAR_OF_HOPE_ALL_MEMORIES);
                    }
                }

                m_memoryObjects[i].SetActive(defeated);
            }
        }

        /// <summary>
        /// Activates only the panel matching the argument and hides the rest; a null or unknown
        /// panel hides them all and leaves the title unchanged.
        /// </summary>
        public void SetPanelActive(GameObject panel)
        {
            for (var i = 0; i < m_characterSheetTopBarBhv.TabCount; i++)
            {
                var tab = m_characterSheetTopBarBhv.GetTab(i);
                var obj = tab.CharacterSheetPanel;
                var isActive = obj == panel;
                obj.SetActive(isActive);
                
                // Title key is built from the tab name: Tab.HeroStory gives
                // "character_sheet_tab_herostory".
                if (isActive)
                    m_dataContextBhv.SetStringValue("character_sheet_tab_title", $"character_sheet_tab_{tab.Tab.ToString().ToLowerInvariant()}");
            }
        }

        /// <summary>
        /// Used only by Awake, before any tab is chosen.
        /// </summary>
        private void SetAllPanelsActive()
        {
            for (var i = 0; i < m_characterSheetTopBarBhv.TabCount; i++)
            {
                var tab = m_characterSheetTopBarBhv.GetTab(i);
                tab.CharacterSheetPanel.SetActive(true);
            }
        }

        public void HandleCloseButton()
        {
            SingletonMonoBehaviour<CommonUiBhv>.Instance.HideCharacterSheet();
        }

        /// <summary>
        /// Only tooltips on active objects are found, so ones under hidden panels are untouched.
        /// </summary>
        public void OnModelDragBegin()
        {
            // Disable tooltips while the model is rotating
            foreach (TooltipUiBhv tooltip in GetComponentsInChildren<TooltipUiBhv>())
            {
                tooltip.enabled = false;
            }
        }

        public void OnModelDragEnd()
        {
            // Re-enable tooltips
            foreach (TooltipUiBhv tooltip in GetComponentsInChildren<TooltipUiBhv>())
            {
                tooltip.enabled = true;
            }
        }

        /// <summary>
        /// Registered as the vehicle's can-drive delegate while the sheet is open with the
        /// stop-driving option, so it always answers false.
        /// </summary>
        private bool Delegate_RestrictDriving()
        {
            return false;
        }
        
        /// <summary>
        /// Reparents the shared pointer under the newly selected tooltip, then places it at
        /// m_tooltipPointerAnchorPos (default -25, 0) within that parent.
        /// </summary>
        public void OnTooltipViewTooltipSelected(GameObject obj)
        {
            m_tooltipPointerObj.SetParent(obj.transform);
            m_tooltipPointerObj.anchoredPosition = m_tooltipPointerAnchorPos;
            m_tooltipPointerObj.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only the CanvasGroup's interactable flag changes; visibility and raycast blocking are
        /// left as they are.
        /// </summary>
        public void SetCanvasGroupInteractable(bool interactable)
        {
            m_canvasGroup.interactable = interactable;
        }
    }
}
