/*
 * Runs the main menu screen. It shows the menu when the game enters MAIN_MENU, steps through a
 * disclaimer, an optional first-profile step and an opening timeline, and sends button presses on
 * to continue, new game, cinematics, settings, profile and exit. Show reloads the saves to decide
 * whether Continue and New Game appear. ShowNextMainMenuSection then picks the stage to show, and
 * OnOpenTimeline makes the buttons usable and raises any pending save or validation dialogs. The
 * flags m_disclaimerShown, m_choiceSelected and m_cinematicClicked gate the handlers so that one
 * game or cinematic choice is handled at a time. Leaving MAIN_MENU waits for the close timeline in
 * GameModeExitAsyncPreStart before OnGameModeExitComplete hides the menu and removes its
 * listeners.
 */
using Assets.Code.Achievements;
using Assets.Code.Actor;
using Assets.Code.Analytics;
using Assets.Code.Audio;
using Assets.Code.Audio.Music;
using Assets.Code.Campaign;
using Assets.Code.Data;
using Assets.Code.DLC;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Inputs;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Platform;
using Assets.Code.Profile;
using Assets.Code.Profile.Events;
using Assets.Code.Run;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Transitions;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Assets.Code.Video;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using Unity.Cloud.UserReporting;
using Unity.Cloud.UserReporting.Plugin;

namespace Assets.Code.UI.Screens
{
	/// <summary>
	/// The game-mode hooks show the menu on entering MAIN_MENU and hide it on entering any other
	/// mode. The same screen object stays in the scene across modes, so its fields carry over
	/// between visits.
	/// </summary>
	public class MainMenuUiScreenBhv : UiBaseBhv, IGameModeEnterStart, IGameModeExitStart, IGameModeExitComplete, IGameModeExitAsyncPreStart
	{
		public bool IsPlayingOpenTimeline
		{
			get
			{
				// True only while the main director holds the open timeline, is in the Playing
				// state and has not reached its end. OnSkipMainMenuIntro uses it so that a key
				// press only skips the intro while it is still running.
				return m_playableDirector.playableAsset == m_openTimeline &&
						m_playableDirector.state == PlayState.Playing &&
						m_playableDirector.time < m_playableDirector.duration;
			}
		}

		public bool HasDisclaimerShown
		{
			get
			{
				// Stays false after the first key press until the disclaimer's close animation has
				// finished, even though m_disclaimerShown is already true by then.
				return m_disclaimerShown &&
						   !PlayableDirectorUtil.IsPlaying(m_disclaimerDirector);
			}
		}

		public bool IsLoadingGameOrCinematic
		{
			get
			{
				// Set by a game choice or a cinematic click. m_choiceSelected is cleared by Show
				// or CancelChoice, and m_cinematicClicked by the playback-complete callback.
				return (
					m_cinematicClicked ||
					m_choiceSelected);
			}
		}

		public bool IsInputtingText
		{
			get
			{
				// True if either profile widget has a text field in use.
				return m_firstTimeProfileCreationBhv.IsInputtingText || m_profileSelectBhv.IsInputtingText;
			}
		}

		/// <summary>
		/// Called from OnGameModeEnterStart for MAIN_MENU and undone by RemoveEventListeners in
		/// OnGameModeExitComplete. Both methods must name the same handlers and action names, or a
		/// handler stays registered after the menu is gone.
		/// </summary>
		public void AddEventListeners()
		{
			EventManager.AddListener<EventCurrentProfileChanged>( HandleEventCurrentProfileChanged );
			EventManager.AddListener<EventLanguageFallbacksSet>( HandleEventLanguageFallbacksSet );

			InputSystemBhv.AddListener( "AnyKey", HandleShowNextScreen );
			InputSystemBhv.AddListener( "ExitMenu", HandleExit );
			InputSystemBhv.AddListener( "ProfileButton", HandleInputProfileBtn );
		}

		public void RemoveEventListeners()
		{
			EventManager.RemoveListener<EventCurrentProfileChanged>( HandleEventCurrentProfileChanged );
			EventManager.RemoveListener<EventLanguageFallbacksSet>( HandleEventLanguageFallbacksSet );

			InputSystemBhv.RemoveListener( "AnyKey", HandleShowNextScreen );
			InputSystemBhv.RemoveListener( "ExitMenu", HandleExit );
			InputSystemBhv.RemoveListener( "ProfileButton", HandleInputProfileBtn );
		}

		private void HandleExit( string actionname, InputActionDelegateValues values )
		{
			// The exit action does only one thing here: it closes the cinematic panel when it is
			// open. Otherwise it does nothing.
			if( values.m_performed && IsCinematicPanelActive() )
			{
				CloseCinematicPanel();
			}
		}

		private void HandleShowNextScreen( string actionName, InputActionDelegateValues values )
		{
			// Only the performed phase counts, so one key press produces one call to
			// OnMainMenuPress.
			if( values.m_performed )
			{
				OnMainMenuPress();
			}
		}

		private void HandleInputProfileBtn( string actionname, InputActionDelegateValues values )
		{
			// The profile shortcut works only once the disclaimer is dismissed, no screen is on
			// the screen stack, and the profile select window is closed, so it cannot open on top
			// of another screen.
			bool pressedProfileButton = values.m_performed
				&& m_disclaimerShown
				&& SingletonMonoBehaviour<ScreenStackBhv>.Instance.GetTopMostScreenInstance() == null
				&& !IsProfileSelectWindowActive();

			if( pressedProfileButton )
			{
				OnProfileButtonPressed();
			}
		}

		private void HandleEventLanguageFallbacksSet( EventLanguageFallbacksSet obj )
		{
			// After the language fallbacks change, the profile list is rebuilt and both profile
			// widgets re-localize their text.
			m_profileSelectBhv.RefreshProfiles();
			m_profileSelectBhv.OnLanguageChange();
			m_firstTimeProfileCreationBhv.OnLanguageChange();
		}

		public void HandleEventCurrentProfileChanged( EventCurrentProfileChanged currentProfileChangedEvent )
		{
			// The cached validation result belongs to the previous profile. Resetting it first
			// makes RefreshNewGameAndContinue validate the new profile's saves instead of reusing
			// the old result.
			SaveUtils.ResetSaveValidationState();

			RefreshNewGameAndContinue();
		}

		public void OnGameModeEnterStart( GameModeType enteringGameMode, bool isLoad )
		{
			// isLoad is not used. Any mode other than MAIN_MENU hides the menu.
			if( enteringGameMode == GameModeType.MAIN_MENU )
			{
				AddEventListeners();
				Show();
				// Clearing this lets the next exit from the menu play the close timeline again.
				m_playingExitTimeline = false;
			}
			else
			{
				Hide();
			}
		}

		public void OnGameModeExitStart( GameModeType exitingGameMode )
		{
			if( exitingGameMode == GameModeType.MAIN_MENU )
			{
				// The screen is set to black as soon as the exit from the menu begins.
				SingletonMonoBehaviour<ScreenFaderBhv>.Instance.SetToBlack(null);
			}
		}

