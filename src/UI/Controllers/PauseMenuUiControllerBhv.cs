/*
 * Runs the in-game pause screen. On open it disables the current game mode's input map and the
 * "UI" map, plays an FMOD pause snapshot, and pauses game speed. It shows the cheat buttons only
 * when the ENABLE_CHEATS editor pref is set, and shows either the exit-game or the
 * exit-to-main-menu button depending on whether the platform is a console. Closing re-enables
 * input and unpauses at close start, but stops the snapshot only when the close completes.
 * SetButtonSelectable* callbacks set each button's interactable state and mark navigation dirty,
 * so OnScreenUpdate relinks up/down navigation over the ordered selectable list. Handlers that
 * open sub-screens or dialogs first cache the focused button so that focus can be restored later,
 * and run-ending actions act only when GameModeMgr is not mid-transition.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Audio;
using Assets.Code.Audio.Narration;
using Assets.Code.Campaign;
using Assets.Code.Combat;
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Map;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Map.Minimap;
using Assets.Code.Platform;
using Assets.Code.Presentation;
using Assets.Code.Profile;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Tutorial;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Code.UI.Controllers
{
	/// <summary>
	/// Overrides the UiScreenWidgetBhv lifecycle hooks (open start, update, close start, close
	/// completed) and its listener hooks, so the base implementation is always called first.
	/// </summary>
	public class PauseMenuUiControllerBhv : UiScreenWidgetBhv
	{
		/// <summary>
		/// The pause screen this widget belongs to; return, abandon, main-menu, leave-inn and
		/// force-end-combat actions close it through TryCloseScreen.
		/// </summary>
		[SerializeField] private UiScreenBhv m_screenBhv;
		/// <summary>
		/// Receives the current profile's name under "profile_name" once, in Awake, so a later
		/// profile change is not reflected here.
		/// </summary>
		[SerializeField] private DataContextBhv m_dataContextBhv;
		/// <summary>
		/// Shown only when CheckNotificationIcons finds more finished tutorials than viewed ones.
		/// </summary>
		[SerializeField] private GameObject m_tutorialNotificationIcon;
		/// <summary>
		/// Root canvas group, so SetCanvasGroupInteractable can block or allow input on the whole
		/// menu at once.
		/// </summary>
		[SerializeField] private CanvasGroup m_baseCanvasGroup;
		[Header("Debug Cheat Buttons")]
		[SerializeField] private GameObject m_cheatButtons;
		[SerializeField] private GameObject m_debugAchievementScreenPrefab;
		/// <summary>
		/// Exactly one of this and the next button is active after each open, chosen by
		/// PlatformMgr.IsConsole.
		/// </summary>
		[SerializeField] private GameObject m_exitGameButton;
		[SerializeField] private GameObject m_exitToMainMenuButton;
		[SerializeField] private GameObject m_cheatMenuScreen;
		/// <summary>
		/// Top-to-bottom order used to rebuild up/down navigation. Element 0 always heads the
		/// chain, whatever its interactable or active state, and every element's component is
		/// enabled on open.
		/// </summary>
		[SerializeField] private Selectable[] m_orderedSelectableNavigationList;
		/// <summary>
		/// FMOD snapshot path played while the menu is open and stopped after it fully closes.
		/// </summary>
		private const string AUDIO_SNAPSHOT_NAME = "snapshot:/pause_menu";
		public const string INPUT_ACTION_ID = "PauseMenu";

		/// <summary>
		/// Set when a button's interactable value actually changes or when ButtonToggle is called;
		/// OnScreenUpdate consumes it once.
		/// </summary>
		private bool m_buttonsDirty;
		/// <summary>
		/// Button that had focus before a sub-screen or dialog opened. It is null until the first
		/// cache, and restoring a null clears the selection.
		/// </summary>
		private GameObject m_currentlySelectedOptionsMenuButton;

		protected override void Awake()
		{
			base.Awake();

			m_dataContextBhv.SetStringValue("profile_name",
				SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetName());
		}
		public override void OnScreenOpenStart()
		{
			base.OnScreenOpenStart();

			// Disables both action maps while paused; OnScreenCloseStart re-enables the same pair.
			SetInputMapsEnabled(false);
			SetAudioSnapshotActive(true);
			CheckNotificationIcons();

			// Paired with SetPauseActive(false) in OnScreenCloseStart.
			SingletonMonoBehaviour<GameSpeedMgr>.Instance.SetPauseActive(true);
			// Reset to hidden first, so the pref is re-evaluated on every open rather than keeping
			// the previous state.
			m_cheatButtons.SetActive(false);

			if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.ENABLE_CHEATS))
			{
				m_cheatButtons.SetActive(true);
			}

			bool isConsole = PlatformMgr.Instance.IsConsole;
			m_exitGameButton.SetActive(!isConsole);
			m_exitToMainMenuButton.SetActive(isConsole);
			
			// Enables every listed selectable component, including ones a previous visit may have
			// left disabled.
			ToggleSelectables(true);
		}

		public override void OnScreenUpdate()
		{
			base.OnScreenUpdate();

			// The relink runs only on frames after a change, so most frames cost just this flag
			// check.
			if (m_buttonsDirty)
			{
				m_buttonsDirty = false;

				// Keeps the last usable selectable as the anchor and links each later
				// interactable, activeSelf item below it. For example, with [A,B,C,D] and C not
				// interactable: A.down=B, B.up=A, B.down=D, D.up=B, and C's navigation is
				// untouched. Links are only ever set here, never cleared.
				Selectable currentSelectable = m_orderedSelectableNavigationList[0];
				for (int i = 1; i < m_orderedSelectableNavigationList.Length; i++)
				{
					Selectable selectable = m_orderedSelectableNavigationList[i];
					if (selectable.interactable && selectable.gameObject.activeSelf)
					{
						// Navigation is a struct, so it must be copied, edited and assigned back;
						// editing the copy alone would change nothing.
						Navigation currentNav = currentSelectable.navigation;
						currentNav.selectOnDown = selectable;
						currentSelectable.navigation = currentNav;

						Navigation newNav = selectable.navigation;
						newNav.selectOnUp = currentSelectable;
						selectable.navigation = newNav;

						currentSelectable = selectable;
					}
				}
			}
		}

		protected override void AddListeners()
		{
			base.AddListeners();
			// SelectOnEmpty is registered with the base listeners, and RemoveListeners unregisters
			// it symmetrically.
			InputSystemBhv.AddListener("SelectOnEmpty", HandleInputSelectOnEmpty);
		}

		protected override void RemoveListeners()
		{
			base.RemoveListeners();
			InputSystemBhv.RemoveListener("SelectOnEmpty", HandleInputSelectOnEmpty);
		}

		private void HandleInputSelectOnEmpty(string actionName, InputActionDelegateValues values)
		{
			// Restores focus only when nothing is selected and the options menu is closed, so
			// focus inside the options menu is left alone.
			if (EventSystem.current.currentSelectedGameObject == null &&
				!SingletonMonoBehaviour<CommonUiBhv>.Instance.IsOptionsMenuActive())
			{
				ResetSelectedOptionsButton();
			}
		}

		private void ToggleSelectables(bool active)
		{
			// Toggles only the component's enabled flag; interactable state and GameObject
			// activity are unchanged.
			for (int i = 0; i < m_orderedSelectableNavigationList.Length; i++)
			{
				m_orderedSelectableNavigationList[i].enabled = active;
			}
		}

		public override void OnScreenCloseStart()
		{
			base.OnScreenCloseStart();

			// Input and game speed resume at close start, while the audio snapshot keeps playing
			// until OnScreenCloseCompleted.
			SetInputMapsEnabled(true);
			SingletonMonoBehaviour<GameSpeedMgr>.Instance.SetPauseActive(false);
		}

		public override void OnScreenCloseCompleted()
		{
			base.OnScreenCloseCompleted();

			SetAudioSnapshotActive(false);
		}

		public void SetCanvasGroupInteractable(bool interactable)
		{
			// Affects every control under the canvas group without touching each button's own
			// interactable flag.
			m_baseCanvasGroup.interactable = interactable;
		}

		private void CacheSelectedOptionsButton()
		{
			// Must run before a handler clears the selection or opens another screen, otherwise it
			// would cache whatever gets focus afterwards.
			m_currentlySelectedOptionsMenuButton = EventSystem.current.currentSelectedGameObject;
		}

		public void ResetSelectedOptionsButton()
		{
			// Re-enables all listed selectables before reselecting, so the cached button can take
			// focus.
			ToggleSelectables(true);
			EventSystem.current.SetSelectedGameObject(m_currentlySelectedOptionsMenuButton);
		}

		private void SetInputMapsEnabled(bool enabled)
		{
			// The mode's map name is read at call time from GameModeMgr.CurrentMode.
			SingletonMonoBehaviour<InputSystemBhv>.Instance.SetInputActionMapEnabled(
				GameModeMgr.CurrentMode.m_inputMapName, enabled);
			SingletonMonoBehaviour<InputSystemBhv>.Instance.SetInputActionMapEnabled("UI", enabled);
		}

		public void CheckNotificationIcons()
		{
			bool have_notification = false;

			// Without a TutorialMgr instance the notification icon stays hidden.
			if (SingletonMonoBehaviour<TutorialMgr>.HasInstance(false))
			{
				TutorialSaveInstance tutorial_save_instance = SingletonMonoBehaviour<TutorialMgr>.Instance.SaveInstance;
				var finished_tutorials = tutorial_save_instance.FinishedTutorials;
				
				// Compares only counts. For example, 5 finished and 3 viewed shows the icon, while
				// 4 finished and 4 viewed hides it.
				have_notification = tutorial_save_instance.ViewedTutorials.Count < finished_tutorials.Count;
			}

			m_tutorialNotificationIcon.SetActive(have_notification);
		}

		public void ButtonToggle()
		{
			// Forces a navigation relink on the next update without changing any button.
			m_buttonsDirty = true;
		}

		private void SetButtonSelectable(Button button, bool selectable)
		{
			// Only a real change marks navigation dirty, so calling this repeatedly with the same
			// value causes no relink.
			if (button.interactable != selectable)
			{
				m_buttonsDirty = true;
			}

			button.interactable = selectable;
		}

		public void ButtonReturn()
		{
			m_screenBhv.TryCloseScreen();
		}

		public void SetButtonSelectableReturn(Button button)
		{
			// Like the other always-true variants, this makes the button interactable and triggers
			// a relink only if it was not already interactable.
			SetButtonSelectable(button, true);
		}

		public void SetButtonSelectableDebug(Button button)
		{
			SetButtonSelectable(button, true);
		}

		public void ButtonGlossary()
		{
			CacheSelectedOptionsButton();
			// The glossary coroutine runs on this behaviour on the Pause layer. Clearing the
			// selection afterwards leaves focus to be restored through SelectOnEmpty or
			// ResetSelectedOptionsButton.
			StartCoroutine(SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowTokenGlossary(ScreenStackBhv.Layer.Pause));
			EventSystem.current.SetSelectedGameObject(null);
		}

		public void SetButtonSelectableGlossary(Button button)
		{
			SetButtonSelectable(button, true);
		}


		public void ButtonOptions()
		{
			CacheSelectedOptionsButton();
			// While the options menu is active, HandleInputSelectOnEmpty will not restore the
			// cached button.
			SingletonMonoBehaviour<CommonUiBhv>.Instance.ToggleOptionsMenu(false);
		}

		public void SetButtonSelectableOptions(Button button)
		{
			SetButtonSelectable(button, true);
		}

		public void ButtonTutorial()
		{
			CacheSelectedOptionsButton();
			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowTutorialArchive(ScreenStackBhv.Layer.Pause, null);
		}

		public void SetButtonSelectableTutorial(Button button)
		{
			SetButtonSelectable(button, true);
		}

		/// <summary>
		/// Shows a consent dialog on the PauseModal layer. Send opens the user-report screen on the
		/// Pause layer, and cancel only plays the confirm click.
		/// </summary>
		public void ButtonGiveFeedback()
		{
			string title_str = Singleton<Localization>.Instance.GetString("user_report_privacy_notice_title");
			string description_str = Singleton<Localization>.Instance.GetString("user_report_privacy_notice_description");
			string send_button_str = Singleton<Localization>.Instance.GetString("user_report_privacy_notice_send_report_button");
			string cancel_button_str = Singleton<Localization>.Instance.GetString("user_report_privacy_notice_cancel_button");

			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
				CommonUiBhv.ConfirmationDialogType.HotkeyCloseable,
				title_str,
				description_str,
				OnUserReportConsentReceived,
				send_button_str,
				OnUserReportConsentDenied,
				cancel_button_str,
				ScreenStackBhv.Layer.PauseModal);
		}

		private void OnUserReportConsentReceived()
		{
			// The push params are built with false, and the report screen is pushed on the Pause
			// layer, below the PauseModal dialog that triggered it.
			UserReportingUiBhv.UserReportingUiPushParams push_params = new UserReportingUiBhv.UserReportingUiPushParams(false);
			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowUserReportScreen(push_params, ScreenStackBhv.Layer.Pause);
			SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm, 8);
		}

		private void OnUserReportConsentDenied()
		{
			SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm, 8);
		}

		public void SetButtonSelectableGiveFeedback(Button button)
		{
			SetButtonSelectable(button, true);
		}

		/// <summary>
		/// The confirm callback returns to the main menu, and the second button quits the
		/// application. The extra true argument is passed through to ShowConfirmationDialog.
		/// </summary>
		public void ButtonExitApplication()
		{
			string title_str = Singleton<Localization>.Instance.GetString("pause_menu_exit_application_title");
			string description_str = Singleton<Localization>.Instance.GetString("pause_menu_exit_application_options_desc");
			string confirm_str = Singleton<Localization>.Instance.GetString("pause_menu_exit_application_mainmenu_btn");
			string cancel_str = Singleton<Localization>.Instance.GetString("pause_menu_exit_application_exit_application_btn");

			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
				CommonUiBhv.ConfirmationDialogType.AbandonRunExitGame,
				title_str,
				description_str,
				ButtonReturnToMainMenu,
				confirm_str,
				ExitApplication,
				cancel_str,
				ScreenStackBhv.Layer.PauseModal,
				true);
		}

		private void ExitApplication()
		{
			Application.Quit();
		}

		public void SetButtonSelectableExitApplication(Button button)
		{
			// Interactable only while GameModeMgr is not changing state; the value is recomputed
			// on each call.
			SetButtonSelectable(button, !Singleton<GameModeMgr>.Instance.IsChangingState());
		}

		public void SetButtonSelectableExitToMaineMenu(Button button)
		{
			SetButtonSelectable(button, !Singleton<GameModeMgr>.Instance.IsChangingState());
		}

		public void ButtonTriggerAbandonRun()
		{
			CacheSelectedOptionsButton();
			string title_str = Singleton<Localization>.Instance.GetString("pause_menu_abandon_run_title");
			string description_str = Singleton<Localization>.Instance.GetString("pause_menu_abandon_run_desc");

			// Requires RunBhv.ActiveBiome to be set. On an END biome the dialog shows the title
			// with an empty description.
			if (RunBhv.ActiveBiome.m_SubType == BiomeSubType.END)
			{
				description_str = string.Empty;
			}

			string confirm_str = Singleton<Localization>.Instance.GetString("pause_menu_abandon_run_confirm_btn");
			string cancel_str = Singleton<Localization>.Instance.GetString("pause_menu_abandon_run_decline_btn");

			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
				CommonUiBhv.ConfirmationDialogType.AbandonRun,
				title_str,
				description_str,
				OnAbandonRun,
				confirm_str,
				FunctionUtils.DoNothing,
				cancel_str,
				ScreenStackBhv.Layer.PauseModal);
		}

		/// <summary>
		/// Builds the same dialog, with the same strings and callbacks, as ButtonTriggerAbandonRun.
		/// </summary>
		public void ButtonTriggerCombatAbandonRunToMainMenu()
		{
			CacheSelectedOptionsButton();
			string title_str = Singleton<Localization>.Instance.GetString("pause_menu_abandon_run_title");
			string description_str = Singleton<Localization>.Instance.GetString("pause_menu_abandon_run_desc");

			if (RunBhv.ActiveBiome.m_SubType == BiomeSubType.END)
			{
				description_str = string.Empty;
			}

			string confirm_str = Singleton<Localization>.Instance.GetString("pause_menu_abandon_run_confirm_btn");
			string cancel_str = Singleton<Localization>.Instance.GetString("pause_menu_abandon_run_decline_btn");

			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
				CommonUiBhv.ConfirmationDialogType.AbandonRun,
				title_str,
				description_str,
				OnAbandonRun,
				confirm_str,
				FunctionUtils.DoNothing,
				cancel_str,
				ScreenStackBhv.Layer.PauseModal);
		}

		public void ButtonTriggerExitToMainMenu()
		{
			CacheSelectedOptionsButton();
			string title_str = Singleton<Localization>.Instance.GetString("pause_menu_mainmenu_title");
			string description_str = Singleton<Localization>.Instance.GetString("pause_menu_mainmenu_desc");

			// Reuses the abandon-run confirm and decline labels, and confirming goes through
			// ButtonReturnToMainMenu.
			string confirm_str = Singleton<Localization>.Instance.GetString("pause_menu_abandon_run_confirm_btn");
			string cancel_str = Singleton<Localization>.Instance.GetString("pause_menu_abandon_run_decline_btn");

			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
				CommonUiBhv.ConfirmationDialogType.MainMenuExitGame,
				title_str,
				description_str,
				ButtonReturnToMainMenu,
				confirm_str,
				FunctionUtils.DoNothing,
				cancel_str,
				ScreenStackBhv.Layer.PauseModal);
		}

		/// <summary>
		/// Both the mode and the profile must allow abandoning. If either forbids it, the button is
		/// deactivated and made non-interactable, and the relink then skips it because activeSelf
		/// is false.
		/// </summary>
		public void SelectAbandonRunSelectable(Button button)
		{
			bool selectable = true;
			selectable &= GameModeMgr.CurrentMode.m_canAbandon;
			selectable &= SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetCanAbandon();
			button.gameObject.SetActive(selectable);
			SetButtonSelectable(button, selectable);
		}

		private void OnAbandonRun()
		{
			// Ignored during a mode transition. The game over is set only once, but the screen
			// closes even if a reason already existed.
			if (!Singleton<GameModeMgr>.Instance.IsChangingState())
			{

				if (SingletonMonoBehaviour<RunBhv>.Instance.GameManager.GetGameOverReason() == null)
				{
					// A mode with m_isRunEndCashOut ends the run as CASH_OUT; any other mode ends
					// it as ABANDON.
					GameOverReason reason = Singleton<GameModeMgr>.Instance.GetCurrentMode().m_isRunEndCashOut ? GameOverReason.CASH_OUT : GameOverReason.ABANDON;
					SingletonMonoBehaviour<RunBhv>.Instance.GameManager.SetGameOver(reason);

					// Modes with m_isManualHandleGameOver only get the reason set and must trigger
					// game over themselves.
					if (!Singleton<GameModeMgr>.Instance.GetCurrentMode().m_isManualHandleGameOver)
					{
						SingletonMonoBehaviour<RunBhv>.Instance.GameManager.TriggerGameOver(false);
					}

					SingletonMonoBehaviour<NarrationMgr>.Instance.Stop();
				}

				m_screenBhv.TryCloseScreen();
			}
		}
		public void SetButtonSelectablePatchNotes(Button button)
		{
			SetButtonSelectable(button, true);
		}

		public void OnPatchNotesPress()
		{
			// Caches focus before the patch notes open so it can be restored afterwards.
			CacheSelectedOptionsButton();
			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowPatchNotes();
		}

		public void OnProfileButtonPress()
		{
			CacheSelectedOptionsButton();
			// The profile summary is pushed by a coroutine on the PauseModal layer.
			StartCoroutine(SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowProfileSummaryScreen(ScreenStackBhv.Layer.PauseModal));
		}


		public void ButtonWinCombat()
		{
			// Forces a win and then closes the pause screen; ButtonLoseCombat does the same with
			// false.
			SingletonMonoBehaviour<CombatBhv>.Instance.ForceEndCombat(true);
			m_screenBhv.TryCloseScreen();
		}

		public void SetButtonSelectableWinCombat(Button button)
		{
			SetButtonSelectable(button, true);
		}

		public void ButtonLoseCombat()
		{
			SingletonMonoBehaviour<CombatBhv>.Instance.ForceEndCombat(false);
			m_screenBhv.TryCloseScreen();
		}

		public void SetButtonSelectableLoseCombat(Button button)
		{
			SetButtonSelectable(button, true);
		}

		public void ButtonReturnToMainMenu()
		{
			if (!Singleton<GameModeMgr>.Instance.IsChangingState())
			{
				// If a game-over reason is already set, the mode is not changed, but the screen is
				// still closed and the stack cleared.
				if (SingletonMonoBehaviour<RunBhv>.Instance.GameManager.GetGameOverReason() == null)
				{
					Singleton<GameModeMgr>.Instance.SetMode(GameModeType.MAIN_MENU);
					// Registered after SetMode so that the map is cleared once the current mode
					// finishes exiting.
					Singleton<GameModeMgr>.Instance.OnNextGameModeExitComplete(ReloadOnGameModeExitComplete);

					SingletonMonoBehaviour<NarrationMgr>.Instance.Stop();
				}

				m_screenBhv.TryCloseScreen();
				// Empties the whole screen stack after closing this screen, removing any other
				// pushed screens.
				SingletonMonoBehaviour<ScreenStackBhv>.Instance.Clear();
			}
		}

		public void ReloadOnGameModeExitComplete(GameModeType exitingGameMode)
		{
			// Logs an error and returns without clearing when no map manager exists.
			if (!SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
			{
				Debug.LogError("No MapMgrBhv available to clear and reload for main menu transition.", gameObject);
				return;
			}

			SingletonMonoBehaviour<MapMgrBhv>.Instance.ClearGame();
		}

		public void SetButtonSelectableLeaveDriving(Button button)
		{
			SetButtonSelectable(button, true);
		}

		public void ButtonLeaveInn()
		{
			// Switches to DRIVING only when no transition is in progress, then closes the pause
			// screen.
			if (!Singleton<GameModeMgr>.Instance.IsChangingState())
			{
				Debug.Log("Set To Driving : ButtonLeaveInn");
				Singleton<GameModeMgr>.Instance.SetMode(GameModeType.DRIVING);
				m_screenBhv.TryCloseScreen();
			}
		}

		public void SetButtonSelectableLeaveInn(Button button)
		{
			// Interactable only while a DrivingSimulationBhv instance exists.
			SetButtonSelectable(button, SingletonMonoBehaviour<DrivingSimulationBhv>.HasInstance(false));
		}

		private void SetAudioSnapshotActive(bool active)
		{
			string snapshotId = AUDIO_SNAPSHOT_NAME;

			// The reference is rebuilt from the path on every call. If it is null, a warning is
			// logged and nothing is played or stopped.
			EventReference ref_ = AudioEventUtils.MakeEventReference(snapshotId);
			if (ref_.IsNull)
			{
				RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, "Couldn't make EventReference for pause menu snapshot \"" + snapshotId + "\".", gameObject);
				return;
			}

			if (active)
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(ref_, 8);
			}
			else
			{
				// A failed stop is only logged, so closing still completes.
				bool success = SingletonMonoBehaviour<AudioMgr>.Instance.Stop(ref_, true);
				if (!success)
				{
					RedDebug.LogWarning(TextBasedEditorPrefsBaseType.AUDIO_TAG, $"Couldn't stop pause menu snapshot \"{ref_}\".", gameObject);
				}
			}
		}

		#region Cheats

		public void CheatButtonSkipToInn()
		{
			bool canSkip = true;
			// Without a MapMgrBhv no biome checks run and the skip is allowed; otherwise END
			// biomes, and START biomes whose campaign party is empty, block it.
			if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
			{
				BiomeType biome = RunBhv.ActiveBiome;
				if (biome.m_SubType == BiomeSubType.END)
				{
					canSkip = false; // Cant skip to inn on final biome
				}
				else if (biome.m_SubType == BiomeSubType.START && SingletonMonoBehaviour<CampaignBhv>.HasInstance(false))
				{
					if (SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors().Count == 0)
					{
						canSkip = false; // Cant skip to inn with empty roster
					}
				}
			}

			if (!Singleton<GameModeMgr>.Instance.IsChangingState() && canSkip)
			{
				Singleton<GameModeMgr>.Instance.SetMode(GameModeType.INN);
			}
		}

		public void CheatButtonSkipToAltarOfHope()
		{
			if (!Singleton<GameModeMgr>.Instance.IsChangingState())
			{
				Singleton<GameModeMgr>.Instance.SetMode(GameModeType.ALTAR_OF_HOPE);
			}
		}

		public void CheatButtonAddTrophy()
		{
			// Adds one copy of a fixed library item to the stage coach's TROPHY slot inventory.
			SingletonMonoBehaviour<RunBhv>.Instance.StageCoach
				.GetSlotInventory(ItemSlotType.TROPHY)
				.AddItems(SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement("trophy_coastal_boss_leviathan"), 1, false);
		}
		
		public void CheatAddCandles()
		{
			// Adds 10 to the current profile's CANDLES value.
			int amount = 10;
			SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().ProfileValues.ChangeValue(ProfileValueType.CANDLES, amount);
		}

		public void CheatRevealRegionWatchtower()
		{
			// Starts a scout pulse of 1000 with a minimum percentage of 1, passing null node-type
			// and route-type lists to the filter.
			const int totalPulse = 1000;
			const float minPercentage = 1f;
			IReadOnlyList<NodeType> validNodeTypes = null;
			IReadOnlyList<RouteType> validRouteTypes = null;
			IMinimapRevealFilter filter = new MinimapRevealFilter(minPercentage, validNodeTypes, validRouteTypes);

			SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMinimapMgr().StartScoutPulse(totalPulse, filter);
		}
		
		public void ButtonShowCheatMenu()
		{
			// Pushes the cheat menu only if it is not already on the stack, so repeated presses do
			// not stack copies.
			GameObject existingScreen = SingletonMonoBehaviour<ScreenStackBhv>.Instance.FindInstance(m_cheatMenuScreen);
			if (existingScreen == null)
			{
				SingletonMonoBehaviour<ScreenStackBhv>.Instance.PushScreen(m_cheatMenuScreen, ScreenStackBhv.Layer.PauseModal);
			}
		}

		public void CheatButtonSkipToHeroSelect()
		{
			if (!Singleton<GameModeMgr>.Instance.IsChangingState())
			{
				Singleton<GameModeMgr>.Instance.SetMode(GameModeType.HERO_SELECT);
			}
		}

		public void CheatButtonChangeStageCoachArmor(int delta)
		{
			// Forwards the delta unchanged; the wheel variant below works the same way.
			Cheats.ChangeStageCoachArmor(delta);
		}

		public void CheatButtonChangeStageCoachWheels(int delta)
		{
			Cheats.ChangeStageCoachWheel(delta);
		}

		public void CheatButtonGiveLotsOfStuff()
		{
			// Gives 100 gold and 100 of a fixed library item, 8 random trinkets, 8 random combat
			// items, 1 trophy, 2 general-slot items, 1 pet and medium upgrade points. Every item
			// goes into PlayerInventory with buffer false.
			ItemDefinition gold = RulesManager.GetRules<InventoryRules>().GOLD;
			ItemDefinition bauble = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement("valley_baubles");
			bool buffer = false;
			SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.AddItems(gold, 100, buffer);
			SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.AddItems(bauble, 100, buffer);

			// Trinket and combat items are matched by comparing their type's name string;
			// trophies, general items and pets are matched by slot.
			Predicate<ItemDefinition> trinketPredicate = t => t.m_type.GetName() == "trinket";
			IReadOnlyList<ItemDefinition> trinkets = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElements(trinketPredicate);
			for (int i = 0; i < 8; i++)
			{
				ItemDefinition randomTrinket = ListUtils.GetRandomValue(trinkets, RandomIdentifier.EDITOR);
				SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.AddItems(randomTrinket, 1, buffer);
			}

			Predicate<ItemDefinition> combatPredicate = t => t.m_type.GetName() == "combat";
			IReadOnlyList<ItemDefinition> combats = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElements(combatPredicate);
			for (int i = 0; i < 8; i++)
			{
				ItemDefinition randomTrinket = ListUtils.GetRandomValue(combats, RandomIdentifier.EDITOR);
				SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.AddItems(randomTrinket, 1, buffer);
			}

			Predicate<ItemDefinition> trophyPredicate = t => t.m_slot == ItemSlotType.TROPHY;
			IReadOnlyList<ItemDefinition> trophies = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElements(trophyPredicate);
			ItemDefinition randomTrophy = ListUtils.GetRandomValue(trophies, RandomIdentifier.EDITOR);
			SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.AddItems(randomTrophy, 1, buffer);

			Predicate<ItemDefinition> generalPredicate = t => t.m_slot == ItemSlotType.GENERAL;
			IReadOnlyList<ItemDefinition> generals = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElements(generalPredicate);
			for (int i = 0; i < 2; i++)
			{
				ItemDefinition randomItem = ListUtils.GetRandomValue(generals, RandomIdentifier.EDITOR);
				SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.AddItems(randomItem, 1, buffer);
			}

			Predicate<ItemDefinition> petPredicate = t => t.m_slot == ItemSlotType.PET;
			IReadOnlyList<ItemDefinition> pets = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElements(petPredicate);
			ItemDefinition randomPet = ListUtils.GetRandomValue(pets, RandomIdentifier.EDITOR);
			SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.AddItems(randomPet, 1, buffer);

			// Tagged as SourceType.DEBUG so the change is recorded with a debug source.
			SingletonMonoBehaviour<RunBhv>.Instance.RunValues.ChangeValue(RunValueType.HERO_UPGRADE_POINTS,
				Cheats.UPGRADE_POINTS_AMOUNT_MEDIUM, SourceType.DEBUG);
		}

		public void CheatButtonAchievementsScreen()
		{
			// Pushed on the Pause layer without the duplicate check that ButtonShowCheatMenu uses.
			SingletonMonoBehaviour<ScreenStackBhv>.Instance.PushScreen(m_debugAchievementScreenPrefab, ScreenStackBhv.Layer.Pause);
		}

		/// <summary>
		/// Toggles the frame timing display.
		/// </summary>
		public void CheatButtonFrameTimings()
		{
			DynamicResolution.IsFrameTimingDisplayActive = !DynamicResolution.IsFrameTimingDisplayActive;
		}
		#endregion
	}
}
