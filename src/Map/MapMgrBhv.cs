/*
 * Runs the generated map for a run. It creates a new map or rebuilds one from saved JSON, then
 * steps it through preloading, driving, loading and unloading in a per-frame state machine, and
 * spawns the stagecoach once the map can be played. Game mode callbacks drive the changes: a run
 * start creates or reloads the map, entering driving spawns the coach, and entering the inn or
 * embark unloads the current biome. While driving, cell culling runs on a background task, and its
 * activate and deactivate lists are applied on the main thread after it completes. Map, minimap,
 * seed and coach state go into one JSON object, which is read back from a static handoff.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Game.StageCoach;
using Assets.Code.Grid;
using Assets.Code.Inputs;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Map.Minimap;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Profile;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Assets.Code.Map
{
  /// <summary>
  /// RequireComponent makes Unity add both components to the object, so the GetComponent calls in
  /// CreateAndInitializeSubSystems find them.
  /// </summary>
  [RequireComponent(typeof(DrivingSimulationBhv), typeof(MinimapMgrBhv))]
  public class MapMgrBhv :
    SingletonMonoBehaviour<MapMgrBhv>,
    IGameModeEnterStart,
    IGameModeExitComplete,
    IGameModeEnterAsyncPreStart
  {
    public const string DEBUG_LOG_FILE_NAME = "MapCreation"; 
    public static readonly string ASSET_PATH = "MapGeneration/data";
    /// <summary>
    /// The keys below name the fields of the JSON object built in SaveToJson. TryReloadMap and
    /// SetGenerationSeed read them back, so renaming a key makes older saves unreadable.
    /// </summary>
    private static readonly string MAP_DATA = "map";
    private static readonly string MINIMAP_DATA = "minimap";
    private static readonly string VEHICLE_PARENT_POS = "vehicleParentPos";
    private static readonly string STAGECOACH_DATA = "stagecoachData";
    private static readonly string SEED_ID = "seed";
    private static readonly string WAS_DRIVING = "wasDriving";
    private static readonly string PREVIOUS_RATIO_BETWEEN_NODES = "previousRatioBetweenNodes";
    /// <summary>
    /// These scratch collections are shared between the main thread and the background culling
    /// task. m_activeMapObjects holds the objects activated so far, and the other two are rebuilt
    /// on each culling pass.
    /// </summary>
    private List<Cell<MapObject>> m_activeCells = new List<Cell<MapObject>>();
    private HashSet<Generation.MapObject> m_newMapObjects = new HashSet<Generation.MapObject>();
    private HashSet<Generation.MapObject> m_activeMapObjects = new HashSet<Generation.MapObject>();
    // If we drove then saved-quit during the same node, we need to make sure to rewind to the
    // previous node on load, or if we haven't driven since the last save, then we should just
    // continue from the most recent save!
    private bool m_droveSinceLastSave = true;
    [SerializeField] private GameObject m_stageCoachPrefab;
    [SerializeField] private GameObject m_camGameObj;
    [SerializeField] private MapGenerationData m_generationData;
    [SerializeField] private RoadIntersectionData m_intersectionData;
    /// <summary>
    /// Seed for the MAP_GEN random stream. It is stored in the save so that a reload can regenerate
    /// the same map.
    /// </summary>
    private int m_seed;
    private Map m_map;
    private bool m_isInDrivingGameMode;
    private MapState m_state;
    /// <summary>
    /// Set by the CurrentState setter on every real change; nothing in this class reads it back.
    /// </summary>
    private MapMgrBhv.MapState m_prevState;

    public MapMgrBhv.MapState CurrentState
    {
      get => this.m_state;
      private set
      {
        // Assigning the current value does nothing, so EventMapStateChanged only fires on an
        // actual transition and m_prevState never equals m_state.
        if (value == this.m_state)
          return;
        this.m_prevState = this.m_state;
        this.m_state = value;
        EventMapStateChanged.Trigger(value);
      }
    }

    private GameObject m_stagecoach;
    private StageCoachVehicleControlBhv m_stagecoachBhv;
    private DrivingSimulationBhv m_playerPartyBhv;
    public DiscretePointCullingHandler PointCullingHandler { get; private set; } = new DiscretePointCullingHandler(256);
    public DiscreteBoundsCullingHandler BoundsCullingHandler { get; private set; } = new DiscreteBoundsCullingHandler(64);
    /// <summary>
    /// The coach shape, the active shape and the offset are taken from the current biome's
    /// generation data by UpdateActiveShape. They stay null until a biome is entered, so culling
    /// must not run before MoveToNextBiome or BeginSaveReload.
    /// </summary>
    private IShape m_activeStageCoachShape;
    private ActiveShapeType m_activeShapeType;
    private IShape m_activeShapeInstance;
    private float m_activeShapeOffset;
    /// <summary>
    /// Leagues already announced through EventAdvancedLeague in this biome. MoveToNextBiome resets
    /// it to 0, and MonoUpdate only ever raises it.
    /// </summary>
    private int m_farthestLeagueCount;
    /// <summary>
    /// League length of the current node's generation data. It stays at -1 until a biome is entered
    /// or reloaded.
    /// </summary>
    private int m_currentDistanceSize = -1;
    private TileCounter m_tileCounter = new TileCounter();
    private MinimapMgrBhv m_minimapMgr;
    private ProgressInfo m_lastProgressInfo;
    private BiomeScaffold m_lastActiveScaffold;
    /// <summary>
    /// Carried between frames by ref through DrivingRules.CheckBetweenNode. It is also saved and
    /// reloaded so that between-node tracking resumes where it stopped.
    /// </summary>
    private float m_previousRatioBetweenNodes;

    // Loading Specific stuff.
    private bool m_isFirstTransitionIntoGame;

    private bool m_reloadingFromSaveFile;
    private SaveUtils.SaveValidationAction m_saveValidationState = SaveUtils.SaveValidationAction.SAVE_IS_VALID;
    private StageCoachData m_stagecoachSavedData;
    /// <summary>
    /// Last snapshot written by SaveToJson, or the save read back by TryReloadMap. SaveToJson can
    /// return it again instead of rebuilding it.
    /// </summary>
    private JObject m_savedDataJson;
    private Vector3 m_stagecoachParentPos = Vector3.zero;
    /// <summary>
    /// Static handoff filled by SetJsonToLoadFrom before a load. TryReloadMap consumes it once and
    /// clears it, and ClearGame also clears it.
    /// </summary>
    private static JObject s_SavedDataToLoad = null;
    private static SaveUtils.SaveValidationAction s_saveValidationState = SaveUtils.SaveValidationAction.SAVE_IS_VALID;
    
    /// <summary>
    /// Filled by the background culling task and applied on the main thread in MonoUpdate once the
    /// task has completed, because Activate and Deactivate run there.
    /// </summary>
    private readonly List<Generation.MapObject> _toActivate = new();
    private readonly List<Generation.MapObject> _toDeactivate = new();

    /// <summary>
    /// Set when driving resumes after combat or results. The next driving update that has a
    /// playable map and a coach saves the game once and clears it.
    /// </summary>
    bool m_SaveNextDrivingUpdate;

    /// <summary>
    /// Copied from the run start event. The next run-start game mode then clears and regenerates
    /// the map instead of reloading it.
    /// </summary>
    bool m_ResetMap;

    private bool _isTaskRunning;

    /// <summary>
    /// Null when no culling pass is in flight. MonoUpdate starts a pass when this is null and
    /// applies its results once it has completed.
    /// </summary>
    private Task _task;

    public static void OnResetStagecoachHotkeyPress(string action, InputActionDelegateValues values)
    {
      // Only the performed phase of the input triggers a reset, so a press does not fire again on
      // release.
      if (values.m_performed)
        SingletonMonoBehaviour<MapMgrBhv>.s_instance.TryResetStagecoach();
    }

    public bool TryResetStagecoach()
    {
      bool isReset = false;
      if (this.m_stagecoachBhv.IsPlayerInputEnabled)
      {
        Debug.LogWarning("Resetting Stage Coach");
        // Reset position: first the closest point on any nearby road segment, measured by squared
        // distance from the coach, and otherwise the grid position of the last visited node. The
        // coach is then destroyed and re-created there with its rotation and internal state kept.
        int lastVisitedRowIndex = this.m_map.GetLastVisitedBiomeRowIndex();
        int lastVisitedNodeIndex = this.m_map.GetLastVisitedNodeIndex();
        Vector3 resetPosition = this.m_stagecoachBhv.gameObject.transform.localPosition;
        Quaternion localRotation = this.m_stagecoachBhv.gameObject.transform.localRotation;
        object internalState = this.m_stagecoachBhv.GetInternalState();
        bool hasResetPosition = false;
        // hasResetPosition is always false at this point, so the road search always runs first.
        if (!hasResetPosition)
        {
          IReadOnlyList<RoadSegment> nearRoadSegments = this.m_map.GetNearRoadSegments(this.m_stagecoachBhv.gameObject.transform.position, GridShape.STAGE_COACH_RESET, false);
          if (nearRoadSegments.Count > 0)
          {
            Vector3 closestSegPoint = this.m_stagecoachBhv.gameObject.transform.position;
            float closestDistSqr = float.MaxValue;
            foreach (RoadSegment roadSegment in nearRoadSegments)
            {
              Vector3 closestPoint = roadSegment.GetClosestPoint(this.m_stagecoachBhv.gameObject.transform.position);
              float distSqr = Vector3Utils.DistanceSqr(closestPoint, this.m_stagecoachBhv.gameObject.transform.position);
              // Keeps the segment point nearest the coach. For example, points 4 and 9 units away
              // have squared distances 16 and 81, so the 4-unit point wins, since comparing
              // squared values needs no square root.
              if (closestDistSqr > distSqr)
              {
                closestSegPoint = closestPoint;
                closestDistSqr = distSqr;
              }
            }
            resetPosition = closestSegPoint;
            hasResetPosition = true;
          }
        }
        if (!hasResetPosition)
        {
          Vector2Int lastVisitedNodeCoords = this.m_map.GetLastVisitedNodeCoords();
          resetPosition = this.m_map.GetGridRef().GetPosition3(lastVisitedNodeCoords);
          hasResetPosition = true;
        }
        if (hasResetPosition)
        {
          UnityEngine.Object.Destroy(this.m_stagecoach);
          // A new instance comes from the prefab, so the cached control behaviour must be looked
          // up again before the saved internal state is restored on it.
          this.m_stagecoach = UnityEngine.Object.Instantiate<GameObject>(this.m_stageCoachPrefab, resetPosition, localRotation);
          this.m_stagecoachBhv = this.m_stagecoach.GetComponentInChildren<StageCoachVehicleControlBhv>();
          this.m_stagecoachBhv.SetInternalState(internalState);
          EventSpawnedVehicle.Trigger(m_stagecoachBhv, resetPosition);
          isReset = true;
        }
        else
          Debug.LogError("Failed to reset stage coach because of no stage coach reset position");
      }
      else
        Debug.LogError("Failed to reset stage coach because player input is not enabled");
      return isReset;
    }

    public bool CanPlaceTile(Tile tile) => this.m_tileCounter.CanPlaceTile(tile);

    public TileCounterSnapshot GetTileCounterSnapshot() => this.m_tileCounter.GetSnapshot();

    public void SetTileCounterTo(TileCounterSnapshot tileCounterSnapshot)
    {
      tileCounterSnapshot.ApplyTo(this.m_tileCounter);
    }

    public void ResetScope(Scope scope) => this.m_tileCounter.Reset(scope);

    public void IncrementTileCount(Tile tile) => this.m_tileCounter.IncrementCount(tile);

    public void SignalStartedNodeInteraction(int rowIndex, int nodeIndexInRow)
    {
      this.m_map.SignalStartedNodeInteraction(rowIndex, nodeIndexInRow);
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetForExpPlayMode()
    {
      // SubsystemRegistration runs at the start of play mode, before any scene loads. The statics
      // are cleared here because they are not reset between play sessions when domain reload is
      // off.
      MapMgrBhv.s_SavedDataToLoad = null;
      MapMgrBhv.s_saveValidationState = SaveUtils.SaveValidationAction.SAVE_IS_VALID;
    }

    /// <summary>
    /// Unloads all map content and drops the map. This differs from OnApplicationQuit, which calls
    /// Teardown on the map and keeps the reference.
    /// </summary>
    protected override void DoShutdown()
    {
      if (this.m_map == null)
        return;
      this.m_map.UnloadEverything(null);
      this.m_map = null;
    }

    private void OnApplicationQuit()
    {
      if (this.m_map == null)
        return;
      this.m_map.Teardown();
    }

    [LoadingSequencer.Src.RunInMainThread]
    protected override void Initialize()
    {
      base.Initialize();
      // The "Map Gen" and "Map Preload" profiler samples started here are stopped later: preload
      // in MonoUpdate when the biome is ready, and map gen once the stagecoach is created in
      // GameModeEnterAsyncPreStart.
      if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
      {
        ProfilerUtils.Start("Map Gen", "");
        ProfilerUtils.Start("Map Preload", "");
      }
      this.CreateAndInitializeSubSystems();
      this.AddEventListners();
      if (TextBasedEditorPrefsBaseType.PRINT_PROFILER_TO_LOG_ON_SPACEBAR.GetValue())
      {
        SingletonMonoBehaviour<DebugMgr>.Instance.OnKeyPressed(new Action(ProfilerUtils.PrintToLog), Key.Space);
        SingletonMonoBehaviour<DebugMgr>.Instance.OnKeyPressed(new Action(ProfilerUtils.Reset), Key.Backspace);
      }
      if (!TextBasedEditorPrefsBaseType.PRINT_POOL_QTY_TO_LOG_ON_SPACEBAR.GetValue())
        return;
      SingletonMonoBehaviour<DebugMgr>.Instance.OnKeyPressed(new Action(PoolMgr.Instance.PrintToLog), Key.Space);
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      this.RemoveEventListeners();
    }

    private void AddEventListners()
    {
      EventManager.AddListener<EventRunStarted>(new Action<EventRunStarted>(this.HandleEventRunStarted));
      EventManager.AddListener<EventExecuteNodeStarted>(new Action<EventExecuteNodeStarted>(this.HandleEventExecuteNodeStarted));
      EventManager.AddListener<EventExecuteNodeEndSequenceCompleted>(new Action<EventExecuteNodeEndSequenceCompleted>(this.HandleEventExecuteNodeEndSequenceCompleted));
    }

    private void RemoveEventListeners()
    {
      EventManager.RemoveListener<EventRunStarted>(new Action<EventRunStarted>(this.HandleEventRunStarted));
      EventManager.RemoveListener<EventExecuteNodeStarted>(new Action<EventExecuteNodeStarted>(this.HandleEventExecuteNodeStarted));
      EventManager.RemoveListener<EventExecuteNodeEndSequenceCompleted>(new Action<EventExecuteNodeEndSequenceCompleted>(this.HandleEventExecuteNodeEndSequenceCompleted));
      _isTaskRunning = false;
    }

    private void HandleEventRunStarted(EventRunStarted campaignStarted)
    {
      m_ResetMap = campaignStarted.m_RunStartType.m_IsResetMap;
    }

    public bool GetCanExecuteNode()
    {
      // The non-short-circuit & means the stage coach visuals query is triggered on every call,
      // even when an earlier condition is already false. A node can only run while driving with a
      // coach present and no visual change pending.
      return (this.m_state == MapState.DRIVING & GetVehicleControl() != null & m_isInDrivingGameMode & !QueryStageCoachVisualsNeedsToChange.Trigger().m_NeedsToChange);
    }

    private void HandleEventExecuteNodeStarted(EventExecuteNodeStarted executeNodeStarted)
    {
      // Only node types flagged to update the active shape switch it: to the execute-node shape
      // when the node starts, and back to the driving shape when its end sequence completes.
      if (!executeNodeStarted.m_NodeType.m_updateActiveShapeOnNodeExecution)
        return;
      this.UpdateActiveShape(ActiveShapeType.EXECUTE_NODE);
    }

    private void HandleEventExecuteNodeEndSequenceCompleted(EventExecuteNodeEndSequenceCompleted executeNodeEndSequenceCompleted)
    {
      if (!executeNodeEndSequenceCompleted.m_NodeType.m_updateActiveShapeOnNodeExecution)
        return;
      this.UpdateActiveShape(ActiveShapeType.DRIVING);
    }

    /// <summary>
    /// Runs on Initialize and again on each ClearAndRestartGame. It re-initializes the intersection
    /// and generation data and resets both culling handlers for the new map.
    /// </summary>
    private void CreateAndInitializeSubSystems()
    {
      this.m_minimapMgr = this.GetComponent<MinimapMgrBhv>();
      this.m_intersectionData.Initialize();
      this.m_generationData.Initialize();
      this.m_playerPartyBhv = this.GetComponent<DrivingSimulationBhv>();
      this.PointCullingHandler.Reset();
      this.BoundsCullingHandler.Reset();
    }

    private void CreateNewGame(NodeType startNodeType)
    {
      // Order matters: a fresh save folder, then the seed, which must be chosen before the Map
      // constructor draws from MAP_GEN.
      SaveUtils.StartNewRunSaveFolder();
      if (TextBasedEditorPrefsBaseType.LOG_MAP_GENERATION_DETERMINISM.GetValue())
        LogToFileUtils.StartNewLog("GameModeFlow");
      this.SetGenerationSeed();
      BiomeType biomeType = BiomeType.VALLEY;
      // The biome and start node are chosen in order. The test-score pref forces the results node;
      // otherwise a profile with zero hope, and no skip-prologue pref, starts in the intro valley
      // and has its boss select counts reset.
      if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.RUN_TEST_SCORE))
        startNodeType = NodeType.GAME_RESULTS;
      else if (SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().GetHopeCollected() == 0 && !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.RUN_TEST_SKIP_PROLOGUE))
      {
        SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().ResetBossSelectCounts();
        biomeType = BiomeType.VALLEY_INTRO;
      }
      this.m_map = new Map(this.m_generationData, SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetBiomeDatas(), biomeType, startNodeType);
      // MonoUpdate waits in PRELOADING_BIOME until the map reports it is ready, then moves into
      // the first biome.
      this.CurrentState = MapState.PRELOADING_BIOME;
      this.m_isFirstTransitionIntoGame = true;
      Debug.Log($"Created a new game. Starting At Node: {startNodeType}");
    }

    private void SetGenerationSeed()
    {
      // The seed comes from the save when reloading, then from an override if one is set, and
      // otherwise from the seed generator stream.
      if (this.m_reloadingFromSaveFile)
        this.m_seed = this.m_savedDataJson[MapMgrBhv.SEED_ID].Value<int>();
      else if (Singleton<MapGenerationOverridesMgr>.Instance.HasSeedOverride())
        this.m_seed = Singleton<MapGenerationOverridesMgr>.Instance.GetSeedOverride();
      else
        this.m_seed = RandomContainer.Range(RandomIdentifier.SEED_GENERATOR);

      if (!this.m_reloadingFromSaveFile)
      {
        // This must be done before anything that uses MAP_GEN is done
        RandomContainer.SetSeed(RandomIdentifier.MAP_GEN, this.m_seed);
      }
      // Set all the other random states
      foreach (RandomIdentifier randomIdentifier in CustomEnum<RandomIdentifier>.GetInstances())
      {
        // Each saved random stream other than MAP_GEN gets a seed drawn in turn from MAP_GEN. On
        // reload, streams that already hold a seed keep it, and only those without one are seeded.
        if (randomIdentifier.GetIsSaved() && (!this.m_reloadingFromSaveFile || !RandomContainer.GetHasSeed(randomIdentifier)) && randomIdentifier != RandomIdentifier.MAP_GEN)
          RandomContainer.SetSeed(randomIdentifier, RandomContainer.Range(RandomIdentifier.MAP_GEN));
      }
      Debug.Log($"Seed : {this.m_seed}");
    }

    public bool IsBiomeSet() => this.m_map != null && this.m_map.IsBiomeSet();

    public GameModeReceiverPriority GetGameModeEnterStartPriority()
    {
      return GameModeReceiverPriority.EARLY;
    }
    
    public bool GameModeEnterAsyncPreStart(
      GameModeType prevGameMode,
      GameModeType nextGameMode,
      bool isLoad)
    {
      // Only game modes that start a run do work here. A pending reset regenerates the map, no map
      // means a reload is tried and a new journey starts if that fails, and an existing map is
      // kept as is.
      if (nextGameMode.m_isStartPointOfRun)
      {
        if (SingletonMonoBehaviour<RunBhv>.Instance.IsRunStarted)
        {
          if (m_ResetMap)
          {
            this.ClearAndRestartGame();
            m_ResetMap = false;
          }
          else if (this.m_map == null && !this.TryReloadMap(nextGameMode))
            this.BeginNewJourney(); // Starting/continued a new run.
        }
        if (nextGameMode == GameModeType.DRIVING)
        {
          // The coach is spawned only once: when the map is playable and no coach exists yet.
          // Later entries into driving reuse the existing coach.
          if (this.m_map != null && this.m_map.IsPlayable() && this.m_stagecoachBhv == null)
          {
            this.CreateStagecoach();
            if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
            {
              ProfilerUtils.Stop("Map Gen");
              ProfilerUtils.Stop("Map Tile Selection");
              ProfilerUtils.PrintToLog();
            }
          }
          // For driving, true only once both map and coach exist. For other run-start modes, false
          // while a saved biome is still reloading.
          return this.IsPlayable();
        }
        return this.m_state != MapState.LOAD_SAVED_GAME;
      }
      return true;
    }

    public bool IsPlayable() => this.m_map != null && this.m_stagecoach != null;

    public bool IsBiomeEmpty() => this.m_map.IsBiomeEmpty();

    public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
    {
      if (enteringGameMode == GameModeType.DRIVING)
      {
        // Entering driving marks the save snapshot as stale. Coming back from combat or results
        // also schedules one save on the next driving update.
        this.m_droveSinceLastSave = true;
        if (this.CurrentState == MapState.OUT_OF_SCOPE)
          this.CurrentState = MapState.DRIVING;
        GameModeType previousMode = Singleton<GameModeMgr>.Instance.GetPreviousMode();
        if (previousMode == GameModeType.COMBAT || previousMode == GameModeType.RESULTS)
          this.m_SaveNextDrivingUpdate = true;
        this.m_isInDrivingGameMode = true;
      }
      else if (enteringGameMode == GameModeType.COMBAT)
      {
        // Entering the end-boss combat unloads the whole map, which also lets the UNLOADING state
        // finish if it was waiting on it.
        if (SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData != null && SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.m_IsEndBoss)
        {
          this.m_droveSinceLastSave = true;
          if (this.m_map == null)
            return;
          this.m_map.UnloadEverything(null);
          this.m_map = null;
        }
      }
      else
      {
        // INN, EMBARK
        if (enteringGameMode != GameModeType.INN && enteringGameMode != GameModeType.EMBARK)
          return;
        //it can be INVALID when the game starts by going to the INN or EMBARK directly. 
        if (LoadedBiome.IsValid())
          this.EndCurrentBiome();
      }
    }

    public void OnGameModeExitComplete(GameModeType exitingGameMode)
    {
      if (exitingGameMode != GameModeType.DRIVING)
        return;
      // OUT_OF_SCOPE pauses the driving branch of MonoUpdate while other modes run, and
      // OnGameModeEnterStart sets DRIVING again on return.
      if (this.CurrentState != MapState.OUT_OF_SCOPE && exitingGameMode == GameModeType.DRIVING)
        this.CurrentState = MapState.OUT_OF_SCOPE;
      this.m_isInDrivingGameMode = false;
    }

    private void ClearAndRestartGame(NodeType startNodeType = null)
    {
      // Order matters: the old map and coach go first, the subsystems are re-initialized, then a
      // new map is generated and handed to the minimap.
      this.ClearGame();
      this.CreateAndInitializeSubSystems();
      this.CreateNewGame(startNodeType);
      this.m_minimapMgr.Reset(this.m_map);
    }

    public void ClearGame()
    {
      // A culling job still reads the map and the collections below: it is let finish and its
      // results are dropped, so none of them reach the next map.
      if (_task != null)
        Task.WaitAny(_task);
      _task = null;
      // Resets everything tied to the current run, including the game-scope tile counts and every
      // piece of reload state, so a later TryReloadMap only reloads if SetJsonToLoadFrom is called
      // again.
      UnityEngine.Object.Destroy(this.m_stagecoach);
      this.m_stagecoachBhv = null;
      this.m_stagecoach = null;
      if (this.m_map != null)
      {
        this.m_map.UnloadEverything(null);
        this.m_map = null;
      }
      this.m_activeCells.Clear();
      this.m_newMapObjects.Clear();
      this.m_activeMapObjects.Clear();
      this.ResetScope(Scope.GAME);
      this.m_savedDataJson = null;
      this.m_saveValidationState = SaveUtils.SaveValidationAction.SAVE_IS_VALID;
      this.m_reloadingFromSaveFile = false;
      MapMgrBhv.s_SavedDataToLoad = null;
      this.m_stagecoachSavedData = null;
      this.CurrentState = MapState.INITIALIZING;
    }

    protected override void MonoUpdate()
    {
      switch (this.CurrentState)
      {
        case MapState.INITIALIZING:
        default:
          break;
        case MapState.PRELOADING_BIOME:
          // Moves into the next biome only once the map reports its preload is done; until then
          // the state is polled every frame.
          if (this.m_map.IsReadyToMoveToNext())
          {
            if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
            {
              ProfilerUtils.Stop("Map Preload");
              ProfilerUtils.Start("Map Tile Selection", "");
            }
            this.MoveToNextBiome();
            this.m_currentDistanceSize = this.m_map.GetCurrentNodeGenData().GetLeagueDistance();
            break;
          }
          break;
        case MapState.LOAD_SAVED_GAME:
          // Same as preloading, but for a map rebuilt from JSON: once it is ready, BeginSaveReload
          // regenerates the saved biome.
          if (this.m_map.IsReadyToReload())
          {
            if (TextBasedEditorPrefsBaseType.PROFILE_MAP_GENERATION.GetValue())
            {
              ProfilerUtils.Stop("Map Preload");
              ProfilerUtils.Start("Map Tile Selection", "");
            }
            this.BeginSaveReload();
            break;
          }
          break;
        case MapState.DRIVING:
          if (this.m_isInDrivingGameMode)
          {
            if (this.m_stagecoachBhv != null)
            {
              // The map is updated with the coach position every frame. Culling is skipped
              // entirely when the don't-cull pref is set.
              this.m_map.Update(this.m_stagecoachBhv.gameObject.transform.position);
              if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_DONT_CULL_TILES))
              {
                if (_task == null)
                {
                  _isTaskRunning = true;
                  
                  Transform camTransform;
                  // The culling shape follows the main camera, unless there is none or it is this
                  // manager's own camera object, in which case the serialized camera object is
                  // used.
                  if (Camera.main != null && Camera.main.gameObject != this.m_camGameObj)
                  {
                    camTransform = Camera.main.transform;
                  }
                  else
                  {
                    camTransform = this.m_camGameObj.transform;
                  }
                  
                  Vector3 fwd = camTransform.forward;
                  // A forward with no horizontal part, such as a camera looking straight down,
                  // falls back to world forward so the shape still has a direction on the ground
                  // plane.
                  if (fwd.x == 0 && fwd.z == 0)
                    fwd = Vector3.forward;

                  this.m_activeShapeInstance.SetPosition(camTransform.position + fwd * this.m_activeShapeOffset);
                  this.m_activeShapeInstance.SetForward(fwd);
                  // The task gets a clone of the shape and copies of the shape type and coach
                  // position, so it never reads the shape instance or the transform, which the
                  // main thread keeps changing.
                  var activeShapeInstanceClone = this.m_activeShapeInstance.Clone() as IShape;
                  var type = this.m_activeShapeType;
                  var scPosition = this.m_stagecoachBhv.gameObject.transform.position;
                  _task = Task.Factory.StartNew(delegate
                  {
                    UpdateActiveMapObjsTask(activeShapeInstanceClone, type, scPosition);
                  });
                }
                else if (_task.IsCompleted)
                {
                  // The finished task's lists are applied here on the main thread, and a new pass
                  // starts on the next frame. So culling runs about every other frame at best,
                  // plus however long the task takes.
                  _task = null;
                  for (var i = 0; i < _toActivate.Count; i++)
                  {
                    _toActivate[i].Activate();
                  }

                  for (var i = 0; i < _toDeactivate.Count; i++)
                  {
                    _toDeactivate[i].Deactivate();
                  }

                  PointCullingHandler.Cull(m_activeShapeInstance);
                  BoundsCullingHandler.Cull(Camera.main);
                }
              }
              this.m_lastProgressInfo = this.m_map.GetProgressAtPosition(this.GetCarriagePos());
              int distanceLength = GetCurrentBiomeDistanceLength();
              float biomeTravelRatio = this.m_lastProgressInfo.GetBiomeTravelRatio();
              // Leagues reached is the biome progress ratio times the league count, rounded up.
              // With ratio 0.42 and 10 leagues, ceil(4.2) = 5, so if 3 had been counted the loop
              // fires EventAdvancedLeague twice.
              int leaguesReached = Mathf.CeilToInt(this.m_lastProgressInfo.GetMinimapRatioBetweenBiomes() * (float) distanceLength);
              while (leaguesReached > this.m_farthestLeagueCount)
              {
                ++this.m_farthestLeagueCount;
                EventAdvancedLeague.Trigger();
              }
              float minimapRatioBetweenRows = this.m_lastProgressInfo.GetMinimapRatioBetweenRows();
              // Returns a count of between-node deltas and updates the stored ratio by ref. The
              // value is only forwarded in EventDrivingUpdate.
              float betweenNodesNumberOfDeltas = RulesManager.GetRules<DrivingRules>().CheckBetweenNode(minimapRatioBetweenRows, ref this.m_previousRatioBetweenNodes);
              EventDrivingUpdate.Trigger(biomeTravelRatio, minimapRatioBetweenRows, betweenNodesNumberOfDeltas);
            }
            if (this.m_SaveNextDrivingUpdate && this.m_stagecoachBhv != null && this.m_map != null && this.m_map.IsPlayable())
            {
              this.m_SaveNextDrivingUpdate = false;
              SaveUtils.SaveCurrentGameMode();
            }
          }
          break;
        case MapState.LOADING:
          // Advances the queued biome unload started by EndCurrentBiome.
          this.m_map.UpdateLoading();
          break;
        case MapState.UNLOADING:
          // Waits until the map has been released, by shutdown, ClearGame or end-boss combat,
          // before moving to TRANSITIONING.
          if (this.m_map != null)
            break;
          this.CurrentState = MapState.TRANSITIONING;
          break;
      }
    }

    public JObject SaveToJson(GameModeType currentGameMode)
    {
      JObject saveJson = null;
      bool reuseAllowed = true;
      bool isDriving = currentGameMode == GameModeType.DRIVING;
      // The stored snapshot is reused only when not driving and a snapshot exists. In combat or
      // altar with a live map and coach, it also requires no driving since the last save. Example:
      // drive, save, then save in combat without driving again, and the same JSON is returned.
      bool canReuseSnapshot = reuseAllowed & !isDriving;
      if ((currentGameMode == GameModeType.COMBAT || currentGameMode == GameModeType.ALTAR_OF_HOPE) && this.m_map != null && this.m_stagecoachBhv != null)
        canReuseSnapshot &= !this.m_droveSinceLastSave;
      bool reuseSnapshot = canReuseSnapshot & this.m_savedDataJson != null;
      if (reuseSnapshot)
      {
        saveJson = this.m_savedDataJson;
      }
      else
      {
        JObject jobject = new JObject();
        jobject[MapMgrBhv.SEED_ID] = this.m_seed;
        jobject[MapMgrBhv.WAS_DRIVING] = isDriving;
        // Building a fresh snapshot needs a spawned coach and a map, since both are read without a
        // null check.
        Vector3 vehicleParentPos = this.m_stagecoachBhv.gameObject.GetTopParent().transform.position;
        jobject[MapMgrBhv.VEHICLE_PARENT_POS] = vehicleParentPos.ToJson();
        jobject[MapMgrBhv.STAGECOACH_DATA] = new StageCoachData(this.m_stagecoachBhv).ToJson();
        jobject[MapMgrBhv.PREVIOUS_RATIO_BETWEEN_NODES] = this.m_previousRatioBetweenNodes.ToJson();
        jobject[MapMgrBhv.MAP_DATA] = this.m_map.ToJson();
        jobject[MapMgrBhv.MINIMAP_DATA] = this.m_minimapMgr.SaveToJson();
        this.m_savedDataJson = jobject;
        saveJson = jobject;
      }
      // A save taken while driving marks the snapshot as stale, so the next save in combat or
      // altar rebuilds it rather than reusing it.
      this.m_droveSinceLastSave = isDriving;
      return saveJson;
    }

    public static void SetJsonToLoadFrom(
      JObject data,
      SaveUtils.SaveValidationAction saveValidationState)
    {
      MapMgrBhv.s_SavedDataToLoad = data;
      MapMgrBhv.s_saveValidationState = saveValidationState;
    }

    public void BeginNewJourney()
    {
      // A new journey opens at boss select, or at the altar of hope when the profile holds any
      // candles.
      NodeType nodeType = NodeType.BOSS_SELECT;
      if (SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile().ProfileValues.GetValue(ProfileValueType.CANDLES) > 0.0)
        nodeType = NodeType.ALTAR_OF_HOPE;
      this.CreateNewGame(nodeType);
      this.m_minimapMgr.Reset(this.m_map);
    }

    public bool CanReloadSave()
    {
      // True only after TryReloadMap has taken saved data and before MoveToNextBiome clears the
      // reload flag.
      return this.m_reloadingFromSaveFile && this.m_savedDataJson != null;
    }

    public bool TryReloadMap(GameModeType nextGameModeType)
    {
      if (MapMgrBhv.s_SavedDataToLoad != null)
      {
        // The static handoff is consumed here, so a second call reloads from the same
        // m_savedDataJson but not from a newly set handoff.
        this.m_savedDataJson = MapMgrBhv.s_SavedDataToLoad;
        this.m_saveValidationState = MapMgrBhv.s_saveValidationState;
        MapMgrBhv.s_SavedDataToLoad = null;
        this.m_reloadingFromSaveFile = true;
      }
      // SetGenerationSeed reads m_reloadingFromSaveFile, so it has to run after the flag is set
      // above for the saved seed to be used.
      this.SetGenerationSeed();
      if (this.m_reloadingFromSaveFile)
      {
        if (TextBasedEditorPrefsBaseType.LOG_MAP_GENERATION_DETERMINISM.GetValue())
          LogToFileUtils.StartNewLog("GameModeFlow");
        // Saves that lack this key leave m_droveSinceLastSave at its current value.
        if (this.m_savedDataJson[MapMgrBhv.WAS_DRIVING] != null)
          this.m_droveSinceLastSave = this.m_savedDataJson[MapMgrBhv.WAS_DRIVING].Value<bool>();
        this.m_map = this.m_savedDataJson[MapMgrBhv.MAP_DATA].FromJson<Map>();
        this.m_map.FinalizeFromJson(this.m_generationData, SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetBiomeDatas(), nextGameModeType);
        this.m_minimapMgr.ReloadFromJson(this.m_map, this.m_savedDataJson[MapMgrBhv.MINIMAP_DATA]);
        this.m_stagecoachParentPos = this.m_savedDataJson[MapMgrBhv.VEHICLE_PARENT_POS].FromJson<Vector3>();
        this.m_stagecoachSavedData = this.m_savedDataJson[MapMgrBhv.STAGECOACH_DATA].FromJson<StageCoachData>();
        this.m_previousRatioBetweenNodes = this.m_savedDataJson[MapMgrBhv.PREVIOUS_RATIO_BETWEEN_NODES].FromJson<float>();
        // Modes inside a biome rebuild it through LOAD_SAVED_GAME. Other modes enter UNLOADING,
        // which waits for the map to be released.
        if (nextGameModeType.m_isInBiome)
          this.CurrentState = MapState.LOAD_SAVED_GAME;
        else
          this.CurrentState = MapState.UNLOADING;
      }
      return this.m_reloadingFromSaveFile;
    }

    private void CreateStagecoach()
    {
      // The spawn position depends on where the game came from. A new game uses the map start with
      // no saved coach data. A back-track-row reload uses the regenerated start and drops the
      // saved coach state. A plain reload uses the saved parent position and applies the saved
      // coach data.
      if (!this.m_reloadingFromSaveFile)
      {
        this.m_stagecoachSavedData = null;
        this.m_stagecoachParentPos = this.m_map.GetStartPosition();
      }
      else if (this.m_saveValidationState == SaveUtils.SaveValidationAction.BACK_TRACK_ROW)
      {
        this.m_stagecoachSavedData = null;
        this.m_stagecoachParentPos = this.m_map.GetRegeneratedStartPosition();
      }
      this.m_stagecoach = UnityEngine.Object.Instantiate<GameObject>(this.m_stageCoachPrefab, this.m_stagecoachParentPos, Quaternion.identity);
      this.m_stagecoachBhv = this.m_stagecoach.GetComponentInChildren<StageCoachVehicleControlBhv>();
      this.m_stagecoachSavedData?.ApplyTo(this.m_stagecoachBhv);
      // One synchronous culling pass using the coach's own transform, so the area around the new
      // coach is active before the first background pass finishes.
      this.UpdateActiveMapObjs(this.m_stagecoachBhv.transform);
      SingletonMonoBehaviour<DrivingUiBhv>.Instance.ShowDrivingUI(true);
      SingletonMonoBehaviour<GameUIBhv>.Instance.OnDrivingStart();
      SingletonMonoBehaviour<GameUIBhv>.Instance.UpdateDoomWidget();
      EventSpawnedVehicle.Trigger(m_stagecoachBhv, this.m_stagecoachBhv.transform.position);
    }

    private void UpdateActiveMapObjs(Transform camTransform)
    {
      // The synchronous form of the culling pass: it gathers cells in the active shape and around
      // the coach, then activates and deactivates directly by comparing with the previous set. It
      // relies on UpdateActiveShape having set both shapes.
      Vector3 fwd = camTransform.forward;
      if (fwd.x == 0.0f && fwd.z == 0.0f)
        fwd = Vector3.forward;
      this.m_activeShapeInstance.SetPosition(camTransform.position + fwd * this.m_activeShapeOffset);
      this.m_activeShapeInstance.SetForward(fwd);
      this.m_activeCells.Clear();
      // The show-all-nodes pref takes every grid cell instead of only those inside the active
      // shape.
      if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_SHOW_ALL_NODES))
        this.m_activeCells.AddRange(this.m_map.GetGridRef().GetCells());
      else
        this.m_map.GetGridRef().GetCells(this.m_activeShapeInstance, ref this.m_activeCells);
      if (this.m_stagecoachBhv != null)
      {
        this.m_activeStageCoachShape.SetPosition(this.m_stagecoachBhv.gameObject.transform.position);
        // Cells around the coach are appended to those from the active shape, so objects near the
        // coach stay active even outside the camera shape.
        this.m_map.GetGridRef().GetCells(this.m_activeStageCoachShape, ref this.m_activeCells);
      }
      HashSet<MapObject> newMapObjects = this.m_newMapObjects;
      newMapObjects.Clear();
      foreach (Cell<MapObject> activeCell in this.m_activeCells)
      {
        MapObject gridObject = activeCell.GetGridObject();
        if (gridObject != null)
          newMapObjects.Add(gridObject);
      }
      foreach (MapObject mapObject in newMapObjects)
      {
        if (!this.m_activeMapObjects.Contains(mapObject))
          mapObject.Activate();
      }
      foreach (MapObject mapObject in this.m_activeMapObjects)
      {
        if (!newMapObjects.Contains(mapObject))
          mapObject.Deactivate();
      }
      // The new set becomes the baseline for the next pass's comparison.
      this.m_activeMapObjects.Clear();
      this.m_activeMapObjects.AddRange(newMapObjects);
      this.PointCullingHandler.Cull(this.m_activeShapeInstance);
      this.BoundsCullingHandler.Cull(Camera.main);
    }
    
    // ReSharper disable Unity.PerformanceAnalysis
    private void UpdateActiveMapObjsTask(IShape activeShapeInstance, ActiveShapeType activeShapeType, Vector3 stageCoachPosition)
    {
      this.m_activeCells.Clear();
      if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_SHOW_ALL_NODES))
        this.m_activeCells.AddRange(this.m_map.GetGridRef().GetCells());
      else
        this.m_map.GetGridRef().GetCells(activeShapeInstance, ref this.m_activeCells);
      if (this.m_stagecoachBhv != null)
      {
        this.m_activeStageCoachShape.SetPosition(stageCoachPosition);
        this.m_map.GetGridRef().GetCells(this.m_activeStageCoachShape, ref this.m_activeCells);
      }
      HashSet<MapObject> newMapObjects = this.m_newMapObjects;
      newMapObjects.Clear();
      foreach (Cell<MapObject> activeCell in this.m_activeCells)
      {
        MapObject gridObject = activeCell.GetGridObject();
        if (gridObject != null)
          newMapObjects.Add(gridObject);
      }

      _toActivate.Clear();
      _toDeactivate.Clear();
      
      foreach (MapObject mapObject in newMapObjects)
      {
        if (!this.m_activeMapObjects.Contains(mapObject))
          _toActivate.Add(mapObject);
      }

      // When the shape type does not allow deactivation, objects that left the shape are not
      // deactivated. The tracked set below is still replaced, so they also drop out of tracking.
      if (activeShapeType.m_IsDeactivateValid)
      {
        foreach (MapObject mapObject in this.m_activeMapObjects)
        {
          if (!newMapObjects.Contains(mapObject))
            _toDeactivate.Add(mapObject);
        }
      }

      this.m_activeMapObjects.Clear();
      this.m_activeMapObjects.AddRange(newMapObjects);
    }

    public void CheckDestroyedGObjs()
    {
      GameModeType currentMode = Singleton<GameModeMgr>.Instance.GetCurrentMode();
      List<GameObject> _destroyed_objects = new List<GameObject>();
      this.m_map.GetDestroyedGObjs(_destroyed_objects);
    }

    public List<BiomeChoice> GetNextBiomeChoices(int numberOfBiomeChoices)
    {
      List<BiomeChoice> biomeChoiceList = new List<BiomeChoice>();
      List<BiomeGoalDefinition> goalDefinitions = new List<BiomeGoalDefinition>();
      List<BiomeModifierDefinition> modifierDefinitions = new List<BiomeModifierDefinition>();
      int biomeTypicalCount = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.BiomeTypicalCount; // Note: this cannot change so it is safe to read only once
      // Choices come from one of three sources: a biome override gives one choice; a next end
      // biome gives the boss's end biome, or none without a boss; otherwise choices are rolled.
      if (Singleton<MapGenerationOverridesMgr>.Instance.HasBiomeOverride())
      {
        int nextBiomeIndex = this.m_map.GetNextBiomeIndex();
        BiomeGenerationData overridenBiome = Singleton<MapGenerationOverridesMgr>.Instance.GetOverridenBiome(nextBiomeIndex);
        biomeChoiceList.Add(new BiomeChoice(new BiomeGenerationData(overridenBiome.GetBiomeType(), overridenBiome.GetRunLength()), goalDefinitions, modifierDefinitions));
      }
      else if (SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetIsNextBiomeEndBiome())
      {
        if (SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss != null)
          biomeChoiceList.Add(new BiomeChoice(new BiomeGenerationData(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.m_EndBiomeType, biomeTypicalCount), goalDefinitions, modifierDefinitions));
      }
      else
      {
        WeightedBag<BiomeType> weightedBag = new WeightedBag<BiomeType>();
        foreach (BiomeType instance in CustomEnum<BiomeType>.GetInstances())
        {
          // Only typical biomes other than the active one, with a stat chance above zero, go into
          // the bag, weighted by that chance.
          if (instance.m_SubType == BiomeSubType.TYPICAL)
          {
            // This executes every time the player selects the next biome, and biome list is non-changing. This can be optmized by caching values.
            int valid = Convert.ToInt32(RunBhv.ActiveBiome != instance);
            float statValue = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(RunStatType.RUN_GENERATION_TYPICAL_BIOME_CHANCE, instance.GetName());
            if ((valid & Convert.ToInt32(statValue.IsAboveZero())) != 0)
              weightedBag.AddValueWeight(instance, statValue);
          }
        }
        // The requested count is capped at the number of weighted values. Asking for 3 with only 2
        // eligible biomes rolls 2 times.
        numberOfBiomeChoices = MathUtils.Min(numberOfBiomeChoices, weightedBag.GetNumberOfValues());
        for (int index = 0; index < numberOfBiomeChoices; ++index)
        {
          BiomeType randomValue = weightedBag.GetRandomValue(RandomIdentifier.MAP_GEN);
          biomeChoiceList.Add(new BiomeChoice(new BiomeGenerationData(randomValue, biomeTypicalCount), goalDefinitions, modifierDefinitions));
        }
        // One extra optional choice may be added, picked from the boss's optional biomes that this
        // run has not visited yet. It is added only when the roll passes and at least one such
        // biome remains.
        if (SingletonMonoBehaviour<RunBhv>.Instance.RunManager.RollIsOptionalBiomesValid() && SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.OptionalBiomeTypes.Count > 0)
        {
          Deck<BiomeType> deck = new Deck<BiomeType>();
          foreach (BiomeType optionalBiomeType in SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.OptionalBiomeTypes)
          {
            if (!SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetHasVisitedBiome(optionalBiomeType))
              deck.AddValue(optionalBiomeType);
          }
          if (deck.CanGetRandomValue())
            biomeChoiceList.Add(new BiomeChoice(new BiomeGenerationData(deck.GetRandomValue(RandomIdentifier.MAP_GEN), biomeTypicalCount), goalDefinitions, modifierDefinitions));
        }
      }
      return biomeChoiceList;
    }

    public void EndCurrentBiome()
    {
      // A culling job still reads the map and the collections below: it is let finish and its
      // results are dropped, so none of them reach the next map.
      if (_task != null)
        Task.WaitAny(_task);
      _task = null;
      // The coach and the active object tracking are cleared along with the unload, and LOADING
      // makes MonoUpdate advance the queued unload each frame.
      this.m_map.QueueUnloadCurrentBiome(null);
      UnityEngine.Object.Destroy(this.m_stagecoach);
      this.m_stagecoach = null;
      this.m_stagecoachBhv = null;
      this.m_activeCells.Clear();
      this.m_activeMapObjects.Clear();
      this.m_newMapObjects.Clear();
      this.CurrentState = MapState.LOADING;
    }

    public void SetNextBiome(BiomeChoice nextBiomeChoice)
    {
      BiomeType biomeType = nextBiomeChoice.m_BiomeGenerationData.GetBiomeType();
      // Biome-scope tile counts are reset, and the minimap gets the index of the biome just
      // inserted.
      this.m_map.InsertNewBiomeAndStartPreload(nextBiomeChoice);
      this.ResetScope(Scope.BIOME);
      this.m_minimapMgr.AddBiome(this.m_map.GetNextBiomeIndex());
    }

    public void LoadNextBiome() => this.CurrentState = MapState.PRELOADING_BIOME;

    public void MoveToNextBiome()
    {
      // Entering a biome resets league counting, clears the reload flag so later spawns use fresh
      // start positions, and selects the driving culling shape.
      this.m_map.MoveToNextBiome();
      this.m_lastActiveScaffold = this.m_map.GetCurrentBiomeScaffold();
      this.CurrentState = MapState.DRIVING;
      this.m_currentDistanceSize = this.m_map.GetCurrentNodeGenData().GetLeagueDistance();
      this.m_farthestLeagueCount = 0;
      this.m_minimapMgr.SetCurrentBiome();
      this.m_reloadingFromSaveFile = false;
      this.UpdateActiveShape(ActiveShapeType.DRIVING);
    }

    public void BeginSaveReload()
    {
      try
      {
        // ReloadBiome can change the validation state by ref. CreateStagecoach and
        // GetCoachStartPosition then check it for BACK_TRACK_ROW.
        this.m_map.ReloadBiome(ref this.m_saveValidationState);
      }
      catch (Exception ex)
      {
        // A failed reload is only logged; the state still moves to DRIVING below.
        Debug.LogError(ex.Message);
        Debug.LogError(ex.StackTrace);
      }
      this.CurrentState = MapState.DRIVING;
      this.m_currentDistanceSize = this.m_map.GetCurrentNodeGenData().GetLeagueDistance();
      this.m_minimapMgr.SetCurrentBiome();
      this.UpdateActiveShape(ActiveShapeType.DRIVING);
    }

    private void UpdateActiveShape(ActiveShapeType activeShapeType)
    {
      BiomeGenerationData biomeGenerationData = this.m_map.GetCurrentBiomeGenerationData();
      // The shape type chosen here decides, in the background culling pass, whether objects
      // leaving the shape are deactivated.
      this.m_activeShapeType = activeShapeType;
      this.m_activeStageCoachShape = biomeGenerationData.GetActiveStageCoachShape().GetInternalShape();
      this.m_activeShapeInstance = biomeGenerationData.GetActiveShape(activeShapeType).GetInternalShape();
      this.m_activeShapeOffset = biomeGenerationData.GetActiveShapeOffset(activeShapeType);
    }

    public Vector2 GetMapOffset() => this.m_generationData.GetMapOffset();

    public MinimapMgrBhv GetMinimapMgr() => this.m_minimapMgr;

    public GameObject GetStageCoachGameObject() => this.m_stagecoach;

    public IVehicleControl GetVehicleControl() => this.m_stagecoachBhv;

    public bool IsDrivingThroughNarrationPanels()
    {
      return this.m_stagecoachBhv != null && this.m_stagecoachBhv.IsDrivingThroughNarrationPanel();
    }

    public DrivingSimulationBhv GetPlayerPartyBhv() => this.m_playerPartyBhv;

    public Vector3 GetCarriagePos() => this.m_stagecoachBhv.transform.position;

    public Vector2 GetCarriagePos2D() => this.GetCarriagePos().ToXZ();

    public Vector2 GetVehicleDir2D() => this.m_stagecoachBhv.transform.forward.ToXZ();

    public GameObject GetCameraObj() => this.m_camGameObj;

    public Map GetMap() => this.m_map;

    public bool TryGetFirstBiomeOverrideConditionType(
      out MapOverrideConditionType overrideType)
    {
      overrideType = MapOverrideConditionType.NONE;
      if (this.m_map != null)
      {
        IReadOnlyList<BiomeScaffold> biomeScaffolds = this.m_map.GetBiomeScaffolds();
        if (biomeScaffolds.Count > 0)
        {
          BiomeOverride biomeOverride = biomeScaffolds.First<BiomeScaffold>().GetBiomeOverride();
          if (biomeOverride != null)
            overrideType = biomeOverride.GetConditionType();
          return true;
        }
      }
      return false;
    }

    public ProgressInfo GetProgress()
    {
      if (!this.m_lastProgressInfo.IsValid)
        this.m_lastProgressInfo = this.m_map.GetProgressAtPosition(this.GetCarriagePos());
      return this.m_lastProgressInfo;
    }

    public ProgressInfo GetProgressAtPosition(Vector3 pos)
    {
      return this.m_map.GetProgressAtPosition(pos);
    }

    public IReadOnlyBiomeRow GetReadOnlyBiomeRowAtPosition(
      Vector3 pos)
    {
      return this.m_map.GetReadOnlyBiomeRowAtPosition(pos);
    }

    public bool HasSpawnedCarriage() => this.m_stagecoachBhv != null;

    public List<RoadSegment> GetNearRoadSegments(
      Vector3 pos,
      bool doBoundingSphereCheck)
    {
      return this.m_map.GetNearRoadSegments(pos, doBoundingSphereCheck);
    }

    public GameObject CreateIntersectionEvent(Vector3 pos)
    {
      return this.m_intersectionData.CreateIntersectionEvent(pos);
    }

    public float GetBundleMergeDist() => this.m_intersectionData.GetBundleMergeDist();

    public float GetIntersectionMergeDist() => this.m_intersectionData.GetIntersectionMergeDist();

    public float GetIntersectionHighlightClosestChoiceDist() => this.m_intersectionData.GetIntersectionHighlightClosestChoiceDist();

    public float GetBundleSeperationDist() => this.m_intersectionData.GetBundleSeperationDist();

    public float GetSingleLanePreviewDist() => this.m_intersectionData.GetSingleLanePreviewDist();

    public float GetPreviewSeperationDist() => this.m_intersectionData.GetSeperationDist();

    public Assets.Code.Math.Range GetMoveForwardRange() => this.m_intersectionData.GetMoveForwardRange();

    public float GetMoveForwardDistIncrement()
    {
      return this.m_intersectionData.GetMoveForwardDistIncrement();
    }

    public Sprite GetNodeIcon(NodeType type) => this.m_intersectionData.GetNodeIcon(type);

    public Sprite GetNodeBackground(NodeType type)
    {
      return this.m_intersectionData.GetNodeBackground(type);
    }

    public void OnDrawGizmos()
    {
      if (this.m_map != null)
        this.m_map.OnDrawGizmos();
      // Draws the coach culling shape in yellow, whichever of ellipsoid, sphere or cone it is, and
      // the active shape only when it is a cone.
      if (this.m_activeStageCoachShape != null)
      {
        if (this.m_activeStageCoachShape is Ellipsoid ellipsoid)
          GizmoUtils.DrawEllipsoid(ellipsoid, Color.yellow);
        if (this.m_activeStageCoachShape is Sphere sphere)
        {
          Gizmos.color = Color.yellow;
          Gizmos.DrawWireSphere(sphere.GetPosition(), sphere.GetRadius());
        }
        if (this.m_activeStageCoachShape is Cone stageCoachCone)
          GizmoUtils.DrawCone(stageCoachCone, Color.yellow, 3);
      }
      if (this.m_activeShapeInstance == null || !(this.m_activeShapeInstance is Cone activeCone))
        return;
      GizmoUtils.DrawCone(activeCone, Color.yellow, 3);
    }

    public static BiomeScaffold LastActiveBiomeScaffold
    {
      // Returns null when no instance exists, so it can be read during startup or shutdown.
      get => SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false) ? SingletonMonoBehaviour<MapMgrBhv>.Instance.m_lastActiveScaffold : null;
    }

    public static BiomeType LoadedBiome
    {
      get
      {
        // INVALID when there is no instance, no map, or a map that is not playable.
        // OnGameModeEnterStart uses this to skip ending a biome that was never loaded.
        BiomeType loadedBiome = BiomeType.INVALID;
        Map map = SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false) ? SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMap() : null;
        if (map != null && map.IsPlayable())
          loadedBiome = map.GetCurrentBiomeData().GetBiomeType();
        return loadedBiome;
      }
    }

    public static BiomeVariationType ActiveBiomeVariation
    {
      get
      {
        // Looks up the map object in the grid cell under the coach and returns its variation, or
        // NONE when the instance, map, grid or cell object is missing.
        BiomeVariationType activeBiomeVariation = BiomeVariationType.NONE;
        if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance(false))
        {
          Map map = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetMap();
          if (map != null)
          {
            Grid<MapObject> gridRef = map.GetGridRef();
            if (gridRef != null)
            {
              Vector3 carriagePos = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetCarriagePos();
              MapObject gridObject = gridRef.GetCell(carriagePos).GetGridObject();
              if (gridObject != null)
                activeBiomeVariation = gridObject.GetBiomeVariationType();
            }
          }
        }
        return activeBiomeVariation;
      }
    }

    public int GetCurrentBiomeDistanceLength() => this.m_currentDistanceSize;

    public int GetCurrentBiomeIndex() => this.m_map.GetCurrentBiomeIndex();

    /// <summary>
    /// Derived from the current index plus one, while GetNextBiomeChoices asks the map for its own
    /// next index.
    /// </summary>
    public int GetNextBiomeIndex() => this.m_map.GetCurrentBiomeIndex() + 1;

    public int GetCurrentBiomeRowIndex() => this.m_map.GetCurrentBiomeRowIndex();

    public int GetLastVisitedNodeIndex() => this.m_map.GetLastVisitedNodeIndex();

    public int GetLastVisitedBiomeRowIndex() => this.m_map.GetLastVisitedBiomeRowIndex();

    public BiomeGenerationData GetCurrentBiomeGenerationData()
    {
      return this.m_map.GetCurrentBiomeGenerationData();
    }

    public bool IsInDrivingState() => this.m_state == MapState.DRIVING;

    public Vector3 GetCoachStartPosition()
    {
      // Before the coach exists, it follows the same order as CreateStagecoach. With saved coach
      // data the horses' offset is added to the parent position, so a parent at (10,0,0) and
      // horses at (0,0,2) give (10,0,2).
      if (this.m_stagecoach == null)
      {
        if (this.m_saveValidationState == SaveUtils.SaveValidationAction.BACK_TRACK_ROW)
          return this.m_map.GetRegeneratedStartPosition();
        if (!this.m_reloadingFromSaveFile)
          return this.m_map.GetStartPosition();
        return this.m_stagecoachSavedData != null ? this.m_stagecoachParentPos + this.m_stagecoachSavedData.GetHorsesPos() : this.m_stagecoachParentPos;
      }
      return this.m_stagecoach.transform.position;
    }

    public void ReturnToMainMenu()
    {
      // Guards against repeated calls so the main menu mode is requested only once per transition.
      if (this.CurrentState == MapState.TRANSITIONING)
        return;
      this.CurrentState = MapState.TRANSITIONING;
      Singleton<GameModeMgr>.Instance.SetMode(GameModeType.MAIN_MENU);
    }
    
    /// <summary>
    /// Drives MonoUpdate: each state either polls the map for readiness, runs driving updates,
    /// advances loading, or waits for the map to be released.
    /// </summary>
    public enum MapState
    {
      INITIALIZING,
      PRELOADING_BIOME,
      LOAD_SAVED_GAME,
      DRIVING,
      LOADING,
      UNLOADING,
      OUT_OF_SCOPE,
      TRANSITIONING,
    }
  }
}