		/// <summary>
		/// The return value tells the mode manager whether it may go on with the exit. When leaving
		/// MAIN_MENU, the first call starts the close timeline and returns false. Later calls
		/// return true once the director has stopped. Every other transition returns true at once.
		/// </summary>
		public bool GameModeExitAsyncPreStart( GameModeType previousGameMode, GameModeType nextGameMode )
		{
			if( previousGameMode == GameModeType.MAIN_MENU )
			{
				if( m_playingExitTimeline == false )
				{
					m_playableDirector.Play( m_closeTimeline );
					m_playingExitTimeline = true;
					return false;
				}

				return PlayableDirectorUtil.IsPlaying( m_playableDirector ) == false;
			}

			return true;
		}

		public void OnGameModeExitComplete( GameModeType exitingGameMode )
		{
			if( exitingGameMode == GameModeType.MAIN_MENU )
			{
				Hide();
				RemoveEventListeners();
			}
		}

		public void Show()
		{
			// The splash scene is cleaned up if it is still in the scene when the menu first
			// appears.
			TalbeVikSplashSceneBhv splashSceneBhv = FindObjectOfType<TalbeVikSplashSceneBhv>();
			if( splashSceneBhv != null )
			{
				splashSceneBhv.CleanupScene();
			}

			// Outside the editor, demo mode needs both the command-line editor prefs and the
			// IS_DEMO_BUILD flag. In the editor, the flag alone decides.
			bool isDemoBuild = CommandLineUtils.IsEditorPrefsEnabled() && TextBasedEditorPrefs.GetBool( TextBasedEditorPrefsBaseType.IS_DEMO_BUILD );
			if( Application.isEditor )
			{
				isDemoBuild = TextBasedEditorPrefs.GetBool( TextBasedEditorPrefsBaseType.IS_DEMO_BUILD );
			}

			if( isDemoBuild )
			{
				if( SingletonMonoBehaviour<GameModeOverrideBhv>.HasInstance() )
				{
					SingletonMonoBehaviour<GameModeOverrideBhv>.Instance.IsInCurrentGameMode = false;
				}

				TextBasedEditorPrefs.ClearDemoBuildEditorPrefs();

				// 99999 is the GUID that OnPlayWithEditorPrefsClicked gives the profile it
				// creates. Removing it here keeps that temporary profile from lasting past the
				// demo session.
				if( SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfileGuid() == 99999 )
				{
					SingletonMonoBehaviour<ProfileBhv>.Instance.RemoveCurrentProfile();
				}
			}

			// The editor-prefs play button is shown only in demo mode.
			m_playWithEditorPrefsButton.gameObject.SetActive( isDemoBuild );
			// Passing true turns off the Camera component on the object in m_mainCamera.
			SetMenusCameraActive( true );
			m_viewBlocker.SetActive( false );
			m_inputBlocker.SetActive( false );
			// The fallback selection object is turned on only after the disclaimer has been
			// dismissed. OnMainMenuPress turns it on at that point.
			if( m_disclaimerShown == false )
			{
				m_selectOnEmptyFallback.SetActive( false );
			}
			else
			{
				m_selectOnEmptyFallback.SetActive( true );
			}

			// The "UI" action map stays off while the menu is shown. Hide and ContinueGame turn it
			// back on.
			SingletonMonoBehaviour<InputSystemBhv>.Instance.SetInputActionMapEnabled( "UI", false );

			gameObject.SetActive( true );

			// Clearing the flag lets the buttons accept a new choice after returning to the menu.
			m_choiceSelected = false;

			// After a cinematic, Hide left Continue and New Game as they were, so the save state
			// is not reloaded here.
			if( Singleton<GameModeMgr>.Instance.GetPreviousMode() != GameModeType.CINEMATIC )
			{
				RefreshNewGameAndContinue();
			}

			UpdateProfileItems();

			ShowNextMainMenuSection();
		}

		public void RefreshNewGameAndContinue()
		{
			// The campaign is loaded first. The run and the save for the current mode (combat, inn
			// or altar) are loaded only if that succeeds. The validation result these loads record
			// is what HasGameToContinue reads.
			if( SaveUtils.TryLoadCampaign( true ) )
			{
				SaveUtils.TryLoadRun( true );

				GameModeType gameModeType = SaveUtils.GetGameModeTypeFromSave();
				if( gameModeType == GameModeType.COMBAT )
				{
					SaveUtils.TryLoadCombat( true );
				}
				else if( gameModeType == GameModeType.INN )
				{
					SaveUtils.TryLoadInn( true );
				}
				else if( gameModeType == GameModeType.ALTAR_OF_HOPE )
				{
					SaveUtils.TryLoadAltarOfHope( true );
				}
			}

			m_hasGameToContinue = HasGameToContinue();

			m_continueButton.gameObject.SetActive( m_hasGameToContinue );

			bool showNewGame = true;
			// New Game is hidden only when there is a game to continue and the profile may not
			// abandon it. For example, a valid save on a profile whose GetCanAbandon is false
			// shows only Continue.
			if( m_hasGameToContinue && SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetCanAbandon() == false )
			{
				showNewGame = false;
			}

			m_newGameButton.gameObject.SetActive( showNewGame );
		}

		private bool HasGameToContinue()
		{
			SaveUtils.SaveValidationAction saveValidationAction = SaveUtils.GetLastSaveValidationAction();

			// Any validation result other than these four counts as a game to continue. That
			// includes SAVE_IS_VALID and the BACK_TRACK_ results.
			return saveValidationAction != SaveUtils.SaveValidationAction.INVALIDATE_RUN &&
					saveValidationAction != SaveUtils.SaveValidationAction.INVALIDATE_CAMPAIGN &&
					saveValidationAction != SaveUtils.SaveValidationAction.DONT_LOAD &&
					saveValidationAction != SaveUtils.SaveValidationAction.NO_SAVE;
		}

		public void UpdateProfileItems()
		{
			// The profile's name is pushed into the data context under the key "profile_name".
			m_DataContextBhv.SetStringValue( "profile_name", SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetName() );

			// The intro replay button appears once the intro has been viewed, or when the intro
			// cinematic is turned off in the prefs, or when map generation overrides are active.
			bool hasCinematic = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().ViewedIntroCinematic
							|| TextBasedEditorPrefs.GetBool( TextBasedEditorPrefsBaseType.DISABLE_INTRO_CINEMATIC )
							|| Singleton<MapGenerationOverridesMgr>.Instance.HasOverrides();

			m_cinematicButton.SetActive( hasCinematic );

			// The end cinematic button needs at least one boss victory recorded under "body".
			bool hasBodyEndCinematic = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetBossVictoryCount( "body" ) > 0;
			m_endCinematicButton.SetActive( hasBodyEndCinematic );
		}

		private void ShowNextMainMenuSection()
		{
			SingletonMonoBehaviour<MusicMgrBhv>.Instance.PlayMainMenuMusic();

			// The first-profile step runs only when profile creation is not turned off, the step
			// has not been passed this session, the profile system has just made a default
			// profile, and the platform is not Switch.
			if( TextBasedEditorPrefs.GetBool( TextBasedEditorPrefsBaseType.DISABLE_CREATE_PROFILE ) == false &&
				m_gdprShown == false &&
				SingletonMonoBehaviour<ProfileBhv>.Instance.DidCreateDefaultProfile &&
			    PlatformMgr.Instance.Type != PlatformMgr.PlatformType.SWITCH )
			{
				m_gdprDirector.gameObject.SetActive( true );
				m_firstTimeProfileCreationBhv.Init();

				PlayableDirectorUtil.ResetPlayableDirectorToBeginning( m_gdprDirector, null );
				// OnGDPRDirectorComplete unsubscribes itself, so this handler fires once per play
				// of the GDPR director.
				m_gdprDirector.stopped += OnGDPRDirectorComplete;
				m_gdprDirector.Play();

				SingletonMonoBehaviour<ScreenFaderBhv>.Instance.PlayTransition( m_revealTimeline, false, false );
				SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.MainMenuFirstProfileCreationWipeInEventRef );

				// The main menu buttons stay blocked until OnGDPRContinue runs this method again.
				// On that pass m_gdprShown is true, so this branch is skipped.
				m_bottomLeftButtonGroup.blocksRaycasts = true;
				m_newGameButton.interactable = false;
				m_newGameButton.GetComponent<CanvasGroup>().interactable = false;
				m_profileSelectButton.interactable = false;

				return;
			}

