/*
 * Runs one placed road event on the map. Init stores its category, id and node link and subscribes
 * to map events; trigger collisions count overlapping colliders, and Update, while driving, starts
 * the interaction sequence once the road interaction allows it. The sequence runs presentation
 * triggers group by group, then the plain TriggerBhv components in order, and can hold the vehicle
 * until the end sequence releases it. m_triggerState goes from None to Triggered, Executed and
 * Completed, and each change is pushed to every ITriggerStateChange child. If driving is not
 * active when the triggers finish, OnGameModeEnterComplete runs the end sequence once driving
 * resumes, and node-completed and intersection events deactivate the object after the player has
 * passed or turned away from its link.
 */
using System.Collections;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Triggers;
using Assets.Code.Math;
using Assets.Code.Resource;
using Assets.Code.Rules;
using Assets.Code.Utils;
using UnityEngine;
using Assets.Code.Utils.Attributes;
using System.Collections.Generic;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Grid;
using Assets.Code.Management;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Map.RoadInteractions;
using Assets.Code.Run;

namespace Assets.Code.Map.RoadEvents
{
    public class RoadEventBhv : MonoBehaviour, IGameModeEnterComplete
    {
        /// <summary>
        /// Bitmask of RoadEventSpawnLocation flags that defaults to all of them;
        /// RollSpawnLocationOffsetRatio picks one set flag at random.
        /// </summary>
        [Flag(typeof(RoadEventSpawnLocation), false)]
        [SerializeField] private int m_spawnLocations = (int)EnumUtils.AllFlags<RoadEventSpawnLocation>();

        public RoadEventCategory RoadEventCategory => m_roadEventCategory;
        public string RoadEventId => m_roadEventId;

        /// <summary>
        /// Start passes this type and the condition id below to RoadInteractionCalculation to build
        /// m_roadInteraction.
        /// </summary>
        [SerializeField] private RoadEventInteractionType m_interactionType = RoadEventInteractionType.NONE;
        [SerializeField] private string m_interactionConditionId = null;

        private string m_roadEventId = null;
        private RoadEventCategory m_roadEventCategory = RoadEventCategory.NONE;

        /// <summary>
        /// Map link this event sits on. Its row and its start and end node indices decide when the
        /// event deactivates.
        /// </summary>
        private NodeLink m_nodeLink;

        /// <summary>
        /// Lets Deactivate and OnDestroy remove listeners only after Init has added them.
        /// </summary>
        private bool m_isInitialized = false;

        /// <summary>
        /// Number of colliders currently inside the trigger. Only the change from 0 to 1 fires
        /// enter logic and only the change from 1 to 0 fires exit logic, so overlapping colliders
        /// count as one visit.
        /// </summary>
        private int m_collisionCount = 0;
        private TriggerState m_triggerState = TriggerState.None;
        /// <summary>
        /// Collider that opened the current overlap. It goes to the presentation triggers and is
        /// reused when the end sequence runs after a game-mode change.
        /// </summary>
        private Collider m_firstCollider = null;

        private RoadInteraction m_roadInteraction;
        /// <summary>
        /// True while the vehicle is held. GetCanDrive reports the inverse of this flag to the
        /// vehicle control.
        /// </summary>
        private bool m_isBlockingMovement;

        /// <summary>
        /// Marks the behaviour initialized so that later Deactivate and OnDestroy calls remove the
        /// listeners added here.
        /// </summary>
        public void Init(RoadEventCategory roadEventCategory, string roadEventId, NodeLink nodeLink)
        {
            m_isInitialized = true;
            m_roadEventCategory = roadEventCategory;
            m_roadEventId = roadEventId;
            m_nodeLink = nodeLink;

            AddListeners();
        }

        [SerializeField] private LODGroup[] m_lodGroups;

        /// <summary>
        /// Editor callback that caches all LOD groups in children, inactive ones included, so
        /// OnEnable can register them for point culling.
        /// </summary>
        public void OnValidate()
        {
            m_lodGroups = GetComponentsInChildren<LODGroup>(true);
        }

        private void OnEnable()
        {
            // Only objects with LOD groups register. The entry is keyed by transform and placed at
            // the XZ position taken when the object is enabled.
            if (m_lodGroups != null && m_lodGroups.Length > 0)
            {
                if (MapMgrBhv.TryGetInstance(out MapMgrBhv mapMgr))
                {
                    mapMgr.PointCullingHandler?.Register(transform, transform.position.ToXZ(), m_lodGroups);
                }
            }
        }

