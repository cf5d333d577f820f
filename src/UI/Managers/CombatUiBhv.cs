/*
 * Runs the combat screen's UI for the time the game is in combat mode. When combat mode starts
 * entering, it activates its object, registers event and input listeners and initializes its child
 * behaviours. When combat mode exits, it undoes this in two steps: listeners and loot toasts are
 * released at exit start, then the object is deactivated and its child UI destroyed at exit
 * complete. Input handlers, Back and several events all go through ToggleMoreInfo, which checks
 * presentation and other UI state before switching battle info, the interface bar and a
 * post-process fade together. m_isGameModeExitting covers the gap between the two exit steps.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Actor.Events;
using Assets.Code.Boss;
using Assets.Code.Campaign;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.CommonLogic.Presentation;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleModifier;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Locale;
using Assets.Code.Presentation.Events;
using Assets.Code.Run;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Events;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using LoadingSequencer.Src;
using UnityEngine;

namespace Assets.Code.UI.Managers
{
    /// <summary>
    /// Controls the combat UI as it comes in and out of view.
    /// </summary>
    public class CombatUiBhv : SingletonMonoBehaviour<CombatUiBhv>, IGameModeEnterStart, IGameModeExitComplete,
        IGameModeExitStart, IOnCombatPresentationStateChange
    {
        #region Members

        /// <summary>
        /// Read only for its CurrentBattleModifier in SetBattleModifierIcon; the current actor
        /// lookup goes through CombatBhv.Instance instead.
        /// </summary>
        [Header("Combat UI - References")]
        [SerializeField]
        private CombatBhv m_combatBhv = null;

        /// <summary>
        /// Gets PreInitUI once in Initialize, InitUI on every combat entry and DestroyUI on every
        /// exit complete, so state that belongs to one combat has to be built in InitUI.
        /// </summary>
        [Header("Combat UI - Behaviours")]
        [SerializeField]
        private BattleInfoUiBhv m_battleInfoBhv = null;

        /// <summary>
        /// Follows the same PreInitUI, InitUI and DestroyUI lifecycle. Its IsSelectingSkillTarget
        /// flag decides whether pause, Back and ToggleMoreInfo cancel targeting.
        /// </summary>
        [SerializeField]
        private CombatInterfaceBarUiBhv m_combatInterfaceBarBhv = null;

        /// <summary>
        /// Receives the "final_boss" flag on each combat entry, and the "mutator_icon" and
        /// "battle_modifier" values from SetBattleModifierIcon.
        /// </summary>
        [SerializeField]
        private DataContextBhv m_dataContextBhv = null;

        /// <summary>
        /// Parent for both loot and tutorial toasts. ShowLootToast spawns nothing while this
        /// container is inactive in the hierarchy.
        /// </summary>
        [SerializeField]
        private Transform m_toastContainer = null;

        /// <summary>
        /// Source of loot toast objects. Each spawned toast goes back here through its own
        /// completion callback or through OnGameModeExitStart.
        /// </summary>
        [SerializeField]
        private GameObjectPoolBhv m_lootToastPool = null;

        /// <summary>
        /// Its IsActive state blocks the More Info input and the character sheet tooltip handling.
        /// It also takes priority in GoBack.
        /// </summary>
        [SerializeField]
        private AcademicViewUiBhv m_academicViewBhv = null;

        /// <summary>
        /// Every group in this list gets the same interactable flag from
        /// SetCanvasGroupInteractables.
        /// </summary>
        [SerializeField]
        private List<CanvasGroup> m_selectableCanvasGroups = null;

        /// <summary>
        /// Canceling targeting clears indicators with false; the boss disable signal clears them
        /// with true.
        /// </summary>
        [SerializeField]
        private ActorIndicatorSpawnerBhv m_actorIndicatorSpawnerBhv = null;

        /// <summary>
        /// Flipped by ToggleCombatDebugMenu from whatever its current activeSelf is.
        /// </summary>
        [Header("Combat UI - Debug")]
        [SerializeField]
        private GameObject m_debugContainer = null;

        /// <summary>
        /// Scaled together with m_actorIndicatorContainer, but offset on its own by
        /// ApplyActorInfoYOffset.
        /// </summary>
        [Header("Combat UI to scale")]
        [SerializeField]
        private Transform m_actorInfoContainer = null;

        [SerializeField]
        private Transform m_actorIndicatorContainer = null;

        /// <summary>
        /// Only read here, through the BossDatabase property.
        /// </summary>
        [SerializeField]
        private ResourceDatabaseBoss m_bossDatabase = null;

        /// <summary>
        /// Only its offsetMax.y is rewritten, once per combat entry.
        /// </summary>
        [SerializeField]
        private RectTransform m_gradientTransform = null;

        /// <summary>
        /// Turned on only through SetUIBlockerActive. OnCombatPresentationStateChange turns it off
        /// on the listed states.
        /// </summary>
        [SerializeField]
        private GameObject m_uiBlockerObj = null;

        /// <summary>
        /// Its weight is faded between 0 and 1 while More Info is toggled.
        /// </summary>
        [Header("Post Process")]
        [SerializeField]
        private UnityEngine.Rendering.Volume m_postProcessVolume = null;

        /// <summary>
        /// Keep reference to unique loot toasts created per item so we can hide them on game mode exit
        /// </summary>
        private List<LootToastItemBhv> m_addedLootToasts = new List<LootToastItemBhv>();

        /// <summary>
        /// Found among the parents in Initialize. Several properties and ToggleMoreInfo use it
        /// without a null check, so a CombatPresentationBhv must exist on an ancestor.
        /// </summary>
        private CombatPresentationBhv m_presentationBhv = null;

        /// <summary>
        /// True from combat exit start until exit complete. Loot toast callbacks check it so they
        /// do not recycle toasts the exit step already recycled.
        /// </summary>
        private bool m_isGameModeExitting = false;
        /// <summary>
        /// Changed only at the end of ToggleMoreInfo, after all its guards have passed.
        /// </summary>
        private bool m_moreInfoActive = false;
        /// <summary>
        /// Records which way the post-process weight was last faded. A repeated request for the
        /// same direction therefore starts no new coroutine.
        /// </summary>
        private bool m_moreInfoPPActive = false;

        /// <summary>
        /// Forwarded from the presentation behaviour found in Initialize.
        /// </summary>
        public bool IsUIRolloverBlocked => m_presentationBhv.IsUIRolloverBlocked;

        public ResourceDatabaseBoss BossDatabase => m_bossDatabase;

        public bool MoreInfoActive => m_moreInfoActive;

        public bool IsActOutPresenting => m_presentationBhv.IsActOutPresenting();

        /// <summary>
        /// If Codex view is active or any transitions going to or from it.
        /// </summary>
        public bool IsAcademicViewActive => m_academicViewBhv.IsActive;

        #endregion

        #region Initialization

        /// <summary>
        /// Prepares the child behaviours and then hides the combat UI. It stays hidden until
        /// OnGameModeEnterStart sees combat mode.
        /// </summary>
        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();

            m_battleInfoBhv.PreInitUI();
            m_combatInterfaceBarBhv.PreInitUI();
            m_presentationBhv = GetComponentInParent<CombatPresentationBhv>();

            // Deactivated last, after the parent lookup and the PreInitUI calls.
            gameObject.SetActive(false);
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Add event and input listeners used by the combat UI.
        /// </summary>
        private void AddListeners()
        {
            // The third argument is a priority: inspect, academic view and widget toggle pass
            // -1000, while target selection passes 1000. Every listener added here must be removed
            // in RemoveListeners with the same handler.
            EventManager.AddListener<EventInspectActor>(HandleEventInspectActor, false, -1000);
            EventManager.AddListener<EventSkillTargetSelected>(HandleTargetSelected, false, 1000);
            EventManager.AddListener<EventAcademicView>(HandleAcademicView, false, -1000);
            EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
            EventManager.AddListener<EventGamePauseChanged>(HandleEventGamePauseChanged);
            EventManager.AddListener<EventOnUiScreenWidgetToggle>(HandleEventOnUiScreenWidgetToggle, false, -1000);

            // Input actions are matched by name, so these strings must be the same as the ones in
            // RemoveListeners.
            InputSystemBhv.AddListener("CharacterSheet", HandleInputCharacterSheetUi);
            InputSystemBhv.AddListener("Relationships", HandleInputRelationshipsUi);
            InputSystemBhv.AddListener("MoreInfo", HandleToggleMoreInfoInput);
            InputSystemBhv.AddListener("NextStat", HandleInputDpadDown);
        }

        /// <summary>
        /// Remove event and input listeners
        /// </summary>
        private void RemoveListeners()
        {
            // Called at combat exit start, so these handlers only receive events between entering
            // combat and starting to leave it.
            EventManager.RemoveListener<EventInspectActor>(HandleEventInspectActor);
            EventManager.RemoveListener<EventSkillTargetSelected>(HandleTargetSelected);
            EventManager.RemoveListener<EventAcademicView>(HandleAcademicView);
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
            EventManager.RemoveListener<EventGamePauseChanged>(HandleEventGamePauseChanged);
            EventManager.RemoveListener<EventOnUiScreenWidgetToggle>(HandleEventOnUiScreenWidgetToggle);

            InputSystemBhv.RemoveListener("CharacterSheet", HandleInputCharacterSheetUi);
            InputSystemBhv.RemoveListener("Relationships", HandleInputRelationshipsUi);
            InputSystemBhv.RemoveListener("MoreInfo", HandleToggleMoreInfoInput);
            InputSystemBhv.RemoveListener("NextStat", HandleInputDpadDown);
        }

        /// <summary>
        /// Deactivate battle modifier tooltip and torch tooltip when character sheet activates in More Info mode
        /// </summary>
        /// <param name="obj"></param>
        private void HandleEventOnUiScreenWidgetToggle(EventOnUiScreenWidgetToggle obj)
        {
            // Acts only when the character sheet toggles while More Info is on and the academic
            // view is closed. For example, when the sheet opens, m_opening is true, so both
            // tooltips are disabled; when it closes, they are enabled again.
            if (obj.m_screenFocus == InputSystemBhv.InputFocus.CHARACTER_SHEET && m_moreInfoActive && !IsAcademicViewActive)
            {
                bool enableTooltips = !obj.m_opening;
                m_battleInfoBhv.ToggleBattleModifierTooltip(enableTooltips);
                m_battleInfoBhv.SetTorchTooltipActive(enableTooltips);
            }
        }

        /// <summary>
        /// Cancel the selected targeting related skill type.
        /// </summary>
        /// <param name="obj"></param>
        private void HandleEventGamePauseChanged(EventGamePauseChanged obj)
        {
            // Only matters while a skill target is being chosen. It uses the same reset event and
            // indicator clear as GoBack and ToggleMoreInfo.
            if (m_combatInterfaceBarBhv.IsSelectingSkillTarget)
            {
                EventActorTryResetSelection.Trigger();
                m_actorIndicatorSpawnerBhv.ClearAllIndicators(false);
            }
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // Other game modes are ignored, so this object stays inactive outside combat.
            if (enteringGameMode == GameModeType.COMBAT)
            {
                gameObject.SetActive(true);
                CommonUiBhv.Instance.HidePlayerInventory(true, false);
                // Listeners are added on every combat entry and removed at every exit start, so
                // the two calls stay paired.
                AddListeners();
                m_battleInfoBhv.InitUI();
                m_combatInterfaceBarBhv.InitUI();
                CheckToEnableDebugObjects();

                // The background name must match the string below exactly for the boss variant to
                // apply.
                string backgroundSceneName = RunBhv.Instance.CombatScenarioData.BackgroundSceneName;
                // offsetMax returns a Vector2 copy, so changing y has no effect until the copy is
                // assigned back after the branch.
                Vector2 offsetMaxVector = m_gradientTransform.offsetMax;

                if (backgroundSceneName == "combat_arena_mountain_boss_body")
                {
                    // last arena / boss combat. gradient transform extends above the viewport. 
                    offsetMaxVector.y = -600;
                    m_dataContextBhv.SetBoolValue("final_boss", true);
                }
                else
                {
                    // Every other arena uses this value and clears the "final_boss" flag, so a
                    // boss value from an earlier combat does not carry over.
                    offsetMaxVector.y = -710;
                    m_dataContextBhv.SetBoolValue("final_boss", false);
                }

                m_gradientTransform.offsetMax = offsetMaxVector;
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.COMBAT)
            {
                // Cleared here so that loot toast callbacks in the next combat recycle normally.
                m_isGameModeExitting = false;
                gameObject.SetActive(false);
                // Child UI is destroyed after the object is deactivated. The next InitUI rebuilds
                // it on combat entry.
                m_battleInfoBhv.DestroyUI();
                m_combatInterfaceBarBhv.DestroyUI();
            }
        }

        /// <summary>
        /// Reset data as the combat mode begins to exit.
        /// </summary>
        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.COMBAT)
            {
                // Set first so that any loot toast callback firing before exit complete skips both
                // its recycle and its list removal. Without this, a toast could be recycled twice,
                // or m_addedLootToasts could change while the loop below walks it.
                m_isGameModeExitting = true;
                RemoveListeners();

                // recycle and dissociate loot toasts between combat encounters
                foreach (LootToastItemBhv lootToastItem in m_addedLootToasts)
                {
                    m_lootToastPool.Recycle(lootToastItem.gameObject);
                }
                m_addedLootToasts.Clear();

                // Turns More Info off without reselecting, and cancels targeting. It goes through
                // the same guards as any other ToggleMoreInfo call.
                ToggleMoreInfo(false, false, true);
            }
        }

        /// <summary>
        /// Disable more info tooltips when academic view opens or closes
        /// </summary>
        /// <param name="evt"></param>
        private void HandleAcademicView(EventAcademicView evt)
        {
            // Opening the view (m_Active true) switches off both the fade and the modifier
            // tooltip. Closing it while More Info is still on brings both back.
            ToggleMoreInfoPostProcess(!evt.m_Active && m_moreInfoActive);
            m_battleInfoBhv.ToggleBattleModifierTooltip(!evt.m_Active && m_moreInfoActive);
        }

        private void HandleEventInspectActor(EventInspectActor evt)
        {
            // Actors outside the party produce no character sheet.
            if (CampaignBhv.Instance.Roster.GetIsActorInParty(evt.m_ActorGuid))
            {
                CommonUiBhv.Instance.ToggleCharacterSheet(null, evt.m_ActorGuid, false);
            }
        }

        private void HandleTargetSelected(EventSkillTargetSelected obj)
        {
            // Choosing a target turns More Info off without reselecting, and without canceling the
            // selection just made.
            ToggleMoreInfo(false, false, false);
        }

        /// <summary>
        /// Disable more info mode when switching to mouse/keyboard
        /// </summary>
        private void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
            // Only a switch to mouse and keyboard turns More Info off; a switch to controller
            // leaves it as it is.
            if (m_moreInfoActive && obj.m_inputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD)
            {
                ToggleMoreInfo(false);
            }
        }

        /// <summary>
        /// Toggle the character sheet on the skills tab
        /// </summary>
        private void HandleInputCharacterSheetUi(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                ToggleCharacterSheet(CharacterSheetUiBhv.Tab.Skills);
            }
        }

        private void HandleToggleMoreInfoInput(string actionname, InputActionDelegateValues values)
        {
            // Ignore while the academic view or the character sheet is active
            if (IsAcademicViewActive || CommonUiBhv.Instance.IsCharacterSheetActive)
            {
                return;
            }

            // Controllers toggle on press. Keyboard and mouse show the tooltips only while the key
            // is held: press shows them and any release hides them.
            if (values.m_performed)
            {
                if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
                {
                    // toggle more info mode on controller
                    ToggleMoreInfo(!m_moreInfoActive);
                }
                else if (m_presentationBhv.CurrentPresentationState == CombatPresentationState.IDLE)
                {
                    // Enable full battle modifiers and torch tooltips on KB/M
                    m_battleInfoBhv.SetTorchTooltipActive(true);
                    m_battleInfoBhv.ToggleBattleModifierTooltip(true);
                }
            }
            else
            {
                // A release on controller does nothing, so the controller toggle stays in place
                // until the next press.
                if (InputSystemBhv.Instance.ActiveInputDevice != InputSystemBhv.InputDevice.CONTROLLER)
                {
                    // Disabled Full battle modifiers and torch tooltips on KB/M
                    m_battleInfoBhv.SetTorchTooltipActive(false);
                    m_battleInfoBhv.ToggleBattleModifierTooltip(false);
                }
            }
        }

        private void HandleInputDpadDown(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                // The token glossary is not opened while the character sheet is in tooltip view.
                if (CommonUiBhv.Instance.IsCharacterSheetActiveInTooltipView())
                {
                    return;
                }

                CommonUiBhv.Instance.ToggleTokenGlossary(ScreenStackBhv.Layer.Modal);
            }
        }
        #endregion

        /// <summary>
        /// Orchestrates hide/show window features when more info is toggled
        /// </summary>
        public void ToggleMoreInfo(bool active, bool reselectPreviouslySelectedObject = true, bool cancelActiveTargetSelection = true)
        {
            // Leaves everything unchanged, including m_moreInfoActive, when the presentation is
            // not idle, an always-input skill is active, the tutorial archive or token reference
            // view is showing, or an enemy AI is taking its turn.
            if (m_presentationBhv.CurrentPresentationState != CombatPresentationState.IDLE || m_combatInterfaceBarBhv.IsAlwaysInputSkillActive ||
                CommonUiBhv.Instance.IsTutorialArchiveDisplaying || CommonUiBhv.Instance.IsTokenReferenceViewActive || CommonCombatQueriesUtil.IsAnEnemyAITurn())
            {
                return;
            }

            // Pass false to keep a target selection that is in progress.
            if (cancelActiveTargetSelection && m_combatInterfaceBarBhv.IsSelectingSkillTarget)
            {
                EventActorTryResetSelection.Trigger();
                m_actorIndicatorSpawnerBhv.ClearAllIndicators(false);
            }

            // Only the battle info behaviour takes the reselect flag.
            m_battleInfoBhv.ToggleMoreInfo(active, reselectPreviouslySelectedObject);
            m_combatInterfaceBarBhv.ToggleMoreInfo(active);
            // The skill section is hidden for as long as More Info is shown.
            m_combatInterfaceBarBhv.SetSkillSectionVisible(!active);
            ToggleMoreInfoPostProcess(active);

            // Recorded only after every part has been switched, so the flag always matches the
            // last request that passed the guards.
            m_moreInfoActive = active;
        }

        /// <summary>
        /// Select actor numbered keys
        /// </summary>
        public void MoreInfoSelectActor()
        {
            m_battleInfoBhv.MoreInfoSelectActor();
        }

        public void ToggleAlwaysInputSkill(bool active)
        {
            m_battleInfoBhv.ToggleAlwaysInputSkill(active);
            m_combatInterfaceBarBhv.ToggleAlwaysInputSkill(active);
        }

        /// <summary>
        /// Orchestrates the behavior when the back button is selected
        /// </summary>
        public void GoBack()
        {
            // Each press undoes one layer and stops there. For example, with the academic view
            // open and More Info on, the first press closes the view, the second turns off More
            // Info and the third cancels targeting.
            if (IsAcademicViewActive)
            {
                HideAcademicView();
                return;
            }

            if (m_moreInfoActive)
            {
                ToggleMoreInfo(false);
                return;
            }

            // Cancel targeting action
            if (m_combatInterfaceBarBhv.IsSelectingSkillTarget)
            {
                EventActorTryResetSelection.Trigger();
                m_actorIndicatorSpawnerBhv.ClearAllIndicators(false);
            }
        }

        private void ToggleMoreInfoPostProcess(bool active)
        {
            // The fade always lasts 0.2 seconds.
            if (active)
            {
                if (!m_moreInfoPPActive)
                {
                    m_moreInfoPPActive = true;
                    StartCoroutine(LerpMoreInfoPostProcessWeight(0f, 1f, 0.2f));
                }
            }
            else
            {
                if (m_moreInfoPPActive)
                {
                    m_moreInfoPPActive = false;
                    StartCoroutine(LerpMoreInfoPostProcessWeight(1f, 0f, 0.2f));
                }
            }
        }

        private IEnumerator LerpMoreInfoPostProcessWeight(float startValue, float endValue, float duration)
        {
            // Worked example: with 0.05-second frames the weight goes roughly 0, 0.25, 0.5 and
            // 0.75. time/duration never reaches 1 inside the loop.
            float time = 0;
            while (time < duration)
            {
                m_postProcessVolume.weight = Mathf.Lerp(startValue, endValue, time / duration);
                time += Time.deltaTime;
                yield return null;
            }
            // Sets the exact end value after the loop.
            m_postProcessVolume.weight = endValue;
        }

        private void HandleInputRelationshipsUi(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                ToggleCharacterSheet(CharacterSheetUiBhv.Tab.Relationships);
            }
        }

        /// <summary>
        /// Toggles the Character Sheet for the current actor, if that actor is in the party.
        /// </summary>
        /// <param name="tab">The tab to open the character sheet to.</param>
        private void ToggleCharacterSheet(CharacterSheetUiBhv.Tab tab)
        {
            // Character Sheet cannot be open in paused state
            if (Time.timeScale == 0f)
            {
                return;
            }

            // If the sheet is already open, any tab press closes it. For example, pressing
            // Relationships while the Skills tab is showing hides the sheet instead of switching
            // tabs.
            if (!CommonUiBhv.Instance.IsCharacterSheetOpen)
            {
                var runRoster = CampaignBhv.Instance.Roster;
                // Null when combat has no current actor, in which case nothing opens.
                var actorGuid = SelectedActorGuid;
                if (actorGuid != null &&  runRoster.GetIsActorInParty(actorGuid.Value))
                {
                    CommonUiBhv.Instance.ShowCharacterSheet(tab, actorGuid.Value, false);
                }
            }
            else
            {
                CommonUiBhv.Instance.HideCharacterSheet();
            }
        }

        public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
        {
            // The listed states hide the blocker. Any other state leaves it as it was.
            switch (enterState)
            {
                case CombatPresentationState.INTRO:
                case CombatPresentationState.BEFORE_TURN:
                case CombatPresentationState.IDLE:
                case CombatPresentationState.END_TURN:
                case CombatPresentationState.AFTER_TURN:
                case CombatPresentationState.OUTRO:
                case CombatPresentationState.DUNGEON_CONFIRM:
                case CombatPresentationState.APPLY_SKILL:
                    m_uiBlockerObj.SetActive(false);
                    break;
                default:
                    break;
            }
        }

        #region Private Get Accessors
        /// <summary>
        /// Returns the GUID of the current combat actor, if any.
        /// </summary>
        private uint? SelectedActorGuid => CombatBhv.Instance.GetCurrentActor()?.ActorGuid;

        #endregion

        /// <summary>
        /// Set the data in the DataContext for the UI
        /// </summary>
        public void SetBattleModifierIcon()
        {
            // Without a modifier, the icon is cleared and the title is set to an empty string.
            if (m_combatBhv.CurrentBattleModifier != null)
            {
                // The title key is built from the modifier id. For example, an id of "fog" is
                // looked up as "battle_modifier_title_fog".
                ResourceBattleModifier modifierResource =
                    Assets.Code.Combat.BattleModifier.LibraryBattleModifier.LibraryBattleModifierInstance.GetBattleModifierResource(m_combatBhv.CurrentBattleModifier.m_Id);
                m_dataContextBhv.SetSpriteValue("mutator_icon", modifierResource.m_modifierIcon);
                m_dataContextBhv.SetStringValue(
                    "battle_modifier",
                    Singleton<Localization>.Instance.GetString("battle_modifier_title_" + m_combatBhv.CurrentBattleModifier.m_Id, true));
            }
            else
            {
                m_dataContextBhv.SetSpriteValue("mutator_icon", null);
                m_dataContextBhv.SetStringValue("battle_modifier", string.Empty);
            }
        }

        /// <summary>
        /// Returns true if the CombatHud is showing battle information and the torch is showing
        /// </summary>
        /// <returns></returns>
        public bool IsShowingTorch()
        {
            // True only when both the battle info and its torch are active.
            return m_battleInfoBhv.IsVisible && m_battleInfoBhv.IsTorchActive;
        }

        /// <summary>
        /// Debug use - toggles the combat debug container
        /// </summary>
        public void ToggleCombatDebugMenu()
        {
            // Each call inverts the current state, so two calls restore it.
            bool active = m_debugContainer.activeSelf;
            m_debugContainer.SetActive(!active);
        }

        public void CheckToEnableDebugObjects()
        {
            // The true argument includes inactive children, so hidden debug objects are checked
            // too. This runs on every combat entry.
            var allBehaviors = gameObject.GetComponentsInChildren<DeactivateEditorPrefsBhv>(true);
            foreach (var bhvs in allBehaviors)
            {
                bhvs.CheckToDeactivate();
            }
        }

        public Transform GetToastContainer()
        {
            // Returned as-is so other code can parent its own toasts here.
            return m_toastContainer;
        }

        /// <summary>
        /// Show tutorial toast. caller will need to destroy object afterwards
        /// </summary>
        public void ShowTutorialToast(TutorialToastUIBhv toast)
        {
            // Passing false keeps the toast's local layout values instead of its world position.
            toast.transform.SetParent(m_toastContainer, false);
            toast.PlayToast();
        }

        public void ShowLootToast(List<ItemInstance> lootItems, bool isTrashed)
        {
            // While the container is inactive, no toasts are spawned and m_addedLootToasts is
            // unchanged.
            if (m_toastContainer.gameObject.activeInHierarchy)
            {
                foreach (ItemInstance lootItem in lootItems)
                {
                    // pool
                    GameObject toastItem = m_lootToastPool.Spawn(m_toastContainer);
                    // One pooled toast is spawned per item. For example, three items give three
                    // toasts.
                    LootToastItemBhv lootToastItemBhv = toastItem.GetComponent<LootToastItemBhv>();

                    // reset this to the pool when action is complete
                    System.Action recycleLootEntry = () =>
                    {
                        // Skipped while the pool is inactive or combat is exiting. In that case
                        // the toast stays in the list for OnGameModeExitStart to recycle.
                        if (m_lootToastPool.gameObject.activeInHierarchy && !m_isGameModeExitting)
                        {
                            m_lootToastPool.Recycle(toastItem);
                            m_addedLootToasts.Remove(lootToastItemBhv);
                        }
                    };

                    lootToastItemBhv.PlayItem(lootItem, isTrashed, recycleLootEntry);
                    // Tracked until its own callback removes it or exit start recycles everything.
                    m_addedLootToasts.Add(lootToastItemBhv);
                }
            }
        }

        /// <summary>
        /// Returns the ActorInfo for the specified roster guid, if any.
        /// </summary>
        public ActorInfoUiBhv GetActorInfo(uint actorGuid)
        {
            // Forwarded to the battle info behaviour.
            return m_battleInfoBhv.GetActorInfo(actorGuid);
        }

        /// <summary>
        /// Expose the combat conditional effect IDs used by CombatInterfaceBarUiBhv for external consumption (e.g. hover selection).
        /// </summary>
        public IReadOnlyList<string> GetCombatTargetConditionalEffectIds()
        {
            // Returns null when no interface bar is assigned, so callers have to handle null.
            if (m_combatInterfaceBarBhv != null)
            {
                return m_combatInterfaceBarBhv.GetCombatTargetConditionalEffectIds();
            }
            return null;
        }

        /// <summary>
        /// Sets the scale of the actor info containers
        /// </summary>
        public void SetActorInfoOverrideScaleValue(Vector3 overrideVal)
        {
            // The info and indicator containers always get the same scale.
            // ClearActorInfoOverrideScaleValue returns both to one.
            m_actorInfoContainer.localScale = overrideVal;
            m_actorIndicatorContainer.localScale = overrideVal;
        }

        public void ClearActorInfoOverrideScaleValue()
        {
            m_actorInfoContainer.localScale = Vector3.one;
            m_actorIndicatorContainer.localScale = Vector3.one; ;
        }

        /// <summary>
        /// Sets the postion of the actor info containers
        /// </summary>
        public void ApplyActorInfoYOffset(Vector3 offset)
        {
            // Adds to the current position, and nothing here resets it. For example, applying (0,
            // 10, 0) twice moves the container 20 units up.
            m_actorInfoContainer.localPosition += offset;
        }

        public void ApplyActorIndicatorYOffset(Vector3 offset)
        {
            // Also additive, and it moves only the indicator container.
            m_actorIndicatorContainer.localPosition += offset;
        }

        public void SetUIBlockerActive(bool active)
        {
            // Once on, only this method or a listed presentation state turns the blocker off.
            m_uiBlockerObj.SetActive(active);
        }

        public void OnBossDisableUISignal()
        {
            // Uses true when clearing indicators, unlike the false used whenever targeting is
            // canceled.
            m_battleInfoBhv.OnBossDisableUISignal();
            m_combatInterfaceBarBhv.OnBossEnd();
            m_actorIndicatorSpawnerBhv.ClearAllIndicators(true);
        }

        public void OnBossPlayEndTimelineSignal()
        {
            // Forwarded to the presentation behaviour found in Initialize.
            m_presentationBhv.PlayBossEndTimeline();
        }

        public void HideAcademicView()
        {
            // GoBack calls this first whenever the academic view is active.
            m_academicViewBhv.SetInactive();
        }

        /// <summary>
        /// Toggle interactable state on screen selectables within this canvas
        /// </summary>
        /// <param name="interactable"></param>
        public void SetCanvasGroupInteractables(bool interactable)
        {
            // Every group in the list gets the same flag; there is no per-group choice.
            foreach (CanvasGroup canvasGrp in m_selectableCanvasGroups)
            {
                canvasGrp.interactable = interactable;
            }
        }
    }
}
