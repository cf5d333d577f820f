/*
 * Runs the inn-mode UI and forwards character sheet, relationships, stage coach and token glossary
 * inputs, plus actor-inspect events, to the shared UI while the game is in INN mode. Entering INN
 * activates the object and registers the listeners, entering any other mode hides it, and leaving
 * INN removes the listeners at exit start. The sheet and stage coach inputs act only when the inn
 * state is WAIT_ON_PLAYER and the rest widget is not presenting. In every other inn state the
 * pause menu query gets a blocker, and reaching END clears the player's purchases.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn;
using Assets.Code.Inn.Events;
using Assets.Code.Inn.Presentation;
using Assets.Code.Inputs;
using Assets.Code.Run;
using Assets.Code.UI.Queries;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using LoadingSequencer.Src;

namespace Assets.Code.UI.Managers
{
    public class InnUiBhv : SingletonMonoBehaviour<InnUiBhv>, IGameModeEnterStart, IGameModeExitStart
    {
        // Life Cycle Hooks
        [SystemStart]
        [RunInMainThread]
        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void DoShutdown()
        {
            base.DoShutdown();
        }

        private void AddListeners()
        {
            // Registered only between entering and leaving INN; each Add has a matching Remove
            // with the same name and handler in RemoveListeners.
            EventManager.AddListener<EventInspectActor>(HandleEventInspectActor, false, -1000);
            EventManager.AddListener<EventInnStateChanged>(HandleEventInnStateChanged);
            EventManager.AddListener<QueryIsPauseMenuBlocked>(HandleQueryIsPauseMenuBlocked);

            InputSystemBhv.AddListener("CharacterSheet", HandleInputCharacterSheetUi);
            InputSystemBhv.AddListener("Relationships", HandleInputRelationshipsUi);
            InputSystemBhv.AddListener("TokenReferenceView", HandleInputTokenReferenceView);
            InputSystemBhv.AddListener("StageCoach", HandleInputStageCoachUi);
            InputSystemBhv.AddListener("NextStat", HandleInputDpadDown);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventInspectActor>(HandleEventInspectActor);
            EventManager.RemoveListener<EventInnStateChanged>(HandleEventInnStateChanged);
            EventManager.RemoveListener<QueryIsPauseMenuBlocked>(HandleQueryIsPauseMenuBlocked);

            InputSystemBhv.RemoveListener("CharacterSheet", HandleInputCharacterSheetUi);
            InputSystemBhv.RemoveListener("Relationships", HandleInputRelationshipsUi);
            InputSystemBhv.RemoveListener("TokenReferenceView", HandleInputTokenReferenceView);
            InputSystemBhv.RemoveListener("StageCoach", HandleInputStageCoachUi);
            InputSystemBhv.RemoveListener("NextStat", HandleInputDpadDown);
        }

        // Event Handlers
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.INN)
            {
                gameObject.SetActive(true);
                AddListeners();
            }
            else
            {
                // Any other entering mode hides this object; listeners are not touched here
                // because they are only added for INN.
                gameObject.SetActive(false);
            }
        }

        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.INN)
            {
                // Removed at exit start, so inn inputs stop as soon as the mode begins to leave,
                // while the object stays active until the next mode's enter start hides it.
                RemoveListeners();
            }
        }

        private void HandleEventInspectActor(EventInspectActor evt)
        {
            // Always opens the Skills tab for the inspected actor, editable.
            CommonUiBhv.Instance.ToggleCharacterSheet(tab: CharacterSheetUiBhv.Tab.Skills,
                actorGuid: evt.m_ActorGuid,
                isEditable: true);
        }

        private void HandleEventInnStateChanged(EventInnStateChanged innStateChangedEvent)
        {
            UpdateFromInnState(innStateChangedEvent.m_ToInnState);
        }

        private void HandleQueryIsPauseMenuBlocked(QueryIsPauseMenuBlocked isPauseMenuBlocked)
        {
            // For example, in the END state this object adds itself as a blocker, while in
            // WAIT_ON_PLAYER it adds nothing.
            if (InnBhv.Instance.GetInnState() != InnState.WAIT_ON_PLAYER)
            {
                isPauseMenuBlocked.AddBlocker(this);
            }
        }

        private void HandleInputCharacterSheetUi(string actionName, InputActionDelegateValues values)
        {
            // Any other inn state, or a presenting rest widget, makes the press do nothing.
            if (values.m_performed && InnBhv.Instance.GetInnState() == InnState.WAIT_ON_PLAYER &&
                !InnPresentationBhv.Instance.IsRestWidgetPresenting())
            {
                // On the replacement screen, the sheet shows the last selected replacement hero
                // and is not editable. Everywhere else it uses the default actor and is editable.
                if (CommonUiBhv.Instance.IsInnHeroReplacementScreenActive())
                {
                    bool shouldExitCharactersheetOnMouseDown = false;
                    CommonUiBhv.Instance.ToggleCharacterSheet(tab: CharacterSheetUiBhv.Tab.Skills,
                        actorGuid: CommonUiBhv.Instance.GetLastSelectedInnReplacementHero(),
                        isEditable: shouldExitCharactersheetOnMouseDown);
                }
                else
                {
                    bool shouldExitCharactersheetOnMouseDown = true;
                CommonUiBhv.Instance.ToggleCharacterSheetWithDefault(
                    tab: CharacterSheetUiBhv.Tab.Skills,
                    isEditable: shouldExitCharactersheetOnMouseDown);
                }
            }
        }

        private void HandleInputRelationshipsUi(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed && InnBhv.Instance.GetInnState() == InnState.WAIT_ON_PLAYER &&
                !InnPresentationBhv.Instance.IsRestWidgetPresenting())
            {
                // Same branching as the character sheet input, using the Relationships tab.
                if (CommonUiBhv.Instance.IsInnHeroReplacementScreenActive())
                {
                    bool shouldExitCharactersheetOnMouseDown = false;
                    CommonUiBhv.Instance.ToggleCharacterSheet(tab: CharacterSheetUiBhv.Tab.Relationships,
                        actorGuid: CommonUiBhv.Instance.GetLastSelectedInnReplacementHero(),
                        isEditable: shouldExitCharactersheetOnMouseDown);
                }
                else
                {
                    bool shouldExitCharactersheetOnMouseDown = true;
                CommonUiBhv.Instance.ToggleCharacterSheetWithDefault(
                    tab: CharacterSheetUiBhv.Tab.Relationships,
                    isEditable: shouldExitCharactersheetOnMouseDown);
                }
            }
        }

        private void HandleInputTokenReferenceView(string action, InputActionDelegateValues values)
        {
            // Same hold-to-view behavior as in driving: shown when performed, hidden on cancel and
            // ignored on controller.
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

        private void HandleInputDpadDown(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed)
            {
                // Also suppressed while the biome select screen is active, which the driving
                // version does not check.
                if (CommonUiBhv.Instance.IsCharacterSheetActiveInTooltipView() || InnPresentationBhv.Instance.IsBiomeSelectScreenActive)
                {
                    return;
                }

                CommonUiBhv.Instance.ToggleTokenGlossary(ScreenStackBhv.Layer.Modal);
            }
        }

        private void HandleInputStageCoachUi(string actionName, InputActionDelegateValues values)
        {
            if (values.m_performed && !CommonUiBhv.Instance.IsConfirmationDialogActive &&
                InnBhv.Instance.GetInnState() == InnState.WAIT_ON_PLAYER &&
                !InnPresentationBhv.Instance.IsRestWidgetPresenting())
            {
                // Uses the inn presentation's own toggle with null push params rather than
                // CommonUiBhv's toggle.
                InnPresentationBhv.Instance.ToggleStageCoachSheet(null);
                // Targeting is cleared after the toggle, whether the sheet opened or closed.
                InnPresentationBhv.Instance.ClearRestWidgetTargettingAndDeselect();
            }
        }
        #region Helpers
        private void UpdateFromInnState(InnState innState)
        {
            // Only END clears purchases; every other inn state change does nothing here.
            if (innState == InnState.END)
            {
                RunBhv.Instance.PlayerInventory.ClearPurchases();
            }
        }
        #endregion
    }
}