        private void OnDisable()
        {
            // Unregisters by transform even when OnEnable registered nothing.
            if (MapMgrBhv.TryGetInstance(out MapMgrBhv mapMgr))
            {
                mapMgr.PointCullingHandler?.UnRegister(transform);
            }
        }

        /// <summary>
        /// Removes the map listeners and, if asked, hides the object; before Init it does nothing.
        /// OnDestroy passes false.
        /// </summary>
        public void Deactivate(bool deactivateGameObject)
        {
            if (m_isInitialized == false)
            {
                return;
            }

            if (deactivateGameObject)
            {
                gameObject.SetActive(false);
            }

            RemoveListeners();
        }

        private void Start()
        {
            // The interaction is built in Start from the serialized fields, not in Init.
            m_roadInteraction = RoadInteractionCalculation.CreateRoadInteraction(m_interactionType, m_interactionConditionId);
        }

        private void OnDestroy()
        {
            if (m_isInitialized == false)
            {
                return;
            }

            Deactivate(false);
        }

        private void OnTriggerEnter(Collider other)
        {
            // Only the first overlapping collider starts the interaction. The argument tells it
            // whether the event has not fired yet.
            if (m_collisionCount == 0)
            {
                m_firstCollider = other;
                m_roadInteraction.OnEnter(m_triggerState == TriggerState.None);

                EventRoadEventEnter.Trigger(this, m_roadEventCategory);
            }
            m_collisionCount++;
        }

        private void Update()
        {
            // Interaction only starts while in driving mode and not during a mode load.
            if (GameModeMgr.CurrentMode != GameModeType.DRIVING || GameModeMgr.IsLoadingGameMode)
            {
                return;
            }

            // Needs state None, at least one overlap and CanInteract. The coroutine sets the state
            // to Triggered before its first yield, which happens inside StartCoroutine, so the
            // next Update cannot start it a second time.
            if (m_triggerState == TriggerState.None)
            {
                if (m_collisionCount > 0)
                {
                    if (m_roadInteraction.CanInteract())
                    {
                        StartCoroutine(RunInteractionSequence(m_firstCollider));
                    }
                }
            }
        }

        private IEnumerator RunInteractionSequence(Collider other)
        {
            EventExecuteRoadEventStarted.Trigger(m_roadEventCategory, m_roadEventId);

            m_roadInteraction.OnInteract();

            SetTriggerState(TriggerState.Triggered);

            // The interaction's own answer is kept for the ForceStop argument.
            // m_isBlockingMovement can also be raised by any TriggerBhv that wants movement
            // blocked before it executes.
            var forceStopOnInteract = m_roadInteraction.ForceStopOnInteract();
            m_isBlockingMovement = m_roadInteraction.ForceStopOnInteract();

            TriggerBhv[] triggers = GetComponents<TriggerBhv>();

            foreach (TriggerBhv trigger in triggers)
            {
                if (trigger.BlockMovementBeforeExecute())
                {
                    m_isBlockingMovement = true;
                }
            }

            // Stops the vehicle and registers GetCanDrive, so driving stays disabled until
            // RunEndExecutionSequence clears the flag and unregisters it.
            if (m_isBlockingMovement)
            {
                MapMgrBhv.Instance.GetVehicleControl().ForceStop(forceStopOnInteract);
                MapMgrBhv.Instance.GetVehicleControl().RegisterCanDriveDelegate(GetCanDrive);
            }

            // Presentation triggers come in ordered groups. All members of a group execute
            // together, then the group is awaited until none blocks the next group, and a game
            // over ends the coroutine during the wait.
            var presentationTriggers = TriggerPresentationUtils.GetPresentationTriggersInTriggerOrderSeparatedLists(gameObject);
            foreach (var triggerGroup in presentationTriggers)
            {
                foreach (TriggerPresentationBhv trigger in triggerGroup)
                {
                    trigger.Execute(other);
                }

                foreach (TriggerPresentationBhv trigger in triggerGroup)
                {
                    while (trigger.IsBlockingToOtherPresentationTriggers())
                    {
                        if (RunBhv.Instance.GameManager.IsGameOver())
                        {
                            yield break;
                        }
                        yield return null;
                    }
                }
            }

            // Second pass waits until no presentation trigger blocks execution, and only then do
            // the gameplay triggers run.
            foreach (var triggerGroup in presentationTriggers)
            {
                foreach (TriggerPresentationBhv trigger in triggerGroup)
                {
                    while (trigger.IsExecutionBlocking())
                    {
                        if (RunBhv.Instance.GameManager.IsGameOver())
                        {
                            yield break;
                        }

                        yield return null;
                    }
                }
            }

            // Gameplay triggers run one at a time in component order and each is awaited until it
            // finishes. Any trigger whose GetCanExecute is false is skipped.
            foreach (TriggerBhv trigger in triggers)
            {
                if (trigger.GetCanExecute())
                {
                    trigger.Execute();

                    while (trigger.IsExecuting())
                    {
                        yield return null;
                    }

                    trigger.OnExecuteComplete();
                }
            }

            // The end sequence runs now only if still driving. Otherwise the state stays Executed
            // and OnGameModeEnterComplete finishes it later.
            SetTriggerState(TriggerState.Executed);

            if (GameModeMgr.IsLoadingGameMode == false &&
                GameModeMgr.CurrentMode == GameModeType.DRIVING)
            {
                yield return RunEndExecutionSequence(other, false);
            }
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventExecuteNodeCompleted>(HandleEventExecuteNodeCompleted, false, 0);
            EventManager.AddListener<EventRoadIntersectionOptionSelected>(HandleEventRoadIntersectionOptionSelected, false, 0);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventExecuteNodeCompleted>(HandleEventExecuteNodeCompleted);
            EventManager.RemoveListener<EventRoadIntersectionOptionSelected>(HandleEventRoadIntersectionOptionSelected);
        }

