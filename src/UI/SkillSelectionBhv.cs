using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Audio;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Presentation.Events;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class SkillSelectionBhv : UiElementBhv
    {
        private const string INPUT_ACTION_SELECTION_LEFT = "SkillLeft";
        private const string INPUT_ACTION_SELECTION_RIGHT = "SkillRight";

        // This is a hard cap, because we don't have enough space to show more than approximately this many buttons in a uniform fashion
        private const int MAX_DISPLAYED_SKILLS = 20;
        public const int MAX_SKILL_HOTKEYS = 10;

        #region ENUMS
        public enum InputState
        {
            SKILL_SELECT,
            ACTOR_SELECT,
        }
        #endregion

        #region INSPECTOR_VARIABLES

        [SerializeField]
        private GameObject m_SkillButtonPrefab = null;

        [SerializeField]
        private SkillButtonBhv m_moveButtonBhv = null;

        [SerializeField]
        private SkillButtonBhv m_passButtonBhv = null;

        [SerializeField]
        [Header("Skill Selection - Pass Turn")]
        private PassTurnButtonBhv m_passTurnButtonBhv = null;

        [SerializeField]
        [Header("Skill Selection")]
        private SkillSelectionType m_Type = SkillSelectionType.COUNT;

        [SerializeField]
        private bool m_useCycleHotkeys = false;

        [SerializeField]
        private GameObject m_autoSelectObj = null;

        #endregion
        private CanvasGroup m_CanvasGroup;
        private uint m_SelectedActorGuid;
        #region DATA

        private ResourceActor m_SelectedResourceActor;
        private List<GameObject> m_skillButtonsAdded = new List<GameObject>();
        private int m_activeSkillButtonIndex = -1;
        private int m_numSkillButtonsAdded = -1;
        private CombatPresentationState m_activeCombatState = CombatPresentationState.SIZE;
        public SkillButtonBhv m_currentSkillButton;
        public SkillButtonBhv m_currentHoveredSkillButton;
        private InputState m_currentInputState = InputState.SKILL_SELECT;

        // Holds onto what the last chosen skill was, so when it's the same hero we go back to that skill if
        // it's still valid
        private Dictionary<uint, int> m_lastSelectedIndexDict = new Dictionary<uint, int>();

        #endregion

        #region ACCESSORS

        /// <summary>
        /// The component is cached on first use. RequireComponent guarantees it exists.
        /// </summary>
        private CanvasGroup CanvasGroup
        {
            get
            {
                if (m_CanvasGroup != null)
                {
                    return m_CanvasGroup;
                }

                m_CanvasGroup = GetComponent<CanvasGroup>();
                return m_CanvasGroup;
            }
        }
        /// <summary>
        /// activeSelf ignores parent state, so this reads true even when a parent is hidden.
        /// </summary>
        public bool IsActive { get { return gameObject.activeSelf; } }

        public InputState CurrentInputState
        {
            get { return m_currentInputState; }
        }

        #endregion
        #region MONOBEHAVIOUR_METHODS

        protected override void Awake()
        {
            PreInitUI();

            base.Awake();
        }

        protected override void OnEnable()
        {
            InitUI();
        }

        protected void OnDisable()
        {
            // Listeners are removed on disable, and the base class is expected to add them again
            // when enabled.
            RemoveListeners();
        }

        protected void OnDestroy()
        {
            DestroyUI();
        }

        #endregion
        #region GAMEPLAY_METHODS

        #region SKILL_BUTTON_COUNTER_METHODS

        private int SkillButtonCount
        {
            get
            {
                return m_skillButtonsAdded.Count;
            }
        }

        public SkillButtonBhv GetSkillButton(int index)
        {
            return m_skillButtonsAdded[index].GetComponent<SkillButtonBhv>();
        }

        public SkillButtonBhv GetSkillButton(string skillId)
        {
            for (int i = 0; i < SkillButtonCount; i++)
            {
                SkillButtonBhv button = GetSkillButton(i);
                // Only active buttons belonging to the selected hero match, so stale pooled
                // buttons from a previous hero are skipped.
                if (button.SkillId == skillId && button.ActorGuid == m_SelectedActorGuid && button.gameObject.activeInHierarchy)
                {
                    return button;
                }
            }

            // Easier to just check these at the end
            if (skillId.Contains("move"))
            {
                return m_moveButtonBhv;
            }
            else if (skillId.Contains("pass"))
            {
                return m_passButtonBhv;
            }

            return null;
        }

        public SkillButtonBhv GetSkillButtonWithSkillButtonIndex(int index)
        {
            for (int i = 0; i < SkillButtonCount; i++)
            {
                SkillButtonBhv button = GetSkillButton(i);
                if (button.SkillButtonIndex == index && button.ActorGuid == m_SelectedActorGuid && button.gameObject.activeInHierarchy)
                {
                    return button;
                }
            }

            // The move button is checked before pass, so if both hold the same index the move
            // button wins.
            if (m_moveButtonBhv.SkillButtonIndex == index)
            {
                return m_moveButtonBhv;
            }
            else if (m_passButtonBhv.SkillButtonIndex == index)
            {
                return m_passButtonBhv;
            }

            return null;
        }

        #endregion
        public ActorInstance SelectedActor
        {
            set
            {
                // Turn all skill buttons off. This function is called by callbacks fired by a variety of events in the combat
                // system so it's easier to just go ahead and clear the buttons out.
                HideButtons();

                // Handling case of starting new actor turn.
                if (value == null)
                {
                    return;
                }

                // Ignore if the selected actor is valid but the controller is not active (e.g. an enemy)
                if (value.Controller != null && !value.Controller.GetIsInputValid())
                {
                    return;
                }

                // Resetting to -1 does not touch the remembered index for the hero, so the last
                // choice survives a rebuild.
                SetActiveSkillIndex(-1);

                List<string> skillIds = SkillSelectionUtils.GetSkillIdsFromSelectionType(value, m_Type);
                // The resource actor is fetched before the empty check, so it is updated even for
                // an actor with no skills.
                m_SelectedResourceActor = Singleton<ResourceDatabaseActors>.Instance.GetResource(value.ActorDataId);

                // If we're out of skills, quit early.
                if (skillIds.Count == 0)
                {
                    return;
                }

                float itemWidth = 0f;
                // Only skills after the blocking one in the list are affected: a pass skill that
                // comes before any blocking skill is still taken as the pass.
                bool passIsUnblocked = true;
                // Skills past MAX_DISPLAYED_SKILLS are ignored, because the pool only ever holds
                // that many buttons.
                int numButtonsToUse = Mathf.Min(skillIds.Count, MAX_DISPLAYED_SKILLS);
                ResourceSkillBase moveskill = null;
                ResourceSkillBase passSkill = null;
                ResourceSkillBase foundItemSkill = null;
                int itemIndex = -1;
                bool playerCheatShowItemInCombat = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_ALL_COMBAT_ITEM_SKILLS);

                // The guid has to be set before populating, since every button and the per-hero
                // memory are keyed by it.
                m_SelectedActorGuid = value.m_ActorGuid;

                int skillButtonCounter = 0;
                // The pool slot used for each skill is its position i in the skill list, while
                // SkillButtonIndex is the display order counter. The two can differ, since move,
                // pass and deferred item skills consume a position without taking a counter value.
                for (int i = 0; i < numButtonsToUse; i++)
                {
                    string skillId = skillIds[i];
                    ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillId);
                    ResourceSkillBase resourceSkill = Singleton<ResourceDatabaseSkills>.Instance.GetResource(skillId);
                    if (actorDataSkill != null)
                    {
                        if (actorDataSkill.m_IsBlockPass)
                        {
                            passIsUnblocked = false;
                        }

                        if (actorDataSkill.IsMoveSkill)
                        {
                            moveskill = resourceSkill;
                            continue;
                        }
                        else if (passIsUnblocked && actorDataSkill.IsPassSkill)
                        {
                            passSkill = resourceSkill;
                            continue;
                        }
                    }

                    if (resourceSkill != null)
                    {
                        ResourceInLineSkill inLineSkill = resourceSkill as ResourceInLineSkill;
                        // Don't add the item quite yet. We'll do it after everything else so it ends up right after the pass.
                        if (inLineSkill != null && inLineSkill.IsItem && !playerCheatShowItemInCombat)
                        {
                            foundItemSkill = resourceSkill;
                            itemIndex = i;
                        }
                        else
                        {
                            SkillButtonBhv skillButton = GetSkillButton(i);
                            skillButton.gameObject.SetActive(true);
                            skillButton.Populate(m_SelectedActorGuid, skillId, resourceSkill, m_SelectedResourceActor);
                            skillButton.SkillButtonIndex = skillButtonCounter;
                            skillButtonCounter++;
                            RectTransform rectTransform = (RectTransform)skillButton.transform;
                            itemWidth += rectTransform.sizeDelta.x;
                        }
                    }
                    else
                    {
                        Debug.LogError("Missing ResourceZoomInSkill \"" + skillId + "\".", gameObject);
                    }
                }

                if (foundItemSkill != null)
                {
                    SkillButtonBhv skillButton = GetSkillButton(itemIndex);
                    skillButton.gameObject.SetActive(true);
                    skillButton.Populate(m_SelectedActorGuid, foundItemSkill.GetSkillId(), foundItemSkill, m_SelectedResourceActor);
                    skillButton.SkillButtonIndex = skillButtonCounter;
                    skillButtonCounter++;
                }

                // Move and pass are numbered last, in that order. With 3 regular skills, an item,
                // move and pass, the indices are 0-2, 3, 4 and 5, and m_numSkillButtonsAdded is 6.
                if (moveskill != null && m_moveButtonBhv != null)
                {
                    m_moveButtonBhv.gameObject.SetActive(true);
                    m_moveButtonBhv.Populate(m_SelectedActorGuid, moveskill.name, moveskill, m_SelectedResourceActor);
                    m_moveButtonBhv.SkillButtonIndex = skillButtonCounter;
                    skillButtonCounter++;
                }

                if (passSkill != null && m_passButtonBhv != null)
                {
                    m_passButtonBhv.gameObject.SetActive(true);
                    m_passButtonBhv.Populate(m_SelectedActorGuid, passSkill.name, passSkill, m_SelectedResourceActor);
                    m_passButtonBhv.SkillButtonIndex = skillButtonCounter;
                    skillButtonCounter++;
                }

                m_numSkillButtonsAdded = skillButtonCounter;

                // Activate the pass button if we're supposed to
                bool passActive = passIsUnblocked && passSkill == null;
                if (m_passTurnButtonBhv != null)
                {
                    if (passActive)
                    {
                        m_passTurnButtonBhv.OnSelectedActor(value.m_ActorGuid);
                    }
                    m_passTurnButtonBhv.gameObject.SetActive(passActive);
                }

                // Navigation is rebuilt only for the combat selection type, after all buttons are
                // active, so it follows the final layout.
                if (m_Type == SkillSelectionType.EQUIPPED_COMBAT)
                {
                    // Set the naviagation
                    UiUtils.BuildNavigationFromLayoutTransformHorizontal(this.transform);
                }

                // Runs last so focus lands on a button that has already been populated.
                SelectFirstValidSkillForController();
            }
        }

        public override void PreInitUI()
        {
            base.PreInitUI();
        }

        #region UI_ELEMENT_BEHAVIOUR_METHODS

        public uint SelectedActorGuid { get { return m_SelectedActorGuid; } }
        public override void InitUI()
        {
            base.InitUI();

            // Every enable forgets all heroes' last choices.
            m_lastSelectedIndexDict.Clear();

            // I realize this if statement is weird but it already existed and we're going right up to the next
            // release so we're just adding one addition to make this more efficient instead of changing how all
            // this works.
            if (SkillButtonCount == 0)
            {
                CreateButtons();
            }

            // Buttons start hidden until an actor is assigned.
            HideButtons();
        }

        protected override void AddInitListeners()
        {
            base.AddInitListeners();
            EventManager.AddListener<EventCombatPresentationStateChanged>(HandleEventCombatPresentationStateChanged, false, -1000);
            EventManager.AddListener<EventPartyBrowsed>(HandleEventPartyBrowsed, false, -100);
            EventManager.AddListener<EventSkillButtonRepopulate>(HandleEventSkillButtonRepopulate);
            EventManager.AddListener<EventSkillSelectionChanged>(HandleSkillSelectionChanged);
            EventManager.AddListener<EventSkillSelectionHoverChanged>(HandleSkillHoverChanged);
            EventManager.AddListener<EventOnUiScreenWidgetToggle>(HandleUiScreenWidgetToggle, false, -1000);
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
            EventManager.AddListener<EventGamePauseChanged>(HandleEventGamePauseChanged);
            EventManager.AddListener<EventActorTryResetSelection>(HandleEventActorTryResetSelection, false, 100);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            EventManager.RemoveListener<EventCombatPresentationStateChanged>(HandleEventCombatPresentationStateChanged);
            EventManager.RemoveListener<EventPartyBrowsed>(HandleEventPartyBrowsed);
            EventManager.RemoveListener<EventSkillButtonRepopulate>(HandleEventSkillButtonRepopulate);
            EventManager.RemoveListener<EventSkillSelectionChanged>(HandleSkillSelectionChanged);
            EventManager.RemoveListener<EventSkillSelectionHoverChanged>(HandleSkillHoverChanged);
            EventManager.RemoveListener<EventOnUiScreenWidgetToggle>(HandleUiScreenWidgetToggle);
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
            EventManager.RemoveListener<EventGamePauseChanged>(HandleEventGamePauseChanged);
            EventManager.RemoveListener<EventActorTryResetSelection>(HandleEventActorTryResetSelection);
        }

        private void HandleSkillSelectionChanged(EventSkillSelectionChanged evt)
        {
            m_currentSkillButton = GetSkillButton(evt.m_SkillId);
            if (m_currentSkillButton != null)
            {
                if (m_autoSelectObj != null)
                {
                    m_autoSelectObj.SetActive(false);
                }

                // The input state event fires only on a real change into actor selection, not for
                // every repeated pick.
                if (m_currentInputState != InputState.ACTOR_SELECT)
                {
                    m_currentInputState = InputState.ACTOR_SELECT;
                    EventCombatInputStateChanged.Trigger(InputState.ACTOR_SELECT);
                }
            }
        }

        public void AddInputListeners()
        {
            if (m_useCycleHotkeys)
            {
                InputSystemBhv.AddListener(INPUT_ACTION_SELECTION_LEFT, HandleInputLeftPressed);
                InputSystemBhv.AddListener(INPUT_ACTION_SELECTION_RIGHT, HandleInputRightPressed);
            }
        }

        public void RemoveInputListeners()
        {
            if (m_useCycleHotkeys)
            {
                InputSystemBhv.RemoveListener(INPUT_ACTION_SELECTION_LEFT, HandleInputLeftPressed);
                InputSystemBhv.RemoveListener(INPUT_ACTION_SELECTION_RIGHT, HandleInputRightPressed);
            }
        }

        private void HandleSkillHoverChanged(EventSkillSelectionHoverChanged evt)
        {
            m_currentHoveredSkillButton = GetSkillButton(evt.m_skillId);
        }

        private void HandleEventCombatPresentationStateChanged(EventCombatPresentationStateChanged evt)
        {
            m_activeCombatState = evt.m_ToState;

            // Determine if we have to reset back to the original state
            bool mustResetState = false;
            switch (evt.m_ToState)
            {
                case CombatPresentationState.START_TURN:
                    {
                        // Both turn start and idle force skill selection, so a target selection
                        // left open never carries into the next turn.
                        mustResetState = m_currentInputState != InputState.SKILL_SELECT;
                        break;
                    }
                case CombatPresentationState.IDLE:
                    {
                        mustResetState = m_currentInputState != InputState.SKILL_SELECT;
                        break;
                    }
            }

            // Actually perform the reset
            if (mustResetState)
            {
                m_currentInputState = InputState.SKILL_SELECT;
                EventCombatInputStateChanged.Trigger(InputState.SKILL_SELECT);
            }

            // Refresh runs on every state change, and it also re-places controller focus.
            RefreshButtons();
        }

        private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged evt)
        {
            // Only switching to a controller moves focus. Switching to the mouse leaves the
            // selection as it is.
            if (evt.m_inputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                SelectFirstValidSkillForController();
            }
        }

        private void HandleEventGamePauseChanged(EventGamePauseChanged obj)
        {
            // Only allow reselecting after a pause on idle. There are other places where reselect is covered
            // or where we don't want to do the extra select.
            if (m_activeCombatState != CombatPresentationState.IDLE)
            {
                return;
            }

            if (!obj.m_isPaused)
            {
                OnControllerSkillReselect();
            }
        }

        private void HandleEventActorTryResetSelection(EventActorTryResetSelection obj)
        {
            CancelTargetSelection();
        }

        private void SelectFirstValidSkillForController()
        {
            // Only for the pre-selection phase
            if (m_activeCombatState != CombatPresentationState.IDLE)
            {
                return;
            }

            if (!SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice.Equals(InputSystemBhv.InputDevice.CONTROLLER))
            {
                return;
            }

            if (CommonCombatQueriesUtil.IsAnEnemyAITurn())
            {
                return;
            }

            // Try using the last selected skill the player wanted if there is one
            if (m_lastSelectedIndexDict.ContainsKey(m_SelectedActorGuid))
            {
                int lastSelectedIndex = m_lastSelectedIndexDict[m_SelectedActorGuid];
                if (lastSelectedIndex >= 0 && lastSelectedIndex < m_numSkillButtonsAdded)
                {
                    SkillButtonBhv skillButton = GetSkillButtonWithSkillButtonIndex(lastSelectedIndex);
                    // An invalid remembered skill falls through to the first valid one instead of
                    // being selected.
                    if (skillButton != null && skillButton.IsValid)
                    {
                        skillButton.OnSelect(null);
                        return;
                    }
                }
            }

            // Go through the skills, till you find one that's valid, and select it
            for (int i = 0; i < SkillButtonCount; i++)
            {
                SkillButtonBhv skillButton = GetSkillButtonWithSkillButtonIndex(i);
                if (skillButton != null && skillButton.IsValid)
                {
                    skillButton.OnSelect(null);
                    return;
                }
            }

            // You're here, which means the move button becomes the only valid solution. This also means
            // that there will be NO overlay displayed if we use the standard OnSelect because it doesn't check validity
            EventSystem.current.SetSelectedGameObject(m_moveButtonBhv.gameObject);
        }

        private void HandleEventPartyBrowsed(EventPartyBrowsed partyBrowsedEvent)
        {
            SelectedActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(partyBrowsedEvent.m_ActorGuid);
        }

        public void RepopulateSkillButtons()
        {
            SelectedActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_SelectedActorGuid);
            // Pool slot 0 is focused directly, whether or not it is the first valid skill.
            SkillButtonBhv selectButton = GetSkillButton(0);
            if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER && selectButton != null)
            {
                selectButton.OnSelect(null);
            }
        }
        private void HandleEventSkillButtonRepopulate(EventSkillButtonRepopulate skillButtonRepopulate)
        {
            // Reset the current skill button. This is how it used to work, but now only some target selection
            // methods get reset on repopulation
            SetActiveSkillIndex(-1);

            for (int i = 0; i < SkillButtonCount; i++)
            {
                SkillButtonBhv skillButton = GetSkillButton(i);
                if (skillButton.SkillId == skillButtonRepopulate.m_SkillId)
                {
                    ResourceSkillBase skillResource = Singleton<ResourceDatabaseSkills>.Instance.GetResource(skillButton.SkillId);
                    int displayIndex = skillButton.SkillButtonIndex;
                    skillButton.Populate(skillButton.ActorGuid, skillButton.SkillId, skillResource, m_SelectedResourceActor);
                    // The index written here is the display counter assigned by the SelectedActor
                    // setter, kept across the repopulate.
                    skillButton.SkillButtonIndex = displayIndex;
                }
            }

            SelectFirstValidSkillForController();
        }

        public void ClearSelectedOverlays()
        {
            for (int i = 0; i < SkillButtonCount; ++i)
            {
                SkillButtonBhv button = GetSkillButton(i);
                button.ClearOverlay();
            }

            // Move and pass are not in the pool and need clearing separately. Unlike
            // HideButtonsAction, these calls are not null-checked.
            m_moveButtonBhv.ClearOverlay();
            m_passButtonBhv.ClearOverlay();
        }

        private void CreateButtons()
        {
            for (int i = 0; i < MAX_DISPLAYED_SKILLS; ++i)
            {
                GameObject skill = Instantiate(m_SkillButtonPrefab);
                skill.SetActive(true);
                GameObjectUtils.SetParent(skill, gameObject, false);
                // The sibling index keeps the pool in hierarchy order, which the horizontal
                // navigation builder reads.
                skill.transform.SetSiblingIndex(i);
                m_skillButtonsAdded.Add(skill);
            }
        }

        private void HideButtonsAction()
        {
            int numActiveButtons = SkillButtonCount;
            for (int i = 0; i < numActiveButtons; ++i)
            {
                SkillButtonBhv skillButton = GetSkillButton(i);
                skillButton.Clear();
                skillButton.gameObject.SetActive(false);
            }

            if (m_passTurnButtonBhv != null)
            {
                m_passTurnButtonBhv.gameObject.SetActive(false);
            }

            if (m_moveButtonBhv != null)
            {
                m_moveButtonBhv.Clear();
                m_moveButtonBhv.gameObject.SetActive(false);
            }

            if (m_passButtonBhv != null)
            {
                m_passButtonBhv.Clear();
                m_passButtonBhv.gameObject.SetActive(false);
            }
        }

        public void RefreshButtons()
        {
            for (int i = 0; i < SkillButtonCount; ++i)
            {
                SkillButtonBhv skillButton = GetSkillButton(i);
                skillButton.Refresh();
            }

            if (m_passButtonBhv != null)
            {
                m_passButtonBhv.Refresh();
            }

            if (m_moveButtonBhv != null)
            {
                m_moveButtonBhv.Refresh();
            }

            SelectFirstValidSkillForController();
        }

        public void RefreshButtonTooltips()
        {
            // Only pooled buttons get their tooltips rebuilt; move and pass are not included.
            for (int i = 0; i < SkillButtonCount; ++i)
            {
                SkillButtonBhv skillButton = GetSkillButton(i);
                skillButton.PopulateTooltip();
            }
        }

        private void HandleInputLeftPressed(string actionName, InputActionDelegateValues values)
        {
            // Cycling is ignored while the character sheet or academic view is open, outside idle,
            // or while the panel is not interactable.
            if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetOpen
                || SkillButtonCount == 0
                || m_activeCombatState != CombatPresentationState.IDLE
                || !CanvasGroup.interactable
                || SingletonMonoBehaviour<CombatUiBhv>.Instance.IsAcademicViewActive)
            {
                return;
            }

            // Make sure we're not target select up, otherwise the hotkeys will navigate the skills and cause weirdness
            if (m_currentInputState == InputState.SKILL_SELECT && values.m_performed)
            {
                int numChecks = 0;
                // Wraps around: from index 0 it goes to the last display index, and from no
                // selection it starts at 0. The last index is the pass or move button when
                // present.
                void CycleLeft()
                {
                    if (numChecks > m_numSkillButtonsAdded)
                    {
                        return;
                    }
                    if (m_activeSkillButtonIndex == -1)
                    {
                        SetActiveSkillIndex(0);
                    }
                    else if (m_activeSkillButtonIndex == 0)
                    {
                        SetActiveSkillIndex(m_numSkillButtonsAdded - 1);
                    }
                    else
                    {
                        SetActiveSkillIndex(m_activeSkillButtonIndex - 1);
                    }
                    SkillButtonBhv skillButton = GetSkillButtonWithSkillButtonIndex(m_activeSkillButtonIndex);
                    if (skillButton != null)
                    {
                        skillButton.OnSelect(null);
                    }
                }

                CycleLeft();
            }
        }

        private void HandleInputRightPressed(string actionName, InputActionDelegateValues values)
        {
            // This gate checks the displayed count, where the left handler checks the pool size.
            if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetOpen || m_numSkillButtonsAdded == 0 || m_activeCombatState != CombatPresentationState.IDLE || !CanvasGroup.interactable || SingletonMonoBehaviour<CombatUiBhv>.Instance.IsAcademicViewActive)
            {
                return;
            }

            // Make sure we're not target select up, otherwise the hotkeys will navigate the skills and cause weirdness
            if (m_currentInputState == InputState.SKILL_SELECT && values.m_performed)
            {
                int numChecks = 0;
                // From the last display index, or from no selection, it goes back to 0.
                void CycleRight()
                {
                    if (numChecks > m_numSkillButtonsAdded)
                    {
                        return;
                    }

                    if (m_activeSkillButtonIndex <= -1)
                    {
                        SetActiveSkillIndex(0);
                    }
                    else if (m_activeSkillButtonIndex >= m_numSkillButtonsAdded - 1)
                    {
                        SetActiveSkillIndex(0);
                    }
                    else
                    {
                        SetActiveSkillIndex(m_activeSkillButtonIndex + 1);
                    }

                    SkillButtonBhv skillButton = GetSkillButtonWithSkillButtonIndex(m_activeSkillButtonIndex);
                    if (skillButton != null)
                    {
                        skillButton.OnSelect(null);
                    }
                }

                CycleRight();
            }
        }


        /// <summary>
        /// Only non-negative indices are stored, so clearing the selection with -1 keeps the hero's
        /// remembered skill.
        /// </summary>
        public void SetActiveSkillIndex(int index)
        {
            m_activeSkillButtonIndex = index;

            // We can't remove this or it'll never save
            if (m_activeSkillButtonIndex >= 0)
            {
                m_lastSelectedIndexDict[m_SelectedActorGuid] = m_activeSkillButtonIndex;
            }

            if (m_autoSelectObj != null && CurrentInputState == InputState.SKILL_SELECT)
            {
                // The auto-select object is hidden when the first skill is active or the character
                // sheet is shown, and only updated while in skill selection.
                m_autoSelectObj.SetActive(m_activeSkillButtonIndex != 0 && !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetActive);
            }
        }

        public void SetAlpha(float alpha)
        {
            CanvasGroup.alpha = alpha;
        }

        public void ToggleMoreInfo(bool moreInforActive)
        {
            // Bool comparison reports a warning if it's unnessary, but this is for the sake of clarity up, so warning suppressed
#pragma warning disable 002677
            CanvasGroup.interactable = moreInforActive == false;
#pragma warning restore 002677
        }
        #endregion

        #region DISABLE HANDLING DURING TARGET SELECTION

        private void HideButtons()
        {
            // Sometimes HideButtons needs to have one more frame before actually hiding buttons, because of rebuilding layout,
            // so here's an edge case where we'll wait a couple of frames
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(HideButtonsCoroutine());
            }
            else
            {
                HideButtonsAction();
            }
        }

        private IEnumerator HideButtonsCoroutine()
        {
            // Waits for the canvas layout rebuild to finish before deactivating the buttons.
            while (CanvasUpdateRegistry.IsRebuildingLayout())
            {
                yield return null;
            }

            HideButtonsAction();
        }

        private void HandleUiScreenWidgetToggle(EventOnUiScreenWidgetToggle evt)
        {
            // If the character sheet is opened while picking a location or another non-basic combat state, setting
            // the interactable to false will block the callbacks for OnDeselect and OnStateChanged below. That just
            // means it will lose control (pressing confirm further will do nothing) but inspecting someone else's buff/
            // debuff will be possible while waiting But basically below are needed in case we are SKILL_SELECT and still
            // need to update who has focus

            if (GameModeMgr.CurrentMode == GameModeType.COMBAT
                && evt.m_screenFocus == InputSystemBhv.InputFocus.CHARACTER_SHEET
                && CanvasGroup != null)
            {
                // Opening the character sheet blocks input to the skills. Closing it restores
                // input only if more info is not active.
                if (evt.m_opening)
                {
                    CanvasGroup.interactable = false;
                    if (m_autoSelectObj != null)
                    {
                        m_autoSelectObj.SetActive(false);
                    }
                }
                else
                {
                    // Keep it true if more info is displayed, otherwise set true for closing evt
                    CanvasGroup.interactable = !SingletonMonoBehaviour<CombatUiBhv>.Instance.MoreInfoActive;
                    if (m_autoSelectObj != null)
                    {
                        // On close, this does not check whether the sheet is still active, unlike
                        // SetActiveSkillIndex.
                        m_autoSelectObj.SetActive(m_activeSkillButtonIndex != 0);
                    }
                }
            }
        } 
        #endregion
        #region CONTROLLER METHODS
        public void CancelTargetSelection()
        {
            // activeSelf is used rather than activeInHierarchy, so this still runs when a parent
            // is hidden.
            if (!gameObject.activeSelf)
            {
                return;
            }

            // Undo the selected skill?
            if (m_currentSkillButton != null)
            {
                m_currentSkillButton.ClearOverlay();

                // Handles consecutive selecting same skill button
                EventSystem.current.SetSelectedGameObject(m_currentSkillButton.gameObject);

                SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.MinorClickBack); // Matches the normal callback behaviour
            }

            if (m_autoSelectObj != null)
            {
                m_autoSelectObj.SetActive(m_activeSkillButtonIndex != 0 && !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetActive);
            }

            // Unlike the idle reset, this return to skill selection does not trigger
            // EventCombatInputStateChanged.
            if (m_currentInputState != InputState.SKILL_SELECT)
            {
                m_currentInputState = InputState.SKILL_SELECT;
            }
        }

        // This method for handling controller input after going back from LTS game ended up dirty af.
        // It basically asks to repeat the controller logic found elsewhere in SkillSelectionBhv.
        public void OnControllerSkillReselect()
        {
            // Reselection only happens while idle, interactable, visible and in skill selection.
            if (!gameObject.activeSelf || !CanvasGroup.interactable || m_activeCombatState != CombatPresentationState.IDLE
                || m_currentInputState != InputState.SKILL_SELECT)
            {
                return;
            }

            // Both 0 and -1 fall through to the first display index.
            if (m_activeSkillButtonIndex > 0)
            {
                SkillButtonBhv skillButton = GetSkillButtonWithSkillButtonIndex(m_activeSkillButtonIndex);
                if (skillButton != null && EventSystem.current.currentSelectedGameObject != skillButton.gameObject)
                {
                    // Logic for selecting an skill button when controller active - from CombatUiBhv...
                    StartCoroutine(CommonUiBhv.WaitThenSelect(skillButton.gameObject));
                }
            }
            else
            {
                // ... and here's logic copied from HandleEventActiveInputDeviceChanged, SelectFirstValidSkillForController, etc.
                SkillButtonBhv skillButton = GetSkillButtonWithSkillButtonIndex(0);
                if (skillButton != null && EventSystem.current.currentSelectedGameObject != skillButton.gameObject)
                {
                    // Appears like our standard routine
                    StartCoroutine(CommonUiBhv.WaitThenSelect(skillButton.gameObject));
                    // This method exists for the express reason of refreshing the skill in question on
                    // reselect because we will have just cleared the overlay. A side effect we're accepting
                    // is that if there was only one skill, this will reopen it automatically as they back
                    // out.
                }
            }
        }
        #endregion
        #endregion
    }
}