			// Once the disclaimer has been dismissed, for example when coming back from gameplay,
			// the open timeline plays straight away and OnOpenTimeline finishes the setup.
			if( m_disclaimerShown )
			{
				m_playableDirector.stopped += OnOpenTimeline;
				m_playableDirector.Play( m_openTimeline );

				SingletonMonoBehaviour<ScreenFaderBhv>.Instance.SetToClear();
				m_bottomLeftButtonGroup.blocksRaycasts = true;
			}
			else
			{
				// On the first visit the screen fades in and the disclaimer plays. The open
				// timeline is reset to its start but not played until OnMainMenuPress.
				SingletonMonoBehaviour<ScreenFaderBhv>.Instance.PlayTransition( TransitionType.FADE, false, false );

				PlayableDirectorUtil.ResetPlayableDirectorToBeginning( m_playableDirector, m_openTimeline );

				m_disclaimerDirector.Play(m_disclaimerShowTimeline);

				UpdateProfileItems();

				// The bottom-left buttons do not block raycasts while the disclaimer is up.
				// OnMainMenuPress turns raycast blocking back on.
				m_bottomLeftButtonGroup.blocksRaycasts = false;
				m_newGameButton.interactable = true;
				m_newGameButton.GetComponent<CanvasGroup>().interactable = true;
				m_profileSelectButton.interactable = !PlatformMgr.Instance.IsConsole;

				m_profileSelectButton.GetComponent<LocalizedTextTooltipBhv>().enabled = !PlatformMgr.Instance.IsConsole;

				// With a controller, the first selection is Continue when it is visible and New
				// Game otherwise, so gamepad navigation has a starting point.
				if( SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER )
				{
					if( m_continueButton.gameObject.activeSelf )
					{
						EventSystem.current.SetSelectedGameObject( m_continueButton.gameObject );
					}
					else
					{
						EventSystem.current.SetSelectedGameObject( m_newGameButton.gameObject );
					}
				}

				SingletonMonoBehaviour<AnalyticsBhv>.Instance.AttemptSignin();
			}
		}

		private void OnGDPRDirectorComplete( PlayableDirector director )
		{
			// The handler unsubscribes first, then shows the language warning for the current
			// language, if the common UI decides one is needed.
			m_gdprDirector.stopped -= OnGDPRDirectorComplete;
			LanguageDefinition def = Singleton<Localization>.Instance.GetLanguage();
			SingletonMonoBehaviour<CommonUiBhv>.Instance.AttemptToShowLanguageWarning( def );
		}

		public void Hide()
		{
			SetMenusCameraActive( false );

			// Setting this makes every later Show skip the disclaimer and go straight to the open
			// timeline.
			m_disclaimerShown = true;

			PlayableDirectorUtil.ResetPlayableDirectorToBeginning( m_playableDirector, null );

			m_profileSelectBhv.OnExitProfileSelectButton();

			m_viewBlocker.SetActive( false );
			m_inputBlocker.SetActive( false );
			m_selectOnEmptyFallback.SetActive( false );

			SingletonMonoBehaviour<InputSystemBhv>.Instance.SetInputActionMapEnabled( "UI", true );

			// When the next mode is a cinematic, the buttons are kept, and Show skips the save
			// reload when it comes back.
			if( Singleton<GameModeMgr>.Instance.GetNextMode() != GameModeType.CINEMATIC )
			{
				m_continueButton.gameObject.SetActive( false );
				m_newGameButton.gameObject.SetActive( false );
			}

			gameObject.SetActive( false );

			// UI_BLUR_ON is a global shader keyword. OnDisable also turns it off, so the blur does
			// not stay on outside the menu.
			Shader.DisableKeyword( "UI_BLUR_ON" );
		}