        /// <summary>
        /// Deactivates the event when the completed node allows it and the event lies behind the
        /// player: same row as the last visited row but a different start node, or an earlier row.
        /// Example: link row 3 start 1 with last visited row 3 node 2 deactivates; a link in row 4
        /// stays.
        /// </summary>
        private void HandleEventExecuteNodeCompleted(EventExecuteNodeCompleted executeNodeCompletedEvent)
        {
            bool deactivate = false;

            if (executeNodeCompletedEvent.m_CanDeactivateRoadEvents)
            {
                if (m_nodeLink.m_row == MapMgrBhv.Instance.GetLastVisitedBiomeRowIndex())
                {
                    if (m_nodeLink.m_startIndex != MapMgrBhv.Instance.GetLastVisitedNodeIndex())
                    {
                        deactivate = true;
                    }
                }
                else if (m_nodeLink.m_row < MapMgrBhv.Instance.GetLastVisitedBiomeRowIndex())
                {
                    deactivate = true;
                }
            }

            if (deactivate)
            {
                Deactivate(true);
            }
        }

        /// <summary>
        /// When an intersection option is chosen on this event's row, an event whose link ends at a
        /// different node than the chosen index deactivates.
        /// </summary>
        private void HandleEventRoadIntersectionOptionSelected(EventRoadIntersectionOptionSelected roadInspectionOptionSelected)
        {
            if (m_nodeLink.m_row == MapMgrBhv.Instance.GetLastVisitedBiomeRowIndex())
            {
                if (m_nodeLink.m_endIndex != roadInspectionOptionSelected.m_NodeIndexInRow)
                {
                    Deactivate(true);
                }
            }
        }

        /// <summary>
        /// Announces completion and ends every presentation trigger in group order, stopping on
        /// game over. It then releases any movement block and sets state Completed;
        /// didChangeGameMode tells listeners whether this ran after a mode change.
        /// </summary>
        private IEnumerator RunEndExecutionSequence(Collider other, bool didChangeGameMode)
        {
            EventExecuteRoadEventCompleted.Trigger(m_roadEventCategory, m_roadEventId, didChangeGameMode);

            var presentationTriggers = TriggerPresentationUtils.GetPresentationTriggersInTriggerOrderSeparatedLists(gameObject);
            foreach (var triggerGroup in presentationTriggers)
            {
                foreach (TriggerPresentationBhv trigger in triggerGroup)
                {
                    if (RunBhv.Instance.GameManager.IsGameOver())
                    {
                        yield break;
                    }

                    trigger.EndExecution(other);
                }
            }

            if (m_isBlockingMovement)
            {
                MapMgrBhv.Instance.GetVehicleControl().UnregisterCanDriveDelegate(GetCanDrive);
                m_isBlockingMovement = false;
            }

            SetTriggerState(TriggerState.Completed);
        }

        private bool GetCanDrive()
        {
            return !m_isBlockingMovement;
        }

