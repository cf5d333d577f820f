/*
 * Runs the visual side of combat. While combat mode is active, Update advances the battle state
 * machine in m_CombatBhv only when no presentation routine is running or queued. Each newly
 * entered or repeated battle state then queues prioritized coroutines: waits for actor animations,
 * spawns, skill playback and end-of-combat checks. Queued routines are sorted from high to low
 * priority and run one at a time through RunNextRoutine and AddRoutine_Internal, so
 * ArePresentationsStillRunning holds the battle back until the visuals catch up. Skill results
 * arrive by event and are grouped into SkillPresentationData records; RunSkill then zooms the
 * actors in, loads and plays a timeline, and fires animator triggers and FMOD audio through
 * ActivateSkill, either directly or when a timeline signal reaches OnNotify. The game-mode enter
 * and exit callbacks register and clear the listeners, actor map, system lists and routine queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;

using Assets.Code.ActOut;
using Assets.Code.ActOut.Events;
using Assets.Code.ActOut.Presentation;
using Assets.Code.Affinity;
using Assets.Code.Animation;
using Assets.Code.Audio;
using Assets.Code.Audio.Events;
using Assets.Code.Buff;
using Assets.Code.Bark;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.BattleModifier;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Presentation.Queries;
using Assets.Code.Combat.Presentation.ScriptableObjects;
using Assets.Code.Combat.Queries;
using Assets.Code.Combat.Signals;
using Assets.Code.CommonLogic;
using Assets.Code.Data;
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Gfx;
using Assets.Code.Loading;
using Assets.Code.Loading.Installers;
using Assets.Code.Loot;
using Assets.Code.Library;
using Assets.Code.Profile;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Skill.Events;
using static Assets.Code.Skill.SkillCalculation;
using Assets.Code.Source;
using Assets.Code.Tests;
using Assets.Code.UI;
using Assets.Code.UI.Managers;
using Assets.Code.UI.Queries;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Assets.Code.Video;
using Cinemachine;
using RedExternal;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Presentation
{
	/// <summary>
	/// The PlayableDirector on this object carries every skill, intro and death timeline. Both
	/// Initialize and MyPlayableDirector fetch it with GetComponent. The class also receives
	/// timeline signals (OnNotify) and game-mode transition callbacks.
	/// </summary>
	[RequireComponent(typeof(PlayableDirector))]
	public class CombatPresentationBhv : MonoBehaviour, INotificationReceiver, IGameModeEnterStart, IGameModeExitComplete, IGameModeExitAsyncPreStart, ICombatPresentationActorsSource, IMonobehaviourValidationTest, global::Code.EditorBroadcastOperations.IEditorExitingPlayMode
	{
		[HeaderAttribute("Timing")]
		[SerializeField] private int m_EndOfTurnBeat = 2;
		[SerializeField] private int m_EndOfTurnBeatPriority = 5;
		/// <summary>
		/// Upper bound in seconds for a single WaitForActorUpdates call. Once it is exceeded, an
		/// error is logged and the wait ends so the queue cannot stall forever. A value of zero or
		/// below turns the timeout off.
		/// </summary>
		[SerializeField] private float m_MaxTimeToWaitForActorUpdates = 10f;

		/// <summary>
		/// Pairs a zoom-in skill timeline with the camera offset behaviour used while it plays.
		/// RunSkill picks one through m_ZoomInConditionalTimelines.Evaluate, aims its offset at the
		/// performer and targets, and OnSkillEnded disables that offset again.
		/// </summary>
		[Serializable]
		public class TimelineSettings
		{
			[SerializeField] private PlayableAsset m_PlayableAsset = null;
			[SerializeField] private SkillCameraOffsetBhv m_SkillCameraOffset = null;

			public PlayableAsset playableAsset
			{
				get { return m_PlayableAsset; }
			}

			public SkillCameraOffsetBhv SkillCameraOffset
			{
				get { return m_SkillCameraOffset; }
			}
		}

		/// <summary>
		/// Concrete serializable subclass so the inspector can hold a list of conditional timeline
		/// mappings.
		/// </summary>
		[Serializable]
		public class ConditionalPlayable : ConditionalMapping<TimelineSettings>
		{
		}

		/// <summary>
		/// Owner of the battle logic. UpdateBattleStateMachine calls MoveNext on it, and other code
		/// reads its current actor, its loading flags and whether it was restored from a save.
		/// </summary>
		[SerializeField] private CombatBhv m_CombatBhv;

		[HeaderAttribute("Transitions")]
		[SerializeField] private UnityEngine.Playables.PlayableAsset m_DefaultIntroTimeline;
		/// <summary>
		/// Results scene used for ordinary battles; WaitForCombatStart picks between this and the
		/// hero-story variant below and loads the chosen one additively.
		/// </summary>
		[SerializeField][SceneDropdown] private string m_CombatResultsScene;
		[SerializeField][SceneDropdown] private string m_CombatResultsHeroStoryScene;
		/// <summary>
		/// Director for the boss-defeated UI. It is started either by EventPlayBossEndUI or by
		/// BossEndUI after the configured delay, and BossEndUI waits until it stops playing.
		/// </summary>
		[SerializeField] private PlayableDirector m_bossEndDirector;

		/// <summary>
		/// Candidate zoom-in timelines. Initialize wraps them in a CombatConditional that picks one
		/// per skill from the results, and it deactivates each camera offset object up front.
		/// </summary>
		[HeaderAttribute("Skills")]
		[SerializeField] private List<ConditionalPlayable> m_ZoomInTimelines;
		/// <summary>
		/// The next four assets are the arena timelines for in-line skills, chosen by
		/// SetArenaTimelineByInLineSkill from whether the skill is an item and whether it is
		/// friendly.
		/// </summary>
		[SerializeField] private TimelineAsset m_FriendlyItemTimeline;
		[SerializeField] private TimelineAsset m_AttackItemTimeline;
		[SerializeField] private TimelineAsset m_FriendlyInLineTimeline;
		[SerializeField] private TimelineAsset m_AttackInLineTimeline;
		/// <summary>
		/// Timeline and camera offset that PlayDeathsInZoomIn plays when an actor dies with the
		/// InLineZoomIn death presentation.
		/// </summary>
		[SerializeField] private TimelineAsset m_DeathFromInLineZoomInTimeline;
		[SerializeField] private SkillCameraOffsetBhv m_DeathFromInLineZoomInSkillCameraOffset;

		[HeaderAttribute("Resource")]
		[SerializeField] private ResourceDatabaseBattleModifier m_ResourceDatabaseBattleModifier;

		/// <summary>
		/// Current presentation state. SetPresentationState changes it and broadcasts the change;
		/// OnGameModeEnterStart resets it directly to PRE_INTRO without broadcasting.
		/// </summary>
		private CombatPresentationState m_CurrentState = CombatPresentationState.PRE_INTRO;

		/// <summary>
		/// Whenever the presentation enters this beat's state, SetPresentationState queues
		/// RefreshActorSorting at the beat's priority.
		/// </summary>
		[SerializeField]
		private CombatBeat m_RefreshSortingBeat;

		[HeaderAttribute("UI")]
		[SerializeField] private ScriptableFloatParameter m_CombatUiAlphaParameter = null;
		/// <summary>
		/// Spawns the deathblow or execution graphic during PlayDeathsInZoomIn.
		/// </summary>
		[SerializeField]
		private DeathStampSpawnerBhv m_DeathStampSpawner;

		/// <summary>
		/// A return sound waiting to be played when a zoom-in skill ends. PrepareActorZoomOutSfx
		/// queues it, and the zoom-out signal handlers play and remove it. Its flags decide which
		/// signal handles it.
		/// </summary>
		[Serializable]
		public class ZoomOutSfx
		{
			public readonly FMODUnity.EventReference m_eventRef;
			public readonly uint m_actorGuid;
			public readonly Transform m_transform;
			public readonly bool m_isRiposteReturn;
			public readonly bool m_isActorAssisting;
			/// <summary>
			/// The only mutable flag. PrepareActorZoomOutSfx sets it when an act-out from the same
			/// team is prepared later, so the entry is played by the act-out return path and not as
			/// a plain skill return.
			/// </summary>
			public bool m_isActorAssisted;

			public ZoomOutSfx(FMODUnity.EventReference eventRef, uint actorGuid, Transform transform, bool isRiposteReturn, bool isActorAssisting)
			{
				m_eventRef = eventRef;
				m_actorGuid = actorGuid;
				m_transform = transform;
				m_isRiposteReturn = isRiposteReturn;
				m_isActorAssisting = isActorAssisting;
			}
		}
		/// <summary>
		/// Remembers a hurt voice instance per actor. HandleActorHurtSfx uses it to avoid stacking
		/// a second hurt line, and a riposte by that actor can stop the line before its use sound
		/// plays.
		/// </summary>
		[Serializable]
		public class ActorHurtSfx
		{
			public readonly uint m_actorGuid;
			public readonly FMOD.Studio.EventInstance m_eventInst;

			public ActorHurtSfx(uint actorGuid, FMOD.Studio.EventInstance eventInst)
			{
				m_actorGuid = actorGuid;
				m_eventInst = eventInst;
			}
		}
		/// <summary>
		/// Maps an act-out id to an audio override. Lookups use Array.Find on the act-out
		/// definition id.
		/// </summary>
		[Serializable]
		public class ActOutSfx
		{
			public string m_actOutId;
			public FMODUnity.EventReference m_eventRef;
		}
		[HeaderAttribute("Audio")]
		[SerializeField] private ActOutSfx[] m_ActOutCostnerSfxs;
		[SerializeField] private ActOutSfx[] m_ActOutDoubleStrikeSfxs;
		/// <summary>
		/// Pending zoom-out return sounds. ClearSkill logs an error and empties the list if any are
		/// still present when a skill is cleared.
		/// </summary>
		private List<ZoomOutSfx> m_ZoomOutSfxs = new List<ZoomOutSfx>();
		/// <summary>
		/// Last act-out chosen, set from EventActOutSelected. It adds the act-out target to the
		/// presentation and selects act-out-specific double-strike and guard sounds.
		/// </summary>
		private ActOutQueueElement m_LastActOut;
		private List<ActorHurtSfx> m_ActorHurtSfxs = new List<ActorHurtSfx>();

		/// <summary>
		/// Chain of follow-up battles. SetNextGameMode starts another combat only when this list is
		/// set and m_NextBattleConfigurationIndex is inside it, so -1 means no follow-up.
		/// </summary>
		private IReadOnlyList<BattleConfigurationDefinition> m_NextBattleConfigurations = null;
		private IReadOnlyList<LootPreRoll> m_NextLootPreRolls = null;
		private int m_NextBattleConfigurationIndex = -1;
		
		/// <summary>
		/// Result of the finished battle from EventBattleResult. It is read by CheckForEndOfCombat,
		/// BossEndUI and SetupCombatResults.
		/// </summary>
		private BattleResult m_LastBattleResult = null;

		// Variable dedicated to the end sequence Dictionaries
		private CombatConditional<TimelineSettings> m_ZoomInConditionalTimelines;
		/// <summary>
		/// Scenario handed to RunBhv.ClearCombatScenario when combat mode exits; null means no
		/// chained scenario.
		/// </summary>
		private CombatScenarioData m_NextCombatScenarioData;
		
		// Debug variables
		private int m_AutomatedBattleConfigurationTestIndex = 1; // first config will be spawned automatically so begin with the second

		/// <summary>
		/// Set once the boss end director has been started, so BossEndUI only waits instead of
		/// playing it a second time.
		/// </summary>
		private bool m_HasStartedBossEndUI;
		/// <summary>
		/// Gate for Update: true only between entering and exiting the combat game mode.
		/// </summary>
		private bool m_IsCombatGameMode = false;
		/// <summary>
		/// m_IsBattleFinished comes from the battle result event, while m_IsEndOfCombatStarted lets
		/// the body of CheckForEndOfCombat run once even though several check routines get queued.
		/// </summary>
		private bool m_IsBattleFinished = false;
		private bool m_IsEndOfCombatStarted = false;
		/// <summary>
		/// True at battle start and at every round start after the first; OnEnterState(BEFORE_TURN)
		/// consumes it to play the new-round state once.
		/// </summary>
		private bool m_IsNewRound = true;

		/// <summary>
		/// Bit flags choosing which parts ActivateSkill runs. When a timeline carries an index-0
		/// ActivateSkillSignal, RunSkill passes Audio and SetAnimatorTriggers and OnNotify later
		/// passes ActivateSystems, so each part runs exactly once.
		/// </summary>
		[Flags]
		public enum ActivateSkillOptions
		{
			ActivateSystems = 1,
			Audio = 2,
			SetAnimatorTriggers = 4
		}

		private void Awake()
		{
			// Registers with InstallerRegister for this object's lifetime; OnDestroy removes the
			// reference.
			InstallerRegister.AddReference(this);
		}

		private void OnDestroy()
		{
			InstallerRegister.RemoveReference(this);
		}

		/// <summary>
		/// Unity coroutine wrapping the routine now running. Non-null means
		/// IsRunningPresentationCoroutine, which blocks both battle progress and exiting the game
		/// mode.
		/// </summary>
		private Coroutine m_CurrentCoroutine;
		/// <summary>
		/// A RunSkill coroutine that SetSkillRecoverySequence detached from the queue. It keeps
		/// finishing in the background while later routines run. RunSkill, PlayDeathsInZoomIn and
		/// ClearSkill finish or stop it.
		/// </summary>
		private Coroutine m_RecoveringSkillCoroutine;
		private DepthSorterBhv m_DepthSorterBhv;

		/// <summary>
		/// Countdown set by OnSkillRecovery in the automated coverage test. While it is positive,
		/// Update freezes the timeline and skips the state machine.
		/// </summary>
		private float m_StateTransitionPauseTimer;
		/// <summary>
		/// Set by AddRoutine so the next Update re-sorts the queue before it may start a routine.
		/// </summary>
		private bool m_AreCoroutinesAreUnsorted = true;

		/// <summary>
		/// Live combat actors keyed by actor guid. WaitForCombatStart fills it, spawn events update
		/// it, and RemoveActor removes entries. Most lookups index it directly, so a missing guid
		/// throws.
		/// </summary>
		private readonly Dictionary<uint, CombatActorBhv> m_CombatActorsMap = new Dictionary<uint, CombatActorBhv>();
		
		// This is populated at runtime. In editor, it is just populated when requested
		private List<CombatActorBhv> m_combatActorBhvs = new List<CombatActorBhv>(8);

		/// <summary>
		/// Actors taking part in the current skill presentation. As a set, re-adding an actor
		/// changes nothing; ClearSkill empties it.
		/// </summary>
		private readonly HashSet<CombatActorBhv> m_CurrentPresentationActors = new HashSet<CombatActorBhv>();

		/// <summary>
		/// Pending routines. After Update sorts them, index 0 holds the highest priority and is the
		/// next one RunNextRoutine starts.
		/// </summary>
		private readonly List<CombatPresentationRoutine> m_QueuedRoutines = new List<CombatPresentationRoutine>();

		/// <summary>
		/// Receivers for presentation state changes. WaitForCombatStart collects them from children
		/// and arena scenes, and spawn and remove events add and drop per-actor components.
		/// </summary>
		private List<IOnCombatPresentationStateChange> m_CombatPresentationStateChangeSystems = new List<IOnCombatPresentationStateChange>();
		private List<IOnCombatPresentationStateUpdate> m_CombatPresentationStateUpdateSystems = new List<IOnCombatPresentationStateUpdate>();

		/// <summary>
		/// Presentations for the skill being played, indexed by PresentationIndex.
		/// HandleSkillFinalizeResults builds the queued list, and RunSkill moves it into the
		/// current list.
		/// </summary>
		private readonly List<SkillPresentationData> m_CurrentSkillPresentations = new List<SkillPresentationData>(3);
		private readonly List<SkillPresentationData> m_QueuedSkillPresentations = new List<SkillPresentationData>(3);
		/// <summary>
		/// Presentation last passed to ActivateSkill. RunSkill sets it to -1 before activation; it
		/// is read by the performer query and the guard audio signal.
		/// </summary>
		private int m_CurrentSkillIndex;
		/// <summary>
		/// These system lists stay null until WaitForCombatStart fills them, so skill playback must
		/// not start before that routine has run.
		/// </summary>
		private List<IOnSkillPresentation> m_SkillPresentationSystems = null;
		private List<IOnSkillTimelineLoaded> m_SkillTimelineLoadedSystems = null;
		private List<ISkillActivated> m_SkillActivatedSystems = null;

		/// <summary>
		/// Armed when a zoom-out sound is prepared; OnActorRiposteZoomOutAudioSignal plays the
		/// skill-return whoosh once and disarms it.
		/// </summary>
		private bool m_ShouldPlayRiposteSkillReturnWhooshSfx;
		/// <summary>
		/// Handle to the performer's skill use sound, kept so a riposte hit can cut off the
		/// previous use sound.
		/// </summary>
		private FMOD.Studio.EventInstance m_PerformerSkillUseSfxInst;

		/// <summary>
		/// Beat groups loaded in Initialize. Each CombatBeatWait in a group whose state is entered
		/// becomes a queued wait routine.
		/// </summary>
		private IList<CombatBeatGroup> m_CombatBeatGroups;

		// Hack: This is used to determine which direction to move when some are knocked out
		private IReadOnlyList<uint> m_PostPerformerMoveRanks = null;
		/// <summary>
		/// Team indexes whose whole team dies in the current skill. ActivateSkill passes membership
		/// to StartKill, and ClearSkill resets the list.
		/// </summary>
		private IReadOnlyList<int> m_KilledCompleteTeamIndexes = null;

		private PlayableDirector m_PlayableDirector;
		/// <summary>
		/// Lazy accessor for paths that can run before Initialize sets m_PlayableDirector, such as
		/// editor or debug calls and the death zoom-in.
		/// </summary>
		private PlayableDirector MyPlayableDirector
		{
			get
			{
				if (m_PlayableDirector == null)
				{
					m_PlayableDirector = GetComponent<PlayableDirector>();
				}

				return m_PlayableDirector;
			}
		}

		private string m_CurrentCombatResultsScene;
		/// <summary>
		/// Volumes under this object. ResetPostProcessing zeroes their weights before each skill
		/// and at combat end.
		/// </summary>
		private Volume[] m_PostProcessingVolumes;

		/// <summary>
		/// Systems that can hold the battle state machine. They are taken only from children, and
		/// the list is null until WaitForCombatStart. It is safe to iterate in Update because that
		/// routine stays queued or running until it has assigned the list.
		/// </summary>
		private List<IHoldPresentationOnBattleState> m_HoldPresentationOnBattleStateChangeSystems = null;
		private ActOutPresentationBhv m_ActOutPresentationSystem;
		/// <summary>
		/// Settings for the last evaluated zoom-in timeline. RunSkill aims its camera offset at the
		/// actors, and OnSkillEnded disables it.
		/// </summary>
		private TimelineSettings m_CurrentTimelineSettings;

		/// <summary>
		/// Both fields are set by Initialize, so a second Start or Initialize call returns early.
		/// </summary>
		private bool IsInitialized
		{
			get { return m_PlayableDirector != null && m_ZoomInConditionalTimelines != null; }
		}

		private bool IsRunningPresentationCoroutine
		{
			get
			{
				return m_CurrentCoroutine != null;
			}
		}

		/// <summary>
		/// Battle state seen on the previous step. UpdateBattleStateMachine compares MoveNext
		/// against it to choose between OnEnterState and OnUpdateState.
		/// </summary>
		public BattleState LastBattleState { get; private set; } = BattleState.LOAD;

		// Need to track if something is playing for HUD logic. If a combat presentation has a long wait,
		// the game should not try to show something like a player selection until it can take the next action
		public bool ArePresentationsStillRunning { get { return (IsRunningPresentationCoroutine || m_QueuedRoutines.Count > 0); } }

		// Some UI elements like the pause menu should not be available if the presentation has the potential
		// to take a long time. (With the exception of an act out, but that's an exception at the UI level)
		public bool IsUIRolloverBlocked
		{
			// Only the running routine counts here; queued routines that disable rollovers have no
			// effect until they start.
			get { return CurrentPresentationRoutine != null && CurrentPresentationRoutine.DisableUIRollovers; }
		}

		// This is only public for debugging purposes so coroutines can be inspected in QA
		public CombatPresentationRoutine CurrentPresentationRoutine { get; private set; } = null;
		/// <summary>
		/// Exposes the live queue rather than a copy.
		/// </summary>
		public IReadOnlyList<CombatPresentationRoutine> QueuedRoutines { get { return m_QueuedRoutines; } }

		public CombatPresentationState CurrentPresentationState
		{
			get { return m_CurrentState; }
		}

		private void Start()
		{
			Initialize();
		}

		/// <summary>
		/// Prepares the component once. It destroys ActorBhv children left in the scene, clears any
		/// saved director asset, caches volumes and the depth sorter, builds the conditional
		/// timeline picker and loads every CombatBeatGroup synchronously. WaitForCompletion blocks
		/// the frame until Addressables finishes.
		/// </summary>
		private void Initialize()
		{
			if (IsInitialized)
			{
				return;
			}

			// Don't save these
			ActorBhv[] actorsToClear = GetComponentsInChildren<ActorBhv>(true);
			foreach (ActorBhv actorBhv in actorsToClear)
			{
				Destroy(actorBhv.gameObject);
			}

			// Clear any saved timeline state
			m_PlayableDirector = GetComponent<PlayableDirector>();
			// Hold keeps the last timeline frame applied after playback ends instead of snapping
			// back to the start.
			m_PlayableDirector.extrapolationMode = DirectorWrapMode.Hold;
			m_PlayableDirector.playableAsset = null;
			m_PostProcessingVolumes = GetComponentsInChildren<UnityEngine.Rendering.Volume>();

			SerializedFieldValidationTest();

			ParametersBhv actParametersBhv = GetComponentInParent<ParametersBhv>();

			m_ZoomInConditionalTimelines = new CombatConditional<TimelineSettings>(actParametersBhv, m_ZoomInTimelines);
			foreach (ConditionalPlayable conditionalPlayable in m_ZoomInTimelines)
			{
				// Camera offset objects start inactive; each is enabled only while its timeline
				// plays.
				conditionalPlayable.Value.SkillCameraOffset.gameObject.SetActive(false);
			}

			// Find the depth sorter setting object
			m_DepthSorterBhv = GetComponentInChildren<DepthSorterBhv>(true);

			// Load combat beats
			m_CombatBeatGroups = Addressables.LoadAssetsAsync<CombatBeatGroup>("CombatBeats", null).WaitForCompletion();
			// Null entries are only reported, not removed, so SetPresentationState would still
			// meet them in the loop.
			for (int i = m_CombatBeatGroups.Count - 1; i > -1; --i)
			{
				if (m_CombatBeatGroups[i] == null) 
				{
					Debug.LogError("Failed to load a CombatBeatGroup asset from the CombatBeats folder. Do not expect combat to work. Try reimporting the folder", this);
				}
			}

			m_IsEndOfCombatStarted = false;
		}

		/// <summary>
		/// In this file it is only assigned on entering combat mode, where it is reset to
		/// PRE_INTRO.
		/// </summary>
		public CombatPresentationState NextPresentationState { get; private set; } = CombatPresentationState.PRE_INTRO;
		public ICombatResultsPresentation RegisteredCombatResultsPresentation { get; set; }

		/// <summary>
		/// At runtime this refills and returns one shared list built from the actor map, so a later
		/// call overwrites what an earlier caller holds. CheckForEndOfCombat and RunSkill copy it
		/// with ToArray before yielding. Outside play mode it searches children, including inactive
		/// ones.
		/// </summary>
		public IReadOnlyList<CombatActorBhv> AllActors
		{
			get
			{
				// If it's runtime we can ignore the editor side behavior, which can find hidden objects.
				// Using the map avoids a lot of GameObject.GetComponentInChildren calls at runtime
				if (Application.isPlaying)
				{
					m_combatActorBhvs.Clear();
					foreach (CombatActorBhv combatActorBhv in m_CombatActorsMap.Values)
					{
						m_combatActorBhvs.Add(combatActorBhv);
					}

					return m_combatActorBhvs;
				}

				return new List<CombatActorBhv>(GetComponentsInChildren<CombatActorBhv>(true));
			}
		}

		/// <summary>
		/// Called from OnGameModeEnterStart. Battle results are registered with priority
		/// CHECK_FOR_END_OF_COMBAT_PRIORITY and spawns with 1000; every listener added here is
		/// removed in RemoveEventListeners.
		/// </summary>
		private void AddEventListeners()
		{
			EventManager.AddListener<EventActOutSelected>(HandleActOutSelected);
			EventManager.AddListener<EventBattleResult>(HandleBattleResult, false, CHECK_FOR_END_OF_COMBAT_PRIORITY);
			EventManager.AddListener<EventBattleStartRound>(HandleBattleStartRound);
			EventManager.AddListener<EventSkillFinalizeResults>(HandleSkillFinalizeResults);
			EventManager.AddListener<EventSpawnCombatActor>(HandleSpawnCombatActor, false, 1000);
			EventManager.AddListener<EventActorDeath>(HandleEventActorDeath);
			EventManager.AddListener<EventActorRemove>(HandleEventActorRemove);
			EventManager.AddListener<EventPlayBossEndUI>(HandleEventPlayBossEndUI);
			EventManager.AddListener<EventCombatPresentationStateRequest>(HandleCombatPresentationStateRequest);
			EventManager.AddListener<QueryCombatPresentationPerformer>(HandleQueryCombatPresentationPerformer);
			EventManager.AddListener<QueryCombatPresentationState>(HandleQueryCombatPresentationState);
			EventManager.AddListener<QueryCurrentSkillPresentationData>(HandleQueryCurrentSkillPresentationData);
			EventManager.AddListener<QueryIsCombatPresenting>(HandleQueryIsCombatPresenting);
			EventManager.AddListener<QueryIsPauseMenuBlocked>(HandleQueryIsPauseMenuBlocked);
			EventManager.AddListener<QueryAreAnyActorsInZoomIn>(HandleQueryAreAnyActorsInZoomIn);
		}

		/// <summary>
		/// Runs on leaving combat mode and when the editor leaves play mode, so handlers do not
		/// outlive the session.
		/// </summary>
		private void RemoveEventListeners()
		{
			EventManager.RemoveListener<EventActOutSelected>(HandleActOutSelected);
			EventManager.RemoveListener<EventBattleResult>(HandleBattleResult);
			EventManager.RemoveListener<EventBattleStartRound>(HandleBattleStartRound);
			EventManager.RemoveListener<EventSkillFinalizeResults>(HandleSkillFinalizeResults);
			EventManager.RemoveListener<EventSpawnCombatActor>(HandleSpawnCombatActor);
			EventManager.RemoveListener<EventActorDeath>(HandleEventActorDeath);
			EventManager.RemoveListener<EventActorRemove>(HandleEventActorRemove);
			EventManager.RemoveListener<EventPlayBossEndUI>(HandleEventPlayBossEndUI);
			EventManager.RemoveListener<EventCombatPresentationStateRequest>(HandleCombatPresentationStateRequest);
			EventManager.RemoveListener<QueryCombatPresentationPerformer>(HandleQueryCombatPresentationPerformer);
			EventManager.RemoveListener<QueryCombatPresentationState>(HandleQueryCombatPresentationState);
			EventManager.RemoveListener<QueryCurrentSkillPresentationData>(HandleQueryCurrentSkillPresentationData);
			EventManager.RemoveListener<QueryIsCombatPresenting>(HandleQueryIsCombatPresenting);
			EventManager.RemoveListener<QueryIsPauseMenuBlocked>(HandleQueryIsPauseMenuBlocked);
			EventManager.RemoveListener<QueryAreAnyActorsInZoomIn>(HandleQueryAreAnyActorsInZoomIn);
		}

		public void OnEditorExitingPlayMode()
		{
			RemoveEventListeners();
		}

		private void HandleActOutSelected(EventActOutSelected evt)
		{
			m_LastActOut = evt.m_ActOutQueueElement;
		}

		/// <summary>
		/// Only records the result; CheckForEndOfCombat or the INACTIVE state reacts to it later,
		/// once the turn has finished presenting.
		/// </summary>
		private void HandleBattleResult(EventBattleResult eventBattleResult)
		{
			m_IsBattleFinished = true;
			m_LastBattleResult = eventBattleResult.m_BattleResult;
		}

		private void HandleBattleStartRound(EventBattleStartRound evt)
		{
			// Don't show a round transition for the first round
			if (evt.m_Round == 1)
			{
				return;
			}

			// Consumed by OnEnterState(BEFORE_TURN), which switches to NEW_ROUND and then clears
			// the flag.
			m_IsNewRound = true;
		}

		/// <summary>
		/// Turns one skill's results into presentations. The main skill becomes presentation 0. Any
		/// TARGET, RIPOSTE_TARGET or ACT_OUT_TARGET result whose skill id differs from the latest
		/// presentation starts a new one at the next index. Example: results [TARGET skill A,
		/// RIPOSTE_TARGET skill B] give presentation 0 for A and presentation 1 for B.
		/// Additional-effect results attach to the latest presentation, and other result types are
		/// ignored.
		/// </summary>
		private void HandleSkillFinalizeResults(EventSkillFinalizeResults skillFinalizeResultsEvent)
		{
			m_PostPerformerMoveRanks = skillFinalizeResultsEvent.PreCalculatedPostPerformerMoveActorGuids;
			m_KilledCompleteTeamIndexes = skillFinalizeResultsEvent.KilledCompleteTeamIndexes;
			SkillPresentationData skillPresentationData = AddSkillPresentation(skillFinalizeResultsEvent.m_PerformerGuid, 0, skillFinalizeResultsEvent.m_SkillId);

			foreach (ActorResult result in skillFinalizeResultsEvent.m_ActorResults)
			{
				if (result.m_Type == ResultType.ADDITIONAL_EFFECTS)
				{
					skillPresentationData.AddAdditionalResult(result);
				}
				else if (result.m_Type == ResultType.TARGET 
				         || result.m_Type == ResultType.RIPOSTE_TARGET 
				         || result.m_Type == ResultType.ACT_OUT_TARGET)
				{
					// Only the latest presentation is compared, so a sequence A, B, A produces
					// three presentations rather than reusing the first.
					if (result.m_SkillId != skillPresentationData.SkillId)
					{
						skillPresentationData = AddSkillPresentation(
							result.m_PerformerActorGuid, 
							skillPresentationData.PresentationIndex + 1, 
							result.m_SkillId);
					}

					// The target must already be in m_CombatActorsMap; the dictionary indexer
					// throws otherwise.
					CombatActorBhv targetActor = m_CombatActorsMap[result.m_TargetActorGuid];
					// A result where the performer targets itself is added with a null actor, so
					// the performer is not treated as a separate target.
					if (targetActor.GetActorGuid() == result.m_PerformerActorGuid && result.IsSelfTargeting)
					{
						targetActor = null;
					}

					skillPresentationData.AddResult(result, targetActor);
				}
			}
		}

		/// <summary>
		/// Routines run from highest to lowest priority, so -1000 puts end-of-combat checks after
		/// everything else queued, and -1 puts zoom-in deaths just after zero-priority routines.
		/// </summary>
		private const int CHECK_FOR_END_OF_COMBAT_PRIORITY = -1000;
		private const int PRIORITY_PLAY_DEATH_IN_ZOOM_IN = -1;
		private const float DEFAULT_TIMELINE_LENGTH = 2.5f;
		/// <summary>
		/// Seconds the retreat presentation pauses before the end-of-combat check.
		/// </summary>
		private const float RETREAT_DELAY = 0.5f;
		/// <summary>
		/// Seconds the coverage test freezes between a skill's recovery and the next routine.
		/// </summary>
		private const float AUTOMATED_TEST_STATE_TRANSITION_PAUSE_TIME = 0.5f;
		/// <summary>
		/// WaitingToSpawn registers or replaces the actor under its guid and adds its state-change
		/// components, skipping any already listed. Unspawned removes the entry only when the
		/// mapped instance is the same object, so a newer actor reusing the guid stays. Other spawn
		/// states are ignored.
		/// </summary>
		private void HandleSpawnCombatActor(EventSpawnCombatActor eventSpawnCombatActor)
		{
			if (eventSpawnCombatActor.SpawnState == CombatActorBhv.SpawnStates.WaitingToSpawn)
			{
				m_CombatActorsMap[eventSpawnCombatActor.CombatActorGuid] = eventSpawnCombatActor.SpawnedActorBhv;
				IOnCombatPresentationStateChange[] presentationStateChangeUpdates = eventSpawnCombatActor.SpawnedActorBhv.GetComponentsInChildren<IOnCombatPresentationStateChange>(true);
				foreach (IOnCombatPresentationStateChange stateChangeSystem in presentationStateChangeUpdates)
				{
					if (!m_CombatPresentationStateChangeSystems.Contains(stateChangeSystem))
					{
						m_CombatPresentationStateChangeSystems.Add(stateChangeSystem);
					}
				}

				return;
			}

			if (eventSpawnCombatActor.SpawnState == CombatActorBhv.SpawnStates.Unspawned)
			{
				if (m_CombatActorsMap.ContainsKey(eventSpawnCombatActor.CombatActorGuid))
				{
					if (m_CombatActorsMap[eventSpawnCombatActor.CombatActorGuid] == eventSpawnCombatActor.SpawnedActorBhv)
					{
						RemoveActor(eventSpawnCombatActor.CombatActorGuid);
					}
				}
			}
		}

		private void HandleEventActorDeath(EventActorDeath evt)
		{
			// Only in-line zoom-in deaths are presented here; other death types play through skill
			// playback.
			if (evt.m_DeathType.m_DeathPresentationType == DeathPresentationType.InLineZoomIn)
			{
				// This event was sent within a fraction of a second because of the way is CombatBhv handles
				// all the post processing logic, but instead of processing it while the skill presentation
				// is finished we have to display it while the game is processing the logic and likely will
				// remove dead actors
				CombatActorBhv dyingActor;
				if (m_CombatActorsMap.TryGetValue(evt.m_DyingActorGuid, out dyingActor))
				{
					// The zoom-in death routine is queued only for actors whose resource supports
					// it.
					if (dyingActor.CurrentResource.m_SupportsInLineDeathZoomIn)
					{
						AddRoutine(new CombatPresentationRoutine(
							PlayDeathsInZoomIn(dyingActor, evt.m_DyingActorDataId, evt.m_DeathType, evt.m_IsDeathClassValid),
							"Play Zoom In Death for " + dyingActor.name,
							gameObject,
							PRIORITY_PLAY_DEATH_IN_ZOOM_IN));
					}
				}
				else
				{
					Debug.LogWarning($"Actor GUID {evt.m_DyingActorGuid} not found, cannot play actor death in Zoom In because they were probably already removed", this);
				}

				// Deaths caused by debug commands happen outside a normal turn, so an
				// end-of-combat check is queued explicitly.
				if (evt.m_SourceType == SourceType.DEBUG)
				{
					AddRoutine(new CombatPresentationRoutine(
						CheckForEndOfCombat(), 
						"Debug check for end of combat",
						gameObject,
						CHECK_FOR_END_OF_COMBAT_PRIORITY));
				}
			}
		}

		private void HandleEventActorRemove(EventActorRemove evt)
		{
			if (m_CombatActorsMap.ContainsKey(evt.m_ActorGuid))
			{
				RemoveActor(evt.m_ActorGuid);
			}
		}

		/// <summary>
		/// Starting the director here sets m_HasStartedBossEndUI, so BossEndUI later only waits for
		/// it to finish.
		/// </summary>
		private void HandleEventPlayBossEndUI(EventPlayBossEndUI evt)
		{
			SetBossEndDataContext();
			m_bossEndDirector.Play();
			m_HasStartedBossEndUI = true;
		}

		private void HandleCombatPresentationStateRequest(EventCombatPresentationStateRequest evt)
		{
			SetPresentationState(evt.m_CombatPresentationState);
		}

		private void HandleQueryIsCombatPresenting(QueryIsCombatPresenting isCombatPresentingQuery)
		{
			if (!m_IsEndOfCombatStarted)
			{
				// Results are OR-ed into the query so several responders can combine. Once the end
				// of combat has begun, this component stops reporting.
				isCombatPresentingQuery.m_IsCombatPresenting |= ArePresentationsStillRunning;
				isCombatPresentingQuery.m_IsUIRolloverBlocked |= IsUIRolloverBlocked;
			}
		}

		private void HandleQueryCombatPresentationPerformer(QueryCombatPresentationPerformer query)
		{
			if (!m_CurrentSkillPresentations.IsEmpty())
			{
				// Prefers the performer of the presentation last activated; with no presentation,
				// it falls back to the battle's current actor.
				query.CurrentPerformer = m_CombatActorsMap.TryGetValue(m_CurrentSkillPresentations[m_CurrentSkillIndex].PerformerGuid);
			}
			else if(m_CombatBhv.CurrentActorGuid.IsValid())
			{
				query.CurrentPerformer = m_CombatActorsMap[m_CombatBhv.CurrentActorGuid];
			}
		}

		private void HandleQueryCombatPresentationState(QueryCombatPresentationState query)
		{
			query.CurrentState = m_CurrentState;
		}

		private void HandleQueryCurrentSkillPresentationData(QueryCurrentSkillPresentationData query)
		{
			// Always reports presentation 0, the main performer's skill, not the one last
			// activated.
			query.CurrentSkillPresentationData = m_CurrentSkillPresentations.Count > 0 ? m_CurrentSkillPresentations[0] : null;
		}

		private void HandleQueryIsPauseMenuBlocked(QueryIsPauseMenuBlocked query)
		{
			if (CurrentPresentationRoutine != null && CurrentPresentationRoutine.DisablePauseMenu)
			{
				query.AddBlocker(this);
			}
		}
		
		/// <summary>
		/// Sets true as soon as any actor is in any zoom-in state, otherwise false.
		/// </summary>
		private void HandleQueryAreAnyActorsInZoomIn(QueryAreAnyActorsInZoomIn query)
		{
			foreach (CombatActorBhv actorBhv in AllActors)
			{
				if (actorBhv.ZoomInState != CombatActorBhv.ZoomInType.None)
				{
					query.Result = true;
					return;
				}
			}
			
			query.Result = false;
		}

		/// <summary>
		/// Each frame in combat mode, unless a pause or options menu is open: count down the test
		/// freeze, advance the battle state machine (which may queue routines), then sort the queue
		/// and start the first routine if none is running. Example: RunSkill (2000), a wait (1) and
		/// an end check (-1000) run in that order. Equal priorities have no guaranteed order
		/// because List.Sort is unstable.
		/// </summary>
		private void Update()
		{
			if (!m_IsCombatGameMode)
			{
				return;
			}

			CommonUiBhv commonUiBhv = CommonUiBhv.Instance;
			if (commonUiBhv.IsPauseOrOptionsMenuActive())
			{
				return;
			}

			if (m_StateTransitionPauseTimer > 0.0f)
			{
				m_StateTransitionPauseTimer -= Time.deltaTime;
				if (m_StateTransitionPauseTimer > 0.0f)
				{
					return;
				}
				// Once the freeze expires, the timeline and actor animations resume and the
				// deferred recovery step runs.
				m_PlayableDirector.playableGraph.GetRootPlayable(0).SetSpeed(1);
				EventActorSetAnimationPause.Trigger(false);
				OnSkillRecovery_Internal();
			}

			UpdateBattleStateMachine();

			// Only sorting when new coroutines are added because we want them to run in order,
			// but they can be added while another is running, and we don't want to stop the running
			// one so It didn't seem feasible to stop all coroutines and sort before starting the next
			if (m_AreCoroutinesAreUnsorted)
			{
				// Run these from high to low
				m_QueuedRoutines.Sort((a, b) => b.Priority.CompareTo(a.Priority));
				m_AreCoroutinesAreUnsorted = false;
				// With a routine already running, the next one starts from AddRoutine_Internal
				// when the current one completes.
				if (m_QueuedRoutines.Count > 0 && !IsRunningPresentationCoroutine)
				{
					RunNextRoutine();
				}
			}
		}

		/// <summary>
		/// Repeated requests for the current state do nothing. A real change broadcasts the event,
		/// notifies state-change systems, and queues the sorting refresh and every CombatBeatWait
		/// configured for the new state.
		/// </summary>
		private void SetPresentationState(CombatPresentationState combatPresentationState)
		{
			if (combatPresentationState != m_CurrentState)
			{
				CombatPresentationState oldState = m_CurrentState;
				m_CurrentState = combatPresentationState;
				
				EventCombatPresentationStateChanged.Trigger(oldState, m_CurrentState);
				RunStateChangeSystems(combatPresentationState);

				if (m_RefreshSortingBeat.combatPresentationState == combatPresentationState)
				{
					AddRoutine(new CombatPresentationRoutine(
						RefreshActorSorting(m_RefreshSortingBeat),
						"Refresh Actor Sorting",
						gameObject,
						m_RefreshSortingBeat.Priority));
				}
				
				foreach (CombatBeatGroup combatBeatGroup in m_CombatBeatGroups)
				{
					if (combatBeatGroup.combatPresentationState == combatPresentationState)
					{
						foreach (CombatBeat combatBeat in combatBeatGroup.beats)
						{
							// Only wait beats become routines here; other beat types are not
							// queued by this method.
							if (combatBeat is CombatBeatWait)
							{
								AddRoutine(new CombatPresentationRoutine(
									WaitForBeat(combatBeat), 
									"Wait for Beat", 
									gameObject,
									combatBeat.Priority));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Precondition: the guid is in the map. The actor's state-change components are
		/// unregistered before the map entry goes.
		/// </summary>
		private void RemoveActor(uint actorGuid)
		{
			CombatActorBhv combatActorBhv = m_CombatActorsMap[actorGuid];
			IOnCombatPresentationStateChange[] presentationStateChangeUpdates = combatActorBhv.GetComponentsInChildren<IOnCombatPresentationStateChange>(true);
			foreach (IOnCombatPresentationStateChange stateChangeSystem in presentationStateChangeUpdates)
			{
				m_CombatPresentationStateChangeSystems.Remove(stateChangeSystem);
			}

			m_CombatActorsMap.Remove(actorGuid);
		}

		/// <summary>
		/// Maps each newly entered battle state to a presentation state and queues the routines
		/// that must finish before the battle moves on. QueueWaitForActorUpdates takes priority,
		/// then kill, move, status and pop-text waits, then whether to precheck. Example:
		/// IN_TURN_PERFORM queues RunSkill at 2000 and a kill-and-move wait at 1, so the skill
		/// plays first.
		/// </summary>
		private void OnEnterState(BattleState battleState)
		{
			if (battleState == BattleState.START || battleState == BattleState.LOAD)
			{
				SetPresentationState(CombatPresentationState.INTRO);
				m_IsNewRound = true;
				m_IsEndOfCombatStarted = false;
				// Battle start or a load begins with the intro state and resets the round and
				// end-of-combat flags.
				QueueWaitForActorUpdates(10, true, true, true, false, false);
			}
			else if (battleState == BattleState.BEFORE_TURN)
			{
				if (m_IsNewRound)
				{
					SetPresentationState(CombatPresentationState.NEW_ROUND);
					// Priority 10 matches the BEFORE_TURN wait below; this one pauses the pop-text
					// queue for a frame so new pop text is counted.
					AddRoutine(new CombatPresentationRoutine(
						WaitForIntroActorUpdates(true, true, true, false),
						"Wait for Intro Actor Updates",
						this.gameObject,
						10));

					m_IsNewRound = false;
				}

				// Releases the pop-text pause taken on entering combat mode, so queued pop text
				// can appear from the first turn on.
				PopTextManager.Instance.RemovePauseRequest(this);
				SetPresentationState(CombatPresentationState.BEFORE_TURN);
				QueueWaitForActorUpdates(10, true, true, true, true, false);
			}
			else if (battleState == BattleState.START_TURN)
			{
				SetPresentationState(CombatPresentationState.START_TURN);
				// Spawning at 11 runs before the wait at 10, so the wait sees actors that are
				// still spawning.
				QueueSpawnActors(11);
				QueueWaitForActorUpdates(10, true, true, true, false, false);
			}
			else if (battleState == BattleState.IN_TURN_SELECT)
			{
				SetPresentationState(CombatPresentationState.IDLE);
			}
			else if (battleState == BattleState.IN_TURN_CALCULATE)
			{
				SetPresentationState(CombatPresentationState.PRE_SKILL);
			}
			else if (battleState == BattleState.IN_TURN_PERFORM)
			{
				SetPresentationState(CombatPresentationState.PLAY_SKILL);
				AddRoutine(new CombatPresentationRoutine(
					RunSkill(), 
					"RunSkill",
					gameObject,
					2000,
					true));
				
				// Pause briefly so the player sees whoever is being knocked out but the game doesn't slow down 
				QueueWaitForActorUpdates(1, true, true, false, false, false);
			}
			else if (battleState == BattleState.IN_TURN_APPLY) 
			{
				// New spawns queued at 2 play before the wait at 1.
				QueueSpawnActors(2);
				QueueWaitForActorUpdates(1, false, false, false, false, false);
			}
			else if (battleState == BattleState.IN_TURN_AFTER_APPLY)
			{
				SetPresentationState(CombatPresentationState.APPLY_SKILL);
				// We cannot wait for the popuptext to display if it's blocking, because any data that has been updated
				// in the calculate stage is already in effect, but maybe they aren't displaying. For example, the game sets
				// a status icon with the ActorBhv immediately before the calculation to apply an effect. However the pop text
				// will take some time to display because the turn must be continued to animate. 
				QueueWaitForActorUpdates(1, true, true, false, false, false);
			}
			else if (battleState == BattleState.END_TURN)
			{
				SetPresentationState(CombatPresentationState.END_TURN);
				QueueSpawnActors(2);
				QueueWaitForActorUpdates(1, true, true, true, false, false);
			}
			else if (battleState == BattleState.AFTER_TURN)
			{
				SetPresentationState(CombatPresentationState.AFTER_TURN);
				QueueSpawnActors(2);
				QueueWaitForActorUpdates(1, true, true, true, true, false);
				AddRoutine(new CombatPresentationRoutine(CheckForEndOfCombat(), "Check for End of Combat", gameObject, CHECK_FOR_END_OF_COMBAT_PRIORITY));
			}
			else if (battleState == BattleState.START_RETREAT)
			{
				// The wait at 1000 finishes all actor motion before the 0-priority delay and the
				// -1000 end check.
				QueueWaitForActorUpdates(1000, true, true, true, true, false);
				SetPresentationState(CombatPresentationState.RETREAT);
				AddRoutine(new CombatPresentationRoutine(AddDelay(RETREAT_DELAY), "Add delay", gameObject, 0));
				AddRoutine(new CombatPresentationRoutine(CheckForEndOfCombat(), "Check for End of Combat", gameObject, CHECK_FOR_END_OF_COMBAT_PRIORITY));
			}
			else if (battleState == BattleState.INACTIVE)
			{
				// In the configuration coverage test, every INACTIVE state ends the combat and
				// queues the next library configuration. The index starts at 1 and counts up until
				// the library runs out.
				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_BATTLE_CONFIGURATIONS) && m_CurrentState != CombatPresentationState.POST_OUTRO)
				{
					if (m_AutomatedBattleConfigurationTestIndex < SingletonMonoBehaviour<Library<string, BattleConfigurationDefinition>>.Instance.GetNumberOfLibraryElements())
					{
						m_NextBattleConfigurations = new List<BattleConfigurationDefinition>()
						{
							SingletonMonoBehaviour<Library<string, BattleConfigurationDefinition>>.Instance.GetLibraryElementAtIndex(
								m_AutomatedBattleConfigurationTestIndex++)
						};
						m_NextBattleConfigurationIndex = 0;
						SetPresentationState(CombatPresentationState.POST_OUTRO);
						AddRoutine(new CombatPresentationRoutine(EndCombat(), "End Combat", gameObject, CHECK_FOR_END_OF_COMBAT_PRIORITY));
					}
				}
				else if (m_IsBattleFinished && m_CurrentState != CombatPresentationState.POST_OUTRO)
				{
					// Outside the test, a finished battle replays the after-turn wait and end
					// check until POST_OUTRO is reached.
					SetPresentationState(CombatPresentationState.AFTER_TURN);
					QueueWaitForActorUpdates(1, true, true, true, true, false);
					AddRoutine(new CombatPresentationRoutine(CheckForEndOfCombat(), "Check for End of Combat", gameObject, CHECK_FOR_END_OF_COMBAT_PRIORITY));
				}
			}
			else
			{
				// This was causing some issues with backstab flags. The core problem was likely that the battle is
				// running the last 4 supporting changes to facing immediately before checking what skills can be
				// used at the beginning of the turn calculation, so backstab, riposte, and other facing flags are
				// being updated on the spot without any animations like they should have been. Instead, facing
				// changes need to be tracked separately between team spaces and animated before the battle state
				// proceeds
				QueueWaitForActorUpdates(1, true, false, false, false, false);
			}
		}

		/// <summary>
		/// Runs on every frame the battle stays in the same state and nothing holds it. The
		/// precheck flag queues a wait only when an actor is busy or someone is overstressed, which
		/// avoids a new routine each frame.
		/// </summary>
		private void OnUpdateState(BattleState battleState)
		{
			if (battleState == BattleState.BEFORE_TURN)
			{
				RunStateUpdateSystems(CombatPresentationState.BEFORE_TURN);
				QueueWaitForActorUpdates(10, true, true, true, false, true);
			}
			else if (battleState == BattleState.START_TURN)
			{
				RunStateUpdateSystems(CombatPresentationState.START_TURN);
				QueueWaitForActorUpdates(10, true, true, true, false, true);
			}
			else if (battleState == BattleState.END_TURN)
			{
				RunStateUpdateSystems(CombatPresentationState.END_TURN);
				QueueWaitForActorUpdates(10, true, true, true, false, true);
			}
			else if (battleState == BattleState.AFTER_TURN)
			{
				RunStateUpdateSystems(CombatPresentationState.AFTER_TURN);
				QueueWaitForActorUpdates(10, true, true, true, true, true);
			}
			else if (battleState == BattleState.IN_TURN_SELECT) 
			{
				QueueWaitForActorUpdates(10, true, true, true, false, true);
				QueueSpawnActors(11);
			}
		}

		private void RunStateChangeSystems(CombatPresentationState enterState)
		{
			foreach (IOnCombatPresentationStateChange presentationStateChangeSystem in m_CombatPresentationStateChangeSystems)
			{
				presentationStateChangeSystem.OnCombatPresentationStateChange(enterState, this);
			}
		}

		private void RunStateUpdateSystems(CombatPresentationState state)
		{
			foreach (IOnCombatPresentationStateUpdate presentationStateUpdateSystem in m_CombatPresentationStateUpdateSystems)
			{
				presentationStateUpdateSystem.OnCombatPresentationStateUpdate(state, this);
			}
		}

		/// <summary>
		/// Does nothing while routines are running or queued, or while any hold system asks to hold
		/// the current battle state. Otherwise it advances the battle one step and runs enter logic
		/// on a state change or update logic on a repeat.
		/// </summary>
		private void UpdateBattleStateMachine()
		{
			if (ArePresentationsStillRunning)
			{
				return;
			}

			foreach (IHoldPresentationOnBattleState system in m_HoldPresentationOnBattleStateChangeSystems)
			{
				if (system.ShouldHoldOnBattleState(m_CombatBhv.CurrentBattleState))
				{
					return;
				}
			}

			BattleState nextBattleState = m_CombatBhv.MoveNext();
			if (nextBattleState != LastBattleState)
			{
				OnEnterState(nextBattleState);
				LastBattleState = nextBattleState;
			}
			else
			{
				OnUpdateState(nextBattleState);
			}
		}

		/// <summary>
		/// A pending follow-up configuration restarts COMBAT with a new scenario built from the
		/// chain and the current run scenario. Without one, a run scenario goes to RESULTS if a
		/// results presentation is configured; that presentation must be registered in this branch
		/// because it is dereferenced.
		/// </summary>
		private void SetNextGameMode()
		{
			// We need to check RunBhv so the player can manually move on from custom scenarios that asked to start combat
			if (m_NextBattleConfigurations != null
			    && m_NextBattleConfigurationIndex >= 0
			    && m_NextBattleConfigurationIndex < m_NextBattleConfigurations.Count)
			{
				m_NextCombatScenarioData = new CombatScenarioData(
					m_NextBattleConfigurations, 
					m_NextBattleConfigurationIndex, 
					m_NextLootPreRolls,
					RunBhv.Instance.CombatScenarioData);
				
				Singleton<GameModeMgr>.Instance.SetMode(GameModeType.COMBAT);
			}
			else if (RunBhv.Instance.CombatScenarioData != null)
			{
				if (RegisteredCombatResultsPresentation.IsConfigured)
				{
					Singleton<GameModeMgr>.Instance.SetMode(GameModeType.RESULTS);
				}
			}
			else
			{
				Debug.LogError("Combat finished but we have no combat source.");
			}
		}

		public void SetNextCombatScenario(CombatScenarioData combatScenarioData)
		{
			m_NextCombatScenarioData = combatScenarioData;
		}

		/// <summary>
		/// Waits one frame, then runs its body once per battle. Unless the screen is black, it
		/// waits for pop text, barks and actor end timelines. It then either queues the next test
		/// configuration, plays the boss end UI, triggers game over, offers the next dungeon
		/// battle, or prepares results and queues EndCombat.
		/// </summary>
		private IEnumerator CheckForEndOfCombat()
		{
			yield return null;

			// We must check this in a coroutine because of the way battle results are set, we can't consider combat finished until the
			// transition to AfterTurn is complete. 
			if (m_IsBattleFinished && !m_IsEndOfCombatStarted)
			{
				m_IsEndOfCombatStarted = true;
				if (!ScreenFaderBhv.Instance.IsBlack)
				{
					while (PopTextManager.Instance.IsPopTextDisplaying(true))
					{
						yield return null;
					}

					while (BarkSpawnerSingleton.Instance.GetIsBarkSpawned())
					{
						yield return null;
					}
				
					// A copy is taken because AllActors reuses one list and this loop yields.
					CombatActorBhv[] actors = AllActors.ToArray();
					foreach (CombatActorBhv combatActor in actors)
					{
						while (combatActor.CachedActorBhv.IsTimelinePlaying || combatActor.WillPlayEndTimeline)
						{
							yield return null;
						}
					}
				}

				if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_BATTLE_CONFIGURATIONS))
				{
					yield return null;
					if (m_AutomatedBattleConfigurationTestIndex < SingletonMonoBehaviour<Library<string, BattleConfigurationDefinition>>.Instance.GetNumberOfLibraryElements())
					{
						m_NextBattleConfigurations = new List<BattleConfigurationDefinition>()
						{
							SingletonMonoBehaviour<Library<string, BattleConfigurationDefinition>>.Instance.
								GetLibraryElementAtIndex(m_AutomatedBattleConfigurationTestIndex++)
						};
						m_NextBattleConfigurationIndex = 0;

						SetPresentationState(CombatPresentationState.POST_OUTRO);
						AddRoutine(new CombatPresentationRoutine(EndCombat(), "End Combat", gameObject, CHECK_FOR_END_OF_COMBAT_PRIORITY));
					}
				}
				else
				{
					// End sequences run only when the sequence is complete and the configuration
					// has one; a boss battle is the only kind handled here.
					if (m_LastBattleResult != null && m_LastBattleResult.IsBattleSequenceComplete && m_LastBattleResult.CurrentBattleConfiguration.m_HasEndSequence)
					{
						if (m_LastBattleResult.m_IsEndBossBattle)
						{
							yield return StartCoroutine(BossEndUI());
						}
						else
						{
							Debug.LogError("CombatPresentationBhv: BattleConfiguration: " + m_LastBattleResult.CurrentBattleConfiguration.m_Id + " has unhandled end sequence");
						}
					}

					if (RunBhv.Instance.GameManager.IsGameOver())
					{
						// A victory with an end cinematic plays the video first; its completion
						// callback marks it viewed and triggers the game-over flow with true.
						// Every other game over triggers it with false.
						if (m_LastBattleResult.CurrentBattleConfiguration.m_endBossCinematicName != null && RunBhv.Instance.GameManager.GetGameOverReason() == GameOverReason.VICTORY)
						{
							VideoPlayerControllerBhv.Instance.Play(
								m_LastBattleResult.CurrentBattleConfiguration.m_endBossCinematicName,
								() =>
								{
									ProfileBhv.Instance.GetCurrentProfile().OnOutroCinematicViewed();
									RunBhv.Instance.GameManager.TriggerGameOver(true);
								},
								ProfileBhv.Instance.GetCurrentProfile().ViewedOutroCinematic);
						}
						else
						{
							RunBhv.Instance.GameManager.TriggerGameOver(false);
						}
					}
					else if (m_LastBattleResult != null && m_LastBattleResult.HasNextBattle)
					{
						// The results may be a chain of several battles; ConfirmNextDungeonBattle
						// either continues at once or asks the player first.
						ConfirmNextDungeonBattle(
							m_LastBattleResult.m_BattleConfigurations,
							m_LastBattleResult.m_NextBattleConfigurationIndex,
							m_LastBattleResult.m_LootPreRolls,
							m_LastBattleResult.CurrentBattleConfiguration.m_IsNextBattleOptional);
					}
					else if (RegisteredCombatResultsPresentation != null)
					{
						// Results are set up only after every actor update and all pop text have
						// finished.
						yield return WaitForActorUpdates(true, true, true, true);
						SetupCombatResults();
						AddEndCombatPresentation();
					}
				}
			}
		}

		/// <summary>
		/// Queues EndCombat at the end-of-combat priority so it runs after any other queued
		/// routine.
		/// </summary>
		public void AddEndCombatPresentation()
		{
			AddRoutine(new CombatPresentationRoutine(
				EndCombat(), 
				"End Combat", 
				gameObject, 
				CHECK_FOR_END_OF_COMBAT_PRIORITY));
		}

		public void SetupCombatResults()
		{
			RegisteredCombatResultsPresentation.SetCombatResults(m_LastBattleResult);
		}

		/// <summary>
		/// Sets POST_OUTRO, waits a frame, clears post-processing weights and chooses the next game
		/// mode. If a mode change is already in progress, it logs an error instead of changing the
		/// mode.
		/// </summary>
		private IEnumerator EndCombat()
		{
			SetPresentationState(CombatPresentationState.POST_OUTRO);

			yield return null;
			ResetPostProcessing();
			if (Singleton<GameModeMgr>.Instance.IsChangingState())
			{
				Debug.LogError("Tried to change mode while already changing modes. This likely happened during a transition when player tried to quit");
			}
			else
			{
				SetNextGameMode();
			}
		}

		/// <summary>
		/// The prompt key is built from the run's boss id, for example a boss id "x" gives
		/// "boss_defeated_prompt_x".
		/// </summary>
		private void SetBossEndDataContext()
		{
			if (RunBhv.Instance.RunManager.Boss != null)
			{
				m_bossEndDirector.GetComponent<DataContextBhv>().SetStringValue(
					"boss_defeated_prompt",
					"boss_defeated_prompt_" + RunBhv.Instance.RunManager.Boss.m_Id);
			}
			else
			{
				Debug.LogError("CombatPresentationBhv: Trying to set Boss End Prompt but have no boss selected");
			}
		}

		public void PlayBossEndTimeline()
		{
			SetBossEndDataContext();
			
			m_bossEndDirector.Play();
		}
		
		/// <summary>
		/// If the event path has not already started the boss UI, it waits the configured
		/// end-sequence delay and starts it. In both cases it holds the routine until the director
		/// stops.
		/// </summary>
		private IEnumerator BossEndUI()
		{
			if (!m_HasStartedBossEndUI)
			{
				SetBossEndDataContext();

				float timeUntilBossEndUI = m_LastBattleResult.CurrentBattleConfiguration.m_EndSequenceDelay;
				yield return new WaitForSeconds(timeUntilBossEndUI);
			
				m_bossEndDirector.Play();
				m_HasStartedBossEndUI = true;				
			}

			while (m_bossEndDirector.IsPlaying())
			{
				yield return null;
			}
		}

		private IEnumerator AddDelay(float seconds)
		{
			yield return new WaitForSeconds(seconds);
		}

		/// <summary>
		/// Refreshes sorting on every mapped actor, passing true only for the selected actor. Guid
		/// 0 stands for no selection. It then waits for the beat.
		/// </summary>
		private IEnumerator RefreshActorSorting(CombatBeat combatBeat)
		{
			ActorInstance selectedActor = Assets.Code.Actor.Queries.QuerySelectedActor.Trigger().SelectedActor;
			uint selectedActorGuid = 0;
			if (selectedActor != null)
			{
				selectedActorGuid = selectedActor.ActorGuid;
			}

			foreach (CombatActorBhv combatActorBhv in m_CombatActorsMap.Values)
			{
				if (combatActorBhv == null) continue;
				combatActorBhv.RefreshSorting(combatActorBhv.GetActorGuid() == selectedActorGuid);
			}
			
			yield return combatBeat.WaitForBeat();
		}

		private IEnumerator WaitForBeat(CombatBeat combatBeat)
		{
			yield return combatBeat.WaitForBeat();
		}

		/// <summary>
		/// Applies one presentation's effects when its skill fires. Depending on the flags, it
		/// notifies skill-activated systems, sets zoom-in team offsets, fires hit, kill, miss and
		/// guard animator triggers for every result, plays the performer's use animation, plays
		/// audio, and broadcasts the presentation event. The index must be inside
		/// m_CurrentSkillPresentations.
		/// </summary>
		public void ActivateSkill(
			int skillIndex, 
			ActivateSkillOptions skillOptions = ActivateSkillOptions.ActivateSystems | ActivateSkillOptions.Audio | ActivateSkillOptions.SetAnimatorTriggers)
		{
			SkillPresentationData skillPresentationData = m_CurrentSkillPresentations[skillIndex];
			m_CurrentSkillIndex = skillIndex;
			
			if (skillOptions.HasFlag(ActivateSkillOptions.ActivateSystems))
			{
				foreach (ISkillActivated skillActivatedSystem in m_SkillActivatedSystems)
				{
					skillActivatedSystem.OnSkillActivated(skillPresentationData);
				}
			}

			ResourceZoomInSkill zoomInSkillResource = skillPresentationData.SkillResource as ResourceZoomInSkill;
			if (zoomInSkillResource != null)
			{
				// Each team layout gets the performer-team offset when it is the team of
				// presentation 0's performer, otherwise the enemy offset; its zoom tween jumps
				// straight to full.
				int teamCount = SingletonMonoBehaviour<ArenaBhv>.Instance.GetNumberOfTeams();
				for (int i = teamCount-1; i > -1; --i)
				{
					TeamLayout teamLayout = SingletonMonoBehaviour<ArenaBhv>.Instance.GetTeamLayout(i);
					if (teamLayout.TeamIndex == m_CurrentSkillPresentations[0].Performer.ActorTeamIndex)
					{
						teamLayout.ZoomInLayout.SetOffset(this, zoomInSkillResource.PerformerTeamOffset);
					}
					else
					{
						teamLayout.ZoomInLayout.SetOffset(this, zoomInSkillResource.EnemyTeamOffset);
					}
					teamLayout.ZoomTweenGroup.Progress = 1.0f;
				}
			}

			if (skillOptions.HasFlag(ActivateSkillOptions.SetAnimatorTriggers))
			{
				HashSet<CombatActorBhv> zoomInActorBhvs = new HashSet<CombatActorBhv>();
				// A riposte presentation stops the original performer's skill (presentation 0) so
				// the riposte can play on it.
				if (skillOptions.HasFlag(ActivateSkillOptions.SetAnimatorTriggers) && skillPresentationData.TrackType == CombatTimelineUtils.TrackType.Riposte_Performer)
				{
					m_CurrentSkillPresentations[0].Performer.StopSkill();
				}

				foreach (ActorResult result in skillPresentationData.SkillResults)
				{
					CombatActorBhv targetActorBhv = m_CombatActorsMap[result.m_TargetActorGuid];
					bool forceHit = false;
					bool hasHealthResource = false;
					// True for a later presentation's act-out hit on the original performer. That
					// performer's act-out skill is stopped first so it can jump into the act-out
					// hit reaction.
					bool isActOutInterruptionHit = skillIndex > 0 && !result.IsSelfTargeting && result.IsActOut
						&& result.IsHit && result.m_TargetActorGuid == m_CurrentSkillPresentations[0].PerformerGuid;
					// stop act out skill to prepare playing the hit reaction for the performer
					if (isActOutInterruptionHit)
					{
						targetActorBhv.StopSkill();
					}

					// Self-targeted results animate only if they heal, or apply an effect that
					// changes DoT or tokens, adds buffs or clears cooldowns, and only for skills
					// that are not zoom-in.
					if (result.IsSelfTargeting)
					{
						if (result.IsHealthHeal || result.IsStressHeal)
						{
							hasHealthResource = true;
						}

						// Determine if effect being applied needs animating
						if (result.m_AppliedEffectsOutputContainer != null)
						{
							foreach (Output<SourceDefinition<EffectDefinition>> output in result.m_AppliedEffectsOutputContainer.Outputs)
							{
								foreach (EffectInstance effectInstance in output.EffectInstancesToApply)
								{
									hasHealthResource = hasHealthResource || effectInstance.DotAddAmount != 0;
									hasHealthResource = hasHealthResource || effectInstance.DotRemoveAmount != 0;
									hasHealthResource = hasHealthResource || effectInstance.TokenAddAmount != 0;
									hasHealthResource = hasHealthResource || effectInstance.TokenRemoveAmount != 0;
									hasHealthResource = hasHealthResource || effectInstance.EffectDefinition.Buffs.Count != 0;
									hasHealthResource = hasHealthResource || effectInstance.EffectDefinition.m_ClearSkillCooldowns;
								}
							}
						}
						
						if (hasHealthResource && !skillPresentationData.SkillResource.ZoomIn)
						{
							skillPresentationData.AddTarget(targetActorBhv);
							targetActorBhv.StartHitReaction("hit_friendly");
						}
					}
					else if (result.IsKill)
					{
						// Passes whether the death class is valid and whether this target's whole
						// team was wiped by the skill.
						targetActorBhv.StartKill(
							targetActorBhv.ActorInstance.GetIsDeathClassValid(DeathType.SKILL), 
							m_KilledCompleteTeamIndexes != null && m_KilledCompleteTeamIndexes.Contains(targetActorBhv.ActorTeamIndex),
							DeathType.SKILL);
					}
					else
					{
						// StartHitReaction returns false when a trigger is not taken, so each
						// branch tries fallbacks in order. Friendly results try the skill's
						// override first, then hit_backstab followed by hit_reaction for damaging
						// act-out hits, otherwise hit_friendly.
						if (result.IsFriendly)
						{
							if (!string.IsNullOrEmpty(skillPresentationData.SkillResource.HitTriggerOverride))
							{
								forceHit = targetActorBhv.StartHitReaction(skillPresentationData.SkillResource.HitTriggerOverride);
							}

							if (!forceHit)
							{
								if (result.IsHit && result.HealthDamage > 0 && result.IsActOut)
                                {
									forceHit = targetActorBhv.StartHitReaction("hit_backstab");
									if (!forceHit)
									{
										forceHit = targetActorBhv.StartHitReaction("hit_reaction");
									}
								}
								else
								{
									forceHit = targetActorBhv.StartHitReaction("hit_friendly");
								}
							}

							hasHealthResource = true;
						}
						else if (result.IsHit)
						{
							// Hostile hits try in order: the skill's override, hit_is_guarding,
							// hit_reaction_act_out, hit_reaction_riposte, then the generic
							// hit_reaction.
							if (!forceHit && !string.IsNullOrEmpty(skillPresentationData.SkillResource.HitTriggerOverride))
							{
								forceHit = targetActorBhv.StartHitReaction(skillPresentationData.SkillResource.HitTriggerOverride);
							}

							if (!forceHit && result.IsGuarding)
							{
								forceHit = targetActorBhv.StartHitReaction("hit_is_guarding");
							}

							// acting-out flow needs to jump to this animation before moving to the next skill
							if (!forceHit && isActOutInterruptionHit)
							{
								forceHit = targetActorBhv.StartHitReaction("hit_reaction_act_out");
							}

							if (!forceHit && result.IsRiposte)
							{
								forceHit = targetActorBhv.StartHitReaction("hit_reaction_riposte");
							}

							if (!forceHit)
							{
								forceHit = targetActorBhv.StartHitReaction("hit_reaction");
							}

							if (result.IsDamaging)
							{
								HandleActorHurtSfx(targetActorBhv);
							}

							if (result.IsEnteringDeathsDoor)
							{
								targetActorBhv.SetActorStatusAnimation(ActorStatusType.DEATHS_DOOR, true);
							}

							hasHealthResource = true;
						}
						else
						{
							// A miss that still heals a target in death's door clears the death's
							// door animation before the miss reaction.
							if (targetActorBhv.ActorInstance.GetIsStatusActive(ActorStatusType.DEATHS_DOOR) && result.HealthHeal > 0)
							{
								targetActorBhv.SetActorStatusAnimation(ActorStatusType.DEATHS_DOOR, false);
							}
							targetActorBhv.StartHitReaction("miss");
						}
						// The riposte check reads the presentation's first result, so every
						// non-self, non-kill target of a riposte presentation gets riposte_target.
						if (skillPresentationData.SkillResults[0].IsRiposte)
						{
							targetActorBhv.CachedActorBhv.AttemptAnimatorTrigger("riposte_target", false);
						}
					}

					// zoomInActorBhvs keeps an actor from receiving in-line spawn VFX twice when
					// it has several results in one presentation.
					if (hasHealthResource && !zoomInActorBhvs.Contains(targetActorBhv))
					{
						if (skillPresentationData.SkillResource is ResourceInLineSkill inLineResource)
						{
							inLineResource.SpawnVfx.Spawn(targetActorBhv.CachedActorBhv);
						}

						zoomInActorBhvs.Add(targetActorBhv);
					}

					EventCombatPresentationSkillTarget.Trigger(result.m_PerformerActorGuid, targetActorBhv, result);
				}
			}

			CombatActorBhv performerActorBhv = skillPresentationData.Performer;
			if (skillOptions.HasFlag(ActivateSkillOptions.SetAnimatorTriggers))
			{
				// In-line skills fire use_skill_<id> on the performer, for example
				// use_skill_slash. Zoom-in performers are raised in depth sorting and reset to
				// idle, since their timeline drives the animation.
				if (skillPresentationData.SkillResource.ZoomIn == false)
				{
					string useSkillTrigger = "use_skill_" + skillPresentationData.SkillId;
					performerActorBhv.CachedActorBhv.AttemptAnimatorTrigger(useSkillTrigger, false);
				}
				else
				{
					int depthSorterWeight = CommonCombatValues.DEPTH_SORTER_CURRENT_PERFORMER_PRIORITY;
					ResourceZoomInSkill resourceZoomInSkill = skillPresentationData.SkillResource as ResourceZoomInSkill;
					if (resourceZoomInSkill != null && resourceZoomInSkill.m_IsActOut)
					{
						// Act outs need to be sorted above their target if they're in front of or behind
						// the target because the act out will cover part of the target.
						depthSorterWeight = CommonCombatValues.DEPTH_SORTER_ACT_OUT_PERFORMER_PRIORITY;
					}

					m_DepthSorterBhv.SetOverride(DepthSorterBhv.SortingGroupType.SkillZoom, performerActorBhv, depthSorterWeight);

					foreach (SkillPresentationData skillPresentationValue in m_CurrentSkillPresentations)
					{
						if (skillPresentationValue.Performer != performerActorBhv)
						{
							// Performers of the other presentations get a fixed weight of 5, below
							// the active performer's override.
							m_DepthSorterBhv.SetOverride(DepthSorterBhv.SortingGroupType.SkillZoom, skillPresentationValue.Performer, 5);
						}
					}

					performerActorBhv.ResetHitReaction();
					performerActorBhv.CachedActorBhv.SetIdleAnimatorState(-1);
				}

				// Each guarding result makes its guarding actor play hit_was_guarded.
				foreach (ActorResult result in skillPresentationData.SkillResults)
				{
					if (result.IsGuarding)
					{
						CombatActorBhv guardingActorBhv = m_CombatActorsMap[result.m_GuardingActorGuid];
						if (guardingActorBhv != null)
						{
							guardingActorBhv.StartHitReaction("hit_was_guarded");
						}
						else
						{
							Debug.LogError($"Could not find an actor with a guarded Actor GUID:{result.m_GuardingActorGuid}", gameObject);
						}
					}
				}
			}

			if (skillOptions.HasFlag(ActivateSkillOptions.Audio))
			{
				HandleSkillPresentationAudio(skillPresentationData, performerActorBhv);
			}

			// Riposte presentations also fire riposte_performer on their own performer.
			if (skillOptions.HasFlag(ActivateSkillOptions.SetAnimatorTriggers) && skillPresentationData.SkillResults.Count > 0 && skillPresentationData.SkillResults[0].IsRiposte)
			{
				performerActorBhv.CachedActorBhv.AttemptAnimatorTrigger("riposte_performer", false);
			}

			if (skillOptions.HasFlag(ActivateSkillOptions.ActivateSystems))
			{
				EventCombatSkillPresentation.Trigger(skillPresentationData);
				
				// Activate skill presentation data after the events broadcast, so the events can track
				// any important changes between the previous presentation and the current one.
				// For example tracking if the performer changed.
				skillPresentationData.SetActivationSkill();
			}
		}

		/// <summary>
		/// Picks and plays the performer's use sound in priority order. Any acting-out actors give
		/// the double-strike sound, overridden per act-out id. Otherwise opposing-team hits give a
		/// hit use sound, opposing misses a miss sound, and same-team hits a hit sound. Crits among
		/// the chosen hit group add a battle crit sound, plus a crit voice line when the performer
		/// counts as an enemy. It then plays guard sounds and triggers narration.
		/// </summary>
		private void HandleSkillPresentationAudio(SkillPresentationData skillPresentationData, CombatActorBhv performer)
		{
			ResourceActor currentResourceActor = performer.CurrentResource;
			// Chooses which side's battle crit sound variant is built.
			bool isTeamOneForCostnerLogic = performer.ActorTeamIndex == BattleTeams.HERO_TEAM_INDEX;

			uint performerGuid = performer.GetActorGuid();
			string skillId = skillPresentationData.SkillId;
			IReadOnlyList<ActorResult> skillResults = skillPresentationData.SkillResults;
			SkillResultSfxActors skillResultSfxActors = AudioSkillUtils.GetSkillResultSfxActors(performerGuid, skillId, skillResults);

			ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillId);
			if (actorDataSkill == null)
			{
				RedDebug.LogWarning(
					TextBasedEditorPrefsBaseType.AUDIO_TAG, 
					"Couldn't get ActorDataSkill for skill \"" + skillId + "\" SFX.");
				return;
			}

			bool isPerformerEnemy = AudioConditionUtils.IsEnemy(performer.ActorInstance);

			ResourceSkillBase resourceSkillBase = Singleton<ResourceDatabaseSkills>.Instance.GetResource(skillId);
			if (resourceSkillBase != null && resourceSkillBase.ZoomIn)
			{
				ResourceZoomInSkill zoomInSkill = resourceSkillBase as ResourceZoomInSkill;
				// Zoom-in skills can turn off the crit voice line through DisableVoCrit.
				isPerformerEnemy &= !zoomInSkill.DisableVoCrit;
			}

			bool isRiposte = actorDataSkill.GetIsRiposte();
			// Only the local MakePerformerUseEvent sets this, for riposte hits. The closure runs
			// while performerUseEvent is being chosen, before the check below reads it.
			bool canInterruptUseSfx = false;

			FMODUnity.EventReference performerUseEvent = default(FMODUnity.EventReference);
			FMODUnity.EventReference performerCritVo = default(FMODUnity.EventReference);
			FMODUnity.EventReference battleCritSoundDesign = default(FMODUnity.EventReference);

			if (skillResultSfxActors.m_actingOutActorGuids.Count > 0)
			{
				performerUseEvent = AudioPathsBhv.ActOutDoubleStrike;
				if (m_LastActOut != null)
				{
					string actOutId = m_LastActOut.m_SourceActOut.Definition.m_Id;
					ActOutSfx actOutSfx = Array.Find(m_ActOutDoubleStrikeSfxs, (sfx) => sfx.m_actOutId == actOutId);
					if(actOutSfx != null)
					{
						performerUseEvent = actOutSfx.m_eventRef;
					}
				}
			}
			else if (skillResultSfxActors.m_opposingTeamHitActorGuids.Count > 0)
			{
				performerUseEvent = MakePerformerUseEvent(true);
				if (skillResultSfxActors.m_crittedActorGuids.ContainsAny(skillResultSfxActors.m_opposingTeamHitActorGuids))
				{
					battleCritSoundDesign = AudioPathUtils.MakeBattleCritEvent(isTeamOneForCostnerLogic);
					if (isPerformerEnemy)
					{
						performerCritVo = AudioPathUtils.MakeActorEventRef(
							performerGuid, 
							"vo_crit", 
							currentResourceActor);
					}
				}
			}
			else if (skillResultSfxActors.m_opposingTeamMissActorGuids.Count > 0)
			{
				performerUseEvent = MakePerformerUseEvent(false);
			}
			else if (skillResultSfxActors.m_sameTeamHitActorGuids.Count > 0)
			{
				performerUseEvent = MakePerformerUseEvent(true);
				if (skillResultSfxActors.m_crittedActorGuids.ContainsAny(skillResultSfxActors.m_sameTeamHitActorGuids))
				{
					battleCritSoundDesign = AudioPathUtils.MakeBattleCritEvent(isTeamOneForCostnerLogic);
					if (isPerformerEnemy)
					{
						performerCritVo = AudioPathUtils.MakeActorEventRef(
							performerGuid, 
							"vo_crit", 
							currentResourceActor);
					}
				}
			}

			if (!performerUseEvent.IsNull)
			{
				if (canInterruptUseSfx && AudioEventUtils.IsInstancePlaying(m_PerformerSkillUseSfxInst))
				{
					AudioMgr.Instance.Stop(m_PerformerSkillUseSfxInst, true);
					m_PerformerSkillUseSfxInst = default(FMOD.Studio.EventInstance);
				}

				// A riposte stops and forgets the performer's own hurt voice line so it does not
				// overlap the riposte use sound.
				if (isRiposte)
				{
					int riposteHurtIndex = m_ActorHurtSfxs.FindIndex((sfx) => sfx.m_actorGuid == performerGuid);
					if (riposteHurtIndex >= 0)
					{
						FMOD.Studio.EventInstance riposteHurtInst = m_ActorHurtSfxs[riposteHurtIndex].m_eventInst;
						if (AudioEventUtils.IsInstancePlaying(riposteHurtInst))
						{
							AudioMgr.Instance.Stop(riposteHurtInst, true);
						}

						m_ActorHurtSfxs.RemoveAt(riposteHurtIndex);
					}
				}

				AudioMgr.Instance.Play(
					performerUseEvent, 
					performer.transform,
					ref m_PerformerSkillUseSfxInst);
			}

			// Guards from a non-relationship source play the generic guard sound here;
			// relationship guards are left to OnCostnerGuardAudioSignal.
			if (skillResultSfxActors.m_guardedActorGuid.IsValid() && skillResultSfxActors.m_guardSourceType != SourceType.RELATIONSHIP)
			{
				AudioMgr.Instance.Play(AudioPathsBhv.ActOutCostner);
			}

			if (!performerCritVo.IsNull)
			{
				AudioMgr.Instance.Play(performerCritVo, performer.transform);
			}

			if (!battleCritSoundDesign.IsNull)
			{
				AudioMgr.Instance.Play(battleCritSoundDesign);
			}

			// Narration receives the guid of every target actor in this presentation together with
			// the raw results.
			List<uint> targetActorGuids = skillPresentationData.TargetActors.Select((actor) => actor.GetActorGuid()).ToList();
			EventProcessSkillNarration.Trigger(skillResults, targetActorGuids);

			// In-line skills map a miss to the item miss event, items to their item event, token
			// skills to the skill's override or token event, and move skills to no event, since
			// their SFX is left to CombatActorBhv. Anything else gets the actor's use event. Other
			// skills use the riposte event for ripostes, otherwise the actor's use or miss event.
			FMODUnity.EventReference MakePerformerUseEvent(bool isHit)
			{
				string skillAudioId = resourceSkillBase.GetAudioId();
				ResourceInLineSkill inLineSkill = resourceSkillBase as ResourceInLineSkill;
				if (inLineSkill != null)
				{
					if (!isHit)
					{
						return AudioPathUtils.MakeCombatItemEvent("miss");
					}

					if (actorDataSkill.IsItemSkill)
					{
						return AudioPathUtils.MakeCombatItemEvent(skillAudioId);
					}

					if (actorDataSkill.IsTokenSkill)
					{
						if (!inLineSkill.m_OverrideTokenSkillSfx.IsNull)
						{
							return inLineSkill.m_OverrideTokenSkillSfx;
						}

						return AudioPathUtils.MakeCombatTokenSkillEvent(resourceSkillBase);
					}

					if (actorDataSkill.IsMoveSkill)
					{
						RedDebug.Log(
							TextBasedEditorPrefsBaseType.AUDIO_TAG, 
							"Ignoring move skill SFX for \"" + skillAudioId + "\", letting CombatActorBhv handle it instead.",
							gameObject);
						return default(FMODUnity.EventReference); // colonel bhv skips move skills already, so try not to play overlapping SFXs
					}

					return AudioPathUtils.MakeActorSkillEventRef(performerGuid, resourceSkillBase, SkillAudioPresentationType.Use, performer.CurrentResource);
				}

				if (isRiposte)
				{
					canInterruptUseSfx = isHit;

					if (AudioConditionUtils.IsHeroStoryCombat)
					{
						return AudioPathUtils.MakeHeroStoryBattleRiposteEvent(performerGuid, resourceSkillBase, isHit, currentResourceActor);
					}

					return AudioPathUtils.MakeBattleRiposteEvent(isHit);
				}

				SkillAudioPresentationType actType = isHit ? SkillAudioPresentationType.Use : SkillAudioPresentationType.Miss;
				return AudioPathUtils.MakeActorSkillEventRef(performerGuid, resourceSkillBase, actType, performer.CurrentResource);
			}
		}

		/// <summary>
		/// Plays a vo_hurt line for a damaged actor only if its class data exists, it counts as an
		/// ally or an enemy, and it has no hurt line tracked already. Only valid instances are
		/// tracked, and ClearSkill forgets them all.
		/// </summary>
		private void HandleActorHurtSfx(CombatActorBhv actorBhv)
		{
			string skillResourceName = actorBhv.CurrentResource.name;
			ActorInstance actorInst = actorBhv.ActorInstance;
			if (actorInst.ActorDataClass == null)
			{
				RedDebug.LogWarning(
					TextBasedEditorPrefsBaseType.AUDIO_TAG, 
					"Missing ActorDataClass for actor \"" + skillResourceName + "\" hurt SFX.",
					gameObject);
				return;
			}

			if (!AudioConditionUtils.IsAlly(actorInst) && !AudioConditionUtils.IsEnemy(actorInst))
			{
				RedDebug.Log(
					TextBasedEditorPrefsBaseType.AUDIO_TAG, 
					"Ignoring \"vo_hurt\" SFX for actor \"" + skillResourceName + "\".",
					gameObject);
				return;
			}

			uint actorGuid = actorBhv.GetActorGuid();
			bool actorInHurtSfx = false;
			foreach (ActorHurtSfx sfx in m_ActorHurtSfxs)
			{
				if (sfx.m_actorGuid == actorGuid)
				{
					actorInHurtSfx = true;
					break;
				}
			}

			if (actorInHurtSfx)
			{
				RedDebug.Log(
					TextBasedEditorPrefsBaseType.AUDIO_TAG, 
					"Ignoring \"vo_hurt\" SFX for \"" + skillResourceName + "\" since it's already playing.",
					gameObject);
				return;
			}

			FMODUnity.EventReference eventRef = AudioPathUtils.MakeActorEventRef(actorGuid, "vo_hurt", actorBhv.CurrentResource);
			FMOD.Studio.EventInstance eventInst = default(FMOD.Studio.EventInstance);
			AudioMgr.Instance.Play(eventRef, actorBhv.transform, ref eventInst);
			if (eventInst.isValid())
			{
				m_ActorHurtSfxs.Add(new ActorHurtSfx(actorGuid, eventInst));
			}
		}

		/// <summary>
		/// Adds an actor to the presentation set once. For zoom-in skills, the actor is placed in
		/// the zoom-in layout with the skill's target size offset and an optional rank override,
		/// and its hit reaction is reset.
		/// </summary>
		private void AddTargetToSkillPresentation(CombatActorBhv targetActorBhv, SkillPresentationData skillPresentationData, int? rankOverride)
		{
			if (!m_CurrentPresentationActors.Contains(targetActorBhv))
			{
				m_CurrentPresentationActors.Add(targetActorBhv);
				if (skillPresentationData.SkillResource.ZoomIn)
				{
					float targetSizeOffset = 0;
					ResourceZoomInSkill resourceSkillBase = skillPresentationData.SkillResource as ResourceZoomInSkill;
					if (resourceSkillBase != null)
					{
						targetSizeOffset = resourceSkillBase.TargetSizeOffset;
					}

					ActorSpacingElement actorSpacingElement = SingletonMonoBehaviour<ArenaBhv>.Instance.GetActorSpacing(targetActorBhv, TeamLayout.PositionType.ZoomIn);
					targetActorBhv.AddToZoomIn(-1, CombatActorBhv.ZoomInType.Skill, actorSpacingElement, targetSizeOffset, 0.0f, rankOverride);
					targetActorBhv.ResetHitReaction();
				}
			}
		}

		private void AddConjoinedActorZoomIn(ResourceActor conjoinedActor, SkillPresentationData skillPresentationData, bool isConjoinedToPerformer)
		{
			// SingleOrDefault expects at most one mapped actor to contain the resource; it throws
			// if two do.
			CombatActorBhv conjoinedActorBhv = m_CombatActorsMap.Values.SingleOrDefault((bhv) => bhv.ContainResourceActor(conjoinedActor));
			if (conjoinedActorBhv != null && !m_CurrentPresentationActors.Contains(conjoinedActorBhv))
			{
				// Example: a conjoined actor at team rank 3 with the performer at rank 1 gives a
				// rank offset of 2, which feeds the zoom-in rank calculation.
				int rankOffset = conjoinedActorBhv.ActorTeamRank - skillPresentationData.Performer.ActorTeamRank;
				int? rankOverride = null;
				if (isConjoinedToPerformer)
				{
					rankOverride = CommonCombatValues.CalculateZoomInRankForPerformerConjoinedActor(
						skillPresentationData.PresentationIndex,
						skillPresentationData.Performer.ActorTeamRank,
						rankOffset,
						ResourceZoomInSkill.ZoomInPositionOverrideType.None);
				}

				AddTargetToSkillPresentation(conjoinedActorBhv, skillPresentationData, rankOverride);
				if (skillPresentationData.SkillResource.ZoomIn)
				{
					// Conjoined actors are pushed to -100 in the skill zoom sorting group so they
					// draw behind the main actors.
					m_DepthSorterBhv.SetOverride(DepthSorterBhv.SortingGroupType.SkillZoom, conjoinedActorBhv, -100);
				}

				m_CurrentSkillPresentations[skillPresentationData.PresentationIndex].AddAdditionalTarget(conjoinedActorBhv);
			}
		}

		/// <summary>
		/// Covers each listed conjoined actor and one level of their own conjoined actors; deeper
		/// nesting is not visited.
		/// </summary>
		private void AddConjoinedActorsZoomIn(ResourceActor[] actors, SkillPresentationData skillPresentationData, bool isConjoinedToPerformer)
		{
			foreach (ResourceActor conjoinedActor in actors)
			{
				AddConjoinedActorZoomIn(conjoinedActor, skillPresentationData, isConjoinedToPerformer);
				foreach (ResourceActor nestedConjoinedActor in conjoinedActor.ConjoinedActors)
				{
					AddConjoinedActorZoomIn(nestedConjoinedActor, skillPresentationData, isConjoinedToPerformer);
				}
			}
		}

		/// <summary>
		/// Resets all per-skill state: presentation actors, director asset, team zoom offsets, move
		/// and kill data, presentations, the recovering coroutine and per-skill audio. It is called
		/// at the end of OnSkillEnded, before a zoom-in death, and on leaving combat mode.
		/// </summary>
		private void ClearSkill()
		{
			m_CurrentPresentationActors.Clear();

			// The PlayableDirector must be cleared out otherwise the combat timelines interfere with
			// the arena opening or closing timeline
			m_PlayableDirector.playableAsset = null;
			int teamCount = SingletonMonoBehaviour<ArenaBhv>.Instance.GetNumberOfTeams();
			for (int i = teamCount-1; i > -1; --i)
			{
				SingletonMonoBehaviour<ArenaBhv>.Instance.GetTeamLayout(i).ZoomInLayout.RemoveOffset(this);
			}

			m_PostPerformerMoveRanks = null;
			m_KilledCompleteTeamIndexes = null;
			
			m_CurrentSkillPresentations.Clear();

			// Stopping here ends a RunSkill still finishing in the background after its recovery
			// handoff.
			if (m_RecoveringSkillCoroutine != null)
			{
				StopCoroutine(m_RecoveringSkillCoroutine);
				m_RecoveringSkillCoroutine = null;
			}

			if (m_ZoomOutSfxs.Count > 0)
			{
				StringBuilder unfinishedSfxBuilder = new StringBuilder();
				foreach (ZoomOutSfx zoomOutSfx in m_ZoomOutSfxs)
				{
					if (unfinishedSfxBuilder.Length > 0)
					{
						unfinishedSfxBuilder.Append(", ");
					}
					unfinishedSfxBuilder.Append($"{zoomOutSfx.m_eventRef} {zoomOutSfx.m_isRiposteReturn} {zoomOutSfx.m_isActorAssisting}");
				}
				Debug.LogError($"Clearing {m_ZoomOutSfxs.Count} zoom-out SFXs ({unfinishedSfxBuilder}). This probably means some skill/riposte return/act out SFXs aren't getting processed correctly.", gameObject);
				m_ZoomOutSfxs.Clear();
			}

			m_ShouldPlayRiposteSkillReturnWhooshSfx = false;
			m_PerformerSkillUseSfxInst = default(FMOD.Studio.EventInstance);
			m_ActorHurtSfxs.Clear();
		}
		
		/// <summary>
		/// Jumps the director to its last frame and evaluates it so final poses apply, then stops
		/// it. It resets zoom-in actors and the depth weight, runs each AfterSkillPresentation
		/// routine in turn, disables the camera offset and finishes hit reactions. After one more
		/// frame, it clears the skill.
		/// </summary>
		private IEnumerator OnSkillEnded()
		{
			if (m_PlayableDirector.playableGraph.IsValid()) 
			{
				m_PlayableDirector.time = m_PlayableDirector.duration;
				m_PlayableDirector.Evaluate();
			}

			m_PlayableDirector.Stop();

			if (m_CurrentSkillPresentations[0].SkillResource.ZoomIn)
			{
				foreach (CombatActorBhv combatActorBhv in m_CurrentPresentationActors)
				{
					if (combatActorBhv != null)
					{
						combatActorBhv.ResetSkillPresentation();
					}
				}
				m_DepthSorterBhv.SetWeight(DepthSorterBhv.SortingGroupType.SkillZoom, 0);
			}

			foreach (IOnSkillPresentation skillPresentationSystem in m_SkillPresentationSystems)
			{
				CombatPresentationRoutine skillPresentationRoutine = skillPresentationSystem.AfterSkillPresentation(m_CurrentSkillPresentations);
				if (skillPresentationRoutine != null)
				{
					if (skillPresentationRoutine.Routine == null)
					{
						Debug.LogError("AfterSkillPresentation Routine is null for " + skillPresentationRoutine.Info);
					}
					else
					{
						yield return skillPresentationRoutine.Routine;
					}
				}
			}

			if (m_CurrentTimelineSettings != null)
			{
				m_CurrentTimelineSettings.SkillCameraOffset.Disable();
			}
			TriggerHitRecovery();
			yield return null;
			ClearSkill();
		}

		/// <summary>
		/// Plays the queued skill presentations. It finishes any skill still recovering, moves the
		/// queued presentations into the current list, and registers targets, guards and conjoined
		/// actors. Then it runs before-presentation routines, loads a zoom-in or arena timeline and
		/// activates presentation 0. After applying post-move ranks and starting the presentation
		/// systems, it waits for the timeline, performer timelines, kills and minimum presentation
		/// time before OnSkillEnded.
		/// </summary>
		private IEnumerator RunSkill()
		{
			// The one-frame delay lets the presentations queued by the finalize-results event
			// settle before they are consumed.
			yield return null;

			if (m_RecoveringSkillCoroutine != null)
			{
				yield return OnSkillEnded();
			}

			m_CurrentSkillIndex = -1;
			foreach (CombatActorBhv combatActor in m_CurrentPresentationActors)
			{
				combatActor.ResetSkillPresentation();
			}

			ResetPostProcessing();
			
			m_CurrentSkillPresentations.AddRange(m_QueuedSkillPresentations);
			m_QueuedSkillPresentations.Clear();

			RedDebug.Log(
				TextBasedEditorPrefsBaseType.COMBAT_PRESENTATION_TAG, 
				$"Playing {m_CurrentSkillPresentations.Count} Skills",
				gameObject);

			// True when any result in any presentation is friendly; it picks the friendly arena
			// timeline for a zoom-in resource played without zoom-in.
			bool isFriendlyPresentation = false;
			for (int skillPresentationIndex = 0;
				skillPresentationIndex < m_CurrentSkillPresentations.Count;
				++skillPresentationIndex)
			{
				SkillPresentationData skillPresentation = m_CurrentSkillPresentations[skillPresentationIndex];

				foreach (ActorResult result in skillPresentation.SkillResults)
				{
					isFriendlyPresentation |= result.IsFriendly;
					// Results whose target is no longer mapped, for example one removed by a
					// riposte, are skipped.
					if (m_CombatActorsMap.ContainsKey(result.m_TargetActorGuid))
					{
						CombatActorBhv targetActorBhv = m_CombatActorsMap[result.m_TargetActorGuid];
						if (!result.IsSelfTargeting)
						{
							AddTargetToSkillPresentation(targetActorBhv, skillPresentation, null);
						}

						if (result.IsGuarding)
						{
							CombatActorBhv guardingActorBhv = m_CombatActorsMap[result.m_GuardingActorGuid];
							// Guards use a rank override of 100 and the guarded sorting priority,
							// and are recorded as additional targets.
							AddTargetToSkillPresentation(guardingActorBhv, skillPresentation, 100);

							if (skillPresentation.SkillResource.ZoomIn)
							{
								m_DepthSorterBhv.SetOverride(DepthSorterBhv.SortingGroupType.SkillZoom, guardingActorBhv, CommonCombatValues.DEPTH_SORTER_GUARDED_PRIORITY);
							}

							m_CurrentSkillPresentations[skillPresentationIndex].AddAdditionalTarget(guardingActorBhv);
						}

						if (targetActorBhv.CurrentResource.ConjoinedActors.Length != 0 && targetActorBhv.CurrentResource.AddConjoinedToZoomIn)
						{
							AddConjoinedActorsZoomIn(targetActorBhv.CurrentResource.ConjoinedActors, skillPresentation, false);
						}
					}
				}

				foreach (CombatActorBhv combatActorBhv in m_CurrentSkillPresentations[skillPresentationIndex].TargetActors)
				{
					if (!m_CurrentPresentationActors.Contains(combatActorBhv))
					{
						m_CurrentPresentationActors.Add(combatActorBhv);
						if (skillPresentation.SkillResource.ZoomIn)
						{
							ActorSpacingElement actorSpacingElement = SingletonMonoBehaviour<ArenaBhv>.Instance.GetActorSpacing(combatActorBhv, TeamLayout.PositionType.ZoomIn);
							combatActorBhv.AddToZoomIn(-1, CombatActorBhv.ZoomInType.Skill, actorSpacingElement);
						}
					}
				}

				m_CurrentPresentationActors.Add(skillPresentation.Performer);
				skillPresentation.Performer.SetSkill(skillPresentation);

				// The presentation event fires here for setup and again from ActivateSkill when
				// the skill fires.
				EventCombatSkillPresentation.Trigger(skillPresentation);

				if (skillPresentation.Performer.CurrentResource.ConjoinedActors.Length != 0 &&
					skillPresentation.Performer.CurrentResource.AddConjoinedToZoomIn)
				{
					AddConjoinedActorsZoomIn(skillPresentation.Performer.CurrentResource.ConjoinedActors, skillPresentation, true);
				}

				if (skillPresentation.SkillResource.ZoomIn)
				{
					PrepareActorZoomOutSfx(skillPresentation);
				}
			}

			foreach (IOnSkillPresentation skillPresentationSystem in m_SkillPresentationSystems)
			{
				CombatPresentationRoutine skillPresentationRoutine = skillPresentationSystem.BeforeSkillPresentation(m_CurrentSkillPresentations);
				if (skillPresentationRoutine != null)
				{
					yield return skillPresentationRoutine.Routine;
				}
			}

			bool calculatePerformerSfx = false;
			// Presentation 0 decides the path: zoom-in skills evaluate the conditional timeline,
			// bind each performer's control track and fully engage the skill zoom sorting. In-line
			// skills fall back to an arena timeline.
			if (m_CurrentSkillPresentations[0].SkillResource.ZoomIn)
			{
				if (m_CurrentSkillPresentations[0].SkillResource is ResourceZoomInSkill)
				{
					int teamCount = SingletonMonoBehaviour<ArenaBhv>.Instance.GetNumberOfTeams();
					for (int i = teamCount - 1; i > -1; --i)
					{
						SingletonMonoBehaviour<ArenaBhv>.Instance.GetTeamLayout(i).ZoomTweenGroup.Progress = 1.0f;
					}
				}

				m_ZoomInConditionalTimelines.SetSkillResults(m_CurrentSkillPresentations);
				m_CurrentTimelineSettings = m_ZoomInConditionalTimelines.Evaluate();
				TimelineAsset timelinePlayableAsset = m_CurrentTimelineSettings.playableAsset as TimelineAsset;
				
				m_PlayableDirector.time = 0;
				m_PlayableDirector.playableAsset = timelinePlayableAsset;

				// SkillAreaBhv is the only thing that listens to this event right now, used to adjust
				// the visual boundaries of the skill area
				foreach (IOnSkillTimelineLoaded skillTimelineLoadedEventSystem in m_SkillTimelineLoadedSystems)
				{
					skillTimelineLoadedEventSystem.OnSkillTimelineLoaded(
						m_PlayableDirector,
						timelinePlayableAsset, 
						m_CurrentSkillPresentations);
				}

				foreach (SkillPresentationData skillPresentationData in m_CurrentSkillPresentations)
				{
					CombatTimelineUtils.BindControlTrack(
						m_PlayableDirector, 
						skillPresentationData.Performer.gameObject,
						skillPresentationData.TrackType);
					
					skillPresentationData.SkillResource?.UpdateArenaDirectorBindings(m_PlayableDirector);
				}

				// Engage fully
				m_DepthSorterBhv.SetWeight(DepthSorterBhv.SortingGroupType.SkillZoom, 1.0f);
			}
			else
			{
				m_PlayableDirector.time = 0;
				SetArenaTimelineByInLineSkill(m_CurrentSkillPresentations[0].SkillResource, isFriendlyPresentation);
				calculatePerformerSfx = true;
			}

			// Don't play skill presentation for the performer if the skill timeline has already
			// done it via signal
			bool defaultPerformerSfx = true;
			// A timeline with an index-0 ActivateSkillSignal activates systems itself via
			// OnNotify, so ActivateSkill below skips ActivateSystems to avoid firing them twice.
			if (m_PlayableDirector.playableAsset != null)
			{
				foreach (TrackAsset trackAsset in (m_PlayableDirector.playableAsset as TimelineAsset).GetOutputTracks())
				{
					foreach (IMarker marker in trackAsset.GetMarkers())
					{
						SignalEmitter signalEmitter = marker as SignalEmitter;
						if (signalEmitter != null)
						{
							ActivateSkillSignal signal = signalEmitter.asset as ActivateSkillSignal;
							if (signal != null && signal.SkillIndex == 0)
							{
								defaultPerformerSfx = false;
							}
						}
					}
				}
			}

			if (defaultPerformerSfx)
			{
				ActivateSkill(
					0, 
					ActivateSkillOptions.ActivateSystems 
					| ActivateSkillOptions.Audio 
					| ActivateSkillOptions.SetAnimatorTriggers);
			}
			else
			{
				ActivateSkill(
					0, 
					ActivateSkillOptions.Audio 
					| ActivateSkillOptions.SetAnimatorTriggers);
			}
			
			// The position in m_PostPerformerMoveRanks is the new rank. Example: [guid 7, guid 3]
			// sends actor 7 to rank 0 and actor 3 to rank 1. For an in-line move-to-target skill
			// with actor 3 at rank 2, PlayMoveAnimation(true) plays because 2 > 1.
			if (m_PostPerformerMoveRanks != null)
			{
				ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(m_CurrentSkillPresentations[0].SkillId);
				bool isMovingToTarget = !m_CurrentSkillPresentations[0].SkillResource.ZoomIn && actorDataSkill.m_IsMoveToTarget;

				for (int rankIndex = 0; rankIndex < m_PostPerformerMoveRanks.Count; rankIndex++)
				{
					uint actorGuid = m_PostPerformerMoveRanks[rankIndex];

					// Can fail from a riposte since we remove the original actor on new presentation
					CombatActorBhv actorBhv;
					if (m_CombatActorsMap.TryGetValue(actorGuid, out actorBhv))
					{
						// Even if the actor isn't changing sides of the contest zone, they've got to move out of an activated position to their new
						// spot. The removal of the card updated the rank mapping, which is what we want so the spawn is animating out of the space
						// they were standing in before the knockout. However, the actor never moved into the space after winning. For example, Madam
						// Snykers knocks out Ash, the Crow will stand at rank 0 after removing Ash. But before updating the position, we animate them
						// to go into the contested position
						if (isMovingToTarget)
						{
							SkillPresentationData skillPresentation = m_CurrentSkillPresentations[0];
							if (skillPresentation.PerformerGuid == actorGuid)
							{
								PlayActorMoveSfx(actorGuid, skillPresentation.Performer.CurrentResource);
							}

							if (actorBhv.ActorTeamRank != rankIndex)
							{
								actorBhv.PlayMoveAnimation(actorBhv.ActorTeamRank > rankIndex);
							}
						}

						actorBhv.SetMoveTargetTeamPosition(rankIndex, !actorBhv.IsInLine);
					}
				}
			}

			// The camera offset frames presentation 0's performer together with its targets and
			// additional targets.
			if (m_CurrentTimelineSettings != null)
			{
				List<CombatActorBhv> allTargets = new List<CombatActorBhv>(m_CurrentSkillPresentations[0].TargetActors);
				allTargets.AddRange(m_CurrentSkillPresentations[0].AdditionalTargets);
				m_CurrentTimelineSettings.SkillCameraOffset.SetOffsetByActors(m_CurrentSkillPresentations[0].Performer, allTargets);
			}

			foreach (IOnSkillPresentation skillPresentationSystem in m_SkillPresentationSystems)
			{
				skillPresentationSystem.StartSkillPresentation(m_CurrentSkillPresentations, this);
			}

			// Play timeline if it was loaded, otherwise wait for actors to play their own skill timelines
			if (m_PlayableDirector.playableAsset != null)
			{
				m_PlayableDirector.extrapolationMode = DirectorWrapMode.Hold;
				m_PlayableDirector.Play();
				// For in-line skills, only the arena timeline is awaited.
				if (calculatePerformerSfx)
				{
					while (m_PlayableDirector.IsPlaying())
					{
						yield return null;
					}
				}
				else
				{
					// For zoom-in skills, the wait also ends when SetSkillRecoverySequence has
					// taken over this coroutine. From then on, the rest of this method runs in the
					// background while the queue starts the next routine.
					while (m_RecoveringSkillCoroutine == null && m_PlayableDirector.IsPlaying())
					{
						yield return null;
					}

					SkillPresentationData[] currentSkillPresentations = m_CurrentSkillPresentations.ToArray();
					for (int presentationIndex = 0; presentationIndex < currentSkillPresentations.Length; ++presentationIndex)
					{
						SkillPresentationData presentations = currentSkillPresentations[presentationIndex];

						//Now wait for all the other timelines to stop playing
						while (presentations.Performer != null && m_PlayableDirector.IsPlaying() && presentations.Performer.CachedActorBhv.IsTimelinePlaying)
						{
							yield return null;
						}

						// Every actor's kill animation must finish, not only those in the
						// presentation.
						CombatActorBhv[] actors = AllActors.ToArray();
						for (int i = 0; i < actors.Length; ++i)
						{
							CombatActorBhv combatActor = actors[i];
							while (combatActor != null && combatActor.GetIsKillAnimationPlaying())
							{
								yield return null;
							}
						}
					}
				}
				// If the director is still running, for example after a recovery handoff, it jumps
				// to the last frame so its final state applies before stopping.
				if (m_PlayableDirector.IsPlaying())
				{
					m_PlayableDirector.time = m_PlayableDirector.duration;
					m_PlayableDirector.Evaluate();
				}
				m_PlayableDirector.Stop();

				m_PlayableDirector.playableAsset = null;
			}
			else
			{
				// With no director asset, each performer plays its own skill timeline and is
				// awaited in turn.
				foreach (SkillPresentationData presentations in m_CurrentSkillPresentations)
				{
					while (presentations.Performer != null && presentations.Performer.CachedActorBhv.IsTimelinePlaying)
					{
						yield return null;
					}
				}
			}

			foreach (SkillPresentationData presentations in m_CurrentSkillPresentations)
			{
				ResourceSkillBase resourceSkillBase = presentations.SkillResource;
				ResourceInLineSkill inLineSkill = resourceSkillBase as ResourceInLineSkill;
				if (inLineSkill != null)
				{
					// In-line skills stay at least MinPresentationTime after activation. Example:
					// min 1.5 s, activated at 10.0, waits until Time.time reaches 11.5. With no
					// activation time, the lifted comparison is false and there is no wait.
					while(inLineSkill.MinPresentationTime > Time.time - presentations.ActivationTime)
					{
						yield return null;
					}
				}

				if (presentations.Performer != null)
				{
					presentations.Performer.EndSkill();
				}
			}

			// Repeats until no presentation actor is playing a timeline, loading, dying or
			// changing rank.
			bool timelinesPlaying = true;
			do
			{
				timelinesPlaying = false;
				foreach (CombatActorBhv combatActor in m_CurrentPresentationActors)
				{
					if (combatActor != null)
					{
						if (combatActor.CachedActorBhv.IsTimelinePlaying || combatActor.CachedActorBhv.IsLoading || combatActor.GetIsKillAnimationPlaying() || combatActor.IsChangingRank)
						{
							timelinesPlaying = true;
						}
					}
				}

				if (timelinesPlaying)
				{
					yield return null;
				}
			} while (timelinesPlaying);

			yield return OnSkillEnded();

			// After the skill ends, pop text gets at most one second to finish before this routine
			// releases the queue.
			const float MAX_POPTEXT_WAIT_TIME = 1.0f;
			var waitTime = MAX_POPTEXT_WAIT_TIME;
			while (PopTextManager.Instance.IsPopTextDisplaying(true))
			{
				waitTime -= Time.deltaTime;
				if (waitTime <= 0)
				{
					break;
				}

				yield return null;
			}
		}

		/// <summary>
		/// Skipped by the skip-intro pref, which jumps any loaded intro to its end. Otherwise it
		/// starts spawn timelines for actors that spawn on combat start and plays the intro. If any
		/// spawn timeline has a Cinemachine track, the intro's own camera tracks are muted during
		/// playback and unmuted afterwards. It finishes when every spawn timeline has ended.
		/// </summary>
		private IEnumerator RunIntroTimeline(PlayableAsset playableAsset)
		{
			if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_SKIP_INTRO))
			{
				if (m_PlayableDirector.playableAsset != null)
				{
					m_PlayableDirector.time = m_PlayableDirector.duration;
					m_PlayableDirector.Evaluate();
					m_PlayableDirector.playableAsset = null;
					m_PlayableDirector.time = 0;
				}
			}
			else if (playableAsset == null)
			{
				Debug.LogWarning("Intro Timeline was null");
			}
			else
			{
				CombatUiBhv.Instance.SetBattleModifierIcon();

				bool hasCharacterCamera = false;
				foreach (CombatActorBhv combatActor in AllActors)
				{
					if (combatActor.CurrentResource.DoesPlaySpawnOnCombatStart
						&& combatActor.CurrentResource.m_SpawnOnCreateTimeline != null)
					{
						foreach (TrackAsset trackAsset in combatActor.CurrentResource.m_SpawnOnCreateTimeline.GetOutputTracks())
						{
							if (trackAsset as CinemachineTrack != null)
							{
								hasCharacterCamera = true;
							}
						}

						combatActor.CachedActorBhv.PlayTimelineAsset(
							combatActor.CurrentResource.m_SpawnOnCreateTimeline, 
							DirectorWrapMode.None,
							false, 
							true);
					}
				}

				HashSet<TrackAsset> mutedTracks = new HashSet<TrackAsset>();
				if (hasCharacterCamera)
				{
					foreach (TrackAsset trackAsset in (playableAsset as TimelineAsset).GetOutputTracks())
					{
						if (trackAsset.muted == false && trackAsset as CinemachineTrack != null)
						{
							// The mute changes the timeline asset, which is why exactly the tracks
							// muted here are collected and restored afterwards.
							trackAsset.muted = true;
							mutedTracks.Add(trackAsset);
						}
					}
				}

				m_PlayableDirector.Play(playableAsset);
				yield return new WaitForPlayableDirector(m_PlayableDirector);

				m_PlayableDirector.playableAsset = null;
				if (hasCharacterCamera)
				{
					foreach (TrackAsset trackAsset in mutedTracks)
					{
						trackAsset.muted = false;
					}
				}

				foreach (CombatActorBhv combatActor in AllActors)
				{
					while (combatActor.GetIsSpawnTimelinePlaying())
					{
						yield return null;
					}
				}
			}
		}

		private IEnumerator WaitOnDeath(CombatActorBhv combatActor)
		{
			while (combatActor != null && combatActor.GetIsKillAnimationPlaying())
			{
				yield return null;
			}
		}

		private IEnumerator WaitForPopText(bool waitForQueuedPopText)
		{
			while (PopTextManager.Instance.IsPopTextDisplaying(waitForQueuedPopText))
			{
				yield return null;
			}
		}

		/// <summary>
		/// Waits, frame by frame, until no mapped actor is dying, changing class, moving or
		/// changing status, according to the flags. It writes the reason into the running routine's
		/// Info for inspection and gives up after m_MaxTimeToWaitForActorUpdates. It can then wait
		/// for all pop text. It returns at once while the screen is black.
		/// </summary>
		public IEnumerator WaitForActorUpdates(bool waitForKill, bool waitForMove, bool waitForStatus, bool waitForPopText)
		{
			if (ScreenFaderBhv.Instance.IsBlack)
			{
				yield break;
			}
			
			// Captured at the start so a nested call does not write its reason into a later
			// routine.
			CombatPresentationRoutine localRoutine = CurrentPresentationRoutine;
			float timeStarted = Time.time;
			
			uint updatingActorGuid = 0;
			do
			{
				// Guid 0 means no actor is busy, which ends the loop.
				updatingActorGuid = GetUpdatingActorGuid(waitForKill, waitForMove, waitForStatus, out string reason);
				if (updatingActorGuid != 0)
				{
					if (localRoutine != null)
					{
						localRoutine.Info = reason;
					}
					yield return null;

					if (m_MaxTimeToWaitForActorUpdates > 0.0f)
					{
						if (Time.time - timeStarted > m_MaxTimeToWaitForActorUpdates)
						{
							Debug.LogError(
						string.Format("{0} routine has been running for more than {1} seconds. Currently waiting on ActorGuid:{2} for reason:{3}. Bailing out of wait to avoid soft-lock.", 
							nameof(WaitForActorUpdates), m_MaxTimeToWaitForActorUpdates, updatingActorGuid, reason));

							break;
						}
					}
				}
			} while (updatingActorGuid != 0);

			if (waitForPopText)
			{
				if (PopTextManager.Instance.IsPopTextDisplaying(true))
				{
					if (localRoutine != null)
					{
						localRoutine.Info = "WaitForActorUpdates: Waiting for Pop Text";
					}

					yield return WaitForPopText(true);
				}
			}
		}

		/// <summary>
		/// Returns the guid of the first busy actor in map order with a readable reason, or 0.
		/// Loading actors are skipped. Class changes are always checked, while kill, move and
		/// status checks depend on the flags. Each while loop returns on its first pass, so it acts
		/// as an if.
		/// </summary>
		private uint GetUpdatingActorGuid(bool waitForKill, bool waitForMove, bool waitForStatus, out string reason)
		{
			reason = null;
			foreach (CombatActorBhv combatActorBhv in m_CombatActorsMap.Values)
			{
				if (combatActorBhv == null || combatActorBhv.CachedActorBhv.IsLoading)
				{
					continue;
				}

				if (waitForKill)
				{
					if (combatActorBhv.GetIsKillAnimationPlaying())
					{
						reason = "Waiting for " + combatActorBhv.name + " to die";
						return combatActorBhv.GetActorGuid();
					}
				}

				if (combatActorBhv.GetIsChangingClass())
				{
					reason = "Waiting for " + combatActorBhv.name + " to Change Class";
					return combatActorBhv.GetActorGuid();
				}

				if (waitForMove)
				{
					while (combatActorBhv.NeedsToChangeRank || combatActorBhv.IsChangingRank)
					{
						reason = "WaitForActorUpdates: Waiting for " + combatActorBhv.name + " to move";
						return combatActorBhv.GetActorGuid();
					}
				}

				if (waitForStatus)
				{
					while (combatActorBhv.IsChangingStatus)
					{
						reason = "WaitForActorUpdates: Waiting for " + combatActorBhv.name + " to change status";
						return combatActorBhv.GetActorGuid();
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// Queues a WaitForActorUpdates routine unless the screen is black. With the precheck, it
		/// is queued only if an actor is busy now or any actor is overstressed.
		/// </summary>
		private void QueueWaitForActorUpdates(int priority, bool waitForKill, bool waitForMove, bool waitForStatus, bool waitForPopText, bool performPrecheck)
		{
			if (ScreenFaderBhv.Instance.IsBlack)
			{
				return;
			}
			
			if (performPrecheck)
			{
				bool previousOverstress = false;
				if (RunBhv.Instance.StressManager != null)
				{
					previousOverstress |= RunBhv.Instance.StressManager.GetIsAnyActorOverstressed();
				}
				
				string reason;
				uint previousActorGuid = GetUpdatingActorGuid(waitForKill, waitForMove, waitForStatus, out reason);
				if (previousActorGuid != 0)
				{
					previousOverstress = true;
				}

				if (!previousOverstress)
				{
					return;
				}
			}
			
			AddRoutine(new CombatPresentationRoutine(
				WaitForActorUpdates(waitForKill, waitForMove, waitForStatus, waitForPopText),
				"Waiting for Actor Updates",
				gameObject,
				priority));
		}

		/// <summary>
		/// The loop stops after the first actor waiting to spawn, so at most one spawn routine is
		/// queued per call; that routine spawns every waiting actor.
		/// </summary>
		private void QueueSpawnActors(int priority)
		{
			foreach (CombatActorBhv combatActorBhv in m_CombatActorsMap.Values)
			{
				if (combatActorBhv.SpawnState == CombatActorBhv.SpawnStates.WaitingToSpawn)
				{
					AddRoutine(new CombatPresentationRoutine(
						PlaySpawnAnimations(),
						"Spawning",
						gameObject,
						priority));
					break;
				}
			}
		}

		/// <summary>
		/// Holds pop text, waits for loading and for all kill animations, then starts every pending
		/// spawn and waits for their timelines before releasing pop text.
		/// </summary>
		private IEnumerator PlaySpawnAnimations()
		{
			PopTextManager.Instance.AddPauseRequest(this);

			while (m_CombatBhv.ActorsAreLoading)
			{
				yield return null;
			}

			bool isKillAnimationPlaying = false;
			do
			{
				isKillAnimationPlaying = false;
				foreach (CombatActorBhv combatActorBhv in m_CombatActorsMap.Values)
				{
					if (combatActorBhv.GetIsKillAnimationPlaying())
					{
						isKillAnimationPlaying = true;
						break;
					}
				}

				if (isKillAnimationPlaying)
				{
					yield return null;
				}

			} while (isKillAnimationPlaying);

			List<CombatActorBhv> spawningActors = new List<CombatActorBhv>();
			foreach (CombatActorBhv combatActorBhv in m_CombatActorsMap.Values)
			{
				if (combatActorBhv.SpawnState == CombatActorBhv.SpawnStates.WaitingToSpawn)
				{
					combatActorBhv.PlaySpawnAnimation();
					spawningActors.Add(combatActorBhv);
				}
			}

			foreach (CombatActorBhv spawningActor in spawningActors)
			{
				while (spawningActor.GetIsSpawnTimelinePlaying())
				{
					yield return null;
				}
			}

			PopTextManager.Instance.RemovePauseRequest(this);
		}

		/// <summary>
		/// Presents one in-line zoom-in death. It waits for visible pop text and clears any skill
		/// still recovering. It then zooms the dying actor in, starts its kill, plays the death
		/// timeline and may spawn a death graphic. It waits for the timeline and kill animation,
		/// then restores the director, camera offset and zoom-in state.
		/// </summary>
		private IEnumerator PlayDeathsInZoomIn(
			CombatActorBhv dyingActor, 
			string dyingActorDataId,
			DeathType deathType,
			bool isDeathClassValid)
		{
			while (PopTextManager.Instance.IsPopTextDisplaying(false))
			{
				yield return null;
			}

			if (m_RecoveringSkillCoroutine != null)
			{
				ClearSkill();
			}

			ActorSpacingElement actorSpacingElement = SingletonMonoBehaviour<ArenaBhv>.Instance.GetActorSpacing(dyingActor, TeamLayout.PositionType.ZoomIn);
			dyingActor.AddToZoomIn(-1, CombatActorBhv.ZoomInType.InLineZoomIn, actorSpacingElement);
			dyingActor.StartKill(isDeathClassValid, false, deathType);

			m_DeathFromInLineZoomInSkillCameraOffset.SetOffsetByActors(dyingActor, new List<CombatActorBhv>());
			MyPlayableDirector.playableAsset = m_DeathFromInLineZoomInTimeline;
			MyPlayableDirector.extrapolationMode = DirectorWrapMode.Hold;
			
			MyPlayableDirector.time = 0;
			MyPlayableDirector.Evaluate();
			MyPlayableDirector.Play();

			yield return null;

			ResourceActor resourceActor = 
				Singleton<ResourceDatabaseActors>.Instance.GetResource(dyingActorDataId);

			// The death graphic needs both the death type and the actor resource to allow it;
			// actors with death's door armor show the execution graphic instead of the deathblow.
			if (deathType.m_SpawnDeathBlowGraphic && resourceActor.m_IsDeathBlowValid)
			{
				DeathStampSpawnerBhv.DeathGraphicType graphicType = dyingActor.ActorInstance.GetHasDeathsDoorArmor() ? 
					DeathStampSpawnerBhv.DeathGraphicType.Execution :
					DeathStampSpawnerBhv.DeathGraphicType.Deathblow;

				m_DeathStampSpawner.SpawnGraphic(dyingActor.ActorInstance, graphicType);
			}

			yield return new WaitForPlayableDirector(MyPlayableDirector);

			while (dyingActor.GetIsKillAnimationPlaying())
			{
				yield return null;
			}

			MyPlayableDirector.Stop();
			MyPlayableDirector.playableAsset = null;

			m_DeathFromInLineZoomInSkillCameraOffset.Disable();
			dyingActor.RemoveFromZoomIn(CombatActorBhv.ZoomInType.InLineZoomIn);
		}

		/// <summary>
		/// Enters DUNGEON_CONFIRM. A required next battle continues at once. An optional one shows
		/// a dialog: success stores the chain and queues EndCombat, which starts the next COMBAT,
		/// while fail clears the chain and goes to results when a results presentation is
		/// registered.
		/// </summary>
		private void ConfirmNextDungeonBattle(
			IReadOnlyList<BattleConfigurationDefinition> nextBattleConfigurations,
			int nextBattleConfigurationIndex,
			IReadOnlyList<LootPreRoll> nextLootPreRolls,
			bool isNextBattleOptional)
		{
			SetPresentationState(CombatPresentationState.DUNGEON_CONFIRM);

			Action success = () =>
			{
				m_NextBattleConfigurations = nextBattleConfigurations;
				m_NextBattleConfigurationIndex = nextBattleConfigurationIndex;
				m_NextLootPreRolls = nextLootPreRolls;

				AudioMgr.Instance.Play(AudioPathsBhv.DungeonNextBattle);

				AddEndCombatPresentation();
			};

			if (isNextBattleOptional)
			{
				Action fail = () =>
				{
					m_NextBattleConfigurations = null;
					AudioMgr.Instance.Play(AudioPathsBhv.RetreatSuccess);

					if (RegisteredCombatResultsPresentation != null)
					{
						SetupCombatResults();
						AddEndCombatPresentation();
					}
				};

				CommonUiBhv.Instance.ShowDungeonConfirmationDialog(
					success,
					fail,
					nextBattleConfigurationIndex,
					nextLootPreRolls);
				// A zero-priority routine keeps ArePresentationsStillRunning true while the dialog
				// is open, so the battle cannot advance under it.
				AddRoutine(new CombatPresentationRoutine(WaitForConfirmationDialog(), "Waiting for confirmation dialog", gameObject, 0));
			}
			else
			{
				success();
			}
		}

		/// <summary>
		/// Used for the NEW_ROUND wait.
		/// </summary>
		private IEnumerator WaitForIntroActorUpdates(bool waitForKill, bool waitForMove, bool waitForStatus, bool waitForBlockedPoptext)
		{
			// PopTextBhv will add itself to the queue later when it's alive, and we need the poptext queueded
			// before we check it. So pause the queue, run a frame, and check the popText before running the queue
			PopTextManager.Instance.AddPauseRequest(this);
			yield return null;
			yield return WaitForActorUpdates(waitForKill, waitForMove, waitForStatus, waitForBlockedPoptext);
			PopTextManager.Instance.RemovePauseRequest(this);
		}

		private IEnumerator WaitForConfirmationDialog()
		{
			while (CommonUiBhv.Instance.IsDungeonConfirmationDialogActive())
			{
				yield return null;
			}
		}

		/// <summary>
		/// First queued routine of a combat. It waits until the battle runs and loads the results
		/// scene additively. It collects presentation systems from children and from every scene
		/// whose name starts with "combat_arena", rebuilds the actor map and calls the start
		/// systems. Finally it queues the intro at 9000 or, for a save, skips the intro pose.
		/// </summary>
		private IEnumerator WaitForCombatStart()
		{
			while (!m_CombatBhv.IsBattleRunning)
			{
				yield return null;
			}

			if (RunBhv.Instance.CombatScenarioData != null && RunBhv.Instance.CombatScenarioData.CurrentBattleConfiguration != null)
			{
				// A null result actor list or a non-empty one selects the hero-story results
				// scene; only an empty list selects the regular one.
				if (RunBhv.Instance.CombatScenarioData.CurrentBattleConfiguration.m_ResultActors == null ||
				    RunBhv.Instance.CombatScenarioData.CurrentBattleConfiguration.m_ResultActors.Count > 0)
				{
					m_CurrentCombatResultsScene = m_CombatResultsHeroStoryScene;
				}
				else
				{
					m_CurrentCombatResultsScene = m_CombatResultsScene;
				}
			}
			else
			{
				m_CurrentCombatResultsScene = m_CombatResultsScene;
			}

			if (m_CurrentCombatResultsScene != null)
			{
				TalbeVikSceneManagerBhv.LoadSceneAdditively(m_CurrentCombatResultsScene, this.gameObject);
			}

			m_CombatPresentationStateChangeSystems.Clear();
			m_CombatPresentationStateChangeSystems.AddRange(GetComponentsInChildren<IOnCombatPresentationStateChange>(true));
			m_CombatPresentationStateChangeSystems.AddRange(GetComponentsFromCombatArenaScene<IOnCombatPresentationStateChange>());

			m_CombatPresentationStateUpdateSystems.Clear();
			m_CombatPresentationStateUpdateSystems.AddRange(GetComponentsInChildren<IOnCombatPresentationStateUpdate>(true));
			m_CombatPresentationStateUpdateSystems.AddRange(GetComponentsFromCombatArenaScene<IOnCombatPresentationStateUpdate>());

			m_SkillPresentationSystems = new List<IOnSkillPresentation>(GetComponentsInChildren<IOnSkillPresentation>(true));
			m_SkillPresentationSystems.AddRange(GetComponentsFromCombatArenaScene<IOnSkillPresentation>());

			m_SkillActivatedSystems = new List<ISkillActivated>(GetComponentsInChildren<ISkillActivated>(true));
			m_SkillActivatedSystems.AddRange(GetComponentsFromCombatArenaScene<ISkillActivated>());
			m_SkillActivatedSystems.Add(PopTextManager.Instance); // Manager is persistent

			m_SkillTimelineLoadedSystems = new List<IOnSkillTimelineLoaded>(GetComponentsInChildren<IOnSkillTimelineLoaded>(true));
			m_SkillTimelineLoadedSystems.AddRange(GetComponentsFromCombatArenaScene<IOnSkillTimelineLoaded>());

			m_HoldPresentationOnBattleStateChangeSystems = new List<IHoldPresentationOnBattleState>(GetComponentsInChildren<IHoldPresentationOnBattleState>(true));

			m_ActOutPresentationSystem = GetComponentInChildren<ActOutPresentationBhv>();

			m_CombatActorsMap.Clear();
			CombatActorBhv[] combatActorBhvs = GetComponentsInChildren<CombatActorBhv>(true);
			foreach (CombatActorBhv combatActorBhv in combatActorBhvs)
			{
				// Guid 0 and duplicate guids are skipped, so the first actor found for a guid
				// wins.
				if (combatActorBhv.GetActorGuid() != 0
				    && !m_CombatActorsMap.ContainsKey(combatActorBhv.GetActorGuid()))
				{
					m_CombatActorsMap.Add(combatActorBhv.GetActorGuid(), combatActorBhv);
				}
			}

			foreach (IOnCombatPresentationStart combatPresentationStartSystem in GetComponentsInChildren<IOnCombatPresentationStart>(true))
			{
				combatPresentationStartSystem.OnCombatPresentationStart(this);
			}

			foreach (IOnCombatPresentationStart combatPresentationStartSystem in GetComponentsFromCombatArenaScene<IOnCombatPresentationStart>())
			{
				combatPresentationStartSystem.OnCombatPresentationStart(this);
			}

			if (!m_CombatBhv.WasLoadedFromSave)
			{
				AddRoutine(new CombatPresentationRoutine(
					RunIntroTimeline(m_DefaultIntroTimeline), 
					"Playing Intro",
					this.gameObject,
					9000));
			}
			else if (m_PlayableDirector.playableAsset == m_DefaultIntroTimeline)
			{
				// A save load skips the intro; the intro asset preloaded in OnGameModeEnterStart
				// is jumped to its end and cleared.
				if (m_PlayableDirector.playableGraph.IsValid()) 
				{
					m_PlayableDirector.time = m_PlayableDirector.duration;
					m_PlayableDirector.Evaluate();
					MyPlayableDirector.Stop();
					MyPlayableDirector.playableAsset = null;
				}
			}
		}

		/// <summary>
		/// At runtime returns a fresh copy of the presentation set. In the editor it returns every
		/// CombatActorBhv in active children.
		/// </summary>
		public IReadOnlyList<CombatActorBhv> CurrentPresentationActors
		{
			get
			{
				if (Application.isPlaying)
				{
					List<CombatActorBhv> currentPresentationActors = new List<CombatActorBhv>(m_CurrentPresentationActors.Count);
					foreach (CombatActorBhv combatActorBhv in m_CurrentPresentationActors)
					{
						currentPresentationActors.Add(combatActorBhv);
					}

					return currentPresentationActors;
				}

				return GetComponentsInChildren<CombatActorBhv>();
			}
		}

		/// <summary>
		/// Returns false while a presentation coroutine runs; queued routines that have not started
		/// do not count.
		/// </summary>
		public bool GameModeExitAsyncPreStart(GameModeType previousGameMode, GameModeType nextGameMode)
		{
			return !IsRunningPresentationCoroutine;
		}

		/// <summary>
		/// Tears down combat in order: stops updates, hands the pending scenario to RunBhv, removes
		/// listeners, stops the director and the current coroutine, and clears the skill. It then
		/// empties the queue, actor map and state systems, and releases the pop-text pause.
		/// </summary>
		public void OnGameModeExitComplete(GameModeType exitingGameMode)
		{
			if (exitingGameMode == GameModeType.COMBAT)
			{
				m_IsCombatGameMode = false;

				SingletonMonoBehaviour<RunBhv>.Instance.ClearCombatScenario(m_NextCombatScenarioData);
				m_NextCombatScenarioData = null;

				RemoveEventListeners();

				m_PlayableDirector.Stop();
				m_PlayableDirector.playableAsset = null;
				if (m_CurrentCoroutine != null)
				{
					StopCoroutine(m_CurrentCoroutine);
					m_CurrentCoroutine = null;
				}

				ClearSkill();

				m_QueuedRoutines.Clear();
				m_CombatActorsMap.Clear();
				m_CombatPresentationStateChangeSystems.Clear();
				m_CombatPresentationStateUpdateSystems.Clear();

				if (m_CurrentCombatResultsScene != null)
				{
					m_CurrentCombatResultsScene = null;
				}

				PopTextManager.Instance.RemovePauseRequest(this);
			}
		}

		/// <summary>
		/// Preloads and evaluates the intro timeline so its first frame shows before the intro
		/// routine. It then registers listeners, resets state and end flags, queues
		/// WaitForCombatStart and pauses pop text until the first BEFORE_TURN.
		/// </summary>
		public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
		{
			if (enteringGameMode == GameModeType.COMBAT)
			{
				m_IsCombatGameMode = true;

				if (m_DefaultIntroTimeline != null)
				{
					MyPlayableDirector.playableAsset = m_DefaultIntroTimeline;
					MyPlayableDirector.Evaluate();
				}

				AddEventListeners();

				m_CurrentState = CombatPresentationState.PRE_INTRO;
				
				NextPresentationState = CombatPresentationState.PRE_INTRO;

				m_IsBattleFinished = false;
				m_HasStartedBossEndUI = false;
				m_NextBattleConfigurations = null;

				m_PerformerSkillUseSfxInst = default(FMOD.Studio.EventInstance);
				m_ActorHurtSfxs.Clear();

				AddRoutine(new CombatPresentationRoutine(
					WaitForCombatStart(),
					"Wait For Combat Start",
					this.gameObject,
					0));
				
				PopTextManager.Instance.AddPauseRequest(this);
			}
		}

		/// <summary>
		/// Logs each zoom-in entry that is missing a timeline or a camera offset.
		/// </summary>
		public void SerializedFieldValidationTest()
		{
			foreach (ConditionalPlayable conditionalPlayable in m_ZoomInTimelines)
			{
				if (conditionalPlayable.Value.playableAsset == null)
				{
					Debug.LogError("Zoom In Timeline is null", gameObject);
				}

				if (conditionalPlayable.Value.SkillCameraOffset == null)
				{
					Debug.LogError("SkillCameraOffsetBhv reference is null", gameObject);
				}
			}
		}

		/// <summary>
		/// Debug path that adds a presentation directly and applies zoom-in offsets to child
		/// TeamLayouts, without ArenaBhv; ClearDebugSkillPresentationData undoes both.
		/// </summary>
		public void AddDebugSkillPresentationData(SkillPresentationData skillPresentationData)
		{
			m_CurrentSkillPresentations.Add(skillPresentationData);

			if (skillPresentationData.SkillResource.ZoomIn)
			{
				ResourceZoomInSkill zoomInSkillResource = skillPresentationData.SkillResource as ResourceZoomInSkill;
				if (zoomInSkillResource != null)
				{
					TeamLayout[] teamLayouts = GetComponentsInChildren<TeamLayout>();
					foreach (TeamLayout teamLayout in teamLayouts)
					{
						if (teamLayout.TeamIndex == skillPresentationData.Performer.ActorTeamIndex)
						{
							teamLayout.ZoomInLayout.SetOffset(this, zoomInSkillResource.PerformerTeamOffset);
						}
						else
						{
							teamLayout.ZoomInLayout.SetOffset(this, zoomInSkillResource.EnemyTeamOffset);
						}
					}
				}
			}
		}

		public void ClearDebugSkillPresentationData()
		{
			m_CurrentSkillPresentations.Clear();

			TeamLayout[] teamLayouts = GetComponentsInChildren<TeamLayout>();
			foreach (TeamLayout teamLayout in teamLayouts)
			{
				teamLayout.ZoomInLayout.RemoveOffset(this);
			}
		}

		/// <summary>
		/// In-line skills choose among the item and in-line timelines by item and friendly flags.
		/// Zoom-in resources use the friendly flag passed in. Other resources leave the director
		/// asset unchanged.
		/// </summary>
		public void SetArenaTimelineByInLineSkill(ResourceSkillBase skillBase, bool resultsAreFriendly)
		{
			ResourceInLineSkill inLineSkill = skillBase as ResourceInLineSkill;
			if (inLineSkill != null)
			{
				if (inLineSkill.IsItem)
				{
					if (inLineSkill.IsFriendly)
					{
						MyPlayableDirector.playableAsset = m_FriendlyItemTimeline;
					}
					else
					{
						MyPlayableDirector.playableAsset = m_AttackItemTimeline;
					}
				}
				else
				{
					if (inLineSkill.IsFriendly)
					{
						MyPlayableDirector.playableAsset = m_FriendlyInLineTimeline;
					}
					else
					{
						MyPlayableDirector.playableAsset = m_AttackInLineTimeline;
					}
				}
			}
			else if (skillBase as ResourceZoomInSkill != null)
			{
				if(resultsAreFriendly)
				{
					MyPlayableDirector.playableAsset = m_FriendlyInLineTimeline;
				}
				else
				{
					MyPlayableDirector.playableAsset = m_AttackInLineTimeline;
				}
			}
		}

		/// <summary>
		/// Returns the first mapped actor whose current resource matches, or, with onlyCurrentActor
		/// false, any actor containing the resource; null when none matches.
		/// </summary>
		public CombatActorBhv FindActorByResource(ResourceActor resourceActor, bool onlyCurrentActor = true)
		{
			foreach (CombatActorBhv combatActorBhv in m_CombatActorsMap.Values)
			{
				if (onlyCurrentActor)
				{
					if (combatActorBhv.CachedActorBhv.CurrentResource == resourceActor)
					{
						return combatActorBhv;
					}
				}
				else
				{
					if (combatActorBhv.ContainResourceActor(resourceActor))
					{
						return combatActorBhv;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Unlike the spawn path, this does not check for duplicates.
		/// </summary>
		public void RegisterStateChangeSystem(IOnCombatPresentationStateChange system)
		{
			m_CombatPresentationStateChangeSystems.Add(system);
		}

		public void UnregisterStateChangeSystem(IOnCombatPresentationStateChange system)
		{
			m_CombatPresentationStateChangeSystems.Remove(system);
		}

		public bool IsActOutPresenting()
		{
			return m_ActOutPresentationSystem != null && m_ActOutPresentationSystem.IsActOutPresenting();
		}

		private void AddBeat(int beats, int priority)
		{
			AddRoutine(new CombatPresentationRoutine(
				new WaitForBeat(beats), 
				"Waiting for Beat", 
				this.gameObject,
				priority));
		}

		/// <summary>
		/// Builds and queues one presentation. A proxy performer is swapped for its proxy target,
		/// with the original added as an additional target. Act-out zoom-ins use the act-out track
		/// and add the last act-out's target. Riposte zoom-ins use the riposte track and swap in
		/// the riposte skill resource of the original actor.
		/// </summary>
		private SkillPresentationData AddSkillPresentation(uint performerGuid, int presentationIndex, string skillId)
		{
			CombatActorBhv performer = m_CombatActorsMap[performerGuid];
			CombatActorBhv proxyActorBhv = null;
			if (performer.CachedActorBhv.ProxyTarget)
			{
				proxyActorBhv = performer;
				performer = performer.CachedActorBhv.ProxyTarget.GetComponent<CombatActorBhv>();
			}
			CombatTimelineUtils.TrackType performerTrackType = CombatTimelineUtils.TrackType.Default_Performer;
			ResourceSkillBase resourceSkillBase = Singleton<ResourceDatabaseSkills>.Instance.GetResource(skillId);
			ResourceZoomInSkill zoomInSkillResource = resourceSkillBase as ResourceZoomInSkill;
			if (zoomInSkillResource != null && zoomInSkillResource.m_IsActOut)
			{
				performerTrackType = CombatTimelineUtils.TrackType.Actout_Performer;
			}
			else if (zoomInSkillResource != null && zoomInSkillResource.m_IsRiposte)
			{
				performerTrackType = CombatTimelineUtils.TrackType.Riposte_Performer;
				// The riposte resource comes from the actor under the original guid, before any
				// proxy swap.
				resourceSkillBase = m_CombatActorsMap[performerGuid].CurrentResource.m_RiposteSkill;
			}

			SkillPresentationData skillPresentationData = new SkillPresentationData(
				performer, 
				presentationIndex,
				skillId,
				resourceSkillBase,
				performerTrackType);
			if(proxyActorBhv != null)
			{
				skillPresentationData.AddAdditionalTarget(proxyActorBhv);
			}
			if (zoomInSkillResource != null && zoomInSkillResource.m_IsActOut && m_LastActOut != null)
			{
				CombatActorBhv lastTargetActor = m_CombatActorsMap[m_LastActOut.m_EffectActorGuids.m_TargetActorGuid];
				skillPresentationData.AddAdditionalTarget(lastTargetActor);
			}
			m_QueuedSkillPresentations.Add(skillPresentationData);
			return skillPresentationData;
		}

		private IEnumerator WaitForRecoveringSkill()
		{
			while (m_RecoveringSkillCoroutine != null)
			{
				yield return null;
			}
		}
		
		/// <summary>
		/// Scene name matching is case-insensitive, and inactive components in the scene roots are
		/// included.
		/// </summary>
		private List<ComponentType> GetComponentsFromCombatArenaScene<ComponentType>()
		{
			List<ComponentType> components = new List<ComponentType>();
			for (int i = SceneManager.sceneCount-1; i > -1; --i)
			{
				Scene scene = SceneManager.GetSceneAt(i);
				if (scene.name.StartsWith("combat_arena", true, System.Globalization.CultureInfo.InvariantCulture))
				{
					components.AddRange(scene.GetComponentsFromSceneRoots<ComponentType>(true));
				}
			}
			
			return components;
		}

		/// <summary>
		/// During play returns the offset of the evaluated timeline. Otherwise it looks up the
		/// director's current asset among the zoom-in entries, and returns null when none matches.
		/// </summary>
		public SkillCameraOffsetBhv GetCurrentSkillAdjustmentBhv()
		{
			// Break this out in editor since the timelines don't need to be in list order and can be assigned manually
			if (Application.isPlaying && m_CurrentTimelineSettings != null)
			{
				return m_CurrentTimelineSettings.SkillCameraOffset;
			}

			if (MyPlayableDirector.playableAsset != null)
			{
				foreach (ConditionalPlayable playable in m_ZoomInTimelines)
				{
					if (playable.Value.playableAsset == MyPlayableDirector.playableAsset)
					{
						return playable.Value.SkillCameraOffset;
					}
				}
			}

			return null;
		}

		public void PlayBattleStartStampAudio()
		{
			// A nearly invisible combat UI (alpha under 0.01) means the stamp is not shown, so its
			// sound is skipped.
			if (m_CombatUiAlphaParameter.value < 0.01f)
			{
				RedDebug.Log(
					TextBasedEditorPrefsBaseType.AUDIO_TAG, 
					"Ignoring battle start stamp audio because stamp alpha is 0.", 
					this.gameObject);
				return;
			}
			
			FMODUnity.EventReference eventRef = AudioPathsBhv.DefaultBattleStartStamp;

			BattleModifierDefinition battleModifierDefinition = SingletonMonoBehaviour<CombatBhv>.Instance.CurrentBattleModifier;
			if (battleModifierDefinition != null)
			{
				ResourceBattleModifier resBattleModifier =
					m_ResourceDatabaseBattleModifier.GetResource(battleModifierDefinition.m_Id);
				
				if (resBattleModifier != null && !resBattleModifier.BattleStartStampAudioOverride.IsNull)
				{
					eventRef = resBattleModifier.BattleStartStampAudioOverride;
				}
			}

			AudioMgr.Instance.Play(eventRef);
		}

		/// <summary>
		/// Index -1 combines the performers of every presentation, and an index at or past the
		/// count returns an empty list. Example: with 2 presentations, 2 gives empty and 1 gives
		/// the second. Any other negative index throws.
		/// </summary>
		public IReadOnlyList<CombatActorBhv> GetCurrentPerformers(int presentationIndex)
		{
			if(presentationIndex >= m_CurrentSkillPresentations.Count)
			{
				return new List<CombatActorBhv>(0);
			}
			else if(presentationIndex == -1)
			{
				List<CombatActorBhv> combinedPerformers = new List<CombatActorBhv>(m_CurrentSkillPresentations.Count);
				foreach(var skillPresentation in m_CurrentSkillPresentations)
				{
					combinedPerformers.AddRange(skillPresentation.Performers);
				}

				return combinedPerformers;
			}
			else
			{
				return m_CurrentSkillPresentations[presentationIndex].Performers;
			}
		}

		/// <summary>
		/// Same index rules as GetCurrentPerformers, over TargetActors.
		/// </summary>
		public IReadOnlyList<CombatActorBhv> GetTargets(int presentationIndex)
		{
			if(presentationIndex >= m_CurrentSkillPresentations.Count)
			{
				return new List<CombatActorBhv>(0);
			}
			else if(presentationIndex == -1)
			{
				List<CombatActorBhv> combinedTargets = new List<CombatActorBhv>(m_CurrentSkillPresentations.Count);
				foreach(var skillPresentation in m_CurrentSkillPresentations)
				{
					combinedTargets.AddRange(skillPresentation.TargetActors);
				}

				return combinedTargets;
			}
			else
			{
				return m_CurrentSkillPresentations[presentationIndex].TargetActors;
			}
		}

		/// <summary>
		/// Same index rules, over AdditionalTargets.
		/// </summary>
		public IReadOnlyList<CombatActorBhv> GetAdditionalTargets(int presentationIndex)
		{
			if(presentationIndex >= m_CurrentSkillPresentations.Count)
			{
				return new List<CombatActorBhv>(0);
			}
			else if(presentationIndex == -1)
			{
				List<CombatActorBhv> combinedTargets = new List<CombatActorBhv>(m_CurrentSkillPresentations.Count);
				foreach(var skillPresentation in m_CurrentSkillPresentations)
				{
					combinedTargets.AddRange(skillPresentation.AdditionalTargets);
				}

				return combinedTargets;
			}
			else
			{
				return m_CurrentSkillPresentations[presentationIndex].AdditionalTargets;
			}
		}

		/// <summary>
		/// Gets the number of different skill presentations being displayed to the player.
		/// </summary>
		public int GetNumCurrentPresentations()
		{
			return m_CurrentSkillPresentations.Count;
		}

		/// <summary>
		/// When any riposte return is pending, every non-riposte entry is dropped and left for the
		/// riposte return path; otherwise the generic whoosh plays. A pending act-out assist then
		/// drops plain returns from other teams. Every remaining plain return plays at its
		/// transform and is removed; riposte, assisting and assisted entries stay.
		/// </summary>
		public void OnActorZoomOutAudioSignal()
		{
			if (m_ZoomOutSfxs.Exists((sfx) => sfx.m_isRiposteReturn))
			{
				m_ZoomOutSfxs.RemoveAll((sfx) => !sfx.m_isRiposteReturn);
			}
			else
			{
				AudioMgr.Instance.Play(AudioPathsBhv.SkillReturnWhoosh);
			}

			ZoomOutSfx assistingSkillReturn = m_ZoomOutSfxs.Find((sfx) => sfx.m_isActorAssisting);
			if (assistingSkillReturn != null)
			{
				ActorInstance assistingActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(assistingSkillReturn.m_actorGuid);
				m_ZoomOutSfxs.RemoveAll((sfx) => !sfx.m_isRiposteReturn && !sfx.m_isActorAssisting
				&& !sfx.m_isActorAssisted
				&& SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(sfx.m_actorGuid).TeamIndex != assistingActor.TeamIndex);
			}

			for (int sfxIndex = m_ZoomOutSfxs.Count-1; sfxIndex >= 0; --sfxIndex)
			{
				ZoomOutSfx zoomOutSfx = m_ZoomOutSfxs[sfxIndex];
				if (!zoomOutSfx.m_isRiposteReturn && !zoomOutSfx.m_isActorAssisting && !zoomOutSfx.m_isActorAssisted)
                {
					AudioMgr.Instance.Play(zoomOutSfx.m_eventRef, zoomOutSfx.m_transform);
					m_ZoomOutSfxs.RemoveAt(sfxIndex);
				}
			}
		}

		/// <summary>
		/// Plays the return whoosh at most once per prepared zoom-out sound.
		/// </summary>
		public void OnActorRiposteZoomOutAudioSignal()
		{
			if (m_ShouldPlayRiposteSkillReturnWhooshSfx)
			{
				m_ShouldPlayRiposteSkillReturnWhooshSfx = false;
				AudioMgr.Instance.Play(AudioPathsBhv.SkillReturnWhoosh);
			}
		}

		/// <summary>
		/// Plays and removes entries matching both the event guid and the predicate, and also every
		/// assisted entry regardless of its event.
		/// </summary>
		private void HandleActorZoomOutSkillReturnSfx(FMODUnity.EventReference eventRef, Func<ZoomOutSfx, bool> zoomOutSfxPredicate)
		{
			for (int sfxIndex = m_ZoomOutSfxs.Count - 1; sfxIndex >= 0; --sfxIndex)
			{
				ZoomOutSfx zoomOutSfx = m_ZoomOutSfxs[sfxIndex];
				FMODUnity.EventReference zoomOutSfxEventRef = zoomOutSfx.m_eventRef;
				if ((zoomOutSfxEventRef.Guid == eventRef.Guid && zoomOutSfxPredicate(zoomOutSfx))
				    || zoomOutSfx.m_isActorAssisted)
                {
					AudioMgr.Instance.Play(zoomOutSfxEventRef, zoomOutSfx.m_transform);

					m_ZoomOutSfxs.RemoveAt(sfxIndex);
				}
			}
		}

		public void HandleActorRiposteReturnSfx(FMODUnity.EventReference eventRef)
		{
			HandleActorZoomOutSkillReturnSfx(eventRef, (zoomOutSfx) => zoomOutSfx.m_isRiposteReturn);
		}

		public void HandleActorActOutSkillReturnSfx(FMODUnity.EventReference eventRef)
		{
			HandleActorZoomOutSkillReturnSfx(eventRef, (zoomOutSfx) => zoomOutSfx.m_isActorAssisting);
		}

		public void OnCostnerGuardAudioSignal()
		{
			GetComponentInChildren<ActOutPresentationBhv>().CheckForCJKLanguages();

			IReadOnlyList<ActorResult> skillResults = m_CurrentSkillPresentations[m_CurrentSkillIndex].SkillResults;
			string actOutId = null;
			// Only the first relationship guard whose affinity has a current relationship, with a
			// recorded act-out, makes the sound act-out specific.
			foreach (ActorResult result in skillResults)
			{
				if (result.IsGuarding && result.m_GuardingSourceType == SourceType.RELATIONSHIP)
				{
					uint attackedActorGuid = result.m_TargetActorGuid;
					uint defendingActorGuid = result.m_GuardingActorGuid;
					AffinityConnection affinityConnection = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetConnection(attackedActorGuid, defendingActorGuid);
					if (affinityConnection != null && affinityConnection.GetCurrentRelationship() != null && m_LastActOut != null)
					{
						actOutId = m_LastActOut.m_SourceActOut.Definition.m_Id;
						break;
					}
				}
			}
			bool isActOutSpecific = !string.IsNullOrEmpty(actOutId);

			FMODUnity.EventReference eventRef = default(FMODUnity.EventReference);
			if (isActOutSpecific)
			{
				eventRef = Array.Find(m_ActOutCostnerSfxs, (sfx) => sfx.m_actOutId == actOutId).m_eventRef;
			}
			else
			{
				eventRef = AudioPathsBhv.ActOutCostner;
			}

			AudioMgr.Instance.Play(eventRef);
		}

		/// <summary>
		/// Queues one return sound per zoom-in presentation: the riposte return for ripostes, the
		/// act-out return for act-outs, or the actor's skill return event. An act-out marks pending
		/// entries from its own team as assisted. Queued entries are positioned at this object's
		/// transform and arm the riposte whoosh.
		/// </summary>
		private void PrepareActorZoomOutSfx(SkillPresentationData skillPresentationData)
		{
			ResourceZoomInSkill resourceSkillBase = skillPresentationData.SkillResource as ResourceZoomInSkill;
			if (resourceSkillBase == null)
			{
				RedDebug.Log(
					TextBasedEditorPrefsBaseType.AUDIO_TAG, 
					$"Skill resource \"{skillPresentationData.SkillResource.name}\" is not used with zoom-out SFX.",
					gameObject);
				return;
			}

			CombatActorBhv performer = skillPresentationData.Performer;
			uint performerGuid = skillPresentationData.PerformerGuid;
			string skillId = skillPresentationData.SkillId;

			ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillId);
			if (actorDataSkill == null)
			{
				RedDebug.Log(
					TextBasedEditorPrefsBaseType.AUDIO_TAG, 
					"Missing ActorDataSkill for preparing actor zoom out SFX.",
					gameObject);
				return;
			}

			FMODUnity.EventReference eventRef;
			
			bool isRiposteReturn = false;
			bool isActOut = false;
			if (actorDataSkill.GetIsRiposte())
			{
				eventRef = resourceSkillBase.RiposteReturnSfx;
				isRiposteReturn = true;
			}
			else if (actorDataSkill.m_IsActOut)
			{
				eventRef = resourceSkillBase.ActOutReturnSfx;
				isActOut = true;

				foreach (ZoomOutSfx sfx in m_ZoomOutSfxs)
				{
					if (SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(sfx.m_actorGuid).TeamIndex == performer.ActorTeamIndex)
					{
						sfx.m_isActorAssisted = true;
						RedDebug.Log(
							TextBasedEditorPrefsBaseType.AUDIO_TAG, 
							$"Promoting {nameof(ZoomOutSfx)} \"{sfx.m_eventRef}\" to assisted act out return so it doesn't play as a regular skill return SFX.",
							gameObject);
					}
				}
			}
			else
			{
				ResourceSkillBase resourceSkillBase2 = 
					Singleton<ResourceDatabaseSkills>.Instance.GetResource(skillId);
				eventRef = AudioPathUtils.MakeActorSkillEventRef(
					performerGuid, resourceSkillBase2, SkillAudioPresentationType.Return, performer.CurrentResource);
			}

			if (!eventRef.IsNull)
			{
				m_ZoomOutSfxs.Add(new ZoomOutSfx(eventRef, performerGuid, transform, isRiposteReturn, isActOut));
				m_ShouldPlayRiposteSkillReturnWhooshSfx = true;
			}
		}

		private void PlayActorMoveSfx(uint actorGuid, ResourceActor resourceActor)
		{
			FMODUnity.EventReference eventRef = AudioPathUtils.MakeActorEventRef(actorGuid, "foley_move", resourceActor);
			AudioMgr.Instance.Play(eventRef, transform);
		}

		/// <summary>
		/// Global volumes with priority 0 are left alone; every other volume has its weight zeroed.
		/// </summary>
		private void ResetPostProcessing()
		{
			foreach (Volume postProcessingVolume in m_PostProcessingVolumes)
			{
				// Don't try to adjust the global volume
				if (postProcessingVolume.priority == 0 && postProcessingVolume.isGlobal)
				{
					continue;
				}

				postProcessingVolume.weight = 0.0f;
			}
		}

		/// <summary>
		/// Null routines are ignored. Marking the queue unsorted makes the next Update sort it and
		/// start it if idle.
		/// </summary>
		public void AddRoutine(CombatPresentationRoutine presentationRoutine)
		{
			if(presentationRoutine == null)
			{
				return;
			}

			m_QueuedRoutines.Add(presentationRoutine);
			m_AreCoroutinesAreUnsorted = true;
		}

		private IEnumerator AddRoutine_Internal(IEnumerator routine)
		{
			// Yielding the IEnumerator runs it as a nested coroutine until it completes.
			yield return routine;

			// Just in case there's something wrong with the logic, it seems important to
			// make sure the same instance of the routine ends the coroutine. Just make sure it's the same coroutine
			// or a sub-coroutine so the Info won't be nulled out for the next routine
			if (routine == CurrentPresentationRoutine?.Routine)
			{
				// After a recovery handoff, CurrentPresentationRoutine already points at another
				// routine, so the detached skill does not start the queue a second time.
				RunNextRoutine();
			}
		}

		/// <summary>
		/// Starts the highest-priority queued routine. With an empty queue, it broadcasts that all
		/// presentations are complete.
		/// </summary>
		private void RunNextRoutine()
		{
			CurrentPresentationRoutine = null;
			m_CurrentCoroutine = null;
			if (m_QueuedRoutines.Count > 0)
			{
				CombatPresentationRoutine presentationRoutine = m_QueuedRoutines[0];
				m_QueuedRoutines.RemoveAt(0);
				
				CurrentPresentationRoutine = presentationRoutine;
				m_CurrentCoroutine = StartCoroutine(AddRoutine_Internal(CurrentPresentationRoutine.Routine));
			}
			else
			{
				EventCombatPresentationsComplete.Trigger();
			}
		}

		/// <summary>
		/// Handles timeline signals. An index-0 ActivateSkillSignal only activates systems, since
		/// RunSkill already ran audio and triggers for index 0; other indexes run all three parts.
		/// An AnimatorTriggerSignal with an index inside the list fires on that presentation's
		/// performer and/or targets. Other signals are ignored here.
		/// </summary>
		public void OnNotify(Playable origin, INotification notification, object context)
		{
			SignalEmitter signalEmitter = notification as SignalEmitter;

			Debug.Log("Signal asset is " + signalEmitter.asset.name + ":" + signalEmitter.asset.GetType().Name);

			SignalAsset signalAsset = signalEmitter.asset;
			ActivateSkillSignal activateSkillSignal = signalAsset as ActivateSkillSignal;
			AnimatorTriggerSignal animatorTriggerSignal = signalAsset as AnimatorTriggerSignal;

			if (activateSkillSignal == null && animatorTriggerSignal == null)
			{
				// PlayableDirectorBindingBhv will handle it
				return;
			}

			if (activateSkillSignal != null)
			{
				if (activateSkillSignal.SkillIndex == 0)
				{
					ActivateSkill(0, ActivateSkillOptions.ActivateSystems);
				}
				else
				{
					ActivateSkill(
						activateSkillSignal.SkillIndex,
						ActivateSkillOptions.ActivateSystems 
						| ActivateSkillOptions.Audio 
						| ActivateSkillOptions.SetAnimatorTriggers);
				}
			}
			else if (animatorTriggerSignal != null)
			{
				// Each of the other target tracks
				if (animatorTriggerSignal.PresentationIndex >= 0
				    && animatorTriggerSignal.PresentationIndex < m_CurrentSkillPresentations.Count)
				{
					SkillPresentationData presentation = m_CurrentSkillPresentations[animatorTriggerSignal.PresentationIndex];
					
					// Track 0 uses a blank asset, don't want to apply the animator trigger to the performer twice
					if (animatorTriggerSignal.ApplyToPerformer)
					{
						animatorTriggerSignal.SetTrigger(presentation.Performer.CachedActorBhv);
					}

					if (animatorTriggerSignal.ApplyToTarget)
					{
						foreach (CombatActorBhv combatActor in presentation.TargetActors)
						{
							animatorTriggerSignal.SetTrigger(combatActor.CachedActorBhv);
						}
					}
				}
			}
		}

		/// <summary>
		/// Called when a skill reaches recovery. It removes skill zoom-in from every presentation
		/// actor, then hands the skill off, after a 0.5 s freeze when the skill coverage test with
		/// delays is enabled. With no presentation it does nothing.
		/// </summary>
		public void OnSkillRecovery()
		{
			if (m_CurrentSkillPresentations.Count == 0)
			{
				// SkillRecovery gets run when the battle state cycles after ending
				return;
			}
			
			foreach (CombatActorBhv combatActor in m_CurrentPresentationActors)
			{
				combatActor.RemoveFromZoomIn(CombatActorBhv.ZoomInType.Skill);
			}

			if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS)
			    && TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ADD_DELAYS))
			{
				m_PlayableDirector.playableGraph.GetRootPlayable(0).SetSpeed(0);
				EventActorSetAnimationPause.Trigger(true, 0, "Pause");
				m_StateTransitionPauseTimer = AUTOMATED_TEST_STATE_TRANSITION_PAUSE_TIME;
			}
			else
			{
				OnSkillRecovery_Internal();
			}
		}

		/// <summary>
		/// Lets every presentation actor finish its hit reaction; destroyed actors are skipped.
		/// </summary>
		public void TriggerHitRecovery()
		{
			foreach (CombatActorBhv combatActor in m_CurrentPresentationActors)
			{
				if (combatActor == null)
				{
					continue;
				}
				
				combatActor.FinishHitReaction();
			}
		}
		
		/// <summary>
		/// Uses the last presentation. An in-line skill with a minimum presentation time waits for
		/// the remainder before the handoff. Example: min 1.0 s activated 0.4 s ago waits 0.6 s.
		/// </summary>
		private void OnSkillRecovery_Internal()
		{
			SkillPresentationData performerSkillResource = m_CurrentSkillPresentations[m_CurrentSkillPresentations.Count - 1];
			ResourceInLineSkill inLineSkill = performerSkillResource.SkillResource as ResourceInLineSkill;
			if (inLineSkill != null && inLineSkill.MinPresentationTime > 0)
			{
				CoroutineUtil.WaitForSeconds(
					inLineSkill.MinPresentationTime - (Time.time - performerSkillResource.ActivationTime.Value),
					SetSkillRecoverySequence);
			}
			else
			{
				SetSkillRecoverySequence();
			}
		}

		/// <summary>
		/// Detaches the running RunSkill into m_RecoveringSkillCoroutine and starts the next queued
		/// routine, so the battle moves on while the skill finishes. Only one skill may be
		/// recovering at a time; a second attempt logs an error.
		/// </summary>
		private void SetSkillRecoverySequence()
		{
			if (m_RecoveringSkillCoroutine == null)
			{
				m_RecoveringSkillCoroutine = m_CurrentCoroutine;
				m_CurrentCoroutine = null;
				CurrentPresentationRoutine = null;
				RunNextRoutine();
			}
			else
			{
				Debug.LogError("CombatPresentationBhv: Attempting to set m_RecoveringSkillCoroutine while its already set");
			}
		}
	}
}