		public void OnContinueGameClick()
		{
			// Clicks are ignored while a choice is already in progress, before the disclaimer is
			// dismissed, or while a cinematic is launching.
			if( m_choiceSelected ||
				m_disclaimerShown == false ||
				m_cinematicClicked )
			{
				return;
			}

			// The missing-DLC dialog stops the click before m_choiceSelected is set, so the player
			// can press Continue again after closing it.
			if( ShowMissingDLCForProfileDialog() )
			{
				return;
			}

			m_choiceSelected = true;

			SingletonMonoBehaviour<RunBhv>.Instance.SetNextRunStartType( RunStartType.MAIN_MENU_CONTINUE );

			SaveUtils.SetGameModeFromSave();

			// ContinueGame runs when the menu's exit completes, and OnContinueComplete runs when
			// the next mode has been entered.
			Singleton<GameModeMgr>.Instance.OnNextGameModeExitComplete( ContinueGame );
			Singleton<GameModeMgr>.Instance.OnNextGameModeEnterComplete( OnContinueComplete );

			SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.MainMenuContinueGame );
			SingletonMonoBehaviour<MusicMgrBhv>.Instance.Stop(false);
		}

		private void OnContinueComplete( GameModeType gameModeType )
		{
			// The doom meter is reset or reloaded on every continue. The driving UI is set up only
			// when neither the biome title nor the enter-node screen is showing.
			Assets.Code.UI.Widgets.DoomMeterWidgetBhv.ResetOrReloadCurrentValue();

			if( gameModeType == GameModeType.DRIVING )
			{
				if( !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsBiomeTitleDisplaying && 
					!SingletonMonoBehaviour<CommonUiBhv>.Instance.IsEnterNodeScreenActive )
				{
					// With a party, the driving UI starts. With an empty party, only the
					// stagecoach torch is lit and mouse driving is checked.
					if( SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors().Count > 0 )
					{
						SingletonMonoBehaviour<Game.GameUIBhv>.Instance.SetDrivingUIActive( true );
						SingletonMonoBehaviour<Game.GameUIBhv>.Instance.OnDrivingStart();
					}
					else
					{
						SingletonMonoBehaviour<Game.GameUIBhv>.Instance.ActivateStageCoachTorch();
						SingletonMonoBehaviour<Game.GameUIBhv>.Instance.CheckToEnableMouseDriving();
					}
				}
			}
		}

		private void ContinueGame( GameModeType gameModeType )
		{
			// The menu director is reset, and the "UI" map that Show turned off is turned back on.
			PlayableDirectorUtil.ResetPlayableDirectorToBeginning( m_playableDirector, null );
			SingletonMonoBehaviour<InputSystemBhv>.Instance.SetInputActionMapEnabled( "UI", true );
		}

		public void OnNewGameClick()
		{
			if( m_choiceSelected ||
				m_disclaimerShown == false ||
				m_cinematicClicked )
			{
				return;
			}

			// The flag is set before branching. Only the decline path of the abandon dialog clears
			// it, through CancelChoice. The other paths leave it set until the next Show.
			m_choiceSelected = true;

			if( m_hasGameToContinue )
			{
				ConfirmPlayerAbandonsRun();
				SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.ClickConfirm );
			}
			else
			{
				// A run that validation invalidated starts as a new run from the menu.
				if( SaveUtils.GetLastSaveValidationAction() == SaveUtils.SaveValidationAction.INVALIDATE_RUN )
				{
					SingletonMonoBehaviour<RunBhv>.Instance.SetNextRunStartType( RunStartType.MAIN_MENU_NEW_RUN );
				}

				ClearMissingDLCFromProfile();

				SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.MainMenuNewGame );
				SingletonMonoBehaviour<MusicMgrBhv>.Instance.Stop(false);

				// The intro plays only if it has not been viewed, is not turned off by either
				// editor pref, and no map overrides are active. Otherwise the game goes straight
				// to DRIVING.
				bool viewedIntroCinematic = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().ViewedIntroCinematic 
											|| TextBasedEditorPrefs.GetBool( TextBasedEditorPrefsBaseType.DISABLE_INTRO_CINEMATIC )
											|| TextBasedEditorPrefs.GetBool( TextBasedEditorPrefsBaseType.DISABLE_START_SCREEN );
				bool playCinematic = !viewedIntroCinematic && !Singleton<MapGenerationOverridesMgr>.Instance.HasOverrides();

				if( playCinematic )
				{
					DisableMainMenuAndPlayCinematic( "BossSelect", delegate
					{
						// The intro is marked as viewed only in the playback-complete callback.
						SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().OnIntroCinematicViewed();
					} );
				}
				else
				{
					// SetMode is skipped while the mode manager is already in a transition, so a
					// second request cannot start a second one.
					if( !Singleton<GameModeMgr>.Instance.IsChangingState() )
					{
						Debug.Log( "Set To Driving : OnNewGameClick" );
						Singleton<GameModeMgr>.Instance.SetMode( GameModeType.DRIVING );
					}
				}
			}
		}

		private void SetMenusCameraActive( bool isMenusCameraActive )
		{
			// Passing true turns the main camera's Camera component off, and passing false turns
			// it back on.
			m_mainCamera.value.GetComponent<Camera>().enabled = !isMenusCameraActive;
		}

		public void OnPlayWithEditorPrefsClicked()
		{
			// Unlike the other choices, this does not check m_cinematicClicked.
			if( m_choiceSelected ||
				m_disclaimerShown == false )
			{
				return;
			}

			m_choiceSelected = true;

			ProfileInstance newProfile = SingletonMonoBehaviour<ProfileBhv>.Instance.CreateNewProfile();
			// This fixed GUID is what Show looks for to remove this profile in a later demo
			// session.
			newProfile.OverwriteGuid( 99999 );
			SingletonMonoBehaviour<ProfileBhv>.Instance.SetCurrentProfile( newProfile );

			// The demo prefs are parsed, and map overrides too when that manager exists, before
			// DRIVING is requested, so the new run is built with them.
			TextBasedEditorPrefs.ParseDemoBuildEditorPrefs();
			if( Singleton<Map.Generation.Overrides.MapGenerationOverridesMgr>.HasInstance() )
			{
				Singleton<Map.Generation.Overrides.MapGenerationOverridesMgr>.Instance.ParseOverrides();
			}

			SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.MainMenuNewGame );
			SingletonMonoBehaviour<MusicMgrBhv>.Instance.Stop(false);

			if( !Singleton<GameModeMgr>.Instance.IsChangingState() )
			{
				Debug.Log( "Set To Driving : OnNewGameClick" );
				Singleton<GameModeMgr>.Instance.SetMode( GameModeType.DRIVING );
			}
		}

		private void ConfirmPlayerAbandonsRun()
		{
			string titleText = Singleton<Localization>.Instance.GetString( "main_menu_abandon_run_title" );
			string descriptionText = Singleton<Localization>.Instance.GetString( "main_menu_abandon_run_desc" );
			string confirmBtnText = Singleton<Localization>.Instance.GetString( "main_menu_abandon_run_confirm_btn" );
			string declineBtnText = Singleton<Localization>.Instance.GetString( "main_menu_abandon_run_decline_btn" );

			// Confirming removes the profile's missing DLC and then replaces the saved run.
			System.Action confirmCallback = delegate
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.MainMenuNewGame );
				SingletonMonoBehaviour<MusicMgrBhv>.Instance.Stop(false);

				ClearMissingDLCFromProfile();

				ClearSavedGameAndReloadDirectly();
			};
			// Declining clears m_choiceSelected so that New Game can be pressed again.
			System.Action deniedCallback = delegate
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.ClickConfirm );
				CancelChoice();
			};

			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog( CommonUiBhv.ConfirmationDialogType.AbandonRunMainMenu, titleText, descriptionText, confirmCallback, confirmBtnText, deniedCallback, declineBtnText );
		}

		private void ClearSavedGameAndReloadDirectly()
		{
			if( !Singleton<GameModeMgr>.Instance.IsChangingState() )
			{
				// The next run is marked as a cash-out when the save is flagged as a cash-out run
				// end, and as an abandon otherwise. Nothing happens if a mode transition is
				// already running.
				RunStartType nextStartType = SaveUtils.GetGameModeTypeFromSave().m_isRunEndCashOut ? RunStartType.MAIN_MENU_CASH_OUT : RunStartType.MAIN_MENU_ABANDON;
				SingletonMonoBehaviour<RunBhv>.Instance.SetNextRunStartType( nextStartType );

				Debug.Log( "Set To Driving : ClearSavedGameAndReloadDirectly" );
				Singleton<GameModeMgr>.Instance.SetMode( GameModeType.DRIVING );
			}
		}

		private void DisableMainMenuAndPlayCinematic( string videoName, System.Action playbackCompleteCallback )
		{
			// GAME_MODE_CHANGE_WITH_REVERT is passed together with DRIVING as the segway mode.
			// PlayCinematic passes no segway mode.
			SingletonMonoBehaviour<VideoPlayerControllerBhv>.Instance.Play( videoName, playbackCompleteCallback: playbackCompleteCallback, changeGameModeType: CinematicGameModeChangeType.GAME_MODE_CHANGE_WITH_REVERT, segwayGameMode: GameModeType.DRIVING );
		}

		private void CancelChoice()
		{
			m_choiceSelected = false;
		}

		public void OnExitGameClicked()
		{
			if( m_choiceSelected ||
				m_disclaimerShown == false )
			{
				return;
			}

			// An open cinematic panel is closed before the exit dialog appears.
			CloseCinematicPanelIfActive();

			string titleText = Singleton<Localization>.Instance.GetString( "pause_menu_exit_application_title" );
			string descriptionText = Singleton<Localization>.Instance.GetString( "pause_menu_exit_application_desc" );

			System.Action confirmedCallback = delegate
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.ClickConfirm );
				// Application.Quit has no effect in the editor.
				ExitApplication();
			};
			System.Action deniedCallback = delegate
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.ClickConfirm );
			};

			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog( CommonUiBhv.ConfirmationDialogType.MainMenuExitGame, titleText, descriptionText, confirmedCallback, Singleton<Localization>.Instance.GetString( "pause_menu_exit_application_confirm_btn" ), deniedCallback, Singleton<Localization>.Instance.GetString( "pause_menu_exit_application_decline_btn" ) );
		}

		private void ExitApplication()
		{
			Application.Quit();
		}

		public void OnSettingsPressed()
		{
			if( m_choiceSelected ||
				m_disclaimerShown == false )
			{
				return;
			}

			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowOptionsMenu( true );
		}

		public void OnProfileNameButtonPressed()
		{
			// On Switch, the profile summary screen is shown instead of the profile select window.
			if( PlatformMgr.Instance.Type == PlatformMgr.PlatformType.SWITCH )
			{
				StartCoroutine( SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowProfileSummaryScreen() );
				return;
			}

			m_profileSelectBhv.Show();
			// The main menu selectables are turned off while the profile select window is open.
			SetMainMenuSelectablesEnabled( false );
		}

		void OnDisable()
		{
			// The blur keyword is also turned off here, so it is cleared even when the object is
			// disabled without Hide.
			Shader.DisableKeyword( "UI_BLUR_ON" );
		}

		public void OnGDPRContinue()
		{
			m_gdprShown = true;

			// This PlayerPrefs key is only written here. This class decides the step from
			// m_gdprShown, which lasts only for the session.
			PlayerPrefs.SetInt( GDPR_PREFS_KEY, 1 );
			m_gdprDirector.gameObject.SetActive( false );

			ShowNextMainMenuSection();
		}

		public const string GDPR_PREFS_KEY = "GDPR_VIEWED";

		private void DisplaySaveFailureDialogIfRequired()
		{
			string titleText;
			string descriptionText;
			string okText;

			// The dialog text depends on two values: the validation action chooses the kind of
			// dialog, and the failure reason chooses between outdated-old, outdated-new and
			// generic text.
			SaveUtils.SaveValidationAction reason = SaveUtils.GetLastSaveValidationAction();
			SaveUtils.SaveFailureReason detailedReason = SaveUtils.GetLastSaveFailureReason();
			if( reason != SaveUtils.SaveValidationAction.SAVE_IS_VALID )
			{
				// DONT_LOAD shows the generic load-failure text, whatever the failure reason.
				if( reason == SaveUtils.SaveValidationAction.DONT_LOAD )
				{
					titleText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_title" );
					descriptionText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_description" );
					okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
					SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog( CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, titleText, descriptionText, ContinueWithoutSendingReport, okText );
				}
				else if( reason == SaveUtils.SaveValidationAction.INVALIDATE_CAMPAIGN ||
						 reason == SaveUtils.SaveValidationAction.INVALIDATE_RUN )
				{
					if( detailedReason == SaveUtils.SaveFailureReason.VERSION_OUTDATED_OLD )
					{
						titleText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_title" );
						descriptionText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_restart_run_desc" );
						okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
					}
					else if( detailedReason == SaveUtils.SaveFailureReason.VERSION_OUTDATED_NEW )
					{
						titleText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_title" );
						descriptionText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_restart_run_desc_new" );
						okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
					}
					else
					{
						titleText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_title" );
						descriptionText = Singleton<Localization>.Instance.GetString( "save_file_invalidate_run_description" );
						okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
					}

					// The invalidation dialogs close through RestartRun. Like
					// ContinueWithoutSendingReport, that only plays the confirm sound.
					SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog( CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, titleText, descriptionText, RestartRun, okText );
				}
				else if( reason == SaveUtils.SaveValidationAction.BACK_TRACK_BIOME )
				{
					if( detailedReason == SaveUtils.SaveFailureReason.VERSION_OUTDATED_OLD )
					{
						titleText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_title" );
						descriptionText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_restart_biome_desc" );
						okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
					}
					else if( detailedReason == SaveUtils.SaveFailureReason.VERSION_OUTDATED_NEW )
					{
						titleText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_title" );
						descriptionText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_restart_biome_desc_new" );
						okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
					}
					else
					{
						titleText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_title" );
						descriptionText = Singleton<Localization>.Instance.GetString( "save_file_backtrack_biome_description" );
						okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
					}

					SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog( CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, titleText, descriptionText, ContinueWithoutSendingReport, okText );
				}
				else if( reason == SaveUtils.SaveValidationAction.BACK_TRACK_ROW )
				{
					if( detailedReason == SaveUtils.SaveFailureReason.VERSION_OUTDATED_OLD )
					{
						titleText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_title" );
						descriptionText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_restart_row_desc" );
						okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
					}
					else if( detailedReason == SaveUtils.SaveFailureReason.VERSION_OUTDATED_NEW )
					{
						titleText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_title" );
						descriptionText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_restart_row_desc_new" );
						okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
					}
					else
					{
						titleText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_title" );
						descriptionText = Singleton<Localization>.Instance.GetString( "save_file_backtrack_row_description" );
						okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
					}

					SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog( CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, titleText, descriptionText, ContinueWithoutSendingReport, okText );
				}
				else if( reason == SaveUtils.SaveValidationAction.BACK_TRACK_INN )
				{
					if( detailedReason == SaveUtils.SaveFailureReason.VERSION_OUTDATED_OLD )
					{
						titleText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_title" );
						descriptionText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_restart_inn_desc" );
						okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
					}
					else if( detailedReason == SaveUtils.SaveFailureReason.VERSION_OUTDATED_NEW )
					{
						titleText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_title" );
						descriptionText = Singleton<Localization>.Instance.GetString( "save_file_outdated_version_restart_inn_desc_new" );
						okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
					}
					else
					{
						titleText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_title" );
						descriptionText = Singleton<Localization>.Instance.GetString( "save_file_backtrack_inn_description" );
						okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
					}

					SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog( CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, titleText, descriptionText, ContinueWithoutSendingReport, okText );
				}
			}
			else if( detailedReason == SaveUtils.SaveFailureReason.MISSING_DATA )
			{
				titleText = Singleton<Localization>.Instance.GetString( "save_file_missing_data_title" );
				descriptionText = Singleton<Localization>.Instance.GetString( "save_file_missing_data_description" );
				okText = Singleton<Localization>.Instance.GetString( "save_file_load_failure_ok_button" );
				SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog( CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, titleText, descriptionText, ContinueWithoutSendingReport, okText );
			}
		}

		private bool ShowMissingDLCForProfileDialog()
		{
			// Returns true when a dialog has been raised, so OnContinueGameClick stops.
			bool showingMissingDLCDialog = false;

			List<string> activeDLCsForProfile = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().m_ActiveDLCs;
			List<string> missingDLCsWithLabels;
			bool missingInstalledDLCForProfile = DLCManager.Instance.IsMissingInstalledDLCForProfile( activeDLCsForProfile, out missingDLCsWithLabels );
			
			bool oneOfDLCsInstalled = false;
			// The flag becomes true if any profile DLC that the DLC manager reports missing is
			// still reported as installed.
			foreach( string missingDLC in missingDLCsWithLabels )
			{
				if( DLCManager.Instance.ISDLCInstalled( missingDLC ) )
				{
					oneOfDLCsInstalled = true;
				}
			}

			if( missingInstalledDLCForProfile )
			{
				// On EGS with such a DLC, only a dialog that can be closed is shown, and the
				// profile is left unchanged.
				if( PlatformMgr.Instance.Type == PlatformMgr.PlatformType.EGS & oneOfDLCsInstalled )
				{
					Debug.Log( "Cannot verify DLC ownership" );
					string title = Singleton<Localization>.Instance.GetString( "dlc_missing_for_profile_title_EGS" );
					string desc = Singleton<Localization>.Instance.GetString( "dlc_missing_for_profile_desc_EGS" );
					string okText = Singleton<Localization>.Instance.GetString( "options_menu_language_warning_close_button" );

					SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog( CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, title, desc, ContinueWithoutSendingReport, okText );

					showingMissingDLCDialog = true;
				}
				else
				{
					string title = Singleton<Localization>.Instance.GetString( "dlc_missing_for_profile_title" );
					string desc = Singleton<Localization>.Instance.GetString( "dlc_missing_for_profile_desc" );

					// Build a string of the names of the DLCs that are missing
					string missingDLCNamesList = "";
					const string LABEL_SUFFIX = "_label";
					// Each missing key gets "_label" appended and is localized, and the names are
					// joined with newlines. For example, missing "a" and "b" give the keys
					// "a_label" and "b_label" and the text "NameA\nNameB".
					foreach( string missingDLC in missingDLCsWithLabels )
					{
						if( !StringUtils.IsNullOrEmpty( missingDLCNamesList ) )
						{
							missingDLCNamesList += "\n";   // newline
						}

						string missingDLCName;
						string missingDLCNameKey = missingDLC + LABEL_SUFFIX;

						missingDLCName = Singleton<Localization>.Instance.GetString( missingDLCNameKey );

						missingDLCNamesList += missingDLCName;
					}

					// The joined names fill the {0} placeholder in the localized description.
					desc = string.Format( desc, missingDLCNamesList );

					string confirmBtnText = Singleton<Localization>.Instance.GetString( "main_menu_abandon_run_confirm_btn" );
					string declineBtnText = Singleton<Localization>.Instance.GetString( "main_menu_abandon_run_decline_btn" );
					// Confirming removes the missing DLC and replaces the saved run. Declining
					// only plays the confirm sound.
					SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog( CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, title, desc, ClearMissingDLCFromProfileAndResetRun, confirmBtnText, ContinueWithoutSendingReport, declineBtnText );

					showingMissingDLCDialog = true;
				}
			}

			return showingMissingDLCDialog;
		}

		private void ClearMissingDLCFromProfile()
		{
			List<string> activeDLCsForProfile = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().m_ActiveDLCs;
			List<string> missingDLCsWithLabels;
			if ( DLCManager.Instance.IsMissingInstalledDLCForProfile( activeDLCsForProfile, out missingDLCsWithLabels ) )
			{
				// The missing entries are removed in place from the current profile's m_ActiveDLCs
				// list.
				ListUtils.RemoveRange<string>( SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().m_ActiveDLCs, missingDLCsWithLabels );
			}
		}

		private void ClearMissingDLCFromProfileAndResetRun()
		{
			// This is the confirm path of the missing-DLC dialog. It follows the same path as
			// confirming an abandoned run.
			ClearMissingDLCFromProfile();

			SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.MainMenuNewGame );
			SingletonMonoBehaviour<MusicMgrBhv>.Instance.Stop(false);

			ClearSavedGameAndReloadDirectly();
		}

		public void OnMainMenuPress()
		{
			// Key presses are ignored while the first-profile step is showing.
			if( m_gdprDirector.isActiveAndEnabled )
			{
				return;
			}

			if( !m_disclaimerShown )
			{
				// The first press dismisses the disclaimer. Its close timeline and the menu's open
				// timeline play at the same time, and OnOpenTimeline runs when the open timeline
				// stops.
				m_disclaimerShown = true;
				m_selectOnEmptyFallback.SetActive( true );
				m_disclaimerDirector.Play( m_disclaimerCloseTimeline );
				m_playableDirector.stopped += OnOpenTimeline;
				m_playableDirector.Play( m_openTimeline );
				SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.DisclaimerClick );
			}
			else
			{
				// Any later press tries to skip the intro. That does nothing once the open
				// timeline has finished.
				OnSkipMainMenuIntro();
			}

			m_bottomLeftButtonGroup.blocksRaycasts = true;
		}

		private void OnSkipMainMenuIntro()
		{
			if( IsPlayingOpenTimeline )
			{
				// The open timeline is forced to its end, and the UI groups are hidden by setting
				// their alpha to 0 before the skip timeline plays.
				PlayableDirectorUtil.ForceDirectorToEndOfTimeline( m_playableDirector );

				foreach( CanvasGroup ug in m_uiGroups )
				{
					ug.alpha = 0;
				}

				PlayableDirectorUtil.ResetPlayableDirectorToBeginning( m_playableDirector, m_skipTimeline );

				m_playableDirector.Play( m_skipTimeline );
			}
		}

		private void OnOpenTimeline( PlayableDirector director )
		{
			// The handler unsubscribes first, so it runs once per subscription. Both Show and
			// OnMainMenuPress subscribe it before playing the open timeline.
			m_playableDirector.stopped -= OnOpenTimeline;

			m_newGameButton.interactable = true;
			m_newGameButton.GetComponent<CanvasGroup>().interactable = true;
			m_profileSelectButton.interactable = !PlatformMgr.Instance.IsConsole;
			m_profileSelectButton.GetComponent<LocalizedTextTooltipBhv>().enabled = !PlatformMgr.Instance.IsConsole;

			if( Singleton<GameModeMgr>.Instance.GetPreviousMode() != GameModeType.CINEMATIC )   // if we just returned from cinemetic, we don't want to reshow error popups
			{
				DisplaySaveFailureDialogIfRequired();
			}

			// The file-validation warning is shown when missing files or a failed validation check
			// have been detected.
			if( AnalyticsBhv.AreMissingFilesDetected() || ValidationCheckUtils.WasValidationFailLogged() )
			{
				string titleText = Singleton<Localization>.Instance.GetString( "main_menu_file_validation_fail_title" );
				string descriptionText = Singleton<Localization>.Instance.GetString( "main_menu_file_validation_fail_desc" );
				string confirmationString = Singleton<Localization>.Instance.GetString( "options_menu_language_warning_close_button" );

				SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog( CommonUiBhv.ConfirmationDialogType.Default, titleText, descriptionText, null, confirmationString );
			} 
			
			if( SaveUtils.DidImportSave )
			{
				// The import flag is cleared before the dialog is shown, so the import notice
				// appears only once.
				SaveUtils.DidImportSave = false;
				string titleText = Singleton<Localization>.Instance.GetString( "main_menu_save_imported_title" );
				string descriptionText = Singleton<Localization>.Instance.GetString( "main_menu_save_imported_desc" );
				string confirmationString = Singleton<Localization>.Instance.GetString( "options_menu_language_warning_close_button" );

				System.Action confirmCallback = delegate
				{
					SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.ClickConfirm );
				};

				SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog( CommonUiBhv.ConfirmationDialogType.Default, titleText, descriptionText, confirmCallback, confirmationString );
			}

			if( SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER )
			{
				if( m_continueButton.gameObject.activeSelf )
				{
					EventSystem.current.SetSelectedGameObject( m_continueButton.gameObject );
				}
				else
				{
					EventSystem.current.SetSelectedGameObject( m_newGameButton.gameObject );
				}
			}

			// The release-anniversary achievement is checked after each completed open timeline.
			SingletonMonoBehaviour<AchievementsMgr>.Instance.HandleReleaseAnniversary();
		}

		private void RestartRun()
		{
			// This is the dismiss callback for the run-invalidation dialogs. It only plays the
			// confirm sound.
			SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.ClickConfirm );
		}

		private void PopUpUserReportPrivacyNotice()
		{
			// The privacy dialog is opened from a coroutine one frame later, not directly.
			StartCoroutine( WaitForClosedConfirmationDialog() );

			SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.ClickConfirm );
		}

		/// <summary>
		/// The coroutine first waits one frame. Then, sending the report calls
		/// SendCorruptedSaveReport, and cancelling only plays a sound.
		/// </summary>
		private IEnumerator WaitForClosedConfirmationDialog()
		{
			// Wait a frame for the "HotkeyCloseable" tooltip to clear
			yield return null;

			string titleText = Singleton<Localization>.Instance.GetString( "user_report_privacy_notice_title" );
			string descriptionText = Singleton<Localization>.Instance.GetString( "user_report_privacy_notice_description" );
			string confirmBtnText = Singleton<Localization>.Instance.GetString( "user_report_privacy_notice_send_report_button" );
			string declineBtnText = Singleton<Localization>.Instance.GetString( "user_report_privacy_notice_cancel_button" );
			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog( CommonUiBhv.ConfirmationDialogType.HotkeyCloseable, titleText, descriptionText, SendCorruptedSaveReport, confirmBtnText, ContinueWithoutSendingReport, declineBtnText );
		}

		private void SendCorruptedSaveReport()
		{
			// While this flag is set, Update keeps the user-reporting updater running. The send
			// callback clears the flag whether or not the send succeeded.
			m_submittingCorruptedSaveReport = true;
			SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.ClickConfirm );

			// Create a user report
			UnityUserReporting.CurrentClient.CreateUserReport( delegate ( UserReport br )
			{
				// A missing project identifier only logs a warning, and the report is still built
				// and sent.
				if( string.IsNullOrEmpty( br.ProjectIdentifier ) )
				{
					Debug.LogWarning( "The user report's project identifier is not set. Please setup cloud services using the Services tab or manually specify a project identifier when calling UnityUserReporting.Configure()." );
				}

				// The defaults "Unknown" and "0.0" stay unless the device metadata has "Platform"
				// or "Version" entries. For example, Platform "X" and Version "1.2" give the
				// dimension "X.1.2".
				string platform = "Unknown";
				string version = "0.0";
				for( int i = 0; i < br.DeviceMetadata.Count; i++ )
				{
					var pair = br.DeviceMetadata[i];

					if( pair.Name == "Platform" )
					{
						platform = pair.Value;
					}

					if( pair.Name == "Version" )
					{
						version = pair.Value;
					}
				}

				br.Dimensions.Add( new UserReportNamedValue( "Platform.Version", $"{platform}.{version}" ) );
				br.Summary = "Corrupted save file report";
				br.Dimensions.Add( new UserReportNamedValue( "Category", "Bad save file" ) );
				br.Fields.Add( new UserReportNamedValue( "Category", "Bad save file" ) );

				// Attach files
				UserReportingUiBhv.AttachSaveFilesToReport(br, null);
				UserReportingUiBhv.AttachLogFileToReport( br, null );
				UserReportingUiBhv.AttachMostRecentRunLog( br, null );

				// Send the report
				UnityUserReporting.CurrentClient.SendUserReport( br, null, delegate ( bool success, UserReport br2 )
				{
					if( success )
					{
						Debug.Log( "Corrupted save file report sent to Unity Cloud Diagnostics server" );
					}
					else
					{
						Debug.LogError( "Unable to send corrupted save file report to Unity Cloud Diagnostics server" );
					}

					// The flag is cleared on success and on failure, which stops Update from
					// pumping the updater.
					m_submittingCorruptedSaveReport = false;
				} );
			} );
		}

		private void ContinueWithoutSendingReport()
		{
			SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.ClickConfirm );
		}

		protected override void Awake()
		{
			base.Awake();

			// m_playableDirector is the director on this object, and it plays the open, close and
			// skip timelines.
			m_playableDirector = GetComponent<PlayableDirector>();

			// With the DISABLE_DISCLAIMER pref set, the menu starts with the disclaimer already
			// counted as dismissed.
			m_disclaimerShown = TextBasedEditorPrefs.GetBool( TextBasedEditorPrefsBaseType.DISABLE_DISCLAIMER );

			m_profileSelectBhv.Init();
		}

		public void OnMainMenuOptionsActive( bool optionsActive )
		{
			// The menu buttons are hidden while the options menu is open.
			m_buttonsGO.SetActive( !optionsActive );
		}

		protected override void Update()
		{
			// While a report is being sent, the updater is created if needed, reset, and started
			// as a coroutine. Once the flag is cleared, the reference is dropped.
			if( m_submittingCorruptedSaveReport )
			{
				// Create the updater component if required
				if( m_userReportUpdater == null ) m_userReportUpdater = new UnityUserReportingUpdater();

				// Reset the updater
				m_userReportUpdater.Reset();

				StartCoroutine( m_userReportUpdater );
			}
			else
			{
				m_userReportUpdater = null;
			}
		}

		public void OnPatchNotesBtnClicked()
		{
			// An open cinematic panel is closed before the patch notes are shown.
			CloseCinematicPanelIfActive();

			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowPatchNotes();
		}

		///
		/// ProfileSelectBhv stuff
		/// 
		public bool IsProfileSelectWindowActive()
		{
			// Passes the question on to the profile select widget.
			return m_profileSelectBhv.IsProfileSelectWindowActive();
		}

		public void CloseProfilePanels()
		{
			m_profileSelectBhv.OnExitProfileSelectButton();
		}

		///
		/// CinematicPanelBhv stuff
		/// 
		public bool IsCinematicPanelActive()
		{
			// The panel counts as open while the cinematic director holds the open asset.
			// CloseCinematicPanel swaps in the close asset, so this becomes false as soon as
			// closing starts.
			return ( m_cinematicDirector.playableAsset == m_cinematicOpen );
		}

		public void CloseCinematicPanelIfActive()
		{
			if( IsCinematicPanelActive() )
			{
				CloseCinematicPanel();
			}
		}

		public void OnCinematicsBtnPressed()
		{
			// Presses are ignored while the panel is animating. Otherwise the button toggles the
			// panel.
			if( PlayableDirectorUtil.IsPlaying( m_cinematicDirector ) )
			{
				return;
			}

			if( IsCinematicPanelActive() )
			{
				CloseCinematicPanel();
			}
			else
			{
				// The main menu selectables are turned off while the panel is open, and
				// CloseCinematicPanel turns them back on.
				SetMainMenuSelectablesEnabled( false );

				m_cinematicDirector.gameObject.SetActive( true );

				PlayableDirectorUtil.ResetPlayableDirectorToBeginning( m_cinematicDirector, m_cinematicOpen );
				m_cinematicDirector.Play( m_cinematicOpen );
			}
		}

		public void CloseCinematicPanel()
		{
			// The panel cannot be closed while a cinematic is launching. When the close timeline
			// stops, OnCinematicPanelClose deactivates the panel object.
			if( m_cinematicClicked )
				return;

			SetMainMenuSelectablesEnabled( true );

			m_cinematicDirector.stopped += OnCinematicPanelClose;

			PlayableDirectorUtil.ResetPlayableDirectorToBeginning( m_cinematicDirector, m_cinematicClose );
			m_cinematicDirector.Play( m_cinematicClose );
		}

		private void OnCinematicPanelClose( PlayableDirector director )
		{
			// The handler unsubscribes first, so later stops of the cinematic director do not
			// deactivate the panel again.
			m_cinematicDirector.stopped -= OnCinematicPanelClose;
			m_cinematicDirector.gameObject.SetActive( false );
		}

		public void OnIntroCinematicPress()
		{
			if( m_cinematicClicked )
			{
				return;
			}

			// The flag blocks repeated presses and the other menu choices. The callback clears it
			// after playback completes.
			m_cinematicClicked = true;

			PlayCinematic( "BossSelect", () => m_cinematicClicked = false );
		}

		public void PlayCinematic( string videoKey, System.Action callback )
		{
			SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.MainMenuNewGame );

			// The mode change reverts after playback, and no segway mode is given.
			SingletonMonoBehaviour<VideoPlayerControllerBhv>.Instance.Play( videoKey, playbackCompleteCallback: callback, changeGameModeType: CinematicGameModeChangeType.GAME_MODE_CHANGE_WITH_REVERT );
		}

		public void OnEndCinematicPress()
		{
			if( m_cinematicClicked )
				return;

			// Same guard as the intro cinematic, but this plays the "EndBossVictory" video.
			m_cinematicClicked = true;

			PlayCinematic( "EndBossVictory", () => m_cinematicClicked = false );
		}

		public void OnProfileButtonPressed()
		{
			// The profile summary screen is shown as a coroutine on this object.
			StartCoroutine( SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowProfileSummaryScreen() );
		}

		public void SetMainMenuSelectablesEnabled( bool enabled )
		{
			foreach( Selectable selectable in m_mainMenuSelectables )
			{
				selectable.interactable = enabled;
			}

			// The profile select button stays off on consoles, even when the other selectables are
			// turned on.
			m_profileSelectButton.interactable = enabled && !PlatformMgr.Instance.IsConsole;
			m_profileSelectButton.GetComponent<LocalizedTextTooltipBhv>().enabled = enabled && !PlatformMgr.Instance.IsConsole;
		}

		public void HandleMailingListButton()
		{
			// Opens the fixed mailing-list page through Application.OpenURL.
			Application.OpenURL( "http://mailinglist.example/signup" );
		}

		/// <summary>
		/// Holds the "profile_name" value written by UpdateProfileItems.
		/// </summary>
		[SerializeField] private DataContextBhv m_DataContextBhv;

		[SerializeField] private Button m_continueButton;
		[SerializeField] private Button m_newGameButton;
		[SerializeField] private Button m_playWithEditorPrefsButton;
		[SerializeField] private Button m_profileSelectButton;

		/// <summary>
		/// These groups are set to alpha 0 when the intro is skipped.
		/// </summary>
		[SerializeField] private List<CanvasGroup> m_uiGroups;

		[SerializeField] private GameObject m_buttonsGO;

		[SerializeField] private ProfileSelectBhv m_profileSelectBhv;
		/// <summary>
		/// Holds the main camera object whose Camera component SetMenusCameraActive toggles.
		/// </summary>
		[SerializeField] private ScriptableParameter<GameObject> m_mainCamera;
		/// <summary>
		/// Raycast blocking on this group is turned off during the disclaimer and turned on after
		/// the first key press.
		/// </summary>
		[SerializeField] private CanvasGroup m_bottomLeftButtonGroup;

		/// <summary>
		/// These are turned on and off together by SetMainMenuSelectablesEnabled.
		/// </summary>
		[SerializeField] private List<Selectable> m_mainMenuSelectables = new List<Selectable>();

		/// <summary>
		/// Open plays after the disclaimer or on return to the menu. Reveal is the fader transition
		/// for the first-profile step. Close plays on exit, and skip replaces the open timeline
		/// when the intro is skipped.
		/// </summary>
		[Header( "Timelines" )]
		[SerializeField] private PlayableAsset m_openTimeline;
		[SerializeField] private PlayableAsset m_revealTimeline;
		[SerializeField] private PlayableAsset m_closeTimeline;
		[SerializeField] private PlayableAsset m_skipTimeline;

		[Header( "Disclaimer" )]
		[SerializeField] private PlayableDirector m_disclaimerDirector;
		[SerializeField] private PlayableAsset m_disclaimerShowTimeline;
		[SerializeField] private PlayableAsset m_disclaimerCloseTimeline;
		/// <summary>
		/// Show and Hide both turn these blockers off.
		/// </summary>
		[SerializeField] private GameObject m_inputBlocker;
		[SerializeField] private GameObject m_viewBlocker;
		/// <summary>
		/// Active only after the disclaimer has been dismissed.
		/// </summary>
		[SerializeField] private GameObject m_selectOnEmptyFallback;

		/// <summary>
		/// The director for the first-profile step and the profile creation widget it drives.
		/// </summary>
		[Header( "GDPR" )]
		[SerializeField] private PlayableDirector m_gdprDirector;
		[SerializeField] private ProfileCreationWidgetBhv m_firstTimeProfileCreationBhv;

		[Header( "Cinematics" )]
		[SerializeField] private GameObject m_cinematicButton;
		[SerializeField] private GameObject m_endCinematicButton;

		/// <summary>
		/// Which asset this director holds decides IsCinematicPanelActive.
		/// </summary>
		[SerializeField] private PlayableDirector m_cinematicDirector;
		[SerializeField] private PlayableAsset m_cinematicOpen;
		[SerializeField] private PlayableAsset m_cinematicClose;

		/// <summary>
		/// Cached in Awake from this object.
		/// </summary>
		private PlayableDirector m_playableDirector;

		/// <summary>
		/// Cached by RefreshNewGameAndContinue and read by OnNewGameClick to decide whether the
		/// abandon dialog is needed.
		/// </summary>
		private bool m_hasGameToContinue;
		/// <summary>
		/// Set when a game choice starts. Cleared by Show and CancelChoice.
		/// </summary>
		private bool m_choiceSelected;

		/// <summary>
		/// Set by the first key press, by Hide, or by the DISABLE_DISCLAIMER pref in Awake. It is
		/// never cleared.
		/// </summary>
		private bool m_disclaimerShown;
		/// <summary>
		/// Lasts only for the session and is set by OnGDPRContinue.
		/// </summary>
		private bool m_gdprShown;
		/// <summary>
		/// Set when the close timeline starts in GameModeExitAsyncPreStart, and reset on entering
		/// MAIN_MENU.
		/// </summary>
		private bool m_playingExitTimeline;

		/// <summary>
		/// Set while a corrupted-save report is being sent. Update reads it to keep the updater
		/// running.
		/// </summary>
		private bool m_submittingCorruptedSaveReport;
		private UnityUserReportingUpdater m_userReportUpdater;

		/// <summary>
		/// Set by the cinematic buttons and cleared in their playback-complete callbacks. It blocks
		/// the other menu choices while set.
		/// </summary>
		private bool m_cinematicClicked;
	}
}