        /// <summary>
        /// Mirrors OnTriggerEnter. When the last collider leaves, the interaction is told,
        /// TriggerBhv components get OnLeave only if the event has left state None, and an exit
        /// event is raised.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            m_collisionCount--;
            if (m_collisionCount == 0)
            {
                m_roadInteraction.OnExit();

                if (m_triggerState != TriggerState.None)
                {
                    foreach (TriggerBhv trigger in GetComponents<TriggerBhv>())
                    {
                        trigger.OnLeave();
                    }
                }

                EventRoadEventExit.Trigger(this);
            }
        }

        /// <summary>
        /// Result is the base offset of one randomly chosen allowed spawn location plus a random
        /// jitter in [-1, 1] scaled by the driving rules' ratio. Example: base 0.5, jitter -0.4 and
        /// ratio 0.1 give 0.5 - 0.04 = 0.46.
        /// </summary>
        public float RollSpawnLocationOffsetRatio(IRandomIdentifierContainer randomIdentifier)
        {
            return RoadEventSpawnLocationUtils.GetOffset(m_spawnLocations.ToFlagEnumList<RoadEventSpawnLocation>().GetRandomValue(randomIdentifier)) +
                RandomContainer.Range(randomIdentifier, -1.0f, 1.0f) * RulesManager.GetRules<DrivingRules>().m_roadEventRandomizationOffsetRatio;
        }

        /// <summary>
        /// Draws the interaction in blue before it fires and in red after. In edit mode it also
        /// draws a tile outline and two road edges with a label for scale.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (m_roadInteraction != null)
            {
                m_roadInteraction.DrawGizmo((m_triggerState == TriggerState.None) ? Color.blue : Color.red);
            }

            if (EditorApplicationUtils.IN_EDIT_MODE)
            {
                float tileSize = GameConstants.TILE_SIZE;
                var tileCenter = Vector2Int.zero.ToX0Y() * tileSize + transform.position;
                Gizmos.color = TileBhv<SelectionGridShape>.TILE_BORDER_COLOR;
                Gizmos.DrawWireCube(tileCenter, tileSize * new Vector3(1, 0, 1));

                // Halved so the road edge lines run from the tile center to each tile edge.
                tileSize *= 0.5f;

                float roadHalfSize = GameConstants.ROAD_SIZE * 0.5f;
                Gizmos.color = RoadDefinition.ROAD_GIZMO_COLOR;
                Gizmos.DrawLine(tileCenter + new Vector3(-roadHalfSize, 0.0f, -tileSize), tileCenter + new Vector3(-roadHalfSize, 0.0f, tileSize));
                Gizmos.DrawLine(tileCenter + new Vector3(roadHalfSize, 0.0f, -tileSize), tileCenter + new Vector3(roadHalfSize, 0.0f, tileSize));

                GizmoUtils.DrawText(tileCenter + new Vector3(-tileSize * 0.55f, 0.0f, tileSize * 1.25f), "Road for scale", RoadDefinition.ROAD_GIZMO_COLOR, TextAnchor.MiddleCenter, 24);
            }
        }

        /// <summary>
        /// Sets the state and passes it to every ITriggerStateChange on this object and its
        /// children through SetTriggerState.
        /// </summary>
        public void SetTriggerState(TriggerState triggerState)
        {
            m_triggerState = triggerState;

            foreach(var triggerStateChange in GetComponentsInChildren<ITriggerStateChange>())
            {
                triggerStateChange.SetTriggerState(m_triggerState);
            }
        }

        public TriggerState GetTriggerState()
        {
            return m_triggerState;
        }

        /// <summary>
        /// Like SetTriggerState, but calls LoadTriggerState on the children instead.
        /// </summary>
        public void LoadTriggerState(TriggerState triggerState)
        {
            m_triggerState = triggerState;

            foreach(var triggerStateChange in GetComponentsInChildren<ITriggerStateChange>())
            {
                triggerStateChange.LoadTriggerState(m_triggerState);
            }
        }

        /// <summary>
        /// Finishes a sequence that stopped at Executed. On entering driving mode with that state,
        /// the end sequence runs on MonoBehaviourRunner with the first collider and
        /// didChangeGameMode set to true.
        /// </summary>
        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad)
        {
            if (enteringGameMode != GameModeType.DRIVING)
            {
                return;
            }

            if (m_triggerState != TriggerState.Executed)
            {
                return;
            }

            MonoBehaviourRunner.RunRoutine(RunEndExecutionSequence(m_firstCollider, true));
        }
    }
}
