/*
 * Drives the combat HUD: one pooled actor-info panel per spawned actor, the turn-order portrait
 * strip, the round counter and its tooltip, the retreat button, the battle-modifier tooltip, the
 * torch widget and the dungeon-progress markers. Battle events mostly set flags or labels, and the
 * presentation state callbacks turn configured CombatBeats into CombatPresentationRoutines that do
 * the timed work. The routines share state such as m_IsNewRound, the turn-order lists and
 * m_ActorInfoByGuid. Panels are created lazily by GetActorInfo, flagged on unspawn, and returned
 * to the pool only in RecycleInactiveActorInfos. PreInitUI must run before InitUI and the
 * listeners, because it builds the pool, the dictionary and the presentation reference.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Audio;
using Assets.Code.Buff;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleModifier;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation;
using Assets.Code.Combat.Queries;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Inputs;
using Assets.Code.Library;
using Assets.Code.Locale;
using Assets.Code.Locale.Events;
using Assets.Code.Run;
using Assets.Code.Story;
using Assets.Code.Tests;
using Assets.Code.UI.Elements;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Queries;
using Assets.Code.UI.Screens;
using Assets.Code.UI.Tooltips;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Assets.Code.UI
{
	public class BattleInfoUiBhv : UiElementBhv, IMonobehaviourValidationTest, IOnCombatPresentationStateChange, IOnCombatPresentationStateUpdate, IGameModeEnterStart
	{
		[SerializeField]
		private DataContextBhv m_DataContextBhv;

		[SerializeField]
		private BeatAnimationInfo[] m_ActorInfoRefreshBeats = Array.Empty<BeatAnimationInfo>();

		[SerializeField]
		private BeatAnimationInfo[] m_ActorInfoStateUpdateBeats = Array.Empty<BeatAnimationInfo>();

		/// <summary>
		/// Seconds PlayActorInfoRefresh waits for panel animations before it logs and forces the
		/// health bar; zero or less turns the timeout off.
		/// </summary>
		[SerializeField]
		private float m_AnimationWaitTimeout = 10f;

		/// <summary>
		/// Fixed portrait slots, filled in order by RefreshTurnOrderPortraits; extra slots are
		/// hidden.
		/// </summary>
		[SerializeField]
		private List<TurnOrderPortrait> m_TurnOrderObjects = new List<TurnOrderPortrait>();

		[Header("Battle Info - Actors")]
		[Tooltip("Prefab for actor info, one displayed per actor.")]
		[SerializeField]
		private GameObject m_actorInfoPrefab;

		[Tooltip("Container for actor info instances.")]
		[SerializeField]
		private CanvasGroup m_actorInfosCanvasGroup;

		[SerializeField]
		private CanvasGroup m_battleInfoCanvasGroup;

		[SerializeField]
		private CombatBeat m_StartTurnShowsDotsBeat;

		[SerializeField]
		private GameObject m_moreInfoButtonPrompts;

		[Header("Battle Info - Battle State")]
		[Tooltip("The current internal battle state.")]
		[SerializeField]
		private GameObject m_battleStateGO;

		[Header("Battle Info - Round")]
		[SerializeField]
		private PlayableDirector m_roundPlayableDirector;

		[SerializeField]
		private CombatBeat m_NewRoundUiBeat;

		[SerializeField]
		private TextTooltipBhv m_RoundTooltipBhv;

		[Header("Battle Info - Turn Order")]
		[SerializeField]
		private PlayableDirector m_TurnOrderDirector;

		[SerializeField]
		private CombatBeat m_TurnUIUpdateBeat;

		[SerializeField]
		private PlayableAsset m_NewRoundTimeline;

		[SerializeField]
		private PlayableAsset m_TransitionTimeline;

		[SerializeField]
		private CombatBeat m_TurnStartSfxBeat;

		[Header("Battle Info - End Turn")]
		[SerializeField]
		private CombatBeat m_AfterTurnActorInfoBeat;

		[Header("Battle Info - Retreat")]
		[SerializeField]
		private Button m_RetreatButton;

		[SerializeField]
		private TextTooltipBhv m_RetreatTooltip;

		[SerializeField]
		private Transform m_RetreatSpawnPosition;

		[Header("Battle Info - Battle Modifier")]
		[SerializeField]
		private TextTooltipBhv m_battleModifierTooltip;

		[SerializeField]
		private GameObject m_battleModifierIconGO;

		[Header("Battle Info - Torch")]
		[SerializeField]
		private CombatTorchUiBhv m_torchBhv;

		[Header("Battle Info - Dungeon Map")]
		[SerializeField]
		private GameObjectPoolBhv m_combatsCompletePool;

		[SerializeField]
		private Color m_activeCombatColor;

		[SerializeField]
		private Color m_inactiveCombatColor;

		/// <summary>
		/// Turn order shown in the strip: the queried remaining order, with the previous active
		/// actor put in front when not a new round.
		/// </summary>
		private List<uint> m_activeTurnOrder;

		/// <summary>
		/// Copy of the last queried order, taken before that insert, so the next query compares
		/// like with like.
		/// </summary>
		private List<uint> m_lastQueriedTurnOrder;

		/// <summary>
		/// Head of the previously queried order; 0 means none, and nothing is then put in front.
		/// </summary>
		private uint m_lastActiveActorGuid;

		private GameObjectPool m_ActorInfoPool;

		/// <summary>
		/// Live panels keyed by actor GUID; replaced wholesale by RecycleInactiveActorInfos, so
		/// don't cache a reference to it.
		/// </summary>
		private Dictionary<uint, ActorInfoUiBhv> m_ActorInfoByGuid;

		private CanvasGroup[] m_CanvasGroups;

		/// <summary>
		/// Set at INTRO and after each round transition; tells PlayTurnOrderUpdate to use the
		/// new-round timeline and not prepend the last actor.
		/// </summary>
		private bool m_IsNewRound;

		/// <summary>
		/// Stays -1 until a round event or presentation beat supplies the round number.
		/// </summary>
		private int m_CurrentRound = -1;

		private CombatPresentationBhv m_presentationBhv;

		/// <summary>
		/// Set by turn add/remove events, BEFORE_TURN and the turn-UI beat; cleared when
		/// PlayTurnOrderUpdate runs.
		/// </summary>
		private bool m_RefreshTurns;

		/// <summary>
		/// Limits retreat to one attempt per turn; reset when the START_TURN presentation state is
		/// entered.
		/// </summary>
		private bool m_retreatAttempted;

		private GameObject m_moreInfoPreviouslySelectedObject;

		private GameObject m_tokenReferencePreviouslySelectedGameObject;

		/// <summary>
		/// Markers spawned by AttemptToSetCombatMap, kept so the next call can recycle them before
		/// rebuilding.
		/// </summary>
		private List<GameObject> m_combatCompleteObjectsAdded = new List<GameObject>();

		/// <summary>
		/// True once PreInitUI has found a parent CombatPresentationBhv; Update does nothing before
		/// then.
		/// </summary>
		private bool IsInitialized
		{
			get
			{
				return m_presentationBhv != null;
			}
		}

		public bool IsPresentingTorch
		{
			get
			{
				return m_torchBhv.IsPresenting();
			}
		}

		public bool IsTorchActive
		{
			get
			{
				return m_torchBhv.IsActive();
			}
		}

		/// <summary>
		/// Static, so the last instance to run InitUI decides the position that other code reads.
		/// </summary>
		public static Transform RetreatSpawnPosition
		{
			get;
			private set;
		}

		/// <summary>
		/// Builds the state every other method relies on, so it must run before listeners fire.
		/// </summary>
		public override void PreInitUI()
		{
			// Hides the prefab so the pool's copies start inactive until spawned.
			if (m_actorInfoPrefab.transform.root != null)
			{
				m_actorInfoPrefab.SetActive(value: false);
			}
			GameObject inactiveActorInfosRoot = new GameObject("InactiveActorInfos");
			GameObjectUtils.SetParent(inactiveActorInfosRoot, base.transform);
			// Starts with 8 panels and grows past that when more actors are shown.
			m_ActorInfoPool = new GameObjectPool(m_actorInfoPrefab, inactiveActorInfosRoot.transform, 8, ObjectPool<GameObject>.MaxCapacityBehaviour.Expand);
			m_ActorInfoByGuid = new Dictionary<uint, ActorInfoUiBhv>(8);
			m_CanvasGroups = base.gameObject.GetComponentsInChildren<CanvasGroup>();
			m_presentationBhv = GetComponentInParent<CombatPresentationBhv>();
			// Hides all portraits and rewinds the turn-order director before the first battle
			// shows anything.
			ClearTurnOrder();
			m_combatsCompletePool.Init();
			base.PreInitUI();
		}

		public override void InitUI()
		{
			base.InitUI();
			RetreatSpawnPosition = m_RetreatSpawnPosition;
			// The debug state label starts empty; HandleEventBattleStateChanged fills it with each
			// state name.
			m_DataContextBhv.SetStringValue("battle_state_label", string.Empty);
			m_DataContextBhv.SetStringValue("round_title_label", Singleton<Localization>.Instance.GetString("combat_round_title"));
			m_DataContextBhv.SetStringValue("round_number_label", "1");
			CombatScenarioData combatScenarioData = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData;
			string battleGoal = null;
			string battleHint = null;
			// Goal and hint stay null without scenario data; TryGetString lookups use the current
			// battle configuration id as a key suffix.
			if (combatScenarioData != null)
			{
				battleGoal = Singleton<Localization>.Instance.TryGetString("battle_goal_" + SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.CurrentBattleConfiguration.m_Id);
				battleHint = Singleton<Localization>.Instance.TryGetString("battle_hint_" + SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.CurrentBattleConfiguration.m_Id);
			}
			m_DataContextBhv.SetStringValue("battle_goal_label", battleGoal);
			m_DataContextBhv.SetStringValue("battle_hint_label", battleHint);
			m_battleStateGO.SetActive(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_DEBUG_INFO_LABELS));
			// The text is built when the tooltip opens, so it shows the current stat: a
			// RETREAT_CHANCE of 0.356 gives 35.6, floored to "35%".
			m_RetreatTooltip.AddPostStartCallback(delegate
			{
				int retreatChance = Mathf.FloorToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.RETREAT_CHANCE) * 100f);
				string tooltipText = Singleton<Localization>.Instance.GetString("retreat_tooltip_label") + $" {retreatChance}%";
				m_RetreatTooltip.Populate(tooltipText);
			});
			m_torchBhv.InitUI();
			// Without scenario data or a story type, the torch keeps whatever active state it had;
			// a HERO story hides it.
			if (combatScenarioData != null && combatScenarioData.m_StoryType != null)
			{
				bool showTorch = combatScenarioData.m_StoryType != StoryType.HERO;
				m_torchBhv.gameObject.SetActive(showTorch);
			}
			m_roundPlayableDirector.gameObject.SetActive(value: false);
			// Lays out the progress markers right away, before any battle state event arrives.
			AttemptToSetCombatMap();
		}

		public override void DestroyUI()
		{
			// Returns the panels to the pool before the base class tears the element down.
			DestroyActorInfos();
			base.DestroyUI();
		}

		protected override void AddInitListeners()
		{
			base.AddInitListeners();
			// Each registration here has a matching removal in RemoveListeners; keep the two lists
			// in step when adding a handler.
			EventManager.AddListener<EventBattleStateChanged>(HandleEventBattleStateChanged, false, -1000);
			EventManager.AddListener<EventSpawnCombatActor>(HandleEventSpawnCombatActor, false, -1000);
			EventManager.AddListener<EventBattleStartRound>(HandleBattleStartRound, false, 100);
			EventManager.AddListener<EventBattleAddTurn>(HandleBattleAddTurn, false, -1000);
			EventManager.AddListener<EventBattleRemoveTurn>(HandleBattleRemoveTurn, false, -1000);
			EventManager.AddListener<EventGameOver>(HandleEventGameOver, false, -1000);
			EventManager.AddListener<QueryActorInfoUi>(HandleQueryActorInfoUi, false, 1000);
			EventManager.AddListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet, false, -1000);
			EventManager.AddListener<EventActorChangeClass>(HandleEventActorChangeClass, false, -1000);
			EventManager.AddListener<EventSummonProcessed>(HandleEventSummonProcessed, false, -1000);
			EventManager.AddListener<EventSkillSelectionChanged>(HandleSkillSelectionChanged, false, -1000);
			EventManager.AddListener<EventOnUiScreenWidgetToggle>(HandleUiScreenWidgetToggle, false, -1000);
			EventManager.AddListener<EventCombatInputStateChanged>(HandleEventCombatInputStateChanged, false, -1000);
			InputSystemBhv.AddListener("TokenReferenceView", HandleInputTokenReferenceView);
		}

		protected override void RemoveListeners()
		{
			base.RemoveListeners();
			EventManager.RemoveListener<EventBattleStateChanged>(HandleEventBattleStateChanged);
			EventManager.RemoveListener<EventSpawnCombatActor>(HandleEventSpawnCombatActor);
			EventManager.RemoveListener<EventBattleStartRound>(HandleBattleStartRound);
			EventManager.RemoveListener<EventBattleAddTurn>(HandleBattleAddTurn);
			EventManager.RemoveListener<EventBattleRemoveTurn>(HandleBattleRemoveTurn);
			EventManager.RemoveListener<EventGameOver>(HandleEventGameOver);
			EventManager.RemoveListener<QueryActorInfoUi>(HandleQueryActorInfoUi);
			EventManager.RemoveListener<EventLanguageFallbacksSet>(HandleEventLanguageFallbacksSet);
			EventManager.RemoveListener<EventActorChangeClass>(HandleEventActorChangeClass);
			EventManager.RemoveListener<EventSummonProcessed>(HandleEventSummonProcessed);
			EventManager.RemoveListener<EventSkillSelectionChanged>(HandleSkillSelectionChanged);
			EventManager.RemoveListener<EventOnUiScreenWidgetToggle>(HandleUiScreenWidgetToggle);
			EventManager.RemoveListener<EventCombatInputStateChanged>(HandleEventCombatInputStateChanged);
			InputSystemBhv.RemoveListener("TokenReferenceView", HandleInputTokenReferenceView);
		}

		/// <summary>
		/// Opens or closes the more-info view across every panel, the modifier tooltip and the
		/// torch tooltip. Opening stores the current UI selection and moves it to a panel. Closing
		/// puts that selection back only when reselectPreviousObject is true.
		/// </summary>
		public void ToggleMoreInfo(bool active, bool reselectPreviousObject)
		{
			ToggleBattleModifierTooltip(active);
			foreach (KeyValuePair<uint, ActorInfoUiBhv> entry in m_ActorInfoByGuid)
			{
				entry.Value.ToggleMoreInfo(active);
			}
			if (active)
			{
				// Builds or reorders panels first, so the selection below can find one.
				RefreshActorInfos(forceNow: false);
				m_moreInfoPreviouslySelectedObject = EventSystem.current.currentSelectedGameObject;
				// Clears the selection before MoreInfoSelectActor picks a panel, so the new choice
				// is not mixed with the old focus.
				EventSystem.current.SetSelectedGameObject(null);
				MoreInfoSelectActor();
				foreach (ActorInfoUiBhv actorInfo in m_ActorInfoByGuid.Values)
				{
					actorInfo.TriggerHoverPanel();
				}
				SetTorchTooltipActive(active: true);
			}
			else
			{
				if (reselectPreviousObject)
				{
					EventSystem.current.SetSelectedGameObject(m_moreInfoPreviouslySelectedObject);
				}
				SetTorchTooltipActive(active: false);
				for (int i = 0; i < m_TurnOrderObjects.Count; i++)
				{
					m_TurnOrderObjects[i].ResetPortaits();
				}
				foreach (ActorInfoUiBhv actorInfo in m_ActorInfoByGuid.Values)
				{
					actorInfo.ExitHoverPanel();
				}
			}
			// Button prompts appear only for a controller; with any other device they are hidden
			// even while more-info is open.
			if (SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER)
			{
				m_moreInfoButtonPrompts.SetActive(active);
			}
			else
			{
				m_moreInfoButtonPrompts.SetActive(value: false);
			}
		}

		/// <summary>
		/// Selects the hovered actor's panel, or the acting actor's panel when nothing valid is
		/// hovered. It reads the dictionary by indexer, so the chosen actor needs a panel.
		/// </summary>
		public void MoreInfoSelectActor()
		{
			uint actorGuid = QueryHoveredActor.Trigger().m_actorGuid;
			if (ActorUtils.IsValid(actorGuid))
			{
				m_ActorInfoByGuid[actorGuid].SetAsSelectedGameObject();
			}
			else
			{
				uint currentActorGuid = SingletonMonoBehaviour<CombatBhv>.Instance.GetCurrentActor().m_ActorGuid;
				m_ActorInfoByGuid[currentActorGuid].SetAsSelectedGameObject();
			}
		}

		public void SetTorchTooltipActive(bool active)
		{
			if (active)
			{
				m_torchBhv.ShowTorchTooltip();
			}
			else
			{
				m_torchBhv.HideTorchTooltip();
			}
		}

		/// <summary>
		/// Only panels bound to a non-zero GUID whose actor is on the hero team are toggled; enemy
		/// panels keep their state.
		/// </summary>
		public void ToggleAlwaysInputSkill(bool active)
		{
			foreach (KeyValuePair<uint, ActorInfoUiBhv> entry in m_ActorInfoByGuid)
			{
				ActorInfoUiBhv actorInfo = entry.Value;
				if (actorInfo.ActorGuid != 0 && SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorInfo.ActorGuid).TeamIndex == BattleTeams.HERO_TEAM_INDEX)
				{
					actorInfo.ToggleMoreInfo(active);
				}
			}
		}

		public void ToggleBattleModifierTooltip(bool active)
		{
			// With no battle modifier the tooltip is never populated, so this returns without
			// touching it.
			if (SingletonMonoBehaviour<CombatBhv>.Instance.CurrentBattleModifier == null)
			{
				return;
			}
			if (active)
			{
				m_battleModifierTooltip.OnHoverStarted();
			}
			else
			{
				m_battleModifierTooltip.OnHoverStopped();
			}
		}

		/// <summary>
		/// While the character sheet is open the panels stop taking input, and closing it gives
		/// input back.
		/// </summary>
		private void HandleUiScreenWidgetToggle(EventOnUiScreenWidgetToggle evt)
		{
			if (evt.m_screenFocus == InputSystemBhv.InputFocus.CHARACTER_SHEET)
			{
				m_actorInfosCanvasGroup.interactable = !evt.m_opening;
			}
		}

		/// <summary>
		/// Calls OnRecycle on each panel before pooling it, then empties the map so GetActorInfo
		/// builds new panels later.
		/// </summary>
		private void DestroyActorInfos()
		{
			foreach (ActorInfoUiBhv actorInfo in m_ActorInfoByGuid.Values)
			{
				actorInfo.OnRecycle();
				m_ActorInfoPool.Recycle(actorInfo.gameObject);
			}
			m_ActorInfoByGuid.Clear();
		}

		/// <summary>
		/// Lookup only; returns null when no panel exists and never creates one.
		/// </summary>
		private ActorInfoUiBhv FindActorInfo(uint actorGuid)
		{
			m_ActorInfoByGuid.TryGetValue(actorGuid, out var actorInfo);
			return actorInfo;
		}

		/// <summary>
		/// Gets or lazily creates the panel for an actor. A new panel is created only when the GUID
		/// is in the actor library and its combat actor is Spawned; otherwise this returns null,
		/// which is why callers test the result.
		/// </summary>
		public ActorInfoUiBhv GetActorInfo(uint actorGuid)
		{
			ActorInfoUiBhv actorInfoUiBhv = FindActorInfo(actorGuid);
			if (actorInfoUiBhv == null && SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetHasLibraryKey(actorGuid))
			{
				CombatActorBhv combatActorBhv = QueryGetCombatActorBhv.Trigger(actorGuid).CombatActorBhv;
				if (combatActorBhv != null && combatActorBhv.SpawnState == CombatActorBhv.SpawnStates.Spawned)
				{
					GameObject actorInfoObject = m_ActorInfoPool.Spawn(m_actorInfosCanvasGroup.transform);
					((RectTransform)actorInfoObject.transform).anchoredPosition = Vector2.zero;
					actorInfoUiBhv = actorInfoObject.GetComponent<ActorInfoUiBhv>();
					actorInfoUiBhv.Populate(actorGuid);
					m_ActorInfoByGuid.Add(actorGuid, actorInfoUiBhv);
				}
			}
			return actorInfoUiBhv;
		}

		private void HandleBattleStartRound(EventBattleStartRound evt)
		{
			m_CurrentRound = evt.m_Round;
		}

		/// <summary>
		/// Turn list changes only raise a flag; the strip is rebuilt later by the presentation
		/// routine.
		/// </summary>
		private void HandleBattleAddTurn(EventBattleAddTurn evt)
		{
			m_RefreshTurns = true;
		}

		private void HandleBattleRemoveTurn(EventBattleRemoveTurn evt)
		{
			m_RefreshTurns = true;
		}

		/// <summary>
		/// After a language change, reloads the localized round title and has the torch redraw its
		/// value text.
		/// </summary>
		private void HandleEventLanguageFallbacksSet(EventLanguageFallbacksSet obj)
		{
			m_DataContextBhv.SetStringValue("round_title_label", Singleton<Localization>.Instance.GetString("combat_round_title"));
			m_torchBhv.UpdateCurrentTorchValue();
		}

		private void HandleEventActorChangeClass(EventActorChangeClass obj)
		{
			RefreshTurnOrderPortraits();
		}

		/// <summary>
		/// Summons can change wave progress, so the markers are rebuilt.
		/// </summary>
		private void HandleEventSummonProcessed(EventSummonProcessed obj)
		{
			AttemptToSetCombatMap();
		}

		/// <summary>
		/// Only user-driven selection restores full HUD alpha and may move focus. Focus goes to the
		/// panel of the first valid target when using a controller or when auto-highlight is asked
		/// for.
		/// </summary>
		private void HandleSkillSelectionChanged(EventSkillSelectionChanged evt)
		{
			if (evt.m_IsUserInput)
			{
				m_battleInfoCanvasGroup.alpha = 1f;
				m_actorInfosCanvasGroup.alpha = 1f;
				QuerySelectedSkillTargets querySelectedSkillTargets = QuerySelectedSkillTargets.Trigger(evt.m_ActorGuid, evt.m_SkillId);
				if ((SingletonMonoBehaviour<InputSystemBhv>.Instance.ActiveInputDevice == InputSystemBhv.InputDevice.CONTROLLER || evt.m_autohighlightTarget) && querySelectedSkillTargets != null && querySelectedSkillTargets.m_ValidTargetActorGuids.Count > 0 && m_ActorInfoByGuid.TryGetValue(querySelectedSkillTargets.m_ValidTargetActorGuids[0], out var targetActorInfo))
				{
					targetActorInfo.SetAsSelectedGameObject();
				}
			}
		}

		/// <summary>
		/// Entering combat reactivates the HUD and clears the previous battle's modifier icon,
		/// portraits and panels; other game modes are ignored.
		/// </summary>
		public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
		{
			if (enteringGameMode == GameModeType.COMBAT)
			{
				base.gameObject.SetActive(value: true);
				m_battleModifierIconGO.SetActive(value: false);
				ClearTurnOrder();
				DestroyActorInfos();
			}
		}

		private void HandleEventBattleStateChanged(EventBattleStateChanged evt)
		{
			m_DataContextBhv.SetStringValue("battle_state_label", evt.m_ToBattleState.ToString());
			// Retreat is allowed by default when the run's retreat chance is above zero;
			// IN_TURN_SELECT may override that below.
			bool canRetreat = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.RETREAT_CHANCE) > 0f;
			if (evt.m_ToBattleState == BattleState.START)
			{
				AttemptToSetCombatMap();
				m_CurrentRound = SingletonMonoBehaviour<CombatBhv>.Instance.CurrentRound;
				// The battle index passed on is the count already completed: with 5 total and 3
				// remaining it is 2.
				EventBattleBegin.Trigger(SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.TotalNumberOfBattles - SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.RemainingNumberOfBattles, SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.CurrentBattleConfiguration, SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.m_LoadedFrom, evt.m_ToBattleState == BattleState.LOAD);
				m_torchBhv.InitUI();
			}
			else if (evt.m_ToBattleState == BattleState.LOAD)
			{
				AttemptToSetCombatMap();
				RefreshActorInfos(forceNow: false);
				SingletonMonoBehaviour<CombatUiBhv>.Instance.SetBattleModifierIcon();
			}
			else if (evt.m_ToBattleState == BattleState.BEFORE_TURN)
			{
				m_RefreshTurns = true;
			}
			else if (evt.m_ToBattleState == BattleState.IN_TURN_SELECT)
			{
				ActorInstance currentActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(evt.m_CurrentActorActorGuid);
				if (currentActor != null)
				{
					// During selection, the acting actor's controller decides alone, replacing the
					// stat check, so retreat can be blocked on enemy turns even with a positive
					// chance.
					canRetreat = currentActor.Controller.GetIsInputValid();
				}
			}
			else if (evt.m_ToBattleState == BattleState.IN_TURN_PERFORM)
			{
				if (SingletonMonoBehaviour<CommonUiBhv>.Instance.IsCharacterSheetOpen)
				{
					// Acting hides the character sheet and clears every portrait's active-actor
					// highlight.
					SingletonMonoBehaviour<CommonUiBhv>.Instance.HideCharacterSheet();
				}
				for (int i = 0; i < m_TurnOrderObjects.Count; i++)
				{
					m_TurnOrderObjects[i].ClearActiveActorHighlights();
				}
			}
			// Applied on every state change, so the button always follows the latest state.
			m_RetreatButton.interactable = canRetreat;
			m_RetreatTooltip.SetInteractable(canRetreat);
		}

		/// <summary>
		/// Hold-style input: pressing opens the token glossary as a modal and remembers the UI
		/// focus; releasing closes it and restores that focus.
		/// </summary>
		private void HandleInputTokenReferenceView(string action, InputActionDelegateValues values)
		{
			if (values.m_performed)
			{
				m_tokenReferencePreviouslySelectedGameObject = EventSystem.current.currentSelectedGameObject;
				StartCoroutine(SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowTokenGlossary(ScreenStackBhv.Layer.Modal));
			}
			else if (values.m_canceled)
			{
				SingletonMonoBehaviour<CommonUiBhv>.Instance.HideTokenGlossary();
				EventSystem.current.SetSelectedGameObject(m_tokenReferencePreviouslySelectedGameObject);
			}
		}

		private void HandleEventCombatInputStateChanged(EventCombatInputStateChanged obj)
		{
			if (obj.InputState == SkillSelectionBhv.InputState.ACTOR_SELECT)
			{
				// Reorders and adds panels without marking them for refresh, so no refresh
				// animation runs.
				RefreshActorInfos(forceNow: false, markForRefresh: false);
			}
		}

		/// <summary>
		/// Maps each entered presentation state to HUD routines. Several beats can match one state,
		/// and each match queues its own routine with that beat's Priority. Nothing is queued while
		/// not playing or while the screen fader is black.
		/// </summary>
		public void OnCombatPresentationStateChange(CombatPresentationState enterState, CombatPresentationBhv combatPresentationBhv)
		{
			if (!Application.isPlaying || SingletonMonoBehaviour<ScreenFaderBhv>.Instance.IsBlack)
			{
				return;
			}
			switch (enterState)
			{
			case CombatPresentationState.INTRO:
				m_IsNewRound = true;
				m_battleModifierIconGO.SetActive(SingletonMonoBehaviour<CombatBhv>.Instance.CurrentBattleModifier != null);
				// The tooltip text is built when the tooltip starts, so it reflects the modifier
				// at that time.
				m_battleModifierTooltip.AddPostStartCallback(delegate
				{
					m_battleModifierTooltip.Populate(BuildBattleModifierDescription());
				});
				break;
			case CombatPresentationState.START_TURN:
				m_retreatAttempted = false;
				break;
			case CombatPresentationState.OUTRO:
			case CombatPresentationState.BOSS_OUTRO_BEGIN:
			case CombatPresentationState.BOSS_OUTRO_MIDDLE:
				base.gameObject.SetActive(value: false);
				break;
			}
			// Reads the round here, not from the event, so the transition shows the combat's
			// current round.
			if (m_NewRoundUiBeat.combatPresentationState == enterState)
			{
				m_CurrentRound = SingletonMonoBehaviour<CombatBhv>.Instance.CurrentRound;
				combatPresentationBhv.AddRoutine(new CombatPresentationRoutine(PlayRoundTransition(m_CurrentRound), "Play Round Transition", base.gameObject, m_NewRoundUiBeat.Priority));
			}
			if (m_TurnUIUpdateBeat.combatPresentationState == enterState)
			{
				m_RefreshTurns = true;
				combatPresentationBhv.AddRoutine(new CombatPresentationRoutine(PlayTurnOrderUpdate(), "Play Turn Order Update", base.gameObject, m_TurnUIUpdateBeat.Priority));
			}
			if (m_TurnStartSfxBeat.combatPresentationState == enterState)
			{
				combatPresentationBhv.AddRoutine(new CombatPresentationRoutine(PlayActorTurnStartSfx(), "Play Turn Start SFX", base.gameObject, m_TurnStartSfxBeat.Priority));
			}
			// Pauses pop text and freezes panel refresh; the queued PlayActorInfoRefresh removes
			// that pause and enables refresh again, so the two steps must stay paired.
			if (m_StartTurnShowsDotsBeat.combatPresentationState == enterState)
			{
				SingletonMonoBehaviour<PopTextManager>.Instance.AddPauseRequest(m_StartTurnShowsDotsBeat);
				SetActorInfoCanRefresh(canRefresh: false);
				combatPresentationBhv.AddRoutine(new CombatPresentationRoutine(PlayActorInfoRefresh(m_StartTurnShowsDotsBeat, waitForAnimations: true), "Refresh Actor Info for Start Turn UI", base.gameObject, m_StartTurnShowsDotsBeat.Priority));
			}
			// Inspector-configured refresh beats; pausePoptext decides whether pop text waits
			// until the refresh routine runs.
			foreach (BeatAnimationInfo beatAnimationInfo in m_ActorInfoRefreshBeats)
			{
				if (beatAnimationInfo.combatBeat.combatPresentationState == enterState)
				{
					if (beatAnimationInfo.pausePoptext)
					{
						SingletonMonoBehaviour<PopTextManager>.Instance.AddPauseRequest(beatAnimationInfo.combatBeat);
					}
					combatPresentationBhv.AddRoutine(new CombatPresentationRoutine(PlayActorInfoRefresh(beatAnimationInfo.combatBeat, beatAnimationInfo.waitForAnimation), "Refresh Actor Info", base.gameObject, beatAnimationInfo.combatBeat.Priority));
				}
			}
			if (m_AfterTurnActorInfoBeat.combatPresentationState == enterState)
			{
				combatPresentationBhv.AddRoutine(new CombatPresentationRoutine(PlayAfterTurn(), "Play End Of Turn", base.gameObject, m_AfterTurnActorInfoBeat.Priority));
			}
		}

		/// <summary>
		/// Same as the refresh-beat loop above but for state updates, with null checks because
		/// these entries are inspector data and the call may come without a presentation.
		/// </summary>
		public void OnCombatPresentationStateUpdate(CombatPresentationState state, CombatPresentationBhv combatPresentationBhv)
		{
			foreach (BeatAnimationInfo beatAnimationInfo in m_ActorInfoStateUpdateBeats)
			{
				if (beatAnimationInfo != null && !(combatPresentationBhv == null) && !(beatAnimationInfo.combatBeat == null) && beatAnimationInfo.combatBeat.combatPresentationState == state)
				{
					if (beatAnimationInfo.pausePoptext)
					{
						SingletonMonoBehaviour<PopTextManager>.Instance.AddPauseRequest(beatAnimationInfo.combatBeat);
					}
					combatPresentationBhv.AddRoutine(new CombatPresentationRoutine(PlayActorInfoRefresh(beatAnimationInfo.combatBeat, beatAnimationInfo.waitForAnimation), "Refresh Actor Info", base.gameObject, beatAnimationInfo.combatBeat.Priority));
				}
			}
		}

		private void HandleEventGameOver(EventGameOver obj)
		{
			base.gameObject.SetActive(value: false);
		}

		/// <summary>
		/// Answers the query only when a panel exists; otherwise the query is left unanswered.
		/// </summary>
		private void HandleQueryActorInfoUi(QueryActorInfoUi query)
		{
			if (m_ActorInfoByGuid.TryGetValue(query.m_ActorGuid, out var actorInfo))
			{
				query.SetFoundActorInfo(actorInfo);
			}
		}

		private void SetActorInfoCanRefresh(bool canRefresh)
		{
			foreach (ActorInfoUiBhv actorInfo in m_ActorInfoByGuid.Values)
			{
				actorInfo.CanRefresh = canRefresh;
			}
		}

		/// <summary>
		/// Marks every panel to refresh on its normal schedule, after the turn counts have changed.
		/// </summary>
		private void ReactivateUI()
		{
			foreach (ActorInfoUiBhv actorInfo in m_ActorInfoByGuid.Values)
			{
				actorInfo.MarkForRefresh(forceNow: false);
			}
		}

		/// <summary>
		/// Unspawning only flags the panel; it stays on screen until the next
		/// RecycleInactiveActorInfos. Spawning queues a refresh without waiting for animations,
		/// which also creates the new actor's panel.
		/// </summary>
		private void HandleEventSpawnCombatActor(EventSpawnCombatActor evt)
		{
			uint combatActorGuid = evt.CombatActorGuid;
			if (evt.SpawnState == CombatActorBhv.SpawnStates.Unspawned)
			{
				ActorInfoUiBhv actorInfoUiBhv = FindActorInfo(combatActorGuid);
				if ((bool)actorInfoUiBhv)
				{
					actorInfoUiBhv.SetShouldRemove();
				}
				else
				{
					RedDebug.LogWarning(TextBasedEditorPrefsBaseType.UI_TAG, $"Couldn't find {"ActorInfoUiBhv"} to remove ({combatActorGuid}).", base.gameObject);
				}
			}
			else if (evt.SpawnState == CombatActorBhv.SpawnStates.Spawned)
			{
				GetComponentInParent<CombatPresentationBhv>().AddRoutine(new CombatPresentationRoutine(PlayActorInfoRefresh(m_StartTurnShowsDotsBeat, waitForAnimations: false), "Refresh Actor Info for Start Turn UI", base.gameObject, m_StartTurnShowsDotsBeat.Priority));
			}
		}

		/// <summary>
		/// Returns false when the remaining order matches the last query element by element and it
		/// is not a new round. Otherwise it updates every panel's turn count and stores the new
		/// order. Example: last head 5, now [7, 9] mid-round gives active [5, 7, 9] and last active
		/// 7.
		/// </summary>
		private bool QueryTurnOrder(bool isNewRound)
		{
			List<uint> remainingTurnOrder = Assets.Code.Combat.Queries.QueryTurnOrder.Trigger().m_RemainingTurnOrder;
			bool orderChanged = false;
			// A null previous list gives a null count, which never equals an int, so the first
			// query always counts as a change.
			if (remainingTurnOrder.Count == m_lastQueriedTurnOrder?.Count)
			{
				for (int i = remainingTurnOrder.Count - 1; i > -1; i--)
				{
					if (remainingTurnOrder[i] != m_lastQueriedTurnOrder[i])
					{
						orderChanged = true;
						break;
					}
				}
			}
			else
			{
				orderChanged = true;
			}
			if (!orderChanged && !isNewRound)
			{
				return false;
			}
			CombatPresentationBhv combatPresentation = GetComponentInParent<CombatPresentationBhv>();
			for (int i = 0; i < combatPresentation.AllActors.Count; i++)
			{
				ActorInfoUiBhv actorInfo = GetActorInfo(combatPresentation.AllActors[i].GetActorGuid());
				if ((bool)actorInfo)
				{
					// Panels get the order before the previous actor is put in front, so the
					// counts only cover turns still to come.
					actorInfo.SetTurnsRemaining(remainingTurnOrder);
					actorInfo.MarkForRefresh(forceNow: false);
				}
			}
			m_activeTurnOrder = remainingTurnOrder;
			// Copied before the Insert, because m_activeTurnOrder is the queried list itself and
			// is changed below.
			m_lastQueriedTurnOrder = ListUtils.Copy(remainingTurnOrder);
			// Head taken before the insert; an empty order stores 0, so nothing is put in front
			// next time.
			uint headActorGuid = ((m_activeTurnOrder.Count <= 0) ? 0u : m_activeTurnOrder[0]);
			if (!isNewRound && m_lastActiveActorGuid != 0)
			{
				m_activeTurnOrder.Insert(0, m_lastActiveActorGuid);
			}
			m_lastActiveActorGuid = headActorGuid;
			return true;
		}

		/// <summary>
		/// Fills slots from the start of the active order. With 3 turns and 5 slots, slots 0–2 are
		/// populated and 3–4 hidden. A turn whose combat actor can't be found hides its slot but
		/// still uses it up.
		/// </summary>
		private void RefreshTurnOrderPortraits()
		{
			if (m_activeTurnOrder == null)
			{
				return;
			}
			int portraitCount = Mathf.Min(m_activeTurnOrder.Count, m_TurnOrderObjects.Count);
			int turnIndex = 0;
			for (int i = 0; i < m_TurnOrderObjects.Count; i++)
			{
				GameObject portraitObject = m_TurnOrderObjects[i].gameObject;
				if (i < portraitCount && turnIndex < m_activeTurnOrder.Count)
				{
					CombatActorBhv combatActorBhv = QueryGetCombatActorBhv.Trigger(m_activeTurnOrder[turnIndex]).CombatActorBhv;
					if (combatActorBhv == null)
					{
						portraitObject.SetActive(value: false);
					}
					else
					{
						portraitObject.SetActive(value: true);
						m_TurnOrderObjects[i].Populate(combatActorBhv);
					}
					turnIndex++;
				}
				else
				{
					portraitObject.SetActive(value: false);
				}
			}
		}

		/// <summary>
		/// Rewinds the director to the given timeline first, so the portraits are filled before it
		/// plays from frame zero.
		/// </summary>
		private void RefreshTurnOrder(PlayableAsset refreshTimeline)
		{
			ResetTurnOrderDirector(refreshTimeline);
			RefreshTurnOrderPortraits();
		}

		private void ClearTurnOrder()
		{
			ResetTurnOrderDirector(m_TransitionTimeline);
			for (int i = 0; i < m_TurnOrderObjects.Count; i++)
			{
				m_TurnOrderObjects[i].gameObject.SetActive(value: false);
			}
		}

		/// <summary>
		/// Sets the round label and tooltip, then plays the round timeline. With a battle end round
		/// of 6 and round 3, the label is "3/5" and 3 rounds are left, which picks the plural
		/// tooltip key. Round 5 also fires EventFinalRound. An end round of 0 means no limit and
		/// disables the tooltip.
		/// </summary>
		private IEnumerator PlayRoundTransition(int roundNum)
		{
			m_roundPlayableDirector.gameObject.SetActive(value: true);
			string roundLabel = roundNum.ToString();
			string tooltipText;
			QueryBattleEndAtRound queryBattleEndAtRound = QueryBattleEndAtRound.Trigger();
			if (queryBattleEndAtRound.m_Round != 0)
			{
				roundLabel = roundLabel + "/" + (queryBattleEndAtRound.m_Round - 1);
				m_RoundTooltipBhv.enabled = true;
				int roundsLeft = queryBattleEndAtRound.m_Round - roundNum;
				string tooltipFormat = Singleton<Localization>.Instance.GetString("combat_round_end_tooltip_label");
				if (roundsLeft > 1)
				{
					tooltipFormat = Singleton<Localization>.Instance.GetString(LocalizationUtil.GetPluralizationKey("combat_round_end_tooltip_label", roundsLeft));
				}
				tooltipText = string.Format(tooltipFormat, roundsLeft);
				m_RoundTooltipBhv.AddPostStartCallback(delegate
				{
					m_RoundTooltipBhv.Populate(tooltipText);
				});
				if (queryBattleEndAtRound.m_Round - 1 == roundNum)
				{
					EventFinalRound.Trigger();
				}
			}
			else
			{
				m_RoundTooltipBhv.enabled = false;
			}
			m_DataContextBhv.SetStringValue("round_number_label", roundLabel);
			// Pop text is held for one frame while the turn order clears and the round timeline
			// starts, then released.
			SingletonMonoBehaviour<PopTextManager>.Instance.AddPauseRequest(m_NewRoundUiBeat);
			ClearTurnOrder();
			yield return null;
			m_roundPlayableDirector.Play();
			// Set again so the next turn-order update treats this as a new round even if INTRO did
			// not run.
			m_IsNewRound = true;
			SingletonMonoBehaviour<PopTextManager>.Instance.RemovePauseRequest(m_NewRoundUiBeat);
			yield return m_NewRoundUiBeat.WaitForBeat();
		}

		/// <summary>
		/// Waits a frame, then rebuilds the strip only if QueryTurnOrder reports a change;
		/// otherwise it ends without playing the director or waiting on the beat.
		/// </summary>
		private IEnumerator PlayTurnOrderUpdate()
		{
			yield return null;
			m_RefreshTurns = false;
			if (QueryTurnOrder(m_IsNewRound))
			{
				if (m_IsNewRound)
				{
					RefreshTurnOrder(m_NewRoundTimeline);
					// Cleared after the new-round timeline is used, so later updates in this round
					// use the transition timeline.
					m_IsNewRound = false;
				}
				else
				{
					RefreshTurnOrder(m_TransitionTimeline);
				}
			}
			else
			{
				yield break;
			}
			ReactivateUI();
			m_TurnOrderDirector.Play();
			yield return m_TurnUIUpdateBeat.WaitForBeat();
		}

		/// <summary>
		/// Pairs with the AddPauseRequest made when this beat's routine was queued: it releases pop
		/// text and lets panels refresh again. It then waits for panel animations, or forces an
		/// immediate refresh when waitForAnimations is false.
		/// </summary>
		private IEnumerator PlayActorInfoRefresh(CombatBeat combatBeat, bool waitForAnimations)
		{
			SingletonMonoBehaviour<PopTextManager>.Instance.RemovePauseRequest(combatBeat);
			SetActorInfoCanRefresh(canRefresh: true);
			if (waitForAnimations)
			{
				yield return PlayActorInfoRefresh();
			}
			else
			{
				RefreshActorInfos(forceNow: true);
			}
			if (combatBeat != null)
			{
				yield return combatBeat.WaitForBeat();
			}
		}

		/// <summary>
		/// Runs after a turn: refreshes panels, waits for their animations, then holds until the
		/// after-turn beat finishes.
		/// </summary>
		private IEnumerator PlayAfterTurn()
		{
			yield return PlayActorInfoRefresh();
			yield return m_AfterTurnActorInfoBeat.WaitForBeat();
		}

		/// <summary>
		/// Waits one frame after marking refresh so animations can start, then waits on each panel
		/// in turn. Past the timeout, each frame a panel is still animating logs an error and
		/// forces its health bar. Flagged panels are recycled at the end.
		/// </summary>
		private IEnumerator PlayActorInfoRefresh()
		{
			RefreshActorInfos(forceNow: false);
			yield return null;
			float timeStartedWaiting = Time.time;
			foreach (ActorInfoUiBhv actorInfo in m_ActorInfoByGuid.Values)
			{
				while (actorInfo.IsAnimating)
				{
					if (m_AnimationWaitTimeout > 0f && Time.time - timeStartedWaiting > m_AnimationWaitTimeout)
					{
						Debug.LogError($"Timed out waiting for Actor Info UI animating for Actor GUID {actorInfo.ActorGuid}", actorInfo);
						actorInfo.ForceUpdateHealthBar();
					}
					yield return null;
				}
			}
			RecycleInactiveActorInfos();
		}

		/// <summary>
		/// Orders panels left to right: team 0 in reverse query order, then team 1 in query order.
		/// Example: team 0 [A, B] and team 1 [C, D] give B, A, C, D. Actors without a spawned
		/// combat actor get no panel and use no index.
		/// </summary>
		private void RefreshActorInfos(bool forceNow, bool markForRefresh = true)
		{
			int siblingIndex = 0;
			QueryTeamActors team0Actors = QueryTeamActors.Trigger(0, true);
			for (int i = team0Actors.m_TeamActorGuids.Count - 1; i >= 0; i--)
			{
				ActorInfoUiBhv actorInfo = GetActorInfo(team0Actors.m_TeamActorGuids[i]);
				if ((bool)actorInfo)
				{
					if (markForRefresh)
					{
						actorInfo.MarkForRefresh(forceNow);
					}
					actorInfo.transform.SetSiblingIndex(siblingIndex);
					siblingIndex++;
				}
			}
			QueryTeamActors team1Actors = QueryTeamActors.Trigger(1, true);
			for (int i = 0; i < team1Actors.m_TeamActorGuids.Count; i++)
			{
				ActorInfoUiBhv actorInfo = GetActorInfo(team1Actors.m_TeamActorGuids[i]);
				if ((bool)actorInfo)
				{
					if (markForRefresh)
					{
						actorInfo.MarkForRefresh(forceNow);
					}
					actorInfo.transform.SetSiblingIndex(siblingIndex);
					siblingIndex++;
				}
			}
			// Flagged panels are removed after reordering, and navigation is rebuilt last so it
			// matches the final layout.
			RecycleInactiveActorInfos();
			UiUtils.BuildNavigationFromLayoutTransformHorizontal(m_actorInfosCanvasGroup.transform);
		}

		/// <summary>
		/// Builds a new map rather than removing entries during the foreach, since changing a
		/// Dictionary while enumerating it throws.
		/// </summary>
		private void RecycleInactiveActorInfos()
		{
			Dictionary<uint, ActorInfoUiBhv> keptActorInfos = new Dictionary<uint, ActorInfoUiBhv>();
			foreach (KeyValuePair<uint, ActorInfoUiBhv> entry in m_ActorInfoByGuid)
			{
				if (entry.Value.GetShouldRemove())
				{
					m_ActorInfoPool.Recycle(entry.Value.gameObject);
				}
				else
				{
					keptActorInfos.Add(entry.Key, entry.Value);
				}
			}
			m_ActorInfoByGuid = keptActorInfos;
		}

		/// <summary>
		/// Assigning the asset, rewinding, stopping and evaluating shows the timeline's first frame
		/// without playing it.
		/// </summary>
		private void ResetTurnOrderDirector(PlayableAsset refreshTimeline)
		{
			m_TurnOrderDirector.playableAsset = refreshTimeline;
			m_TurnOrderDirector.time = 0.0;
			m_TurnOrderDirector.Stop();
			m_TurnOrderDirector.Evaluate();
		}

		/// <summary>
		/// Only the first click per turn reaches CombatBhv. A null result plays no sound; otherwise
		/// the success or failure sound plays.
		/// </summary>
		public void ButtonFuncAttemptRetreat()
		{
			if (!m_retreatAttempted)
			{
				m_retreatAttempted = true;
				bool? retreatSucceeded = SingletonMonoBehaviour<CombatBhv>.Instance.AttemptRetreat();
				if (retreatSucceeded.HasValue)
				{
					EventReference audioPath = ((!retreatSucceeded.Value) ? AudioPathsBhv.RetreatFailure : AudioPathsBhv.RetreatSuccess);
					SingletonMonoBehaviour<AudioMgr>.Instance.Play(audioPath);
				}
			}
		}

		private void SetRaycastEnabled(bool enabled)
		{
			foreach (CanvasGroup canvasGroup in m_CanvasGroups)
			{
				canvasGroup.blocksRaycasts = enabled;
			}
		}

		public void SerializedFieldValidationTest()
		{
		}

		/// <summary>
		/// Builds the tooltip as the localized modifier title, then the effect description and each
		/// non-empty buff description on its own line. Returns an empty string when there is no
		/// modifier.
		/// </summary>
		private string BuildBattleModifierDescription()
		{
			StringBuilder stringBuilder = new StringBuilder();
			BattleModifierDefinition currentBattleModifier = SingletonMonoBehaviour<CombatBhv>.Instance.CurrentBattleModifier;
			if (currentBattleModifier != null)
			{
				stringBuilder.Append(Singleton<Localization>.Instance.GetString("battle_modifier_tooltip_title_" + currentBattleModifier.m_Id));
				ActorDataEffects actorDataSkillEffects = currentBattleModifier.ActorDataSkillEffects;
				if (actorDataSkillEffects != null)
				{
					string description = ActorDataEffectDescription.GetDescription(actorDataSkillEffects, null, true);
					if (!string.IsNullOrEmpty(description))
					{
						stringBuilder.AppendLine();
						stringBuilder.Append(description);
					}
				}
				DataExternalBuffs actorDataExternalBuffs = currentBattleModifier.ActorDataExternalBuffs;
				if (actorDataExternalBuffs != null)
				{
					foreach (BuffDefinition buff in actorDataExternalBuffs.GetBuffs())
					{
						string buffDescription = BuffDescription.GetDescription(buff);
						if (!string.IsNullOrEmpty(buffDescription))
						{
							stringBuilder.AppendLine();
							stringBuilder.Append(buffDescription);
						}
					}
				}
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Debug overlay: only after initialization and with the battle test controls pref on, it
		/// writes the presentation state, the last battle state if present, the current routine
		/// and, optionally, the queued routines.
		/// </summary>
		protected override void Update()
		{
			if (!IsInitialized || !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_CONTROLS))
			{
				return;
			}
			string routineInfo = ((m_presentationBhv.CurrentPresentationRoutine != null) ? m_presentationBhv.CurrentPresentationRoutine.Info : "None");
			string debugInfo = "Current Presentation State: " + m_presentationBhv.CurrentPresentationState;
			if (m_presentationBhv.LastBattleState != null)
			{
				debugInfo = debugInfo + "\nLast Battle State: " + m_presentationBhv.LastBattleState.ToString() + "\nCurrent Routine: " + routineInfo;
			}
			else
			{
				debugInfo = debugInfo + "\nCurrent Routine: " + routineInfo;
			}
			if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_INFO_SHOW_QUEUED_ROUTINES))
			{
				debugInfo += "\nQueued Routines:";
				foreach (CombatPresentationRoutine queuedRoutine in m_presentationBhv.QueuedRoutines)
				{
					debugInfo = debugInfo + "\n" + queuedRoutine.Info;
				}
			}
			m_DataContextBhv.SetStringValue("debug_combat_info", debugInfo);
		}

		/// <summary>
		/// Rebuilds the battle progress markers. Wave progress shows 2 markers, with 1 complete
		/// once the wave queue is empty; otherwise the run's battle totals are used. A count of 1
		/// or less shows nothing.
		/// </summary>
		private void AttemptToSetCombatMap()
		{
			for (int i = 0; i < m_combatCompleteObjectsAdded.Count; i++)
			{
				m_combatsCompletePool.Recycle(m_combatCompleteObjectsAdded[i]);
				// Returned markers move to the end so they don't take the sibling slots the new
				// markers are placed into.
				m_combatCompleteObjectsAdded[i].transform.SetAsLastSibling();
			}
			m_combatCompleteObjectsAdded.Clear();
			int combatCount = 0;
			int completedCount = 0;
			QuerySummonController querySummonController = QuerySummonController.Query(BattleTeams.ENEMY_TEAM_INDEX);
			if (querySummonController.m_ShowWaveProgress)
			{
				combatCount = 2;
				completedCount = ((!querySummonController.m_HasWaveQueue) ? 1 : 0);
			}
			else if (SingletonMonoBehaviour<RunBhv>.HasInstance(false))
			{
				combatCount = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.TotalNumberOfBattles;
				completedCount = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.TotalNumberOfBattles - SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.RemainingNumberOfBattles;
			}
			if (combatCount <= 1)
			{
				return;
			}
			// The child indices name fixed slots in the marker prefab, and markers start at
			// sibling 1 so child 0 of the pool transform stays first.
			int siblingIndexFirstChild = 1;
			int combatCompleteIndex = 1;
			int combatCurrent = 2;
			int combatCompleteIconIndex = 3;
			for (int i = 0; i < combatCount; i++)
			{
				GameObject marker = m_combatsCompletePool.Spawn(m_combatsCompletePool.transform);
				// Example: 4 battles with 2 done. Markers 0 and 1 show complete in the inactive
				// color, marker 2 is current at full alpha in the active color, and marker 3 is
				// dimmed to 0.25 alpha in the inactive color.
				if (i < completedCount)
				{
					marker.transform.GetChild(combatCompleteIndex).gameObject.SetActive(value: true);
					marker.transform.GetChild(combatCurrent).gameObject.SetActive(value: false);
					marker.transform.GetChild(combatCompleteIconIndex).GetComponent<Image>().color = m_inactiveCombatColor;
				}
				else
				{
					marker.transform.GetChild(combatCompleteIndex).gameObject.SetActive(value: false);
					GameObject currentIndicator = marker.transform.GetChild(combatCurrent).gameObject;
					currentIndicator.SetActive(value: true);
					if (i == completedCount)
					{
						currentIndicator.SetAlpha(1f);
						marker.transform.GetChild(combatCompleteIconIndex).GetComponent<Image>().color = m_activeCombatColor;
					}
					else
					{
						currentIndicator.SetAlpha(0.25f);
						marker.transform.GetChild(combatCompleteIconIndex).GetComponent<Image>().color = m_inactiveCombatColor;
					}
				}
				marker.transform.SetSiblingIndex(i + siblingIndexFirstChild);
				m_combatCompleteObjectsAdded.Add(marker);
			}
		}

		public void ResetActorInfoCanvasGroupAlpha()
		{
			m_actorInfosCanvasGroup.alpha = 1f;
		}

		/// <summary>
		/// Plays the warning sound from two rounds before the battle end round onward: with an end
		/// round of 6, rounds 4 and later warn. This applies only when the battle configuration has
		/// a round limit.
		/// </summary>
		public void OnRoundStartAudioSignal()
		{
			CombatScenarioData combatScenarioData = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData;
			if (combatScenarioData == null)
			{
				Debug.LogError("Couldn't get CombatScenarioData for round start SFX.", base.gameObject);
				return;
			}
			EventReference audioPath = AudioPathsBhv.RoundStart;
			if (combatScenarioData.CurrentBattleConfiguration.m_RoundLimit > 0)
			{
				QueryBattleEndAtRound queryBattleEndAtRound = QueryBattleEndAtRound.Trigger();
				if (queryBattleEndAtRound.m_Round > 0 && m_CurrentRound >= queryBattleEndAtRound.m_Round - 2)
				{
					audioPath = AudioPathsBhv.RoundStartWarning;
				}
			}
			SingletonMonoBehaviour<AudioMgr>.Instance.Play(audioPath);
		}

		/// <summary>
		/// Hero turns, monster turns and monsters with a boss modifier each get their own sound;
		/// with no current actor it logs an error and plays nothing.
		/// </summary>
		private IEnumerator PlayActorTurnStartSfx()
		{
			ActorInstance actorInstance = SingletonMonoBehaviour<CombatBhv>.Instance.GetCurrentActor();
			if (actorInstance == null)
			{
				Debug.LogError("PlayActorTurnStartSfx(): no current actor available for turn start SFX.", base.gameObject);
				yield break;
			}
			EventReference audioPath = ((actorInstance.TeamIndex != BattleTeams.HERO_TEAM_INDEX) ? ((actorInstance.BossModifier == null) ? AudioPathsBhv.TurnMonster : AudioPathsBhv.TurnMonsterOrdained) : AudioPathsBhv.TurnHero);
			SingletonMonoBehaviour<AudioMgr>.Instance.Play(audioPath);
		}

		public void OnBossDisableUISignal()
		{
			base.gameObject.SetActive(value: false);
		}

		public void DebugWinCombat()
		{
			SingletonMonoBehaviour<CombatBhv>.Instance.ForceEndCombat(isForceComplete: true);
		}

		public void DebugLoseCombat()
		{
			SingletonMonoBehaviour<CombatBhv>.Instance.ForceEndCombat(isForceComplete: false);
		}

		public void DebugShowActorEditorWindow()
		{
			SingletonMonoBehaviour<CommonUiBhv>.Instance.ShowDebugCombatActorEditor();
		}

		public void ToggleGameObjectActive(GameObject go)
		{
			go.SetActive(!go.activeSelf);
		}

		/// <summary>
		/// Inspector entry tying a CombatBeat to how its panel refresh runs: whether to wait for
		/// panel animations and whether pop text is paused until the refresh routine starts.
		/// </summary>
		[Serializable]
		private class BeatAnimationInfo
		{
			[SerializeField]
			private CombatBeat m_combatBeat;

			[SerializeField]
			private bool m_waitForAnimation;

			[SerializeField]
			private bool m_pausePoptext;

			public CombatBeat combatBeat
			{
				get
				{
					return m_combatBeat;
				}
			}

			public bool waitForAnimation
			{
				get
				{
					return m_waitForAnimation;
				}
			}

			public bool pausePoptext
			{
				get
				{
					return m_pausePoptext;
				}
			}
		}
	}
}
