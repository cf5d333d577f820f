/*
 * Shows the driving-mode UI and routes input actions and actor-inspect events to the shared UI
 * singletons while the game is driving. Initialize leaves the object inactive. Entering DRIVING
 * activates it and registers every listener, exit start removes them, and the object is hidden
 * only at exit complete. Each input handler acts on the performed phase (the token view also on
 * cancel) and checks screen state on CommonUiBhv or GameUIBhv before toggling a sheet, panel or
 * glossary. The public helpers show the driving panel and fetch ribbons for other code.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.UI.Banter;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Inputs;

using LoadingSequencer.Src;
using UnityEngine;

namespace Assets.Code.UI.Managers
{
    public class DrivingUiBhv : SingletonMonoBehaviour<DrivingUiBhv>, IGameModeEnterStart, IGameModeExitStart, IGameModeExitComplete
    {
        /// <summary>
        /// AddListeners and RemoveListeners both use this constant, so the two calls match; the
        /// other action names are literals that must be kept identical in both methods.
        /// </summary>
        private const string INPUT_ACTION_BIOME_PANEL = "BiomePanel";

        // Inspector Fields
        #pragma warning disable 0649

        [SerializeField]
        private GameObject m_drivingUIObj;
        #pragma warning restore 0649

        // Life Cycle Hooks
        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();
            // Starts hidden; only OnGameModeEnterStart for DRIVING turns it back on.
            gameObject.SetActive(false);
        }

        protected override void DoShutdown()
        {
            RemoveListeners();
        }

        // Event Handlers
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.DRIVING)
            {
                gameObject.SetActive(true);
                AddListeners();
            }
        }

        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.DRIVING)
            {
                // Handlers are dropped at exit start, so driving input stops during the transition
                // while the UI stays visible until exit complete.
                RemoveListeners();
                
                // Leaving for CINEMATIC keeps the screen stack as it is; leaving for any other
                // mode clears it.
                if (GameModeMgr.Instance.GetNextMode() != GameModeType.CINEMATIC)
                {
                    ScreenStackBhv.Instance.Clear();
                }
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.DRIVING)
            {
                gameObject.SetActive(false);
            }
        }

        private void HandleEventInspectActor(EventInspectActor evt)
        {
            // A null tab is passed here, whereas the keyboard shortcuts name Skills or
            // Relationships.
            CommonUiBhv.Instance.ToggleCharacterSheet(tab: null, actorGuid: evt.m_ActorGuid,
                isEditable: true);
        }

        private void HandleInputInventoryUi(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                // Update Ui.
                var didOpenPlayerInventory = CommonUiBhv.Instance.TogglePlayerInventory();
                // The button highlight mirrors the value returned by the inventory toggle.
                GameUIBhv.Instance.HighlightInventoryButton(didOpenPlayerInventory);
            }
        }

        private void HandleInputRelationshipsUi(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                CommonUiBhv.Instance.ToggleCharacterSheetWithDefault(
                    tab: CharacterSheetUiBhv.Tab.Relationships,
                    isEditable: true);
            }
        }

        private void HandleInputCharacterSheetUi(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                CommonUiBhv.Instance.ToggleCharacterSheetWithDefault(
                    tab: CharacterSheetUiBhv.Tab.Skills,
                    isEditable: true);
            }
        }

        private void HandleInputStageCoachUi(string actionName, InputActionDelegateValues values)
        {
            // Blocked while a story screen is up; the returned toggle state drives the stage coach
            // button highlight.
            if (values.m_performed && !CommonUiBhv.Instance.IsStoryScreenActive)
            {
                var result = CommonUiBhv.Instance.ToggleStageCoachSheet(
                    new StageCoachScreenPushParams(false));
                GameUIBhv.Instance.HighlightStageCoachButton(result);
            }
        }

        private void HandleInputTokenReferenceView(string action, InputActionDelegateValues values)
        {
            // Keyboard and mouse only: the view is shown when the action is performed and hidden
            // on cancel, while controllers reach the same glossary through the NextStat toggle.
            if (InputSystemBhv.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
            {
                return;
            }

            if (values.m_performed)
            {
                // Runs as a coroutine on this object, so deactivating the object at exit complete
                // stops a show that has not finished.
                StartCoroutine(CommonUiBhv.Instance.ShowTokenGlossary(ScreenStackBhv.Layer.Modal));
            }
            else if (values.m_canceled)
            {
                CommonUiBhv.Instance.HideTokenGlossary();
            }
        }

        private void HandleInputToggleBiomePanel(string actionName, InputActionDelegateValues values)
        {
            // Any one of these screens blocks the panel; PrevActor toggles the same panel with a
            // different set of checks.
            bool isPanelBlocked = CommonUiBhv.Instance.IsStoryScreenActive || CommonUiBhv.Instance.IsEnterNodeScreenActive ||
                                    CommonUiBhv.Instance.IsAnyStoreActive || CommonUiBhv.Instance.IsHospitalActive;
            if (values.m_performed && !isPanelBlocked)
            {
                GameUIBhv.Instance.ToggleBiomeGoalPanel();
            }
        }

        private void HandleMoreInfo(string actionname, InputActionDelegateValues values)
        {
            if (values.m_performed && !CommonUiBhv.Instance.IsCharacterSheetOpen)
            {
                ToggleDrivingInfo();
            }
        }

        private void HandleInputDpadDown(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                if (CommonUiBhv.Instance.IsCharacterSheetActiveInTooltipView())
                {
                    return;
                }

                // Controller route to the glossary: one toggle per press rather than hold-to-view,
                // skipped while the character sheet is in tooltip view.
                CommonUiBhv.Instance.ToggleTokenGlossary(ScreenStackBhv.Layer.Modal);
            }
        }

        private void HandleInputDpadRight(string actionName, InputActionDelegateValues values)
        {
            // Same stage coach toggle as the StageCoach action, but with more guards and without
            // updating the button highlight.
            if (values.m_performed &&
                !CommonUiBhv.Instance.IsCharacterSheetOpen &&
                !CommonUiBhv.Instance.IsHospitalActive &&
                !GameUIBhv.Instance.IsHeroRibbonReordering &&
                !CommonUiBhv.Instance.IsStoryScreenActive)
            {
                CommonUiBhv.Instance.ToggleStageCoachSheet(new StageCoachScreenPushParams(false));
            }
        }

        private void HandleInputDpadLeft(string actionName, InputActionDelegateValues values)
        {
            // Toggles the same biome goal panel as the BiomePanel action, guarded by character
            // sheet, hospital and ribbon reordering instead of the story, node-entry, store and
            // hospital checks.
            if (values.m_performed &&
                !CommonUiBhv.Instance.IsCharacterSheetOpen &&
                !CommonUiBhv.Instance.IsHospitalActive &&
                !GameUIBhv.Instance.IsHeroRibbonReordering)
            {
                GameUIBhv.Instance.ToggleBiomeGoalPanel();
            }
        }
        #region Helpers
        public void ToggleDrivingInfo()
        {
            GameUIBhv.Instance.ToggleMoreInfoInput();
        }

        public void ShowDrivingUI(bool active)
        {
            m_drivingUIObj.SetActive(active);
            
            if (active)
            {
                // Showing resets the CanvasGroup on GameUIBhv to fully opaque, and hiding leaves
                // alpha untouched; GameUIBhv's object must carry a CanvasGroup.
                GameUIBhv.Instance.GetComponent<CanvasGroup>().alpha = 1;
            }
        }

        public bool IsDrivingUIActive()
        {
            // activeSelf reports the child's own flag, so this can be true while this manager
            // object itself is inactive.
            return m_drivingUIObj.activeSelf;
        }

        public HeroRibbonBhv GetHeroRibbonBhv(uint actorGuid)
        {
            return GameUIBhv.Instance.GetHeroRibbonForActor(actorGuid);
        }
        #endregion

        /// <summary>
        /// Touch entry for the Skills sheet; unlike the CharacterSheet action it has no performed
        /// check and works whether or not the driving listeners are registered.
        /// </summary>
        public void OnCharacterSheetTouchPressed()
        {
            CommonUiBhv.Instance.ToggleCharacterSheetWithDefault(
                tab: CharacterSheetUiBhv.Tab.Skills,
                isEditable: true);
        }
        private void AddListeners()
        {
            // Called on each DRIVING entry; every registration here has a matching removal in
            // RemoveListeners with the same name and handler, and any new line needs its pair
            // there.
            EventManager.AddListener<EventInspectActor>(HandleEventInspectActor, false, -1000);
            InputSystemBhv.AddListener("Inventory", HandleInputInventoryUi);
            InputSystemBhv.AddListener("CharacterSheet", HandleInputCharacterSheetUi);
            InputSystemBhv.AddListener("Relationships", HandleInputRelationshipsUi);
            InputSystemBhv.AddListener("StageCoach", HandleInputStageCoachUi);
            InputSystemBhv.AddListener("TokenReferenceView", HandleInputTokenReferenceView);
            InputSystemBhv.AddListener(INPUT_ACTION_BIOME_PANEL,HandleInputToggleBiomePanel);
            // The controller navigation actions go to the directional handlers: PrevActor to left,
            // NextActor to right and NextStat to down.
            InputSystemBhv.AddListener("PrevActor", HandleInputDpadLeft);
            InputSystemBhv.AddListener("NextActor", HandleInputDpadRight);
            InputSystemBhv.AddListener("NextStat", HandleInputDpadDown);
            InputSystemBhv.AddListener("MoreInfo", HandleMoreInfo);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventInspectActor>(HandleEventInspectActor);
            InputSystemBhv.RemoveListener("Inventory", HandleInputInventoryUi);
            InputSystemBhv.RemoveListener("CharacterSheet", HandleInputCharacterSheetUi);
            InputSystemBhv.RemoveListener("Relationships", HandleInputRelationshipsUi);
            InputSystemBhv.RemoveListener("StageCoach", HandleInputStageCoachUi);
            InputSystemBhv.RemoveListener("TokenReferenceView", HandleInputTokenReferenceView);
            InputSystemBhv.RemoveListener(INPUT_ACTION_BIOME_PANEL, HandleInputToggleBiomePanel);
            InputSystemBhv.RemoveListener("PrevActor", HandleInputDpadLeft);
            InputSystemBhv.RemoveListener("NextActor", HandleInputDpadRight);
            InputSystemBhv.RemoveListener("NextStat", HandleInputDpadDown);
            InputSystemBhv.RemoveListener("MoreInfo", HandleMoreInfo);
        }
    }
}
