/*
 * Drives one placed map node from grid placement to its interaction sequence. Init positions and
 * scales the top parent on the grid, shifts the road definition by the same offset, creates the
 * MapObjectNode and picks the road interaction type. Trigger enters and exits from the node's own
 * collider and from forwarded child triggers are counted and passed to the interaction. Update
 * then starts RunTriggerSequence, which moves m_triggerState from None to Triggered to Executed;
 * RunEndExecutionSequence takes it to Completed, either in the same coroutine while driving or
 * later from OnGameModeEnterComplete. LoadTriggerState restores state and object visibility
 * without replaying any trigger.
 */
using Assets.Code.Data;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Game.Physics;
using Assets.Code.Grid;
using Assets.Code.Loot;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Map.Minimap;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Map.RoadInteractions;
using Assets.Code.Map.Triggers;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using Assets.Code.Utils.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Assets.Code.Map.Generation
{
    [RequireComponent(typeof(Collider))]
    public class TileNodeBhv : TileBhv<SelectionGridShape>, IFreeable, IGameModeEnterComplete
    {
        /// <summary>
        /// Each constant equals the name of a serialized field below, so code that addresses fields
        /// by name stays tied to these strings.
        /// </summary>
        public const string VAR_ROAD = "m_road";
        public const string VAR_NODE_TYPE = "m_nodeType";
        public const string VAR_ALLOW_OPT_IN_OVERRIDE = "m_allowOptInOverride";
        public const string VAR_SAVES_BEFORE_INTERACTION = "m_savesBeforeInteraction";
        public const string VAR_SAVES_AFTER_TRIGGERED = "m_savesAfterTriggered";
        public const string VAR_INTERACTION_TYPE = "m_interactionType";
        public const string VAR_ENABLED_DISABLED_OBJECTS = "m_enabledDisabledObjects";
        public const string VAR_IGNORED_NODE_COLLIDERS = "m_ignoredNodeColliders";
        public const string VAR_WAIT_FOR_STABLE_GAME_MODE = "m_waitForStableGameMode";

        // Rename Vars EVERYWHERE (json and C#) if values are changed.
        #region SERIALIZED VARS

        [SerializeField] private bool m_allowOptInOverride = true;
        [SerializeField] private bool m_savesBeforeInteraction = true;
        [SerializeField] private bool m_savesAfterTriggered = false;
        /// <summary>
        /// Init starts from this value but replaces it with OPT_IN when the global opt-in
        /// preference applies, or with RETRIGGER for a test node.
        /// </summary>
        [SerializeField] private RoadEventInteractionType m_interactionType = RoadEventInteractionType.DRIVE_THROUGH;
        /// <summary>
        /// Passed through EventExecuteNodeCompleted when the end sequence starts; this class does
        /// not read it otherwise.
        /// </summary>
        [SerializeField] private bool m_interactionCanDeactivateRoadEvents = true;

        /// <summary>
        /// Awake builds a default road when this is still null, because Init calls Init and
        /// Translate on it unconditionally.
        /// </summary>
        [SerializeReference, HideInInspector] private RoadDefinition m_road = null;

        /// <summary>
        /// Used as the save name before interaction, as the argument of the node events and as the
        /// result of GetNodeType, so it must be set on the prefab.
        /// </summary>
        [SerializeField]
        private SelectionNodeType m_nodeType = null;

        [SerializeField]
        private string m_nodeSubType = null;


        /// <summary>
        /// When true, Update holds off interacting while GameModeMgr reports a state change in
        /// progress.
        /// </summary>
        [SerializeField]
        private bool m_waitForStableGameMode;

        /// <summary>
        /// Handed to RoadInteractionCalculation together with the chosen interaction type when Init
        /// builds m_interaction.
        /// </summary>
        [SerializeField]
        private string m_interactionConditionId;

        /// <summary>
        /// Registered with the bounds culling handler in OnEnable, together with m_lodGroups, only
        /// when that array has at least one entry.
        /// </summary>
        [SerializeField, HideInInspector]
        private Bounds m_cullingBounds;

        [SerializeField]
        private LODGroup[] m_lodGroups;

        /// <summary>
        /// SetDisabledObjects activates these while the state is Triggered or Executed and
        /// deactivates them at completion; null entries are reported by
        /// ValidateEnabledDisabledObjects.
        /// </summary>
        [SerializeField, Tooltip("Objects that should be enabled on node approach and disabled on node exit.")]
        private GameObject[] m_enabledDisabledObjects;

        /// <summary>
        /// Start calls Contains on this array, so it must be non-null even when empty.
        /// </summary>
        [SerializeField, Tooltip("Child colliders that should not be considered for node collision (used for narration and road material SFX).")]
        private Collider[] m_ignoredNodeColliders;

        #endregion SERIALIZED VARS

        #region VARS
        
        /// <summary>
        /// Created by Init or SimulateInit and cleared by DisconnectMapObject and Free; IsAttached,
        /// Detach, the path collectors and Init's return value all dereference it.
        /// </summary>
        private MapObjectNode m_mapObj;

        /// <summary>
        /// Only Init sets this, so a node set up through SimulateInit keeps null here and gets no
        /// loot in RunTriggerSequence.
        /// </summary>
        private NodeInstance m_nodeInstance = null;
        private BiomeRow m_row = null;
        private int m_nodeIndexInRow;

        /// <summary>
        /// Built in Init; RunEndExecutionSequence swaps it for a retrigger interaction when the
        /// node is allowed to run again.
        /// </summary>
        private RoadInteraction m_interaction = null;


        /// <summary>
        /// Counts overlapping trigger contacts across the node collider and every forwarded child
        /// trigger. Enter and exit logic acts only when the count goes from 0 to 1 and from 1 to 0.
        /// For example, touching two child triggers gives 1 then 2, and leaving one of them gives 1
        /// with no exit handling.
        /// </summary>
        private int m_collisionCount = 0;
        private TriggerState m_triggerState = TriggerState.None;

        /// <summary>
        /// The collider that raised the count from zero; it is passed to the presentation triggers
        /// and cleared when the count returns to zero. It is null when a sequence starts for an
        /// interaction that does not require collider triggers.
        /// </summary>
        private Collider m_otherCollider = null;
        /// <summary>
        /// Non-null while a trigger or end sequence is tracked; OnDisable uses it to decide whether
        /// to advance a sequence that is in progress.
        /// </summary>
        private Coroutine m_currentCoroutine = null;

        #endregion VARS

        #region UNITY

        /// <summary>
        /// Logs only when map generation logging is on and the map object is still attached, that
        /// is, when neither Detach nor DisconnectMapObject ran before destruction.
        /// </summary>
        private void OnDestroy()
        {
            if (TextBasedEditorPrefsBaseType.LOG_MAP_GENERATION.GetValue()
                && m_mapObj != null
                && IsAttached())
            {
                Debug.LogError($"{gameObject.name} id:{gameObject.GetInstanceID()} is being deleted without being disconnected. Coords : {m_mapObj.GetMainCellCoords()}");
            }
        }

        /// <summary>
        /// Registration is keyed by the top parent's transform, which is also the key OnDisable
        /// unregisters.
        /// </summary>
        private void OnEnable()
        {
            if (m_lodGroups != null
              && m_lodGroups.Length > 0
              && MapMgrBhv.TryGetInstance(out MapMgrBhv mapMgr))
            {
                mapMgr.BoundsCullingHandler?.
                    Register(gameObject.GetTopParent().transform, m_cullingBounds, m_lodGroups);
            }
        }

        private void OnDisable()
        {
            // Unregistering is done even when nothing was registered in OnEnable, for example when
            // m_lodGroups is empty.
            if (MapMgrBhv.TryGetInstance(out MapMgrBhv mapMgr))
            {
                mapMgr.BoundsCullingHandler?.
                    UnRegister(gameObject.GetTopParent().transform);
            }

            // A sequence in progress is moved one state forward. Triggered becomes Executed, so
            // entering DRIVING can later resume it in OnGameModeEnterComplete. Executed becomes
            // Completed, with the drive delegate removed first.
            if (m_currentCoroutine != null)
            {
                switch (m_triggerState)
                {
                    case TriggerState.Triggered:
                        SetTriggerState(TriggerState.Executed);
                        break;
                    case TriggerState.Executed:
                        // mapMgr is null here when TryGetInstance failed above, hence the
                        // null-conditional calls.
                        mapMgr?.GetVehicleControl()?.UnregisterCanDriveDelegate(BlockInput);
                        SetTriggerState(TriggerState.Completed);
                        break;
                    default:
                        break;
                }

                m_currentCoroutine = null;
            }
        }

        public bool IsAttached()
        {
            return m_mapObj.IsAttached();
        }

        /// <summary>
        /// Runs before Init, so a prefab with no serialized road still has a road definition when
        /// Init translates it.
        /// </summary>
        private void Awake()
        {
            if (m_road == null)
            {
                CreateRoadThatSpansGridShape();
            }
        }

        [ContextMenu("Create Road That Spans Grid Shape")]
        public void CreateRoadThatSpansGridShape()
        {
            // If the tileNode is big, create road from large span below main cell position to large span above it.
            // This will be easier for artists to work with in most cases, so that large nodes can span 
            // curvy roads like S or U turns.
            Vector2Int enterCoord = GetMainCell();
            // Walks down from the main cell while the shape still contains the cell, then steps
            // back one; the exit does the same upward, and only the main cell's column is scanned.
            // Example: main (0,0) with column cells y = -1, 0, 1, 2 stops at -2 and 3, giving a
            // road from (0,-1) entering DOWN to (0,2) exiting UP.
            Vector2Int exitCoord = enterCoord;
            IReadOnlyList<Vector2Int> coords = GetGridShape().GetTilePositions();
            do enterCoord.y--; while (coords.Contains(enterCoord));
            enterCoord.y++;
            do exitCoord.y++; while (coords.Contains(exitCoord));
            exitCoord.y--;

            m_road = new RoadDefinition();
            m_road.SetInCoords(enterCoord);
            m_road.SetOutCoords(exitCoord);
            m_road.SetInDir(ConnectionDirection.DOWN);
            m_road.SetOutDir(ConnectionDirection.UP);
            m_road.SetupDefaultRoad();
        }

        /// <summary>
        /// After clearing, the next Awake builds the default spanning road again.
        /// </summary>
        [ContextMenu("Clear Road Data")]
        public void ClearRoadData()
        {
            m_road = null;
        }

        /// <summary>
        /// Each child trigger collider that is neither on this GameObject nor listed as ignored
        /// gets a CollisionListenerBhv forwarding to this node's enter and exit handlers, so all of
        /// them feed m_collisionCount. Non-trigger colliders are skipped, and inactive children are
        /// included because of the true argument.
        /// </summary>
        protected void Start()
        {
            Collider[] children = GetComponentsInChildren<Collider>(true);
            foreach (var child in children)
            {
                bool isNodeCollider = child.gameObject == this.gameObject;
                bool isIgnoredNodeCollider = m_ignoredNodeColliders.Contains(child);
                if (!isNodeCollider
                    && !isIgnoredNodeCollider
                    && child.isTrigger)
                {
                    CollisionListenerBhv collisionListener = child.gameObject.AddOrGetComponent<CollisionListenerBhv>();
                    collisionListener.OnTriggerEnterEvent.AddListener(this.OnTriggerEnter);
                    collisionListener.OnTriggerExitEvent.AddListener(this.OnTriggerExit);
                }
            }

            ValidateEnabledDisabledObjects();
        }

        #endregion // UNITY

        #region INIT

        /// <summary>
        /// Returns the grid coordinates the node occupies. The transform is placed first, so the
        /// road can be translated with the same tile position before the map object is built.
        /// </summary>
        public IReadOnlyList<Vector2Int> Init(NodeInstance nodeInstance, BiomeRow row, int indexInRow, Vector2Int coords, Grid<MapObject> gridRef)
        {
            m_nodeInstance = nodeInstance;

            m_row = row;
            m_nodeIndexInRow = indexInRow;

            #region Transform

            GameObject topParent = gameObject.GetTopParent();

            // Tile Pos
            Vector2Int mainCellCoords = GetMainCell();
            // Subtracting the main cell puts the prefab origin so that the main cell lands on
            // coords. For example, coords (5,10) with main cell (0,1) places the origin at grid
            // cell (5,9).
            Vector3 tilePosition = gridRef.GetPosition(coords - mainCellCoords).ToX0Y();
            topParent.transform.position = tilePosition;

            // Scale
            topParent.transform.localScale *= GameConstants.TILE_SCALE;

            #endregion // Transfrom

            #region Road

            // Init has to run before Translate, as the road is set up in prefab space and only
            // then moved.
            m_road.Init();

            // Ugly, need to manually calculate position if we want to add roadDef as part of prefab.
            // Right now roads are always offset by main node cell coords.
            Vector2Int translation = (coords - mainCellCoords);
            m_road.Translate(translation, tilePosition);

            #endregion // Road

            #region Node Init

            m_mapObj = new MapObjectNode(this, coords, gridRef);

            #endregion Node Init

            #region Interaction

            RoadEvents.RoadEventInteractionType interactionType = m_interactionType;
            // The global opt-in preference wins over the test-node case, and both are skipped when
            // m_allowOptInOverride is false and the node is not a test node.
            if (m_allowOptInOverride && TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.MAP_GENERATION_ALL_NODES_OPT_IN))
            {
                interactionType = RoadEvents.RoadEventInteractionType.OPT_IN;
            }
            else if (IsTestNode())
            {
                interactionType = RoadEvents.RoadEventInteractionType.RETRIGGER;
            }

            m_interaction = RoadInteractionCalculation.CreateRoadInteraction(interactionType, m_interactionConditionId);

            #endregion Interaction

            return m_mapObj.GetOccupyingCoords();
        }

        /// <summary>
        /// Only builds the map object and registers it with the simulation. Row, node instance,
        /// transform, road and interaction stay unset, so runtime methods that rely on them are not
        /// usable on a simulated node.
        /// </summary>
        public IReadOnlyList<Vector2Int> SimulateInit(NodeInstance nodeInstance, BiomeRow row, int indexInRow, Vector2Int coords, Grid<MapObject> gridRef, MapGenerationSimulation mapSimulation)
        {
            m_mapObj = new MapObjectNode(this, coords, gridRef);
            mapSimulation.SimulateCreateNode(m_mapObj);
            return m_mapObj.GetOccupyingCoords();
        }
        #endregion // INIT

        #region GETTERS

        public NodeType GetNodeType()
        {
            return m_nodeType.GetSelection();
        }

        public string GetNodeSubType()
        {
            return m_nodeSubType;
        }

        public int GetIndexInRow()
        {
            return m_nodeIndexInRow;
        }

        public BiomeRow GetRow()
        {
            return m_row;
        }

        /// <summary>
        /// Needs m_row from Init; GetBiomeRef, GetMinimapIcon and IsTestNode depend on it in the
        /// same way.
        /// </summary>
        public int GetRowIndex()
        {
            return m_row.GetRowIndex();
        }

        public Biome.Biome GetBiomeRef()
        {
            return m_row.GetBiomeRef();
        }

        #endregion // GETTERS
        /// <summary>
        /// Appends to the caller's collection without clearing it, so incoming and outgoing paths
        /// can be gathered into one list.
        /// </summary>
        public void CollectIncomingPaths(ICollection<Path> returnPaths)
        {
            returnPaths.AddRange(m_mapObj.GetIncomingPaths());
        }

        public void CollectOutgoingPaths(ICollection<Path> returnPaths)
        {
            returnPaths.AddRange(m_mapObj.GetOutgoingPaths());
        }

        /// <summary>
        /// The icon is looked up by biome index, row index and index in row, so it requires a prior
        /// Init; callers check for a null result.
        /// </summary>
        public MinimapIcon GetMinimapIcon()
        {
            return MapMgrBhv.Instance.GetMinimapMgr().GetMinimapIcon(GetBiomeRef().GetBiomeIndex(), GetRowIndex(), GetIndexInRow());
        }

        #region RUNTIME 

        #region RowOperations
        /// <summary>
        /// The scan starts at the main cell's y, so the result is at least 1 even when no cell lies
        /// above the main cell.
        /// </summary>
        public int GetRequiredAfterRowBuffer()
        {
            int mainCellCoordY = GetMainCell().y;
            IReadOnlyList<Vector2Int> coords = GetGridShape().GetTilePositions();
            int requiredBuffer = mainCellCoordY;
            foreach (var coord in coords)
            {
                if (coord.y > requiredBuffer)
                {
                    requiredBuffer = coord.y;
                }
            }

            // Mainccoordy = 0
            // requiredBuffer = 1 Y is last coord.y = 2
            // Normalize max = 1 because we always want to be able to put a row after even the last coord
            // 2 - 0 + 1 = 3

            return requiredBuffer - mainCellCoordY + 1;
        }


        /// <summary>
        /// Mirror of the after-row buffer using the lowest cell. Example: main y = 1 with cell ys
        /// {0, 1} finds a minimum of 0, giving 1 - 0 + 1 = 2.
        /// </summary>
        public int GetRequiredBeforeRowBuffer()
        {
            int mainCellCoordY = GetMainCell().y;
            IReadOnlyList<Vector2Int> coords = GetGridShape().GetTilePositions();
            int requiredBuffer = mainCellCoordY;
            foreach (var coord in coords)
            {
                if (coord.y < requiredBuffer)
                {
                    requiredBuffer = coord.y;
                }
            }

            return mainCellCoordY - requiredBuffer + 1;
        }
        #endregion // RowOperations

        /// <summary>
        /// Only the first contact acts. While the state is None it saves the game (when enabled)
        /// before notifying the party, so the save comes from before the node runs. The interaction
        /// is told whether it may trigger, which is false once any sequence has started.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (m_collisionCount == 0)
            {
                m_otherCollider = other;

                if (m_triggerState == TriggerState.None)
                {
                    if (m_savesBeforeInteraction)
                    {
                        SaveUtils.SaveCurrentGameMode(m_nodeType.GetName());
                    }
                    
                    MapMgrBhv.Instance.GetPlayerPartyBhv().OnReachedNode(GetNodeType());
                }

                m_interaction.OnEnter(canTrigger: m_triggerState == TriggerState.None);
            }

            m_collisionCount++;
        }

        /// <summary>
        /// StartCoroutine runs the sequence up to its first yield at once, and that part sets
        /// Triggered. The next frame therefore no longer sees None, and the sequence starts only
        /// once until a retrigger resets the state.
        /// </summary>
        private void Update()
        {
            if (MapMgrBhv.HasInstance(false)
                && Singleton<GameModeMgr>.HasInstance()
                && m_triggerState == TriggerState.None
                && MapMgrBhv.Instance.GetCanExecuteNode())
            {
                if ((!m_waitForStableGameMode || !Singleton<GameModeMgr>.Instance.IsChangingState()))
                {
                    // Interactions that do not require collider triggers may start with no contact
                    // at all, in which case m_otherCollider is null.
                    if (!m_interaction.RequiresColliderTriggers() || m_collisionCount > 0)
                    {
                        // Only interact when game mode is stable so no overlap with sequences
                        if (m_interaction.CanInteract())
                        {
                            m_interaction.OnInteract();
                            m_currentCoroutine = StartCoroutine(RunTriggerSequence(m_otherCollider));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the last exit acts. Child triggers get OnLeave in ascending TriggerOrder whenever
        /// the state is not None, Completed included; List.Sort gives no fixed order for equal
        /// TriggerOrder values.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            m_collisionCount--;

            if (m_collisionCount == 0)
            {
                m_otherCollider = null;

                m_interaction.OnExit();

                // Only when triggering, so that we can insure full nodeTrigger is fully triggered before play can leave node.
                // If in RunEndExecutionSequence, then don't stop, considered animationComplete and point of no return.
                if (m_triggerState != TriggerState.None)
                {
                    List< TriggerBhv> triggers = new List< TriggerBhv>(GetComponentsInChildren< TriggerBhv>());
                    triggers.Sort((a, b) => a.TriggerOrder.CompareTo(b.TriggerOrder));
                    foreach ( TriggerBhv trigger in triggers)
                    {
                        trigger.OnLeave();
                    }
                }

                MapMgrBhv.Instance.GetPlayerPartyBhv().OnExitedNode(GetNodeType());
            }
        }

        /// <summary>
        /// Runs presentation triggers group by group, waits for them, then runs the other triggers
        /// one at a time, and finally hands over to the end sequence or leaves it for a later game
        /// mode change. Every wait stops the coroutine when IsInteractionSequenceInterrupted
        /// reports true.
        /// </summary>
        private IEnumerator RunTriggerSequence(Collider other)
        {
            EventExecuteNodeStarted.Trigger(m_nodeType);

            // Loot is granted only when Init supplied a node instance with rewards; the minimap
            // candle is cleared in that case only.
            if (m_nodeInstance != null && m_nodeInstance.LootRewards.Count > 0)
            {
                LootManager lootMgr = RunBhv.Instance.LootManager;
                lootMgr.AddAndShowLoot(m_nodeInstance.LootRewards, LootReason.NODE, null, SourceType.NODE, null);

                MinimapIcon icon = GetMinimapIcon();
                if (icon != null)
                {
                    icon.ClearCandle();
                }
            }

            MapMgrBhv.Instance.SignalStartedNodeInteraction(m_row.GetRowIndex(), m_nodeIndexInRow);
            // Setting Triggered here, before any yield, stops Update from starting the sequence a
            // second time.
            SetTriggerState(TriggerState.Triggered);

            if (m_interaction.ForceStopOnInteract())
            {
                MapMgrBhv.Instance.GetVehicleControl().ForceStop(true, null);
            }

            // Blocking control should happen on both execute and after execute
            // to potentially cover both PresentationTriggers and Triggers
            MapMgrBhv.Instance.GetVehicleControl()?.RegisterCanDriveDelegate(BlockInput);

            // Passing true activates the enabled/disabled objects for the length of the sequence.
            SetDisabledObjects(true);

            List<List<TriggerPresentationBhv>> presentationTriggers = TriggerPresentationUtils.GetPresentationTriggersInTriggerOrderSeparatedLists(gameObject);

            // Execute all triggers, but first row might still be blocking
            foreach (var triggerRow in presentationTriggers)
            {
                foreach (var trigger in triggerRow)
                {
                    trigger.Execute(other);
                }

                foreach ( var trigger in triggerRow)
                {
                    while (trigger.IsBlockingToOtherPresentationTriggers())
                    {
                        if (IsInteractionSequenceInterrupted()) yield break;

                        yield return null;
                    }
                }
            }

            // A second pass waits until no presentation trigger in any group still blocks
            // execution.
            foreach (var triggerRow in presentationTriggers)
            {
                foreach (var trigger in triggerRow)
                {
                    while (trigger.IsExecutionBlocking())
                    {
                        if (IsInteractionSequenceInterrupted()) yield break;

                        yield return null;
                    }
                }
            }

            List< TriggerBhv> nonPresentationTriggers = new List< TriggerBhv>(GetComponentsInChildren< TriggerBhv>());
            nonPresentationTriggers.Sort((a, b) => a.TriggerOrder.CompareTo(b.TriggerOrder));

            // Each trigger is executed and waited on until it finishes or is disabled, and only
            // then gets OnExecuteComplete, so these triggers run strictly in TriggerOrder.
            foreach ( TriggerBhv trigger in nonPresentationTriggers)
            {
                trigger.Execute();

                while (trigger.isActiveAndEnabled && trigger.IsExecuting())
                {
                    if (IsInteractionSequenceInterrupted()) yield break;

                    yield return null;
                }

                trigger.OnExecuteComplete();
            }

            // Any triggers after the current one can still play, but do not catch their time as they are not blocking and 
            // point of no return has passed.
            if (IsInteractionSequenceInterrupted()) yield break;

            // Outside driving, or while a game mode is loading, the coroutine ends in Executed,
            // and OnGameModeEnterComplete starts the end sequence on the next entry into DRIVING.
            SetTriggerState(TriggerState.Executed);
            if (!GameModeMgr.IsLoadingGameMode && 
                GameModeMgr.CurrentMode == GameModeType.DRIVING)
            {
                yield return RunEndExecutionSequence(other, didChangeGameMode: false);
            }
            else
            {
                m_currentCoroutine = null;
            }
        }

        /// <summary>
        /// Calls EndExecution on every presentation trigger, waits until none of them still blocks,
        /// then removes the drive delegate, deactivates the objects and sets Completed.
        /// didChangeGameMode is only forwarded through the completion event.
        /// </summary>
        private IEnumerator RunEndExecutionSequence(Collider other, bool didChangeGameMode)
        {
            EventExecuteNodeCompleted.Trigger(m_nodeType, m_interactionCanDeactivateRoadEvents, didChangeGameMode);

            List<List<TriggerPresentationBhv>> presentationTriggers = TriggerPresentationUtils.GetPresentationTriggersInTriggerOrderSeparatedLists(this.gameObject);
            foreach (var triggerRow in presentationTriggers)
            {
                foreach (var trigger in triggerRow)
                {
                    if (IsInteractionSequenceInterrupted()) yield break;

                    trigger.EndExecution(other);
                }
            }

            // Wait until all triggers are done executing to complete sequence.
            foreach (var triggerRow in presentationTriggers)
            {
                foreach (var trigger in triggerRow)
                {
                    // Destroyed or inactive triggers are not waited on, so a trigger removed
                    // during its end execution cannot stall the sequence.
                    while (trigger != null
                        && trigger.isActiveAndEnabled
                        && trigger.IsEndExecutionBlocking())
                    {
                        if (IsInteractionSequenceInterrupted()) yield break;

                        yield return null;
                    }
                }
            }

            // This removes the drive delegate registered in RunTriggerSequence. An interrupted
            // exit above removes it in IsInteractionSequenceInterrupted instead.
            MapMgrBhv.Instance.GetVehicleControl()?.UnregisterCanDriveDelegate(BlockInput);

            SetDisabledObjects(false);
            SetTriggerState(TriggerState.Completed);

            // For test nodes or with the retrigger preference, the old interaction is exited, the
            // state goes back to None and a retrigger interaction is built from the old type and
            // condition id, so Update can run the node again.
            if (IsTestNode() || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.DRIVING_RETRIGGER_NODES))
            {
                m_interaction.OnExit();
                SetTriggerState(TriggerState.None);
                m_interaction = new RoadInteractionRetrigger(
                    m_interaction.m_InteractionType,
                    m_interaction.m_ConditionId,
                    false);
            }

            MinimapIcon icon = GetMinimapIcon();
            if (icon != null)
            {
                icon.ClearDoomObject();
            }

            // Saving with a null name here, unlike the node-type name used before interaction.
            if (m_savesAfterTriggered)
            {
                SaveUtils.SaveCurrentGameMode(null);
            }

            // If we reach this, then lets just always set it to completed state.
            m_currentCoroutine = null;

            EventExecuteNodeEndSequenceCompleted.Trigger(m_nodeType);
        }

        /// <summary>
        /// Reports a game over or a pending switch to the main menu; the non-short-circuit |
        /// evaluates both checks. On interruption it removes the drive delegate, so callers only
        /// need to yield break. The trigger state and m_currentCoroutine are left as they are.
        /// </summary>
        private bool IsInteractionSequenceInterrupted()
        {
            bool isInterrupted = false;
            isInterrupted = isInterrupted
                | RunBhv.Instance.GameManager.IsGameOver()
                | Singleton<GameModeMgr>.Instance.GetNextMode() == GameModeType.MAIN_MENU;
            if (isInterrupted)
            {
                MapMgrBhv.Instance.GetVehicleControl()?.UnregisterCanDriveDelegate(BlockInput);
            }
            return isInterrupted;
        }

        /// <summary>
        /// The same method group is passed to register and unregister; delegates built from the
        /// same instance and method compare equal, so removal matches the registered entry.
        /// </summary>
        private bool BlockInput()
        {
            // We may want the player to be able to move during certain events, therefore
            // we want to make this blocking so its easy to set for certain events.
            //
            // For example, something like a blur cloud might have the player still control
            // the vehicle.
            return false;
        }

        #endregion // RUNTIME


        #region STORY_STUFF

        public void Detach()
        {
            m_mapObj.Detach();
        }

        public MapObjectNode GetMapObject()
        {
            return m_mapObj;
        }

        /// <summary>
        /// Afterwards IsAttached and the other map-object calls cannot be used, and OnDestroy skips
        /// its log.
        /// </summary>
        public void DisconnectMapObject()
        {
            m_mapObj = null;
        }

        public bool IsNearRoad(Vector3 pos)
        {
            return m_road.GetRoad().IsNearRoad(pos);
        }

        public RoadDefinition GetRoadDefinition()
        {
            return m_road;
        }

        public void AddNearRoadSegments(Vector3 pos, List<RoadSegment> returnRoadSegments, bool doBoundingSphereCheck)
        {
            m_road.GetRoad().AddNearRoadSegments(pos, returnRoadSegments, doBoundingSphereCheck);
        }

        #endregion // STORY_STUFF

        public TriggerState GetTriggeredState()
        {
            return m_triggerState;
        }


        /// <summary>
        /// True only for the first row while an override for the first node is active; such nodes
        /// use the retrigger interaction.
        /// </summary>
        private bool IsTestNode()
        {
            return (m_row.GetRowIndex() == 0 && Singleton<MapGenerationOverridesMgr>.Instance.HasFirstNodeOverride());
        }

        /// <summary>
        /// Pushes the new state to every ITriggerStateChange on this object and its active
        /// children; GetComponentsInChildren without arguments skips inactive ones.
        /// </summary>
        private void SetTriggerState(TriggerState triggerState)
        {
            m_triggerState = triggerState;
            
            ITriggerStateChange[] changes = GetComponentsInChildren<ITriggerStateChange>();
            foreach (var change in changes)
            {
                change.SetTriggerState(triggerState);
            }
        }

        /// <summary>
        /// Restores a saved state without running any sequence. Children and every RoadEventBhv
        /// under the top parent get the load variant, and the enabled/disabled objects are active
        /// only for Triggered and Executed, matching what a live sequence leaves.
        /// </summary>
        public void LoadTriggerState(TriggerState triggerState)
        {
            m_triggerState = triggerState;

            ITriggerStateChange[] changes = GetComponentsInChildren<ITriggerStateChange>();
            foreach (var change in changes)
            {
                change.LoadTriggerState(triggerState);
            }

            RoadEventBhv[] roadEvents = gameObject.GetTopParent().GetComponentsInChildren<RoadEventBhv>();
            foreach (var roadEvent in roadEvents)
            {
                roadEvent.LoadTriggerState(m_triggerState);
            }

            switch (m_triggerState)
            {
                case TriggerState.None:
                    SetDisabledObjects(false);
                    break;
                case TriggerState.Triggered:
                    SetDisabledObjects(true);
                    break;
                case TriggerState.Executed:
                    SetDisabledObjects(true);
                    break;
                case TriggerState.Completed:
                    SetDisabledObjects(false);
                    break;
                default:
                    SetDisabledObjects(false);
                    break;
            }
        }

        /// <summary>
        /// true activates and false deactivates every listed object; a null entry would throw here,
        /// which ValidateEnabledDisabledObjects reports ahead of time.
        /// </summary>
        private void SetDisabledObjects(bool setActive)
        {
            foreach (GameObject enabledDisabledObj in m_enabledDisabledObjects)
            {
                enabledDisabledObj.SetActive(setActive);
            }
        }

        /// <summary>
        /// Logs once at the first null entry and stops. The label defaults to the node type's name
        /// when the caller gives none.
        /// </summary>
        public void ValidateEnabledDisabledObjects(string tileNodeBhvName = null)
        {
            foreach (GameObject enabledDisabledObj in m_enabledDisabledObjects)
            {
                if (enabledDisabledObj == null)
                {
                    if (tileNodeBhvName == null)
                    {
                        tileNodeBhvName = m_nodeType.GetName();
                    }

                    Debug.LogError("TileNodeBhv:" + tileNodeBhvName + " has null m_enabledDisabledObjects");
                    break;
                }
            }
        }

        /// <summary>
        /// Draws the map object's gizmos once Init has run, otherwise the base grid shape. The road
        /// is drawn with the map offset when a map manager exists, and the current contact count is
        /// shown at the node.
        /// </summary>
        public override void OnDrawGizmos()
        {
            if (m_mapObj == null)
            {
                base.OnDrawGizmos();
            }
            else
            {
                m_mapObj.OnDrawGizmos();
            }

            if (m_road != null)
            {
                if (MapMgrBhv.HasInstance(false))
                {
                    m_road.OnDrawGizmos(MapMgrBhv.Instance.GetMapOffset());
                }
                else
                {
                    m_road.OnDrawGizmos(Vector3.zero);
                }
            }

            GizmoUtils.DrawText(transform.position, m_collisionCount.ToString(), Color.white, TextAnchor.MiddleCenter, 36);
        }

        /// <summary>
        /// Resets the map object and state for reuse; the row, interaction and contact count are
        /// kept.
        /// </summary>
        public void Free()
        {
            m_mapObj = null;
            m_triggerState = TriggerState.None;
        }

        /// <summary>
        /// Resumes a sequence left in Executed by RunTriggerSequence or OnDisable once driving is
        /// entered again, passing didChangeGameMode as true.
        /// </summary>
        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode == GameModeType.DRIVING)
            {
                if (m_triggerState == TriggerState.Executed)
                {
                    m_currentCoroutine = StartCoroutine(RunEndExecutionSequence(m_otherCollider, didChangeGameMode: true));
                }
            }
        }

        /// <summary>
        /// Also checks that LootRewards is non-null, which RunTriggerSequence does not.
        /// </summary>
        public bool HasLootRewards()
        {
            return m_nodeInstance != null && m_nodeInstance.LootRewards != null && m_nodeInstance.LootRewards.Count > 0;
        }
    }

    /// <summary>
    /// Asset reference identified by a guid and typed to TileNodeBhv.
    /// </summary>
    [System.Serializable]
    public class TileNodeReference : ComponentAssetReference<TileNodeBhv>
    {
        public TileNodeReference(string guid) : base(guid)
        {
        }
    }
}
