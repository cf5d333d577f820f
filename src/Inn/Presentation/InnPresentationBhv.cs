/*
 * Runs the inn's on-screen presentation while the game is in the INN mode. It gates entry to that
 * mode on its own loading: GameModeEnterAsyncPreStart disables raycasters, adds listeners once and
 * returns false until the party spawn has begun, the preload coroutine has finished and the party
 * presentation is idle. InnBhv drives it through EventInnStateChanged. PRELOAD loads the crest,
 * biome choice and innkeeper sprites. START or LOAD builds the widgets and spawns the party.
 * WAIT_ON_PLAYER shows either the embark buttons or the end-of-run UI. Sub-screen push and pop
 * events swap the blur, the title and the embark buttons, and OnGameModeExitComplete undoes all of
 * this and releases the loaded assets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Assets.Code.Actor;
using Assets.Code.Actor.Queries;
using Assets.Code.Audio;
using Assets.Code.Campaign;
using Assets.Code.Combat.Presentation;
using Assets.Code.Data;
using Assets.Code.Effect;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inn.Events;
using Assets.Code.Inputs;
using Assets.Code.Item;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Biome.Events;
using Assets.Code.Math;
using Assets.Code.Presentation;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.UI;
using Assets.Code.UI.Canvases;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Widgets;
using Assets.Code.Utils;
using LoadingSequencer.Src;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using UnityEngine.UI;

namespace Assets.Code.Inn.Presentation
{
	/// <summary>
	/// Each game-mode callback below returns early, or returns true, for modes other than INN, so
	/// the component can stay registered across every mode change.
	/// </summary>
	[RequireComponent(typeof(PartyPresentationBhv))]
	public class InnPresentationBhv : SingletonMonoBehaviour<InnPresentationBhv>, IGameModeEnterAsyncPreStart, IGameModeEnterStart, IGameModeEnterComplete, IGameModeExitStart, IGameModeExitComplete
	{
		/// <summary>
		/// Source of the inn state; NextState is called from here after preloading, after the biome
		/// results close and after an embark is confirmed.
		/// </summary>
		[SerializeField] private InnBhv m_innBhv;
		[SerializeField] private SubScreenCollectionBhv m_innSubScreenCollectionBhv;
		[SerializeField] private RestWidgetBhv m_restWidgetBhv;
		/// <summary>
		/// Holds the route text and embark colour; the progress label goes through
		/// m_DataContextBhv, which Initialize fetches from this GameObject.
		/// </summary>
		[SerializeField] private DataContextBhv m_dataContextBhv;
		/// <summary>
		/// Shown while a sub-screen is open and tinted with that sub-screen's tab colour.
		/// </summary>
		[SerializeField] private Image m_blurImage;
		[SerializeField] private HunterPosterBhv m_hunterPosterBhv;
		[SerializeField] private SelectOnEmptyFallbackBhv m_selectOnEmptyFallbackBhv;

		[Header("Title")]
		[SerializeField] private InnTitleLabelBhv m_innTitleLabel;

		[Header("Embark")]
		[SerializeField] private Button m_embarkBtn;
		[SerializeField] private Button m_mouseEmbarkBtn;
		/// <summary>
		/// Route prompts, shown only while no biome choice is selected (see SetNextBiomeLabel).
		/// </summary>
		[SerializeField] private GameObject m_selectRouteTooltip;
		[SerializeField] private GameObject m_mouseSelectRouteTooltip;

		[Header("Inn Actor Behaviours")]
		[SerializeField] private List<InnActorUiBhv> m_actorUiBhv;

		[Header("Prefabs")]
		[SerializeField] private GameObject m_biomeSelectPrefab;
		[SerializeField] private GameObject m_stageCoachPrefab;
		[SerializeField] private GameObject m_biomeResultsPrefab;
		/// <summary>
		/// Sub-screen buttons that are hidden when the run is forced to end.
		/// </summary>
		[SerializeField] private List<GameObject> m_endRunScreenPrefabs = new List<GameObject>();

		[Header("Hire")]
		[SerializeField] private PlayableDirector m_hirePlayableDirector;
		[SerializeField] private TimelineAsset m_hireTimeline;

		[Header("Replacement")]
		[SerializeField] private PlayableDirector m_replacementPlayableDirector;
		[SerializeField] private TimelineAsset m_replacementTimeline;

		private PartyPresentationBhv m_partyPresentationBhv;
		/// <summary>
		/// Stays false until the START or LOAD state. While false, TrySpawnParty does nothing and
		/// GameModeEnterAsyncPreStart keeps returning false. It is reset on exit.
		/// </summary>
		private bool m_IsPartyRestored = false;

		/// <summary>
		/// The most recently pushed sub-screen. Null means no sub-screen is showing, which brings
		/// back the embark buttons and allows pop text.
		/// </summary>
		private GameObject m_lastActiveScreen;
		/// <summary>
		/// Set only by TrySpawnParty once the party actually spawns; until then the pre-start setup
		/// reruns on every pre-start call.
		/// </summary>
		private bool m_startedLoading;
		/// <summary>
		/// Decided in START or LOAD; when true, the embark buttons stay hidden and WAIT_ON_PLAYER
		/// shows the end-of-run UI instead.
		/// </summary>
		private bool m_forcedRunEnd;
		/// <summary>
		/// Set as the last step of PreloadInnPresentation and cleared by ResetAddressableAssets.
		/// </summary>
		private bool m_assetsFinishedLoading;
		/// <summary>
		/// Ensures AddListeners runs only once per inn visit even though pre-start can be called
		/// several times; OnGameModeExitComplete clears it along with RemoveListeners.
		/// </summary>
		private bool m_addEventListeners;
		/// <summary>
		/// Filled by the first pre-start pass; OnGameModeEnterStart and OnGameModeEnterComplete
		/// iterate it, so they depend on pre-start having run first.
		/// </summary>
		private GraphicRaycaster[] m_GraphicRaycasters;
		private DataContextBhv m_DataContextBhv;

		/// <summary>
		/// Set from the PRELOAD event before any loading starts, because the ResourceInns lookup
		/// and the title both read its m_Id.
		/// </summary>
		private InnDefinition m_activeInnDefinition;
		private IReadOnlyList<InnBonusDefinition> m_activeBonusDefinitions;
		private Sprite m_innCrestSprite;
		private Sprite m_innKeeperSprite;
		/// <summary>
		/// Keyed by biome type and filled with Dictionary.Add, which throws on a repeated key, so
		/// within one visit each biome type can appear only once among the choices; both maps are
		/// cleared on exit.
		/// </summary>
		private readonly Dictionary<BiomeType, Sprite> m_biomeChoiceSprites = new Dictionary<BiomeType, Sprite>();
		private readonly Dictionary<BiomeType, Sprite> m_biomeChoiceFrameSprites = new Dictionary<BiomeType, Sprite>();
		/// <summary>
		/// Every choice sprite reference that loaded successfully, kept so that
		/// ResetAddressableAssets can release each one.
		/// </summary>
		private readonly List<AssetReferenceSprite> m_biomeChoiceHandles = new List<AssetReferenceSprite>();

		[Header("Resource Database")]
		[SerializeField] private ResourceDatabaseInns m_innDatabase;

		/// <summary>
		/// Looks up the resource lazily by the active inn id and caches it. After
		/// ResetAddressableAssets nulls the cache, the next read queries the database again.
		/// </summary>
		private ResourceInns ResourceInns
		{
			get
			{
				if (m_ResourceInns != null)
					return m_ResourceInns;
				m_ResourceInns = m_innDatabase.GetResource(m_activeInnDefinition.m_Id);
				return m_ResourceInns;
			}
		}

		private ResourceInns m_ResourceInns;

		[Header("Innkeeper")]
		[SerializeField] private List<AssetReferenceSprite> m_innkeeperSpriteRefs;
		private AssetReferenceSprite m_innKeeperSpriteRef;

		public InnDefinition ActiveInnDefinition => m_activeInnDefinition;
		public IReadOnlyList<InnBonusDefinition> ActiveBonusInnDefinitions => m_activeBonusDefinitions;
		/// <summary>
		/// True while the screen stack holds any instance of the biome select prefab.
		/// </summary>
		public bool IsBiomeSelectScreenActive => ScreenStackBhv.Instance.FindInstance(m_biomeSelectPrefab) != null;

		/// <summary>
		/// Hides the inn inventory on every mode exit, but removes the Foreground layer from the
		/// main camera only when leaving the INN mode. For example, if Foreground is layer 9, the
		/// mask is ANDed with ~512, clearing that one bit.
		/// </summary>
		public void OnGameModeExitStart(GameModeType exitingGameMode)
		{
			CommonUiBhv.Instance.HideInnPlayerInventory();

			if (exitingGameMode == GameModeType.INN)
			{
				Camera.main.cullingMask &= ~(1 << LayerMask.NameToLayer("Foreground"));
			}
		}

		public Dictionary<BiomeType, Sprite> BiomeChoiceSprites => m_biomeChoiceSprites;

		/// <summary>
		/// Teardown order: close the rest widget, destroy the party, drop the listeners and
		/// deactivate. Clearing the three flags makes the next visit's pre-start redo its setup,
		/// and ResetAddressableAssets releases this visit's sprites.
		/// </summary>
		public void OnGameModeExitComplete(GameModeType exitingGameMode)
		{
			if (exitingGameMode != GameModeType.INN)
				return;

			m_restWidgetBhv.OnClose();

			m_partyPresentationBhv.DestroyParty();
			RemoveListeners();
			gameObject.SetActive(false);

			m_IsPartyRestored = false;
			m_startedLoading = false;
			m_addEventListeners = false;
			ResetAddressableAssets();
		}

		public Dictionary<BiomeType, Sprite> BiomeChoiceFrameSprites => m_biomeChoiceFrameSprites;

		public Sprite InnKeeperSprite => m_innKeeperSprite;

		/// <summary>
		/// Undoes the raycaster disabling done in pre-start and adds the Foreground layer bit back
		/// to the main camera's mask, mirroring OnGameModeExitStart.
		/// </summary>
		public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
		{
			if (enteringGameMode != GameModeType.INN)
				return;

			for (var i = 0; i < m_GraphicRaycasters.Length; ++i)
			{
				m_GraphicRaycasters[i].enabled = true;
			}

			Camera.main.cullingMask |= (1 << LayerMask.NameToLayer("Foreground"));
		}

		public bool IsForcedRunEnd => m_forcedRunEnd;

		/// <summary>
		/// Enables the raycasters again in case anything turned them off between enter start and
		/// enter complete.
		/// </summary>
		public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
		{
			if (enteringGameMode != GameModeType.INN)
				return;

			for (var i = 0; i < m_GraphicRaycasters.Length; ++i)
			{
				m_GraphicRaycasters[i].enabled = true;
			}
		}

		/// <summary>
		/// Returning false defers the INN transition. It becomes true only once the party spawn has
		/// started, the preloaded sprites are ready and the party presentation has finished
		/// loading.
		/// </summary>
		public bool GameModeEnterAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode, bool isLoad)
		{
			if (nextGameMode != GameModeType.INN)
				return true;

			if (!m_startedLoading)
			{
				// Input is blocked during loading by disabling every child raycaster; the enter
				// callbacks turn them back on.
				m_GraphicRaycasters = GetComponentsInChildren<GraphicRaycaster>();
				for (var i = 0; i < m_GraphicRaycasters.Length; ++i)
				{
					m_GraphicRaycasters[i].enabled = false;
				}

				// Does nothing until START or LOAD marks the party restored, so m_startedLoading
				// stays false and this block runs again on the next call.
				TrySpawnParty();
				if (!m_addEventListeners)
				{
					m_addEventListeners = true;
					AddListeners();
				}
			}

			if (!m_startedLoading)
				return false;

			if (!m_assetsFinishedLoading)
				return false;

			if (m_partyPresentationBhv.IsLoading)
				return false;

			return true;
		}

		private void AddListeners()
		{
			EventManager.AddListener<EventInnStateChanged>(OnInnStateChange);
			EventManager.AddListener<EventNextBiomeSelected>(OnNextBiomeSelected);
			EventManager.AddListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged, false, -1000);
			m_innSubScreenCollectionBhv.AddPushSubScreenListener(OnSubScreenPush);
			m_innSubScreenCollectionBhv.AddPopSubScreenListener(OnSubScreenPop);
			EventManager.AddListener<QueryActorTeamInfo>(Handle_QueryActorTeamInfo);
			EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, false, -1000);
			EventManager.AddListener<EventOnUiScreenWidgetToggle>(HandleUiWidgetToggled);
			InputSystemBhv.AddListener("MoreInfo", HandleMoreInfo);
			InputSystemBhv.AddListener("Embark", HandleInputEmbark);
		}

		/// <summary>
		/// Must mirror AddListeners exactly; it runs on exit complete so that a later visit's
		/// AddListeners does not register the handlers twice.
		/// </summary>
		private void RemoveListeners()
		{
			EventManager.RemoveListener<EventInnStateChanged>(OnInnStateChange);
			EventManager.RemoveListener<EventNextBiomeSelected>(OnNextBiomeSelected);
			EventManager.RemoveListener<EventActiveInputDeviceChanged>(HandleEventActiveInputDeviceChanged);
			m_innSubScreenCollectionBhv.RemovePushSubScreenListener(OnSubScreenPush);
			m_innSubScreenCollectionBhv.RemovePopSubScreenListener(OnSubScreenPop);
			EventManager.RemoveListener<QueryActorTeamInfo>(Handle_QueryActorTeamInfo);
			EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);
			EventManager.RemoveListener<EventOnUiScreenWidgetToggle>(HandleUiWidgetToggled);
			InputSystemBhv.RemoveListener("MoreInfo", HandleMoreInfo);
			InputSystemBhv.RemoveListener("Embark", HandleInputEmbark);
		}

		/// <summary>
		/// The title tooltip is toggled only when no character sheet is open, and only in the
		/// performed phase, so one press toggles it once.
		/// </summary>
		void HandleMoreInfo(string actionname, InputActionDelegateValues values)
		{
			if (!CommonUiBhv.Instance.ActiveCharacterSheetActorGuid.HasValue)
			{
				if (values.m_performed)
				{
					m_innTitleLabel.ToggleTooltipVisibility();
				}
			}
		}

		/// <summary>
		/// Only swaps buttons when one of them is already showing, so buttons hidden by an open
		/// sub-screen or a forced run end stay hidden.
		/// </summary>
		void HandleEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
		{
			if(m_embarkBtn.gameObject.activeSelf || m_mouseEmbarkBtn.gameObject.activeSelf ){
				m_embarkBtn.gameObject.SetActive(obj.m_inputDevice == InputSystemBhv.InputDevice.CONTROLLER);
				m_mouseEmbarkBtn.gameObject.SetActive(obj.m_inputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD);
			}

		}

		/// <summary>
		/// Rebuilds every localized label and button after the language fallbacks change.
		/// </summary>
		void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
		{
			SetInnTitleAndTooltip();
			m_innSubScreenCollectionBhv.RefreshButtons();
			SetBiomeProgressLabel();
			SetNextBiomeLabel();
		}

		/// <summary>
		/// The object stays active outside the INN mode only in debug setups; the floating widgets
		/// start interactable only if no sub-screen is already open.
		/// </summary>
		[RunInMainThread]
		protected override void Initialize()
		{
			base.Initialize();

			if (m_partyPresentationBhv == null)
			{
				m_partyPresentationBhv = GetComponent<PartyPresentationBhv>();
			}

			gameObject.SetActive(GameModeMgr.CurrentMode == GameModeType.INN || InnSystemsInstaller.IsDebug);

			SetFloatingUIInteractable(!m_innSubScreenCollectionBhv.HasAnySubScreensOpen());

			m_DataContextBhv = GetComponent<DataContextBhv>();
		}

		/// <summary>
		/// Any sub-screen push closes the replacement screen, clears rest-widget staging and slots,
		/// disables the floating widgets, hides both embark buttons and shows the tinted blur.
		/// </summary>
		private void OnSubScreenPush(GameObject subscreenObj)
		{
			CommonUiBhv.Instance.CloseInnReplacementScreen();

			m_lastActiveScreen = subscreenObj;
			m_restWidgetBhv.ClearStagingItemAndEndDragging();
			m_restWidgetBhv.ClearSlots();

			SetFloatingUIInteractable(false);

			m_embarkBtn.gameObject.SetActive(false);
			m_mouseEmbarkBtn.gameObject.SetActive(false);
			m_blurImage.gameObject.SetActive(true);

			var subScreenElementBhv = subscreenObj.GetComponent<SubScreenElementBhv>();
			if (subScreenElementBhv != null)
			{
				m_blurImage.material.color = subScreenElementBhv.GetTabColor();
			}
			else
			{
				m_blurImage.material.color = Color.white;
			}

			// The biome results screen leaves the title unchanged; other sub-screens put their
			// name in the title.
			var biomeResultSS = subScreenElementBhv != null ? subScreenElementBhv.GetComponent<SubScreenBiomeResultsBhv>() : null;
			if (subScreenElementBhv != null && biomeResultSS == null)
			{
				m_innTitleLabel.OnSubScreenOpen(subScreenElementBhv.GetScreenName());
			}
			m_innSubScreenCollectionBhv.CheckButtonNotifications();
		}

		/// <summary>
		/// The embark buttons come back only when the popped screen was the last one pushed and the
		/// run is not forced to end. The embark colour then reflects whether a biome is selected.
		/// </summary>
		private void OnSubScreenPop(GameObject subscreenObj)
		{
			if (m_lastActiveScreen == subscreenObj)
			{
				m_lastActiveScreen = null;
			}

			if (m_lastActiveScreen == null)
			{
				if (!m_forcedRunEnd)
				{
					m_embarkBtn.gameObject.SetActive(SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER);
					m_mouseEmbarkBtn.gameObject.SetActive(SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD);
				}

				if (SingletonMonoBehaviour<InnBhv>.Instance.HasSelectedBiomeChoice())
				{
					m_dataContextBhv.SetColorValue("embark_colour", CommonUiBhv.Instance.NotableColour);
				}
				else
				{
					m_dataContextBhv.SetColorValue("embark_colour", Color.white);
				}
			}

			// Closing the biome results while the inn waits on them advances the state machine;
			// this is the only place that handles WAIT_TO_CLOSE_RESULTS.
			if (subscreenObj == m_biomeResultsPrefab)
			{
				if (m_innBhv.GetInnState() == InnState.WAIT_TO_CLOSE_RESULTS)
				{
					m_innBhv.NextState();
				}
			}

			m_innTitleLabel.OnSubScreenClose();
			SetFloatingUIInteractable(!m_innSubScreenCollectionBhv.HasAnySubScreensOpen());
			m_innSubScreenCollectionBhv.CheckButtonNotifications();
		}

		/// <summary>
		/// Ignored while the controller embark button is hidden. Pressing moves selection to the
		/// button or prompt, and releasing (the canceled phase) acts: it embarks when a route is
		/// chosen, otherwise it opens route selection.
		/// </summary>
		private void HandleInputEmbark(string actionname, InputActionDelegateValues values)
		{
			if (!m_embarkBtn.gameObject.activeSelf)
			{
				return;
			}

			if (SingletonMonoBehaviour<InnBhv>.Instance.GetSelectedBiomeChoice() != null)
			{
				if (values.m_started)
				{
					EventSystem.current.SetSelectedGameObject(m_embarkBtn.gameObject);
				}

				if (values.m_canceled)
				{
					OnEmbark();
				}
				return;
			}

			if(values.m_started){
				EventSystem.current.SetSelectedGameObject(m_selectRouteTooltip.gameObject);
			}
			if(values.m_canceled){
				OnDisabledEmbarkClick();
			}
		}

		/// <summary>
		/// Builds the embark confirmation text: the base description, then a smaller-size section
		/// in which each reminder that applies starts on a new line.
		/// </summary>
		private string GetInnExitDescription()
		{
			var stringBuilder = new StringBuilder();
			stringBuilder.Append(Singleton<Localization>.Instance.GetString("inn_exit_confirmation_description"));

			stringBuilder.Append("<size=80%>");

			// If there is an open slot or a bounty hunter make roster reminder
			if (SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY).Count < Roster.FULL_PARTY_SIZE)
			{
				if (SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.RESERVE).Count > 0 || m_hunterPosterBhv.gameObject.activeSelf )
				{
					stringBuilder.AppendLine();
					stringBuilder.Append(Singleton<Localization>.Instance.GetString("inn_add_roster_reminder_label"));
				}
			}

			//Hero point reminder
			if (SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.HERO_UPGRADE_POINTS) > 0)
			{
				var partyActorDefinitions = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();
				bool availableSkillUpgrade = false;

				foreach (var actorDefinition in partyActorDefinitions)
				{
					if (actorDefinition.HasUpgradeableSkills())
					{
						availableSkillUpgrade = true;
						break;
					}
				}

				if (availableSkillUpgrade)
				{
					stringBuilder.AppendLine();
					stringBuilder.Append(Singleton<Localization>.Instance.GetString("inn_exit_confirmation_hero_points_available"));
				}
			}

			//Stage coach items to use
			bool generalUpgradesInInv = false;
			foreach (var item in SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.GetItems())
			{
				if (item != null && item.GetItemType() == ItemType.STAGE_COACH_UPGRADE && item.GetItemDefinition().m_slot == ItemSlotType.GENERAL)
				{
					generalUpgradesInInv = true;
					break;
				}
			}

			//Check if sc slot is free
			bool scCanFitMoreUpgrades = false;
			// A null entry in the stage coach's general slot inventory counts as a free slot.
			foreach (var item in SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(ItemSlotType.GENERAL).GetItems())
			{
				if (item == null)
				{
					scCanFitMoreUpgrades = true;
					break;
				}
			}

			bool trophyUpgradesInPlayerItems = SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.HasItemsOfSlotType(ItemSlotType.TROPHY);

			//Check if sc slot for trophies is free
			bool scTrophySlotsAreEmpty = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(ItemSlotType.TROPHY).GetNumberOfEmptySlots() > 0 ;
			bool trophyAvailableForUpgrade = trophyUpgradesInPlayerItems && scTrophySlotsAreEmpty;


			// When the current biome goal is of the CONCLUD_COLLAIDOR type, the general-upgrade
			// reminder is suppressed.
			bool isEndOfRun = false;
			BiomeGoalDefinition nextBiomeGoal = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.CurrentBiomeGoal;
			if(nextBiomeGoal != null && nextBiomeGoal.m_Type == BiomeGoalType.CONCLUD_COLLAIDOR)
				isEndOfRun = true;

			// && binds tighter than ||, so this reads (general upgrade held AND free general slot
			// AND not end of run) OR a trophy fits. A trophy with an empty trophy slot therefore
			// shows the line even at the end of the run.
			if ( generalUpgradesInInv && scCanFitMoreUpgrades && !isEndOfRun  || trophyAvailableForUpgrade)
			{
				stringBuilder.AppendLine();
				stringBuilder.Append(Singleton<Localization>.Instance.GetString("inn_exit_confirmation_sc_items_usable"));
			}

			//Stage coach needs repairs
			InnDefinition innDefinition = SingletonMonoBehaviour<InnPresentationBhv>.Instance.ActiveInnDefinition;
			// Walks the inn's affordable transactions. For armor or wheels it compares the missing
			// amount with what the equipped general items restore, and adds the repairs line at
			// most once, because both branches break after appending.
			if (innDefinition.SourceRunValueTransactions != null)
			{
				for (int i = 0; i < innDefinition.SourceRunValueTransactions.Count; ++i)
				{
					SourceDefinition<RunValueTransactionDefinition> transaction = innDefinition.SourceRunValueTransactions[i];
					if (SingletonMonoBehaviour<RunBhv>.Instance.RunValues.CanDoTransaction(transaction))
					{
						if (transaction.Definition.m_RunValueType == RunValueType.STAGE_COACH_ARMOR)
						{
							int maxValue = MathUtils.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.STAGE_COACH_ARMOR_MAX_VALUE));
							int currentValue = Mathf.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_ARMOR));
							// Example: max 10 and current 6 give diff 4; an equipped item whose
							// effect adds 5 armor sets hasItem, and the continue moves on to the
							// next transaction without a reminder.
							int diff = maxValue - currentValue;
							if (diff > 0)
							{
								
								DataItemInventory inv = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(ItemSlotType.GENERAL);
								bool hasItem = false;
								foreach(IReadOnlyItemInstance item in inv.GetValidItems())
								{
									ActorDataEffects actorEffects = item.GetItemDefinition().GetActorDataSkillEffects();
									if (actorEffects != null)
									{
										foreach (EffectGroup<ActorDataEffectType> effectGroup in actorEffects.EffectGroups)
										{
											foreach (SourceDefinition<EffectDefinition> effectDefinition in effectGroup.SourceEffects)
											{
												if (effectDefinition.Definition.RunValues != null)
												{
													// TryGetValue leaves amount at 0 when the key is
													// missing, and diff is positive here, so only
													// effects that list this run value can satisfy the
													// check.
													effectDefinition.Definition.RunValues.TryGetValue(RunValueType.STAGE_COACH_ARMOR, out float amount);
													if (amount >= diff)
													{
														hasItem = true;
													}
												}
											}
										}
									}
								}

								if(hasItem)
									continue;
							}

							stringBuilder.AppendLine();
							stringBuilder.Append(Singleton<Localization>.Instance.GetString("inn_exit_confirmation_sc_repairs"));
							break;
						}
						if (transaction.Definition.m_RunValueType == RunValueType.STAGE_COACH_WHEELS)
						{
							int maxValue = MathUtils.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.STAGE_COACH_WHEELS_MAX_VALUE));
							int currentValue = Mathf.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.STAGE_COACH_WHEELS));
							int diff = maxValue - currentValue;
							if (diff > 0)
							{

								DataItemInventory inv = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(ItemSlotType.GENERAL);
								bool hasItem = false;
								foreach (IReadOnlyItemInstance item in inv.GetValidItems())
								{
									ActorDataEffects actorEffects = item.GetItemDefinition().GetActorDataSkillEffects();
									if(actorEffects != null)
									{
										foreach(EffectGroup<ActorDataEffectType> effectGroup in actorEffects.EffectGroups)
										{
											foreach(SourceDefinition<EffectDefinition> effectDefinition in effectGroup.SourceEffects )
											{
												if (effectDefinition.Definition.RunValues != null)
												{
													// In the wheels branch, effects that set the run
													// value instead of adding to it are logged and
													// skipped, so they never count as a covering item.
													if(effectDefinition.Definition.m_RunValuesIsSetTo)
													{
														Debug.LogError("Effect: " + effectDefinition.Definition.m_Id + " Unsupported m_RunValuesIsSetTo");
														continue;
													}
													
													effectDefinition.Definition.RunValues.TryGetValue(RunValueType.STAGE_COACH_WHEELS, out float amount);
													if (amount >= diff)
													{
														hasItem = true;
													}
												}
											}
										}
									}
								}

								if (hasItem)
									continue;
							}

							stringBuilder.AppendLine();
							stringBuilder.Append(Singleton<Localization>.Instance.GetString("inn_exit_confirmation_sc_repairs"));
							break;
						}
					}
				}
			}

			return stringBuilder.ToString();
		}

		/// <summary>
		/// Does nothing without a selected route or while the rest widget is presenting. An
		/// overfilled inventory only shows an information dialog. Otherwise the confirmation's yes
		/// action hides the sub-screens, advances the state and completes the inn, in that order.
		/// </summary>
		public void OnEmbark()
		{
			if (SingletonMonoBehaviour<InnBhv>.Instance.HasSelectedBiomeChoice() && !IsRestWidgetPresenting())
			{
				ClearRestWidgetTargettingAndDeselect();
				if (SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.IsOverfilled)
				{
					SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
						CommonUiBhv.ConfirmationDialogType.Default,
						"",
						Singleton<Localization>.Instance.GetString("inventory_overfilled_label"),
						() => SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm),
						Singleton<Localization>.Instance.GetString("continue_label"),
						null,
						null,
						ScreenStackBhv.Layer.Modal
					);
					SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.StagecoachOverencumbered);
				}
				else
				{
					SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowConfirmationDialog(
						CommonUiBhv.ConfirmationDialogType.InnEmbark,
						Singleton<Localization>.Instance.GetString("inn_exit_confirmation_title"),
						GetInnExitDescription(),
						() =>
						{
							SingletonMonoBehaviour<AudioMgr>.Instance.Play( AudioPathsBhv.InnEmbarkWithDestination);
							m_innSubScreenCollectionBhv.gameObject.SetActive(false);
							m_innBhv.NextState();
							m_innBhv.CompleteInn();
						},
						Singleton<Localization>.Instance.GetString("inn_exit_confirmation_yes_label"),
						() => SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.ClickConfirm),
						Singleton<Localization>.Instance.GetString("inn_exit_confirmation_no_label"),
						ScreenStackBhv.Layer.Modal
					);
					// The sound plays as the dialog opens, before the player answers.
					SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.InnEmbarkWithoutDestination);
				}
			}
		}

		public void OnDisabledEmbarkClick()
		{
			// Relies on InnState ordering: only states at or after WAIT_ON_PLAYER open route
			// selection.
			if (m_innBhv.GetInnState() >= InnState.WAIT_ON_PLAYER && !SingletonMonoBehaviour<InnBhv>.Instance.HasSelectedBiomeChoice())
			{
				if (!IsRestWidgetPresenting())
				{
					// Opens, or closes if already open, the biome select sub-screen so the player
					// can pick a route.
					var biomeSelectSubScreen = m_innSubScreenCollectionBhv.FindElementByPrefab(m_biomeSelectPrefab);
					if (biomeSelectSubScreen != null)
					{
						m_innSubScreenCollectionBhv.ToggleSubScreenElement(biomeSelectSubScreen);
					}
					else
					{
						Debug.LogError($"Couldn't find biome select sub-screen from \"{m_biomeSelectPrefab.name}\".", gameObject);
					}

					SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.InnEmbarkWithoutDestination);
				}
			}
		}

		/// <summary>
		/// The crest can be null here if its load failed, since PreloadInnPresentation only assigns
		/// the sprite on success.
		/// </summary>
		private void SetInnTitleAndTooltip()
		{
			var innTitle = InnDescription.GetInnTitle(m_activeInnDefinition.m_Id);
			m_innTitleLabel.SetTitle(innTitle, m_innCrestSprite);
			m_innTitleLabel.SetTooltipText(m_activeInnDefinition, m_activeBonusDefinitions);
		}

		/// <summary>
		/// Loads run one after another, each yield waiting for the previous one. A failed load
		/// leaves its sprite unset and its handle unrecorded, so ResetAddressableAssets only
		/// releases the loads that succeeded.
		/// </summary>
		private IEnumerator PreloadInnPresentation()
		{
			if (ResourceInns != null)
			{
				yield return AddressableUtils.SafeLoad<Sprite>(ResourceInns.m_CrestAsset, (success, result) =>
				{
					if (success)
					{
						m_innCrestSprite = result;
					}
				});
			}

			var biomeChoices = SingletonMonoBehaviour<InnBhv>.Instance.GetBiomeChoices();
			for (int i = 0; i < biomeChoices.Count; i++)
			{
				var generationData = biomeChoices[i].m_BiomeGenerationData;
				var biomeType = generationData.GetBiomeType();
				var biomeData = SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetBiomeData(biomeType);

				var choiceFrameSprite = biomeData.GetChoiceFrameSprite();

				// Choices whose biome data has no asset key are skipped, so the sprite maps may
				// lack some biome types.
				if (AddressableUtils.HasAssetKey(choiceFrameSprite))
				{
					yield return AddressableUtils.SafeLoad<Sprite>(choiceFrameSprite, (success, result) =>
					{
						if (success)
						{
							m_biomeChoiceFrameSprites.Add(biomeType, result);
							m_biomeChoiceHandles.Add(choiceFrameSprite);
						}
					});
				}

				var choiceSprite = biomeData.GetChoiceSprite();
				if (AddressableUtils.HasAssetKey(choiceSprite))
				{
					yield return AddressableUtils.SafeLoad<Sprite>(choiceSprite, (success, result) =>
					{
						if (success)
						{
							m_biomeChoiceSprites.Add(biomeType, result);
							m_biomeChoiceHandles.Add(choiceSprite);
						}
					});
				}
			}

			// -1 means no innkeeper has been chosen yet. The random pick is written back to
			// InnBhv, so a later load of the same inn gets the same innkeeper. The bounds check
			// below skips the load if the index is out of range, for example when the list is
			// empty.
			int innkeeperIndex = SingletonMonoBehaviour<InnBhv>.Instance.GetInnKeeperIndex();
			if (innkeeperIndex == -1)
			{
				innkeeperIndex = RandomContainer.Range(RandomIdentifier.INN_STORE, 0, m_innkeeperSpriteRefs.Count);
				SingletonMonoBehaviour<InnBhv>.Instance.SetInnKeeperIndex(innkeeperIndex);
			}

			if (innkeeperIndex >= 0 && innkeeperIndex < m_innkeeperSpriteRefs.Count)
			{
				m_innKeeperSpriteRef = m_innkeeperSpriteRefs[innkeeperIndex];
				yield return AddressableUtils.SafeLoad<Sprite>(m_innKeeperSpriteRef, (success, result) =>
				{
					if (success)
					{
						m_innKeeperSprite = result;
					}
				});
			}

			// Set only after every load has finished, since pre-start waits on it; the state then
			// advances.
			m_assetsFinishedLoading = true;
			m_innBhv.NextState();
		}

		/// <summary>
		/// Clears cached sprites and releases the inn resource, the database assets, the innkeeper
		/// reference and every recorded choice handle, then clears the ready flag so the next
		/// pre-start waits for a fresh preload.
		/// </summary>
		private void ResetAddressableAssets()
		{
			m_innCrestSprite = null;
			m_innKeeperSprite = null;

			m_biomeChoiceSprites.Clear();
			m_biomeChoiceFrameSprites.Clear();

			ResourceInns?.ReleaseAssetReferences();
			m_ResourceInns = null;

			m_innDatabase.CleanAllAssets();

			AddressableUtils.SafeRelease(m_innKeeperSpriteRef);

			foreach (var biomeChoiceHandle in m_biomeChoiceHandles)
			{
				AddressableUtils.SafeRelease(biomeChoiceHandle);
			}
			m_biomeChoiceHandles.Clear();

			m_assetsFinishedLoading = false;
		}

		private void OnInnStateChange(EventInnStateChanged evnt)
		{
			var innState = evnt.m_ToInnState;

			switch (innState)
			{
				case InnState.PRELOAD:
					m_activeInnDefinition = evnt.m_InnDefinition;
					m_activeBonusDefinitions = evnt.m_InnBonusDefinitions;
					StartCoroutine(PreloadInnPresentation());
					break;

				case InnState.START:
				case InnState.LOAD:
					OnEnter();

					// Marking the party restored before TrySpawnParty lets the spawn go ahead and
					// sets m_startedLoading, which unblocks pre-start.
					m_IsPartyRestored = true;
					TrySpawnParty();

					SetInnTitleAndTooltip();

					m_innTitleLabel.SetInactive();
					m_innTitleLabel.FadeIn();

					m_restWidgetBhv.Init();
					m_innSubScreenCollectionBhv.gameObject.SetActive(true);

					m_innSubScreenCollectionBhv.Init();

					SetSubScreensToggleable(true);

					var deactivateOnInputs = GetComponentsInChildren<DeactivateOnInputDeviceBhv>();
					for (int i = 0; i < deactivateOnInputs.Length; i++)
					{
						deactivateOnInputs[i].CheckToDeactivate();
					}

					// Force the player inventory to display while at the inn
					CommonUiBhv.Instance.ShowInnPlayerInventory();

					// and set the player inventory filter to Rest
					if (!CommonUiBhv.Instance.TrySetPlayerInventoryFilter(ItemType.REST))
					{
						Debug.LogError($"Couldn't set player inventory filter to \"{ItemType.REST.GetName()}\".", gameObject);
					}

					SetBiomeProgressLabel();
					SetNextBiomeLabel();
					
					// The sub-screen bar stays invisible and lets clicks through until
					// WAIT_ON_PLAYER sets alpha to 1 and blocks raycasts again.
					var cg = m_innSubScreenCollectionBhv.GetComponent<CanvasGroup>();
					cg.alpha = 0;
					cg.blocksRaycasts = false;

					var partyGuids = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);

					// An inn with no biome choices always ends the run. Otherwise, outside debug,
					// the run ends when the end-biome item requirement is unmet or the party is
					// empty. In debug with choices, the flag keeps its previous value.
					if (evnt.m_InnDefinition.m_NumberOfBiomeChoices > 0)
					{
						if (!InnSystemsInstaller.IsDebug)
						{
							m_forcedRunEnd = !GetCanEmbarkNextBiome() || partyGuids.Count == 0;
						}
					}
					else
					{
						m_forcedRunEnd = true;
					}

					break;

				case InnState.ADD_QUIRKS:
					OnAddQuirks();
					break;

				// Reactivates the presentation and the UI roots, then opens the results screen;
				// popping that screen calls NextState (see OnSubScreenPop).
				case InnState.WAIT_TO_CLOSE_RESULTS:
					gameObject.SetActive(true);
					InnUiBhv.Instance.gameObject.SetActive(true);
					m_innSubScreenCollectionBhv.gameObject.SetActive(true);
					ToggleBiomeResultsScreen();
					break;

				case InnState.WAIT_ON_PLAYER:
					if (m_forcedRunEnd)
					{
						EndRunDisableUI();
						// The inn with this id also shows the prologue dialog on top of the
						// end-of-run UI.
						if (ActiveInnDefinition.m_Id == "valley_intro")
						{
							CommonUiBhv.Instance.ShowConfirmationDialog(
							CommonUiBhv.ConfirmationDialogType.HotkeyCloseable,
							Singleton<Localization>.Instance.GetString("prologue_inn_dialog_title_label"),
							Singleton<Localization>.Instance.GetString("prologue_inn_dialog_desc_label"),
							AudioEventUtils.PlayDefaultClick,
							Singleton<Localization>.Instance.GetString("continue_label"),
							null,
							null,
							ScreenStackBhv.Layer.Modal
							);
							m_innSubScreenCollectionBhv.CheckToEnableButtonPrompts();
						}
						
					}
					else
					{
						var deviceBhv = SingletonMonoBehaviour<InputSystemBhv>.Instance;
						m_embarkBtn.gameObject.SetActive(deviceBhv.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER);
						m_mouseEmbarkBtn.gameObject.SetActive(deviceBhv.ActiveInputDevice == InputSystemBhv.InputDevice.MOUSE_AND_KEYBOARD);

						m_innSubScreenCollectionBhv.EnableButtons();
					}

					var canvasGroup = m_innSubScreenCollectionBhv.GetComponent<CanvasGroup>();
					canvasGroup.alpha = 1;
					canvasGroup.blocksRaycasts = true;
					m_innSubScreenCollectionBhv.CheckButtonNotifications();

					// Plays a cue when InnBhv reports actors available to hire.
					if (!ListUtils.IsEmpty(SingletonMonoBehaviour<InnBhv>.Instance.GetHireActorGuids()))
					{
						SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.InnHireBountyHunterAvailable);
					}
					break;

				case InnState.END:
					Debug.Log(string.Empty);
					break;
			}

			// Runs after the switch, for any transition that leaves the END state.
			if (evnt.m_FromInnState == InnState.END)
			{
				OnExit();
			}
		}

		private void OnNextBiomeSelected(EventNextBiomeSelected nextBiomeSelectedEvent)
		{
			SetNextBiomeLabel();
			m_innSubScreenCollectionBhv.CheckButtonNotifications();
		}

		/// <summary>
		/// Embarking is blocked only when the next biome is the end biome and its definition
		/// requires a stage coach slot type that currently holds no items; every other case returns
		/// true.
		/// </summary>
		private bool GetCanEmbarkNextBiome()
		{
			var canEmbark = true;
			if(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetIsNextBiomeEndBiome())
			{
				// The end biome definition is looked up by the name of the boss's end biome type.
				BiomeDefinition biomeDefinition = SingletonMonoBehaviour<Library.Library<string, BiomeDefinition>>.Instance.GetLibraryElement(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.m_EndBiomeType.GetName() );
				if(biomeDefinition.m_RequiredStageCoachItemSlotType != null)
				{
					canEmbark = SingletonMonoBehaviour<RunBhv>.Instance.GetItemSlotCount(biomeDefinition.m_RequiredStageCoachItemSlotType) > 0;
				}
			}
			return canEmbark;
		}

		private void EndRunDisableUI()
		{
			m_embarkBtn.gameObject.SetActive(false);
			m_mouseEmbarkBtn.gameObject.SetActive(false);
			m_innSubScreenCollectionBhv.HideButtons(m_endRunScreenPrefabs);
		}

		private void OnEnter()
		{
		}

		private void OnAddQuirks()
		{
		}

		private void OnExit()
		{
		}

		/// <summary>
		/// Does nothing until m_IsPartyRestored is set. It then marks loading as started, spawns
		/// the party into this object's scene and fills the actor UI slots.
		/// </summary>
		private void TrySpawnParty()
		{
			if (this.m_IsPartyRestored == false)
				return;

			m_startedLoading = true;
			m_partyPresentationBhv.SpawnParty(gameObject.scene);
			RefreshPartyUi();
		}

		/// <summary>
		/// The label shows (typical biomes + 1) − (BiomeCount − optional biomes). Example: 4
		/// typical gives 5; BiomeCount 3 with 1 optional gives 2; so 3 goes into the format string.
		/// </summary>
		private void SetBiomeProgressLabel()
		{
			var mainBiomesCount = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.BiomeCount - SingletonMonoBehaviour<RunBhv>.Instance.RunManager.BiomeOptionalCount;
			var mainBiomeCount = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetRunNumberOfTypicalBiomes() + 1;
			var diff = mainBiomeCount - mainBiomesCount;
			var fmt = string.Format(Singleton<Localization>.Instance.GetString("inn_biome_progress_label"), diff);

			m_DataContextBhv.SetStringValue("biome_progress_label", fmt);
		}

		/// <summary>
		/// With a route chosen, shows the route name, hides the prompts and enables both buttons.
		/// Without one, it shows the plain label, shows the prompts and disables the buttons.
		/// </summary>
		private void SetNextBiomeLabel()
		{
			var choice = SingletonMonoBehaviour<InnBhv>.Instance.GetSelectedBiomeChoice();
			if (choice != null)
			{
				var biomeType = choice.m_BiomeGenerationData.GetBiomeType();
				m_dataContextBhv.SetStringValue("selected_route", Singleton<Localization>.Instance.GetString("inn_embark_button") + ": " + Singleton<Localization>.Instance.GetSubstitutedText("<color=#{item_effectline}>") + Singleton<Localization>.Instance.GetString("biome_name_" + biomeType) + "</color>");
				m_selectRouteTooltip.SetActive(false);
				m_mouseSelectRouteTooltip.SetActive(false);
				m_embarkBtn.interactable = true;
				m_mouseEmbarkBtn.interactable = true;

				m_dataContextBhv.SetColorValue("embark_colour", CommonUiBhv.Instance.NotableColour);
			}
			else
			{
				m_dataContextBhv.SetStringValue("selected_route", Singleton<Localization>.Instance.GetString("inn_embark_button"));

				m_selectRouteTooltip.SetActive(true);
				m_mouseSelectRouteTooltip.SetActive(true);
				m_embarkBtn.interactable = false;
				m_mouseEmbarkBtn.interactable = false;
				m_dataContextBhv.SetColorValue("embark_colour", Color.white);
			}
		}

		/// <summary>
		/// Hover variant of the route text: the same label using the path_verbose colour token,
		/// which OnEmbarkExit swaps back to item_effectline.
		/// </summary>
		public void OnEmbarkEnter()
		{
			var choice = SingletonMonoBehaviour<InnBhv>.Instance.GetSelectedBiomeChoice();
			if (choice != null)
			{
				var biomeType = choice.m_BiomeGenerationData.GetBiomeType();
				m_dataContextBhv.SetStringValue("selected_route", 
				Singleton<Localization>.Instance.GetString("inn_embark_button") + ": " + Singleton<Localization>.Instance.GetSubstitutedText("<color=#{path_verbose}>") + Singleton<Localization>.Instance.GetString("biome_name_" + biomeType) + "</color>");
			}
		}

		public void OnEmbarkExit()
		{
			var choice = SingletonMonoBehaviour<InnBhv>.Instance.GetSelectedBiomeChoice();
			if (choice != null)
			{
				var biomeType = choice.m_BiomeGenerationData.GetBiomeType();
				m_dataContextBhv.SetStringValue("selected_route", 
				Singleton<Localization>.Instance.GetString("inn_embark_button") + ": " + Singleton<Localization>.Instance.GetSubstitutedText("<color=#{item_effectline}>") + Singleton<Localization>.Instance.GetString("biome_name_" + biomeType) + "</color>");
			}
		}

		public bool IsRestWidgetActive()
		{
			return m_restWidgetBhv.IsActive();
		}

		/// <summary>
		/// A staged item means the rest widget is waiting for a target.
		/// </summary>
		public bool IsRestWidgetTargetting()
		{
			return m_restWidgetBhv.TryGetStagingItem() != null;
		}

		/// <summary>
		/// Opening a character sheet disables the floating widgets, and closing it enables them
		/// again, except while the hero replacement screen is active.
		/// </summary>
		private void HandleUiWidgetToggled(EventOnUiScreenWidgetToggle evt)
		{
			if (evt.m_screenFocus == InputSystemBhv.InputFocus.CHARACTER_SHEET && !CommonUiBhv.Instance.IsInnHeroReplacementScreenActive())
			{
				SetFloatingUIInteractable(!evt.m_opening);
			}
		}

		public void SetFloatingUIInteractable(bool isInteractable)
		{
			m_restWidgetBhv.SetInteractable(isInteractable);
			m_hunterPosterBhv.SetInteractable(isInteractable);
		}

		public bool IsRestWidgetPresenting()
		{
			return m_restWidgetBhv.IsApplyingAffinityOutlines;
		}

		/// <summary>
		/// Clears staging and slots through the rest widget's own end-dragging path;
		/// ClearRestWidgetTargetting below instead ends dragging and hovering on the shared drag
		/// canvas.
		/// </summary>
		public void ClearRestWidgetTargettingAndDeselect()
		{
			m_restWidgetBhv.ClearStagingItemAndEndDragging();
			m_restWidgetBhv.ClearSlots();
		}

		public void ClearRestWidgetTargetting()
		{
			m_restWidgetBhv.ClearStagingItem();
			m_restWidgetBhv.ClearSlots();
			SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndDragging();
			SingletonMonoBehaviour<DragCanvasUiBhv>.Instance.EndHovering();
		}

		public void ToggleStageCoachSheet(UiScreenPushParams pushParams = null)
		{
			var stageCoachSubScreen = m_innSubScreenCollectionBhv.FindElementByPrefab(m_stageCoachPrefab);
			if (stageCoachSubScreen != null)
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.TabClick);
				m_innSubScreenCollectionBhv.ToggleSubScreenElement(stageCoachSubScreen, pushParams);
			}
		}

		public void ToggleBiomeResultsScreen()
		{
			var resultsSubScreen = m_innSubScreenCollectionBhv.FindElementByPrefab(m_biomeResultsPrefab);
			if (resultsSubScreen != null)
			{
				SingletonMonoBehaviour<AudioMgr>.Instance.Play(AudioPathsBhv.TabClick);
				m_innSubScreenCollectionBhv.ToggleSubScreenElement(resultsSubScreen);
			}
		}

		public bool IsBiomeResultsActive()
		{
			return ScreenStackBhv.Instance.FindInstance(m_biomeResultsPrefab) != null;
		}

		public bool HasSubScreensActive()
		{
			return m_innSubScreenCollectionBhv.HasAnySubScreensOpen();
		}

		public void SetSubScreensToggleable(bool toggleable)
		{
			m_innSubScreenCollectionBhv.SetToggleable(toggleable);
		}

		/// <summary>
		/// Relies on InnState ordering, like OnDisabledEmbarkClick: pop text is allowed only when
		/// no sub-screen is showing and the inn has reached WAIT_ON_PLAYER or later.
		/// </summary>
		public bool CanSpawnPopText()
		{
			return m_lastActiveScreen == null && (m_innBhv.GetInnState() >= InnState.WAIT_ON_PLAYER);
		}

		/// <summary>
		/// The rank is the index of the actor's UI slot. The last matching index wins, and an actor
		/// with no slot leaves m_Rank unchanged.
		/// </summary>
		private void Handle_QueryActorTeamInfo(QueryActorTeamInfo obj)
		{
			for (int i = 0; i < m_actorUiBhv.Count; ++i)
			{
				if (obj.m_ActorGuid == m_actorUiBhv[i].ActorGuid)
				{
					obj.m_Rank = i;
				}
			}
		}

		public void RegisterSpawnActorListener(LightweightListener<ActorBhv> listener)
		{
			m_partyPresentationBhv.RegisterSpawnHandler(listener);
		}

		public void UnregisterSpawnActorListener(LightweightListener<ActorBhv> listener)
		{
			m_partyPresentationBhv.UnregisterSpawnHandler(listener);
		}

		/// <summary>
		/// Respawns the party through the overload that takes an animator state override rather
		/// than a scene, and closes the rest widget.
		/// </summary>
		public void RebuildParty(string animatorStateOverride = null)
		{
			m_partyPresentationBhv.SpawnParty(animatorStateOverride);
			m_restWidgetBhv.OnClose();
		}

		public void HideHunterPoster()
		{
			m_hunterPosterBhv.Hide();
		}

		public void OnHunterHireScreenOpened()
		{
			m_innSubScreenCollectionBhv.OnScreenOpenPlayTimeline(false);
		}

		public void OnHunterHireScreenClosed()
		{
			m_innSubScreenCollectionBhv.OnScreenClosePlayTimeline(false);
		}

		/// <summary>
		/// Assumes there are at least as many UI slots as party members; slots beyond the party
		/// size keep whatever they showed before.
		/// </summary>
		private void RefreshPartyUi()
		{
			var partyGuids = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(RosterStatusType.PARTY);
			for (int i = 0; i < partyGuids.Count; ++i)
			{
				m_actorUiBhv[i].Populate(partyGuids[i]);
			}
		}

		/// <summary>
		/// Restarts the hire timeline from the beginning with no extrapolation, so it does not hold
		/// or loop at the end. The hired actor is bound both to the HIRE_ACTOR track and to the
		/// exposed reference. The rest widget is set up before playback here, while
		/// PlayReplacementTimeline does it after.
		/// </summary>
		public void PlayHireTimeline(ActorBhv hireActor)
		{
			RefreshPartyUi();

			m_restWidgetBhv.Init();

			m_hirePlayableDirector.Stop();
			m_hirePlayableDirector.extrapolationMode = DirectorWrapMode.None;
			m_hirePlayableDirector.playableAsset = m_hireTimeline;
			CombatTimelineUtils.TrySetGenericBinding(m_hirePlayableDirector, "HIRE_ACTOR", hireActor.gameObject);
			CombatTimelineUtils.TrySetReferenceValue(m_hirePlayableDirector, "HIRE_ACTOR", hireActor.gameObject);
			m_hirePlayableDirector.Play();
		}

		public void PlayReplacementTimeline(ActorBhv hireActor)
		{
			RefreshPartyUi();

			m_replacementPlayableDirector.Stop();
			m_replacementPlayableDirector.extrapolationMode = DirectorWrapMode.None;
			m_replacementPlayableDirector.playableAsset = m_replacementTimeline;
			CombatTimelineUtils.TrySetGenericBinding(m_replacementPlayableDirector, "REPLACEMENT_ACTOR", hireActor.gameObject);
			CombatTimelineUtils.TrySetReferenceValue(m_replacementPlayableDirector, "REPLACEMENT_ACTOR", hireActor.gameObject);
			m_replacementPlayableDirector.Play();
			m_restWidgetBhv.Init();
		}

		public void SetSelectOnEmptyObject(GameObject obj)
		{
			m_selectOnEmptyFallbackBhv.SetGameObjectToAutoSelect(obj);
		}
	}
}
