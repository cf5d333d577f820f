/*
 * Runs the driving-mode HUD as a singleton: hero ribbons, doom meter, coach stats, loot and
 * objective toasts, road intersection previews, the autosave throbber, footer buttons and the
 * biome goal panel. Entering driving mode enables the component, subscribes to game and input
 * events and builds the goal panel. Exiting driving mode tears this down again and unsubscribes.
 * Between those points, event handlers and the per-frame MonoUpdate share a set of flags: panel
 * open, driving UI shown, inventory overfill lock, and save in progress. The biome goal panel
 * opens and closes by swapping PlayableDirector timelines, with separate variants for when the
 * minimap is open. An overfilled inventory blocks driving by registering a can-drive delegate on
 * the vehicle control until the inventory is no longer overfilled.
 */
using Assets.Code.Actor;
using Assets.Code.Audio;
using Assets.Code.Buff;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Loot;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Biome.Events;
using Assets.Code.Options;
using Assets.Code.Presentation.Events;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Tutorial;
using Assets.Code.UI;
using Assets.Code.UI.Banter;
using Assets.Code.UI.Events;
using Assets.Code.UI.Items;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Assets.Code.Utils.Serialization.Events;
using LoadingSequencer.Src;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Assets.Code.Game {
	/// <summary>
	/// Receives game-mode enter and exit callbacks. Everything except initialization is wired up in
	/// OnGameModeEnterStart and torn down in OnGameModeExitComplete for the DRIVING mode.
	/// </summary>
	public class GameUIBhv : SingletonMonoBehaviour<GameUIBhv>, IGameModeEnterStart, IGameModeExitStart, IGameModeExitComplete {
		/// <summary>
		/// Every object in this list is switched on or off together by SetDrivingUIActive.
		/// </summary>
		[SerializeField] private List<GameObject> m_drivingUIObjects = new List<GameObject>();
		/// <summary>
		/// Bound data context that the HUD writes its localized strings and colours into by key,
		/// for example distance_label, candle_value, biome_goal and goal_colour.
		/// </summary>
		[SerializeField] private DataContextBhv m_DataContextBhv;
		[SerializeField] private TorchVignetteBhv m_drivingVignette;
		[SerializeField] private HeroRibbonContainerBhv m_heroRibbonContainer;
		[SerializeField] private DrivingPetIconBhv m_drivingPetIcon;

		[Header("Hero Ribbons UI")]
		[SerializeField] private List<HeroRibbonBhv> m_heroRibbons = new List<HeroRibbonBhv>();

		public bool AreRibbonsActive { get { return m_heroRibbonContainer.AreRibbonsActive; } }

		[Header("Toasts")]
		[SerializeField] private CommonLogic.Pooling.GameObjectPoolBhv m_lootToastPool;
		[SerializeField] private Transform m_toastContainer;

		[Header("Doom Meter")]
		[SerializeField] private DoomMeterWidgetBhv m_doomMeterWidget;
		[SerializeField] private Canvas m_doomMeterContainerCanvas;

		[Header("Stage Coach Stats")]
		[SerializeField] private StageCoachUiStatsBhv m_stageCoachStatsBhv;


		[Header("Road Indicators")]
		[SerializeField] private CommonLogic.Pooling.GameObjectPoolBhv m_roadIntersectionPreviewPool;

		/// <summary>
		/// Holds each preview spawned by CreateNodeIntersectionPreview. An entry is removed only
		/// when ClearShownNodeIntersectionPreviews finds it triggered and recycles it.
		/// </summary>
		private List<UnityEngine.GameObject> m_roadIntersectionPreviewsAdded = new List<UnityEngine.GameObject>();

		[Header("Biome Goal")]
		[SerializeField] private CanvasGroup m_biomeGoalPanelCanvasGroup;
		/// <summary>
		/// Matched by index to the party actors in RefreshHeroGoalInfo. Slots past the party size,
		/// or for an actor with no run goal, are hidden.
		/// </summary>
		[SerializeField] private List<GameObject> m_heroObjectiveObjects = new List<GameObject>();

		[SerializeField] private GameObject m_biomeGoalTextRewardObj;
		[SerializeField] private TextMeshProUGUI m_biomeGoalMutatorName;
		[SerializeField] private TextMeshProUGUI m_biomeGoalMutatorInfo;

		[SerializeField] private UninteractableRewardItemBhv m_biomeGoalRewardItem;
		[SerializeField] private PlayableDirector m_biomePanelDirector;
		[SerializeField] private PlayableAsset m_biomePanelOpenAsset;
		[SerializeField] private PlayableAsset m_biomePanelCloseAsset;
		[SerializeField] private PlayableAsset m_biomePanelMinimapOpenAsset;
		[SerializeField] private PlayableAsset m_biomePanelMinimapCloseAsset;
		[SerializeField] private GameObject m_biomePanelMutatorContainer;
		[SerializeField] private GameObject m_biomePanelGoalContainer;
		[SerializeField] private GameObject m_biomePanelNotification;
		/// <summary>
		/// Each divider is resized by ResetBiomePanelDividerSizing to the panel width minus its
		/// horizontal padding.
		/// </summary>
		[SerializeField] private List<RectTransform> m_biomePanelDividerRects = new List<RectTransform>();
		[SerializeField] private TutorialToastUIBhv m_objectiveCompleteToast;
		[SerializeField] private GameObject m_minmapInkfire;

		[SerializeField] private Color m_progressGoalColor = Color.grey;
		[SerializeField] private Color m_completeGoalColor = Color.green;
		[SerializeField] private Color m_failedGoalColor = Color.red;

		[Header("Stage Coach Torch")]
		[SerializeField] private StageCoachTorchUiBhv m_stageCoachTorch;

		[Header("Footer Buttons")]
		[SerializeField] private Button m_biomeGoalBtn;
		[SerializeField] private Button m_minimapBtn;
		[SerializeField] private Button m_inventoryBtn;
		[SerializeField] private Button m_stageCoachBtn;
		[SerializeField] private Color m_defaultBtnColor;
		[SerializeField] private GameObject m_labelContainer;
		[SerializeField] private GameObject m_regionProgressLabel;

		[Header("Last Chance Trophy Anim")]
		[SerializeField] private PlayableDirector m_lastChanceTrophyDirector;

		[Header("Autosave Throbber")]
		[SerializeField] private PlayableDirector m_autosaveThrobberObj;
		[SerializeField] private PlayableAsset m_throbberOpenAsset;
		[SerializeField] private PlayableAsset m_throbberCloseAsset;

		[Header("Stage Coach Click To Drive")]
		[SerializeField] private StagecoachClickOverlayBhv m_coachClickToDrive;

		[Header("Tooltips")]
		[SerializeField] private TooltipUiBhv m_loathing;
		[SerializeField] private TooltipUiBhv m_wheels;
		[SerializeField] private TooltipUiBhv m_shields;
		[SerializeField] private TooltipUiBhv m_pet;

		/// <summary>
		/// Seconds the throbber stays visible after the last save finishes, counted in MonoUpdate.
		/// </summary>
		[SerializeField] private float m_autosaveHideDelayDuration = 1.0f;

		/// <summary>
		/// Seconds counted toward m_autosaveHideDelayDuration while m_autosaveDelayToHide is set.
		/// TryHideAutosaveThrobber resets it to zero.
		/// </summary>
		private float m_accDelay = 0f;
		/// <summary>
		/// Starts true, so the hide countdown already runs on the first updates after a run starts.
		/// </summary>
		bool m_autosaveDelayToHide = true;
		/// <summary>
		/// True while Delegate_InventoryCanDrive is registered on the vehicle control. It guards
		/// CheckIfInventoryIsOverfilled so the delegate is registered and unregistered at most once
		/// per transition.
		/// </summary>
		bool m_overfillLocked = false;
		bool m_isCurrentGameModeSaving = false;
		bool m_isRunSavesShortening = false;
		bool m_isBiomePanelActive = false;
		/// <summary>
		/// Set by the shorten-run save event handlers and consumed on the next MonoUpdate. A start
		/// is handled before a completion, so a completion that arrives in the same frame waits one
		/// more frame.
		/// </summary>
		bool _hasShortenRunJustStarted = false;
		bool _hasShortenRunJustComplete = false;
		bool m_isDrivingUIActive = false;
		bool m_moreDrivingInfoActive = false;

		[SerializeField]
		private GameObject m_SelectOnEmptyFallbackObject = null;

		public bool IsBiomePanelActive { get { return m_isBiomePanelActive; } }
		public bool IsBiomePanelPlaying { get { return PlayableDirectorUtil.IsPlaying(m_biomePanelDirector); } }
		public bool IsDrivingUIActive { get { return m_isDrivingUIActive; } }

		public bool IsHeroRibbonReordering {
			get { return m_heroRibbonContainer.IsReordering; }
		}

		public bool IsHeroRibbonSelected {
			get { return m_heroRibbonContainer.HasHoveredRibbon; }
		}

		/// <summary>
		/// We use a start event because update might not get called before reordering completes
		/// </summary>
		public void OnDrivingStart() {
			// Jumping to the end before stopping leaves the trophy timeline in its final state, so
			// a trophy shown in an earlier biome does not linger half-played.
			PlayableDirectorUtil.ForceDirectorToEndOfTimeline(m_lastChanceTrophyDirector);
			m_lastChanceTrophyDirector.Stop();

			// InitActiveBiomeGoal closes the goal panel first, so a panel left open from the
			// previous biome is rebuilt from a closed state.
			InitActiveBiomeGoal();
			m_doomMeterWidget.Init();
			m_stageCoachStatsBhv.Init();
			CheckIfInventoryIsOverfilled();

			SetBiomeProgressLabel();
			CheckToEnableRightFooterTooltips();
		}

		/// <summary>
		/// The panel director object stays inactive until the panel is first opened.
		/// OnBiomePanelStopped deactivates it again whenever a timeline stops while the panel is
		/// meant to be closed.
		/// </summary>
		protected override void Start() {
			base.Start();
			m_biomePanelDirector.gameObject.SetActive(false);
			m_biomePanelDirector.stopped += OnBiomePanelStopped;
		}

		protected override void OnDestroy() {
			m_biomePanelDirector.stopped -= OnBiomePanelStopped;

			base.OnDestroy();
		}

		/// <summary>
		/// Chooses what the footer label shows from the active biome's subtype. For a typical biome
		/// it fills the progress text: with BiomeCount 4, BiomeOptionalCount 1 and 5 typical
		/// biomes, the format receives 3 and 6.
		/// </summary>
		private void SetBiomeProgressLabel() {
			if( SingletonMonoBehaviour<MapMgrBhv>.HasInstance() ) {
				BiomeType activeBiomeType = RunBhv.ActiveBiome;
				// An END biome hides the whole label container. An OPTIONAL biome keeps the
				// container but hides the progress count.
				if( activeBiomeType.m_SubType == BiomeSubType.END ) {
					m_labelContainer.SetActive( false );
				}
				else if( activeBiomeType.m_SubType == BiomeSubType.OPTIONAL ) {
					m_labelContainer.SetActive( true );
					m_regionProgressLabel.SetActive( false ); ;
				}
				else {
					m_labelContainer.SetActive( true );
					m_regionProgressLabel.SetActive( true );
					// Optional biomes are subtracted so that only typical biomes advance the
					// count.
					int currentBiome = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.BiomeCount - SingletonMonoBehaviour<RunBhv>.Instance.RunManager.BiomeOptionalCount;
					int maxBiomes = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetRunNumberOfTypicalBiomes() + 1;
					string progressLabel = string.Format( Singleton<Localization>.Instance.GetString( "biome_progress_label" ), currentBiome, maxBiomes );

					m_DataContextBhv.SetStringValue( "biome_progress_label", progressLabel );
				}
			}
			else {
				// With no map manager there is no biome progress to show, so only the container is
				// shown.
				m_labelContainer.SetActive( true );
				m_regionProgressLabel.SetActive( false );
			}
		}

		/// <summary>
		/// Public entry point that runs the route-preference calculation as a coroutine instead of
		/// all at once.
		/// </summary>
		public void CalculatedHeroRouteChoices( IReadOnlyList<NodeType> nodeTypes ) {
			StartCoroutine( CalculateHeroRouteChoices( nodeTypes ) );
		}

		private IEnumerator CalculateHeroRouteChoices( IReadOnlyList<NodeType> nodeTypes ) {
			//This is a slow process, so we split it up between frames.. this avoids a hang
			foreach( HeroRibbonBhv heroRibbon in m_heroRibbons ) {
				// The yield comes before each ribbon's calculation, so each ribbon runs on its own
				// frame, starting the frame after the call. Four ribbons finish four frames later.
				yield return null;
				heroRibbon.CalculateRouteChoicePreference( nodeTypes );
			}
		}

		/// <summary>
		/// Must stay paired one-to-one with RemoveListeners. It is called on entering driving mode,
		/// and RemoveListeners is called when driving mode finishes exiting.
		/// </summary>
		private void AddListeners() {
			EventManager.AddListener<EventGameOver>( Handle_EventGameOver );
			EventManager.AddListener<EventNodePathTaken>( Handle_EventNodePathTaken );
			EventManager.AddListener<EventBiomeGoalUpdated>( Handle_EventBiomeGoalUpdated );
			EventManager.AddListener<EventInventorySlotsChanged>( Handle_EventInventorySlotsChanged );
			// Registered at very low priority relative to other listeners of the language fallback
			// event.
			EventManager.AddListener<EventLanguageFallbacksSet>( Handle_EventLanguageFallbacksSet, false, EventManager.PRIORITY_VERY_LOW );
			EventManager.AddListener<EventSaveCurrentGameModeStarted>( Handle_EventSaveCurrentGameModeStarted );
			EventManager.AddListener<EventSaveCurrentGameModeCompleted>( Handle_EventSaveCurrentGameModeCompleted );
			EventManager.AddListener<EventShortenRunSavesStarted>( Handle_EventShortenRunSavesStarted );
			EventManager.AddListener<EventShortenRunSavesCompleted>( Handle_EventShortenRunSavesCompleted );
			EventManager.AddListener<EventRunGoalCompleted>( Handle_EventRunGoalCompleted );
			EventManager.AddListener<EventInventoryOpened>( Handle_EventInventoryOpened );
			EventManager.AddListener<EventInventoryClosed>( Handle_EventInventoryClosed );

			EventManager.AddListener<EventGamePauseChanged>( Handle_EventGamePauseChanged );
			EventManager.AddListener<EventActiveInputDeviceChanged>( HandleEventActiveInputDeviceChanged, false, EventManager.PRIORITY_VERY_LOW );
			InputSystemBhv.AddListener( "OpenToast", HandleOpenToast );
			InputSystemBhv.AddListener( "DismissAllToasts", HandleDismissAllToasts );

		}

		/// <summary>
		/// Mirrors AddListeners, including both input actions, so no handler outlives driving mode.
		/// </summary>
		private void RemoveListeners() {
			EventManager.RemoveListener<EventGameOver>( Handle_EventGameOver );
			EventManager.RemoveListener<EventNodePathTaken>( Handle_EventNodePathTaken );
			EventManager.RemoveListener<EventBiomeGoalUpdated>( Handle_EventBiomeGoalUpdated );
			EventManager.RemoveListener<EventInventorySlotsChanged>( Handle_EventInventorySlotsChanged );
			EventManager.RemoveListener<EventLanguageFallbacksSet>( Handle_EventLanguageFallbacksSet );
			EventManager.RemoveListener<EventSaveCurrentGameModeStarted>( Handle_EventSaveCurrentGameModeStarted );
			EventManager.RemoveListener<EventSaveCurrentGameModeCompleted>( Handle_EventSaveCurrentGameModeCompleted );
			EventManager.RemoveListener<EventShortenRunSavesStarted>( Handle_EventShortenRunSavesStarted );
			EventManager.RemoveListener<EventShortenRunSavesCompleted>( Handle_EventShortenRunSavesCompleted );
			EventManager.RemoveListener<EventRunGoalCompleted>( Handle_EventRunGoalCompleted );
			EventManager.RemoveListener<EventInventoryOpened>( Handle_EventInventoryOpened );
			EventManager.RemoveListener<EventInventoryClosed>( Handle_EventInventoryClosed );
			EventManager.RemoveListener<EventGamePauseChanged>( Handle_EventGamePauseChanged );
			EventManager.RemoveListener<EventActiveInputDeviceChanged>( HandleEventActiveInputDeviceChanged );
			InputSystemBhv.RemoveListener( "OpenToast", HandleOpenToast );
			InputSystemBhv.RemoveListener( "DismissAllToasts", HandleDismissAllToasts );

		}

		/// <summary>
		/// A game over clears the overfill lock flag, hides the throbber immediately and takes the
		/// driving HUD down.
		/// </summary>
		private void Handle_EventGameOver( EventGameOver obj ) {
			m_overfillLocked = false;
			SetAutosaveThrobberActive( false );
			SetDrivingUIActive( false );
		}

		/// <summary>
		/// Triggered previews are only faded here and stay in the list.
		/// ClearShownNodeIntersectionPreviews recycles them later.
		/// </summary>
		private void Handle_EventNodePathTaken( EventNodePathTaken obj ) {
			foreach( var previewGo in m_roadIntersectionPreviewsAdded ) {
				var previewBhv = previewGo.GetComponent<RoadIndicatorUIBhv>();
				if( previewBhv.IsTriggered() ) {
					previewBhv.FadeOutIcons();
				}
			}
		}

		private void Handle_EventBiomeGoalUpdated( EventBiomeGoalUpdated obj ) {
			RefreshBiomeGoals();
		}

		private void Handle_EventInventorySlotsChanged( EventInventorySlotsChanged obj ) {
			CheckIfInventoryIsOverfilled();
		}

		/// <summary>
		/// Re-renders every localized caption on the driving HUD after the language fallbacks
		/// change.
		/// </summary>
		private void Handle_EventLanguageFallbacksSet( EventLanguageFallbacksSet obj ) {
			SetBiomeProgressLabel();

			//Refresh all language related captions on driving
			InitActiveBiomeGoal();
			m_doomMeterWidget.UpdateDoom( false, false );
			m_drivingPetIcon.UpdateTooltip();
			m_stageCoachStatsBhv.UpdateStats();
		}

		/// <summary>
		/// Comparing against the director's current asset means repeated calls with the same state
		/// do not restart the animation. A state change rewinds the director to the new timeline's
		/// start before playing it.
		/// </summary>
		public void SetAutosaveThrobberActive( bool active ) {
			if( active ) {
				if( m_autosaveThrobberObj.playableAsset != m_throbberOpenAsset ) {
					PlayableDirectorUtil.ResetPlayableDirectorToBeginning( m_autosaveThrobberObj, m_throbberOpenAsset );
					m_autosaveThrobberObj.Play( m_throbberOpenAsset );

				}
			}
			else {
				if( m_autosaveThrobberObj.playableAsset != m_throbberCloseAsset ) {
					PlayableDirectorUtil.ResetPlayableDirectorToBeginning( m_autosaveThrobberObj, m_throbberCloseAsset );
					m_autosaveThrobberObj.Play( m_throbberCloseAsset );
				}
			}
		}

		/// <summary>
		/// A save start shows the throbber at once. Hiding waits for the save to complete plus the
		/// delay.
		/// </summary>
		private void Handle_EventSaveCurrentGameModeStarted( EventSaveCurrentGameModeStarted obj ) {
			m_isCurrentGameModeSaving = true;
			SetAutosaveThrobberActive( true );
		}

		/// <summary>
		/// Completion does not hide the throbber directly. It only starts the delayed hide, and
		/// only if no shorten-run save is still in progress.
		/// </summary>
		private void Handle_EventSaveCurrentGameModeCompleted( EventSaveCurrentGameModeCompleted obj ) {
			m_isCurrentGameModeSaving = false;
			TryHideAutosaveThrobber();
		}

		/// <summary>
		/// Only records the event. MonoUpdate sets m_isRunSavesShortening and shows the throbber on
		/// its next frame.
		/// </summary>
		private void Handle_EventShortenRunSavesStarted( EventShortenRunSavesStarted obj ) {
			_hasShortenRunJustStarted = true;
		}

		private void Handle_EventShortenRunSavesCompleted( EventShortenRunSavesCompleted obj ) {
			_hasShortenRunJustComplete = true;
		}

		/// <summary>
		/// Restarts the hide countdown only when neither save kind is running. MonoUpdate then
		/// hides the throbber once m_accDelay reaches the delay. At a delay of 1.0 and about 0.016
		/// seconds per frame, that is roughly 63 frames.
		/// </summary>
		private void TryHideAutosaveThrobber() {
			if( !m_isCurrentGameModeSaving && !m_isRunSavesShortening ) {
				m_accDelay = 0;
				m_autosaveDelayToHide = true;
			}
		}

		/// <summary>
		/// While the inventory is open the doom meter canvas uses its own sorting order. The
		/// override is cleared when the inventory closes.
		/// </summary>
		private void Handle_EventInventoryClosed( EventInventoryClosed obj ) {
			m_doomMeterContainerCanvas.overrideSorting = false;
		}

		private void Handle_EventInventoryOpened( EventInventoryOpened obj ) {
			m_doomMeterContainerCanvas.overrideSorting = true;
		}

		/// <summary>
		/// Only unpausing re-checks mouse driving. Pausing leaves it unchanged.
		/// </summary>
		private void Handle_EventGamePauseChanged( EventGamePauseChanged obj ) {
			if( !obj.m_isPaused ) {
				CheckToEnableMouseDriving();
			}
		}

		private void HandleEventActiveInputDeviceChanged( EventActiveInputDeviceChanged obj ) {
			CheckToEnableRightFooterTooltips();
		}

		private void Handle_EventRunGoalCompleted( EventRunGoalCompleted obj ) {
			RefreshHeroGoalInfo();
			CheckToNotifyHeroGoals();
		}

		/// <summary>
		/// Swaps the slot indices of the two actors' ribbons. Both guids must belong to a ribbon,
		/// because GetHeroRibbonForActor returns null otherwise and the GetSlot call would then
		/// throw.
		/// </summary>
		public void SwitchSlots( uint actorGuid, uint actor2Guid ) {
			HeroRibbonBhv heroRibbon = GetHeroRibbonForActor( actorGuid );
			HeroRibbonBhv heroRibbon2 = GetHeroRibbonForActor( actor2Guid );
			int actor1Slot = heroRibbon.GetSlot();

			heroRibbon.SetSlot( heroRibbon2.GetSlot() );
			heroRibbon2.SetSlot( actor1Slot );
		}

		[RunInMainThread]
		override protected void Initialize() {
			base.Initialize();

			m_heroRibbonContainer.Init();

			int heroIndex = 0;
			foreach( var heroRibbon in m_heroRibbons ) {
				heroRibbon.SetSlot( heroIndex );
				heroRibbon.gameObject.SetActive( false );
				++heroIndex;
			}

			m_heroRibbonContainer.ResetRibbonPositions();
			m_lootToastPool.Init();
		}

		/// <summary>
		/// Per-frame work: the distance and candle text, the delayed throbber hide, re-opening the
		/// inventory while it is overfilled, and applying the shorten-run save flags set by event
		/// handlers.
		/// </summary>
		protected override void MonoUpdate() {
			base.MonoUpdate();

			if( RunBhv.Instance.IsRunStarted ) {
				UpdateText();

				// Counts frame time until the delay elapses. It then hides the throbber once and
				// stops counting until TryHideAutosaveThrobber restarts it.
				if( m_autosaveDelayToHide ) {
					m_accDelay += Time.deltaTime;
					if( m_accDelay >= m_autosaveHideDelayDuration ) {
						m_autosaveDelayToHide = false;
						m_accDelay = 0;
						SetAutosaveThrobberActive( false );
					}
				}

				// If the player closes the inventory while it is still overfilled and it may be
				// shown, this re-runs the overfill check, which opens it again.
				if( RunBhv.Instance.PlayerInventory.IsOverfilled && CommonUiBhv.Instance.GetCanShowPlayerInventory() && !CommonUiBhv.Instance.GetIsPlayerInventoryPresent() ) {
					CheckIfInventoryIsOverfilled();
				}
			}

			// Only one of the two flags is handled per frame. The else-if leaves a pending
			// completion for the following frame.
			if( _hasShortenRunJustStarted ) {
				_hasShortenRunJustStarted = false;
				m_isRunSavesShortening = true;
				SetAutosaveThrobberActive( true );
			}
			else if( _hasShortenRunJustComplete ) {
				_hasShortenRunJustComplete = false;
				m_isRunSavesShortening = false;
				TryHideAutosaveThrobber();
			}
		}

		/// <summary>
		/// Writes the remaining distance and candle count only while the map is playable. With a
		/// length of 100 and a minimap ratio of 0.25, the distance shown is floor(100 - 25) = 75.
		/// </summary>
		private void UpdateText() {
			if( SingletonMonoBehaviour<MapMgrBhv>.HasInstance() && SingletonMonoBehaviour<MapMgrBhv>.Instance.IsPlayable() ) {
				int distance = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetCurrentBiomeDistanceLength();
				float minimapRatioBetweenBiomes = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetProgress().GetMinimapRatioBetweenBiomes();
				SetDistance( Mathf.FloorToInt( distance - ( distance * minimapRatioBetweenBiomes ) ) );

				int candleCount = (int)SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().ProfileValues.GetValue( ProfileValueType.CANDLES );
				m_DataContextBhv.SetStringValue( "candle_value", string.Format( "{0}", candleCount ) );
			}
		}

		/// <summary>
		/// Rebuilds the whole goal panel for the current biome: mutator name and description, goal
		/// text, reward display and hero goals. It then forces a layout pass and resizes the
		/// dividers.
		/// </summary>
		private void InitActiveBiomeGoal() {
			HideBiomePanel();
			RunManager runManager = RunBhv.Instance.RunManager;
			var biomeModifier = runManager.CurrentBiomeModifier;
			if( biomeModifier != null ) {
				m_biomePanelMutatorContainer.SetActive( true );
				string mutatorLabel = Singleton<Localization>.Instance.GetString( $"biome_mutator_{biomeModifier.m_Id}" );
				// The maximum mutator name length comes from a localized string. With a limit of
				// 20 and a 25-character label, the first 20 characters are kept and the localized
				// ellipsis is appended.
				ParseInvariantUtils.TryParse( Singleton<Localization>.Instance.GetString( "biome_mutator_name_limit" ), out int limit );
				if( mutatorLabel.Length > limit ) {
					mutatorLabel = mutatorLabel.Remove( limit );
					mutatorLabel += Singleton<Localization>.Instance.GetString( "concatenated_ellipsis" );
				}
				m_DataContextBhv.SetStringValue( "mutator_name", mutatorLabel );
				m_biomeGoalMutatorName.text = mutatorLabel;
				StringBuilder descriptionBuilder = new StringBuilder();
				BiomeModifierDefinition activeBiomeModifier = RunBhv.Instance.RunManager.CurrentBiomeModifier;
				if( activeBiomeModifier != null ) {
					if( activeBiomeModifier.RunDataStats != null ) {
						// Each RunStatType in turn is given to BuffDescription.ProcessStat with
						// the modifier's stats and the shared builder.
						foreach( RunStatType runStatType in CustomEnum<RunStatType>.GetInstances() ) {
							BuffDescription.ProcessStat( runStatType, activeBiomeModifier.RunDataStats, descriptionBuilder );
						}
					}
					DataExternalBuffs actorDataExternalBuffs = activeBiomeModifier.ActorDataExternalBuffs;
					if( actorDataExternalBuffs != null ) {
						foreach( BuffDefinition externalBuff in actorDataExternalBuffs.GetBuffs() ) {
							// A line break is added only when the builder already holds text, so
							// the description never starts with an empty line.
							if( descriptionBuilder.Length > 0 ) {
								descriptionBuilder.AppendLine();
							}
							string description = BuffDescription.GetDescription( externalBuff, true );
							descriptionBuilder.Append( description );
						}
					}
				}
				if( descriptionBuilder.Length > 0 ) {
					m_DataContextBhv.SetStringValue( "mutator_info", descriptionBuilder.ToString() );
					m_biomeGoalMutatorInfo.text = descriptionBuilder.ToString();
				}
			}
			else {
				m_DataContextBhv.SetStringValue( "mutator_name", string.Empty );
				m_biomeGoalMutatorName.text = string.Empty;
				m_biomeGoalMutatorInfo.text = string.Empty;
				m_biomePanelMutatorContainer.SetActive( false );

			}
			RefreshBiomeGoals();
			// Both reward displays start hidden. The loop below re-enables only those that match a
			// reward type the panel can show.
			m_biomeGoalTextRewardObj.SetActive( false );
			m_biomeGoalRewardItem.gameObject.SetActive( false );
			BiomeGoalRewardInstance rewardInstance = runManager.CurrentBiomeGoalReward;
			if( rewardInstance != null ) {
				foreach( Reward<LootType> reward in rewardInstance.LootPreRoll.LootRewards ) {
					if( reward.m_type == LootType.PROVISION ) {
						// HACK, assume provision is hero points until we support more than just hero points as a currency
						if( CustomEnum<RunValueType>.Cast( reward.m_id ) == RunValueType.HERO_UPGRADE_POINTS ) {
							m_biomeGoalTextRewardObj.SetActive( true );
							var textTooltip = m_biomeGoalTextRewardObj.GetComponent<TextTooltipBhv>();
							// Populating is deferred through the post-start callback so the
							// tooltip component has run its start before it receives the text.
							textTooltip.AddPostStartCallback( () => { textTooltip.Populate( Singleton<Localization>.Instance.GetString( "heropoints_description_label" ) ); } );
							m_DataContextBhv.SetStringValue( "text_reward", string.Format( Singleton<Localization>.Instance.GetString( "loot_rewards_hero_points_textless_label" ), reward.m_qty ) );
							m_biomeGoalTextRewardObj.GetComponent<TextMeshProUGUI>().text = string.Format( Singleton<Localization>.Instance.GetString( "loot_rewards_hero_points_textless_label" ), reward.m_qty );
						}
					}
					else if( reward.m_type == LootType.ITEM ) {
						// A single reward widget is reused, so with several item rewards the last
						// one listed is the one shown. OnRecycle clears its previous state before
						// Init.
						m_biomeGoalRewardItem.gameObject.SetActive( true );
						m_biomeGoalRewardItem.OnRecycle();
						ItemDefinition libraryElement = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement( reward.m_id );
						ItemInstance itemInstance = new ItemInstance( libraryElement, reward.m_qty );
						m_biomeGoalRewardItem.Init( itemInstance, true );
					}
				}
			}

			RefreshHeroGoalInfo();

			// The layout is rebuilt first, then every ContentSizeFitter is applied, so the divider
			// sizing that follows reads settled sizes.
			LayoutRebuilder.ForceRebuildLayoutImmediate( m_biomeGoalPanelCanvasGroup.GetComponent<RectTransform>() );
			foreach( ContentSizeFitter csf in m_biomeGoalPanelCanvasGroup.GetComponentsInChildren<ContentSizeFitter>() ) {
				csf.SetLayoutHorizontal();
				csf.SetLayoutVertical();
			}
			ResetBiomePanelDividerSizing();
			CheckToNotifyHeroGoals();
		}

		/// <summary>
		/// Writes the goal text and its state colour. When the goal shows count progress, the
		/// complete threshold is preferred over the fail threshold, and -1 marks a threshold as
		/// unused.
		/// </summary>
		private void RefreshBiomeGoals() {
			RunManager runManager = RunBhv.Instance.RunManager;
			BiomeGoalDefinition currentBiomeGoal = runManager.CurrentBiomeGoal;
			if( currentBiomeGoal != null ) {
				m_biomePanelGoalContainer.SetActive( true );
				string biomeGoalDescription = Singleton<Localization>.Instance.GetString( $"biome_goal_description_{currentBiomeGoal.m_Id}" );
				if( currentBiomeGoal.m_ShowCountProgressInDriving ) {
					string colonText = ": ";
					// French typography puts a space before the colon.
					if( OptionsGame.Instance.LanguageOverride.IsFrench ) {
						colonText = " : ";
					}
					if( currentBiomeGoal.m_CompleteThresholdAmount != -1 ) {
						// For example, a count of 3 with a complete threshold of 5 appends ":
						// 3/5".
						biomeGoalDescription = biomeGoalDescription + colonText + ( runManager.GetBiomeGoalCount() ).ToString() + "/" + currentBiomeGoal.m_CompleteThresholdAmount.ToString();
					}
					else if( currentBiomeGoal.m_FailThresholdAmount != -1 ) {
						biomeGoalDescription = biomeGoalDescription + colonText + ( runManager.GetBiomeGoalCount() ).ToString() + "/" + currentBiomeGoal.m_FailThresholdAmount.ToString();
					}
				}
				m_DataContextBhv.SetStringValue( "biome_goal", biomeGoalDescription );
				// COMPLETED and FAILED get their own colours. Every other state uses the
				// in-progress colour.
				switch( runManager.CurrentBiomeGoalState ) {
					case BiomeGoalState.COMPLETED:
						m_DataContextBhv.SetColorValue( "goal_colour", m_completeGoalColor );
						break;
					case BiomeGoalState.FAILED:
						m_DataContextBhv.SetColorValue( "goal_colour", m_failedGoalColor );
						break;
					default:
						m_DataContextBhv.SetColorValue( "goal_colour", m_progressGoalColor );//progress
						break;
				}
			}
			else {
				m_biomePanelGoalContainer.SetActive( false );
			}
		}

		/// <summary>
		/// Fills the objective slot at each index from the party actor at the same index. It does
		/// nothing to the slots when there is no campaign or roster, but the dividers are still
		/// resized.
		/// </summary>
		private void RefreshHeroGoalInfo() {
			if( SingletonMonoBehaviour<Campaign.CampaignBhv>.HasInstance() && SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.Roster != null ) {
				IReadOnlyList<ActorInstance> actors = SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.Roster.GetPartyActors();
				for( int i = 0; i < m_heroObjectiveObjects.Count; i++ ) {
					if( i < actors.Count ) {
						var actor = actors[i];
						RunGoalDefinition runGoal = actor.RunGoal;
						if( runGoal != null ) {
							m_heroObjectiveObjects[i].SetActive( true );
							var actorDef = Singleton<Actor.ResourceDatabaseActors>.Instance.GetResource( actor.ActorDataId )?.GetTopMostParent();
							m_heroObjectiveObjects[i].GetComponent<BiomePanelHeroGoalBhv>().Populate( runGoal, actor, actorDef.m_ColorPortrait );
						}
						else {
							m_heroObjectiveObjects[i].SetActive( false );
						}
					}
					else {
						m_heroObjectiveObjects[i].SetActive( false );
					}
				}
			}
			ResetBiomePanelDividerSizing();
		}

		/// <summary>
		/// Matches divider width to the panel's inner width. A sizeDelta.x of 400 with 20 padding
		/// on each side gives dividers 360 wide.
		/// </summary>
		private void ResetBiomePanelDividerSizing() {
			var dirRect = m_biomePanelDirector.GetComponent<RectTransform>();
			var vlg = m_biomePanelDirector.GetComponent<VerticalLayoutGroup>();
			float width = dirRect.sizeDelta.x - vlg.padding.left - vlg.padding.right;
			foreach( var rect in m_biomePanelDividerRects ) {
				var sd = rect.sizeDelta;
				sd.x = width;
				rect.sizeDelta = sd;
			}
		}

		/// <summary>
		/// Shows the notification and the objective toast when a party member has an unviewed
		/// completed goal that is its current run goal. With several such actors, the last one in
		/// party order supplies the portrait. Unviewed flags for other goals are cleared without
		/// notifying.
		/// </summary>
		private void CheckToNotifyHeroGoals() {
			bool notifyObjectives = false;
			var actors = SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.Roster.GetPartyActors();
			ActorInstance completedActor = null;
			foreach( ActorInstance actor in actors ) {
				if( actor.GetHasUnviewedCompletedRunGoals() ) {
					if( actor.RunGoal != null && actor.GetIsRunGoalComplete( actor.RunGoal ) ) {
						notifyObjectives = true;
						completedActor = actor;
					}
					else {
						actor.OnRunGoalsViewed();
					}
				}
			}

			var biomeGoal = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.CurrentBiomeGoal;

			if( notifyObjectives ) {
				m_biomePanelNotification.SetActive( true );
				var resActor = Singleton<Actor.ResourceDatabaseActors>.Instance.GetResource( completedActor.ActorDataId );
				m_objectiveCompleteToast.GetComponent<DataContextBhv>().SetSpriteValue( "actor_sprite", resActor.m_ColorPortrait );
				m_objectiveCompleteToast.gameObject.SetActive( true );
				// Accepting the toast runs ObjectiveCompleteToastCmd. Its stop callback runs
				// ToastStopCmd.
				m_objectiveCompleteToast.Init( null, null, ObjectiveCompleteToastCmd, ToastStopCmd );
				m_objectiveCompleteToast.CheckToEnableButtonPrompt();
			}
			else {
				m_biomePanelNotification.SetActive( false );
				// The toast is hidden only if it is showing, so Hide is never called on an
				// inactive toast.
				if( m_objectiveCompleteToast.gameObject.activeSelf ) {
					m_objectiveCompleteToast.Hide();
				}
			}
		}

		/// <summary>
		/// Set when DismissAllToasts is performed, so the next OpenToast cancel is swallowed
		/// instead of acting on the objective toast.
		/// </summary>
		private bool m_dismissingToasts = false;

		private void HandleDismissAllToasts( string actionname, InputActionDelegateValues values ) {
			if( values.m_performed ) {
				m_dismissingToasts = true;
				m_objectiveCompleteToast.Resume();
			}
		}

		/// <summary>
		/// Acts on the canceled phase of the OpenToast action. It only reaches the objective toast
		/// when a tutorial manager exists and none of its toasts are active.
		/// </summary>
		private void HandleOpenToast( string actionname, InputActionDelegateValues values ) {
			if( values.m_canceled ) {
				if( m_dismissingToasts ) {
					m_dismissingToasts = false;
				}
				else {
					var tm = TutorialMgr.Instance;
					if( tm != null && !tm.HasActiveToasts() ) {
						// Handle Input for Objective Complete Toast
						if( m_objectiveCompleteToast.gameObject.activeSelf ) {
							m_objectiveCompleteToast.Resume();
							ObjectiveCompleteToastCmd();
						}
					}
				}
			}
		}

		/// <summary>
		/// Accepting the toast marks every party member's goals as viewed and opens the goal panel
		/// if it is closed.
		/// </summary>
		private void ObjectiveCompleteToastCmd() {
			foreach( var actor in SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.Roster.GetPartyActors() ) {
				actor.OnRunGoalsViewed();
			}
			if( !m_isBiomePanelActive ) {
				ToggleBiomeGoalPanel();
			}
		}

		/// <summary>
		/// Runs when the toast stops. It clears the viewed flags, lets the tutorial manager refresh
		/// its button prompts, and hides the toast object.
		/// </summary>
		private void ToastStopCmd( PlayableDirector director ) {
			foreach( var actor in SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.Roster.GetPartyActors() ) {
				actor.OnRunGoalsViewed();
			}
			TutorialMgr.Instance.CheckActiveToastsToEnableButtonPrompt();
			m_objectiveCompleteToast.gameObject.SetActive( false );
		}

		/// <summary>
		/// Linear search over the ribbons by actor guid. It returns null when no ribbon holds that
		/// actor.
		/// </summary>
		public HeroRibbonBhv GetHeroRibbonForActor( uint actorGuid ) {
			foreach( HeroRibbonBhv heroRibbon in m_heroRibbons ) {
				if( heroRibbon.GetActorGuid() == actorGuid ) {
					return heroRibbon;
				}
			}

			return null;
		}

		/// <summary>
		/// A distance of 0 or above 1 uses the pluralized key. A distance of 1, or anything
		/// negative, keeps the base key.
		/// </summary>
		public void SetDistance( int distance ) {
			string labelKey = "driving_ui_distance_to_inn_label";
			if( distance > 1 || distance == 0 ) {
				labelKey = LocalizationUtil.GetPluralizationKey( labelKey, distance );
			}
			m_DataContextBhv.SetStringValue( "distance_label", string.Format( Singleton<Localization>.Instance.GetString( labelKey ), distance ) );

		}

		//These deal with driving vs shop vs combat UI active states.
		public void SetDrivingUIActive( bool active ) {
			m_isDrivingUIActive = active;
			SetHeroRibbonsActive( active );
			SetDoomWidgetActive( active );
			SetCoachStatsActive( active );

			if( !active ) {
				PlayableDirectorUtil.ForceDirectorToEndOfTimeline( m_lastChanceTrophyDirector );
				m_lastChanceTrophyDirector.Stop();

				DisableMouseDrivingObjects();
				// Pending loot toasts are despawned when the HUD goes away, except those whose
				// item subtype id is "profile".
				var lootToasts = m_toastContainer.GetComponentsInChildren<LootToastItemBhv>();
				foreach( var toast in lootToasts ) {
					bool playerContents = false;
					var subType = toast.Item.GetItemDefinition().SubType;
					if( subType != null ) {
						playerContents = subType.m_Id == "profile";
					}
					if( !playerContents ) {
						toast.Despawn();
					}
				}
				HideBiomePanel();
				m_objectiveCompleteToast.gameObject.SetActive( false );
				ToggleMoreInfo( false );

			}

			foreach( var drivingUIObject in m_drivingUIObjects ) {
				drivingUIObject.SetActive( active );
			}

			if( active ) {
				CheckToEnableMouseDriving();
				ActivateStageCoachTorch();
				CheckToHighlightHUDButtons();
				CheckIfInventoryIsOverfilled();
				CheckToNotifyHeroGoals();
				// The doom widget animates when the HUD is shown, and coach stats get a forced
				// update, so values that changed while hidden are caught up.
				UpdateDoomWidget( true, false );
				m_stageCoachStatsBhv.UpdateStats( true );
			}
		}

		public void SetHeroRibbonsActive( bool active ) {
			if( active ) {
				m_drivingPetIcon.SetActiveIfEquipped();
			}
			else {
				m_drivingPetIcon.gameObject.SetActive( false );
			}

			m_heroRibbonContainer.SetHeroRibbonsActive( active );
		}

		/// <summary>
		/// When the doom widget is shown while the inventory is already open, the sorting override
		/// is applied here, because the inventory-opened event may have fired earlier.
		/// </summary>
		public void SetDoomWidgetActive( bool active ) {
			m_doomMeterWidget.gameObject.SetActive( active );
			if( active && CommonUiBhv.Instance.IsInventoryActive ) {
				m_doomMeterContainerCanvas.overrideSorting = true;
			}
		}

		public void SetCoachStatsActive( bool active ) {
			m_stageCoachStatsBhv.gameObject.SetActive( active );
		}

		public void SetHeroRibbonCanvasSortingOverride( bool overrideSorting ) {
			m_heroRibbonContainer.SetHeroRibbonCanvasSortingOverride( overrideSorting );
		}

		public bool HandleCancelHeroRibbon() {
			return m_heroRibbonContainer.HandleCancel();
		}

		public void UpdateDoomWidget( bool animate = false, bool playNarration = false ) {
			m_doomMeterWidget.UpdateDoom( animate, playNarration );
		}

		public void DeactivateStageCoachTorch( bool setTorchToNone ) {
			m_stageCoachTorch.DeactivateStageCoachTorch( setTorchToNone );
		}

		/// <summary>
		/// In the driving HUD this toggles the tooltips and the torch together. Otherwise, if the
		/// torch widget is active, only the torch is toggled.
		/// </summary>
		public void ToggleMoreInfoInput() {
			if( IsDrivingUIActive ) {
				ToggleMoreInfo( !m_moreDrivingInfoActive );
			}
			else if( m_stageCoachTorch.gameObject.activeSelf ) {
				ToggleValleyInkfireMoreInfo( !m_moreDrivingInfoActive );
			}
		}

		/// <summary>
		/// Shows or hides the torch and all four footer tooltips as one group. While shown, the
		/// shields tooltip pivot moves to -0.3, and hiding it resets the pivot to 0.
		/// </summary>
		public void ToggleMoreInfo( bool active ) {
			m_moreDrivingInfoActive = active;
			if( active ) {
				m_stageCoachTorch.ShowTorch();
				m_loathing.OnHoverStarted();

				float xPivot = -0.3f;
				m_shields.SetTooltipPivotX( xPivot );
				m_shields.OnHoverStarted();
				m_wheels.OnHoverStarted();
				m_pet.OnHoverStarted();
			}
			else {
				m_stageCoachTorch.HideTorch();
				m_loathing.OnHoverStopped();
				m_shields.OnHoverStopped();
				float xPivot = 0.0f;
				m_shields.SetTooltipPivotX( xPivot );
				m_wheels.OnHoverStopped();
				m_pet.OnHoverStopped();
			}
		}

		public void ToggleValleyInkfireMoreInfo( bool active ) {
			m_moreDrivingInfoActive = active;
			if( active ) {
				m_stageCoachTorch.ShowTorch();
			}
			else {
				m_stageCoachTorch.HideTorch();
			}
		}

		public void ActivateStageCoachTorch() {
			m_stageCoachTorch.ActivateStageCoachTorch();
		}

		public void RevealStageCoachTorch() {
			m_stageCoachTorch.RevealStageCoachTorch();
		}

		public void UpdateStageCoachTorch() {
			m_stageCoachTorch.UpdateNow();
		}

		/// <summary>
		/// Does nothing when the toast container is not active in the hierarchy, so loot arriving
		/// then gets no toast. Each spawned toast returns itself to the pool through its despawn
		/// callback.
		/// </summary>
		public void ShowLootToast( List<ItemInstance> lootItems, bool isTrashed ) {
			if( m_toastContainer.gameObject.activeInHierarchy ) {
				foreach( var lootItem in lootItems ) {
					var toast = m_lootToastPool.Spawn( m_toastContainer );
					var lootToastItemBhv = toast.GetComponent<LootToastItemBhv>();
					Action onDespawnCmd = () => m_lootToastPool.Recycle( toast );
					lootToastItemBhv.PlayItem( lootItem, isTrashed, onDespawnCmd );
				}
			}
		}

		public void ShowTutorialToast( TutorialToastUIBhv toast ) {
			toast.transform.SetParent( m_toastContainer, false );
			toast.PlayToast();
		}

		public Transform GetToastContainer() {
			return m_toastContainer;
		}

		public GameObject CreateNodeIntersectionPreview(
		   MapObjectNode node,
		   MapObjectNode fromNode,
		   int intersectionOptionIndex,
		   Vector3 pos,
		   int totalNumOptions ) {

			// Previews are spawned under the pool's own transform and tracked so they can be faded
			// and recycled later.
			var trans = m_roadIntersectionPreviewPool.Spawn( m_roadIntersectionPreviewPool.transform );
			var roadUiBhv = trans.GetComponent<RoadIndicatorUIBhv>();
			roadUiBhv.Init( node, fromNode, intersectionOptionIndex, pos, totalNumOptions );
			m_roadIntersectionPreviewsAdded.Add( trans );
			return trans;
		}

		/// <summary>
		/// Triggered previews are recycled during the loop but removed from the tracking list
		/// afterwards, because removing inside the foreach would change the list while it is being
		/// enumerated.
		/// </summary>
		public void ClearShownNodeIntersectionPreviews() {
			List<GameObject> destroyList = null;
			foreach( var previewGo in m_roadIntersectionPreviewsAdded ) {
				var previewBhv = previewGo.GetComponent<RoadIndicatorUIBhv>();
				if( previewBhv.IsTriggered() ) {
					if( destroyList == null )
						destroyList = new List<GameObject>();

					previewBhv.OnRecycle();
					m_roadIntersectionPreviewPool.Recycle( previewGo );
					destroyList.Add( previewGo );
				}
			}

			if( destroyList != null ) {
				foreach( var destroyItem in destroyList ) {
					m_roadIntersectionPreviewsAdded.Remove( destroyItem );
				}
			}
		}

		public TorchVignetteBhv GetDrivingVignette() {
			return m_drivingVignette;
		}

		public void OnMinimapButtonPressed() {
			CommonUiBhv.Instance.ToggleMinimap();
		}

		/// <summary>
		/// The button highlight follows the toggle's returned state, not a guess, so it stays in
		/// step if the toggle was refused.
		/// </summary>
		public void OnInventoryPressed() {
			bool active = CommonUiBhv.Instance.TogglePlayerInventory();
			HighlightButton( m_inventoryBtn, active );
		}

		public void OnStagecoachPressed() {
			bool active = CommonUiBhv.Instance.ToggleStageCoachSheet( new StageCoachScreenPushParams( false ) );
			HighlightButton( m_stageCoachBtn, active );
		}

		/// <summary>
		/// Does nothing while time is paused. Opening is also refused during narration panels or
		/// the story screen. Boss select, or driving the valley on an inkfire tile, blocks both
		/// opening and closing.
		/// </summary>
		public void ToggleBiomeGoalPanel() {
			if( Time.timeScale == 0.0f ) {
				return;
			}
			var wasInTunnelWithLavaPit = AudioConditionUtils.IsDrivingInValley && RoadMaterialUtils.InInkfireTile;
			if( ( !m_isBiomePanelActive && ( SingletonMonoBehaviour<MapMgrBhv>.HasInstance() 
				&& SingletonMonoBehaviour<MapMgrBhv>.Instance.IsDrivingThroughNarrationPanels()
				|| SingletonMonoBehaviour<CommonUiBhv>.Instance.IsStoryScreenActive ) 
				|| SingletonMonoBehaviour<CommonUiBhv>.Instance.IsBossSelectActive ) 
				|| wasInTunnelWithLavaPit )
			{
				return;
			}
			m_isBiomePanelActive = !m_isBiomePanelActive;
			if( m_isBiomePanelActive ) {
				// Opening registers the panel on the screen stack and refreshes hero goals before
				// the open timeline plays. It picks the minimap variant when the minimap is open.
				ScreenStackBhv.Instance.AddScreenToOrder( ScreenStackBhv.ScreenOrderType.DRIVING_GOALS );
				RefreshHeroGoalInfo();
				m_biomePanelDirector.gameObject.SetActive( true );
				var asset = m_biomePanelOpenAsset;
				if( CommonUiBhv.Instance.IsMinimapActive ) {
					asset = m_biomePanelMinimapOpenAsset;
				}
				m_biomePanelDirector.playableAsset = asset;
				m_biomePanelDirector.Play( asset );
				// Opening the panel counts as viewing every goal, so the notification check that
				// follows clears the notification and hides the toast.
				foreach( var actor in SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.Roster.GetPartyActors() ) {
					actor.OnRunGoalsViewed();
				}
				CheckToNotifyHeroGoals();
				ResetBiomePanelDividerSizing();
			}
			else {
				ScreenStackBhv.Instance.RemoveScreenFromOrder( ScreenStackBhv.ScreenOrderType.DRIVING_GOALS );
				var asset = m_biomePanelCloseAsset;
				if( CommonUiBhv.Instance.IsMinimapActive ) {
					asset = m_biomePanelMinimapCloseAsset;
					// With the minimap open, closing plays the minimap close timeline first. A
					// one-shot stopped handler then plays the regular close timeline.
					m_biomePanelDirector.stopped += OnBiomePanelCloseWithMinimapOpen;
				}
				m_biomePanelDirector.playableAsset = asset;
				m_biomePanelDirector.Play( asset );

			}
			// The minimap inkfire object is hidden while the panel is open and shown again when it
			// closes.
			m_minmapInkfire.SetActive( !m_isBiomePanelActive );
			LayoutRebuilder.ForceRebuildLayoutImmediate( m_biomeGoalPanelCanvasGroup.GetComponent<RectTransform>() );
			HighlightButton( m_biomeGoalBtn, m_isBiomePanelActive );
		}

		public void HandleBiomeGoalPanelOpenSfx() {
			AudioMgr.Instance.Play( AudioPathsBhv.RegionGoalPanelShow, AudioMgr.DEFAULT_MAX_CONCURRENT, null);
		}

		void OnBiomePanelCloseWithMinimapOpen( PlayableDirector director ) {
			// The handler removes itself first so it runs for one stop only.
			m_biomePanelDirector.stopped -= OnBiomePanelCloseWithMinimapOpen;
			m_biomePanelDirector.playableAsset = m_biomePanelCloseAsset;
			m_biomePanelDirector.Play( m_biomePanelCloseAsset );
		}
		public void HandleBiomeGoalPanelCloseSfx() {
			AudioMgr.Instance.Play( AudioPathsBhv.RegionGoalPanelHide, AudioMgr.DEFAULT_MAX_CONCURRENT, null);
		}

		/// <summary>
		/// Opens only if closed. The guards in ToggleBiomeGoalPanel can still leave the panel
		/// unchanged.
		/// </summary>
		public void ShowBiomePanel() {
			if( !m_isBiomePanelActive ) {
				ToggleBiomeGoalPanel();
			}
		}

		/// <summary>
		/// Closes only if open, subject to the same guards. InitActiveBiomeGoal and driving exit
		/// rely on this being safe to call when the panel is already closed.
		/// </summary>
		public void HideBiomePanel() {
			if( m_isBiomePanelActive ) {
				ToggleBiomeGoalPanel();
			}
		}

		/// <summary>
		/// Button.colors returns a ColorBlock struct, so the copy is edited and assigned back.
		/// Highlighting reuses the block's highlighted colour as the normal colour.
		/// </summary>
		void HighlightButton( Button btn, bool highlight ) {
			var colors = btn.colors;
			if( highlight ) {
				colors.normalColor = colors.highlightedColor;
			}
			else {
				colors.normalColor = m_defaultBtnColor;
			}
			btn.colors = colors;
		}

		public void HighlightInventoryButton( bool highlight ) {
			HighlightButton( m_inventoryBtn, highlight );
		}

		public void HighlightMinimapButton( bool highlight ) {
			HighlightButton( m_minimapBtn, highlight );
		}

		public void HighlightStageCoachButton( bool highlight ) {
			HighlightButton( m_stageCoachBtn, highlight );
		}

		/// <summary>
		/// Syncs every footer button with the actual open state of its screen, for example after
		/// the HUD is re-shown.
		/// </summary>
		public void CheckToHighlightHUDButtons() {
			HighlightInventoryButton( CommonUiBhv.Instance.GetActiveInventoryInstance() != null );
			HighlightMinimapButton( CommonUiBhv.Instance.IsMinimapActive );
			HighlightStageCoachButton( CommonUiBhv.Instance.IsStageCoachSheetActive );
			HighlightButton( m_biomeGoalBtn, m_isBiomePanelActive );
		}

		/// <summary>
		/// While the panel is open, changes to the minimap switch it to the matching minimap
		/// timeline so the panel moves with the minimap.
		/// </summary>
		public void OnMinimapClose() {
			if( m_isBiomePanelActive ) {
				m_biomePanelDirector.playableAsset = m_biomePanelMinimapCloseAsset;
				m_biomePanelDirector.Play( m_biomePanelMinimapCloseAsset );
			}
		}

		public void OnMinimapOpen() {
			if( m_isBiomePanelActive ) {
				m_biomePanelDirector.playableAsset = m_biomePanelMinimapOpenAsset;
				m_biomePanelDirector.Play( m_biomePanelMinimapOpenAsset );
			}
		}

		/// <summary>
		/// Only runs in the driving HUD with vehicle control, outside combat and outside a
		/// game-mode change. An overfilled inventory is shown and highlighted on every call. The
		/// lock registers the can-drive delegate once on becoming overfilled and releases it once
		/// the inventory is no longer overfilled.
		/// </summary>
		public void CheckIfInventoryIsOverfilled() {
			if( SingletonMonoBehaviour<MapMgrBhv>.HasInstance() && m_isDrivingUIActive ) {

				var vc = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
				if( vc != null && !Singleton<GameModeMgr>.Instance.IsChangingState() && GameModeMgr.CurrentMode != GameModeType.COMBAT ) {

					bool playerInventoryIsOverfilled = RunBhv.Instance.PlayerInventory.IsOverfilled;
					if( playerInventoryIsOverfilled ) {
						CommonUiBhv.Instance.TryShowPlayerInventory( true );
						HighlightInventoryButton( true );
					}

					if( m_overfillLocked ) {
						if( !playerInventoryIsOverfilled ) {
							m_overfillLocked = false;
							vc.UnregisterCanDriveDelegate( Delegate_InventoryCanDrive );
							vc.SetInputBlockingControlReason( null );
						}
					}
					else if( playerInventoryIsOverfilled ) {
						m_overfillLocked = true;
						vc.RegisterCanDriveDelegate( Delegate_InventoryCanDrive );
						vc.SetInputBlockingControlReason( "inventory_overfilled_label" );
					}
				}
			}
		}

		/// <summary>
		/// Driving is refused only while the inventory is overfilled and can be shown. If the
		/// inventory cannot be shown, driving stays allowed.
		/// </summary>
		private bool Delegate_InventoryCanDrive() {
			bool canDrive = true;
			if( CommonUiBhv.Instance.GetCanShowPlayerInventory() ) {
				canDrive = !RunBhv.Instance.PlayerInventory.IsOverfilled;
			}
			return canDrive;
		}

		/// <summary>
		/// The trophy animation plays only while the driving HUD is up.
		/// </summary>
		public void ShowLastChanceTrophyBiomeAnim() {
			if( m_isDrivingUIActive ) {
				m_lastChanceTrophyDirector.Play();
			}
		}

		/// <summary>
		/// Called when the trophy timeline pauses itself. It waits for any key, and the listener is
		/// removed again in OnAnyInputPressOnLastChanceTrophyPresentation before the timeline
		/// resumes.
		/// </summary>
		public void OnTrophyShownPause() {
			m_lastChanceTrophyDirector.Pause();
			InputSystemBhv.AddListener( "AnyKey", HandleInputSkipAction );
		}

		private void HandleInputSkipAction( string action, InputActionDelegateValues values ) {
			if( values.m_performed ) {
				OnAnyInputPressOnLastChanceTrophyPresentation();
			}
		}

		public void OnAnyInputPressOnLastChanceTrophyPresentation() {
			InputSystemBhv.RemoveListener( "AnyKey", HandleInputSkipAction );
			m_lastChanceTrophyDirector.Resume();
		}

		public void UpdatePetTooltip() {
			m_drivingPetIcon.UpdateTooltip();
		}

		/// <summary>
		/// Fires on every stop of the panel director, including the open timeline. It deactivates
		/// the object only when the panel is logically closed.
		/// </summary>
		void OnBiomePanelStopped( PlayableDirector director ) {
			if( !m_isBiomePanelActive ) {
				m_biomePanelDirector.gameObject.SetActive( false );
			}
		}

		public void ShowLowTorchAmbushPopText() {
			m_stageCoachTorch.ShowLowTorchAmbushPopText();
		}

		void DisableMouseDrivingObjects() {
			m_coachClickToDrive.DisableMouseDrivingObjects();
		}

		public void CheckToEnableMouseDriving() {
			m_coachClickToDrive.CheckToEnableMouseDriving();
		}

		/// <summary>
		/// The right footer tooltips, including those on inactive objects, are enabled only when
		/// mouse and keyboard is the active input device.
		/// </summary>
		void CheckToEnableRightFooterTooltips() {
			Transform rightContainerTransform = m_inventoryBtn.transform.parent;
			var tooltips = rightContainerTransform.GetComponentsInChildren<LocalizedTextTooltipBhv>( true );
			bool enable = SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD;
			foreach( LocalizedTextTooltipBhv ttBhv in tooltips ) {
				ttBhv.enabled = enable;
			}
		}

		/// <summary>
		/// Only DRIVING is handled. Listeners and the driving start setup always run, but the full
		/// HUD is shown only when the party exists and the previous mode was not one of those
		/// listed. Otherwise only the torch and mouse driving are set up.
		/// </summary>
		public void OnGameModeEnterStart( GameModeType enteringGameMode, bool isLoad ) {
			if( enteringGameMode == GameModeType.DRIVING ) {
				enabled = true;
				AddListeners();
				OnDrivingStart();
				bool isRunPartyInitialized = false;
				if( SingletonMonoBehaviour<Campaign.CampaignBhv>.HasInstance() && SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.Roster != null ) {
					isRunPartyInitialized = SingletonMonoBehaviour<Campaign.CampaignBhv>.Instance.Roster.GetPartyActors().Count > 0;
				}
				GameModeType previousMode = Singleton<GameModeMgr>.Instance.GetPreviousMode();
				bool isCurrentGameModeVisibleDriving =
					previousMode != GameModeType.HERO_SELECT
					&& previousMode != GameModeType.EMBARK
					&& previousMode != GameModeType.INN
					&& previousMode != GameModeType.MAIN_MENU
					&& previousMode != GameModeType.DRIVING;
				//If we are entering gm in driving, we are in loading.
				if( isCurrentGameModeVisibleDriving && isRunPartyInitialized ) {
					SetDrivingUIActive( true );

				}
				else {
					ActivateStageCoachTorch();
					CheckToEnableMouseDriving();
				}
				m_SelectOnEmptyFallbackObject.SetActive( true );
			}
		}

		/// <summary>
		/// Tears down driving mode after it has exited: closes the panel, hides the throbber,
		/// disables the component, clears the overfill flag, unsubscribes, closes the widgets,
		/// unlocks every ribbon and hides the ribbons.
		/// </summary>
		public void OnGameModeExitComplete( GameModeType exitingGameMode ) {
			if( exitingGameMode == GameModeType.DRIVING ) {
				HideBiomePanel();
				SetAutosaveThrobberActive( false );
				enabled = false;
				m_overfillLocked = false;
				RemoveListeners();
				m_doomMeterWidget.OnScreenCloseStart();
				m_stageCoachStatsBhv.OnScreenCloseStart();
				foreach( var heroRibbon in m_heroRibbons ) {
					heroRibbon.SetLocked( false );
				}
				SetHeroRibbonsActive( false );
			}
		}

		/// <summary>
		/// Runs for every exiting mode, not only driving, hiding the driving HUD and the select
		/// fallback before the next mode starts.
		/// </summary>
		public void OnGameModeExitStart( GameModeType exitingGameMode ) {
			SetDrivingUIActive( false );
			m_SelectOnEmptyFallbackObject.SetActive( false );
		}
	}
}
