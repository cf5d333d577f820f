/*
 * Turns driving, combat and biome events into queued narration requests for NarrationMgr. Biome
 * entry is watched for the component's whole lifetime, while the combat and driving listener sets
 * are added and removed as those game modes start and end. Handlers pass state to later steps
 * through fields: a node path taken becomes pending until enough of it is travelled, an
 * intersection entry starts an idle timer that Update advances, and a battle result captured in
 * combat is used on the next return to driving. Save-instance flags carry halfway-biome
 * eligibility and the valley barricade count across these steps.
 */
using System;
using UnityEngine;
using RedExternal;

using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Map;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Library;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Utils;


namespace Assets.Code.Audio.Narration
{
    public class DrivingNarrationBhv : MonoBehaviour, IGameModeEnterStart, IGameModeExitComplete
    {
        /// <summary>
        /// Pairs a selection node type with whether it has node_path narration; a def whose flag is
        /// false is still matched but leaves nothing pending.
        /// </summary>
        [Serializable]
        public class NodePathDef
        {
            public SelectionNodeType m_nodeType;
            public bool m_hasNarration;
        }

        [SerializeField, Range(0.0f, 30.0f), Tooltip("Number of seconds before idle stagecoach narration will play.")]
        private float m_targetIdleStagecoachSeconds;

        [SerializeField, Range(0.0f, 5.0f), Tooltip("How slow the stagecoach must be to be considered idling.")]
        private float m_idleStagecoachSpeedLimit;

        /// <summary>
        /// Compared against BetweenNodesPercentage; for example 0.25 holds node path narration
        /// until a quarter of the path is covered.
        /// </summary>
        [SerializeField, Range(0.0f, 1.0f), Tooltip("How far into a node path before the narration can play (works around a bug where it would play when arriving at the previous node).")]
        private float m_nodePathMinPercentTravelled;

        [SerializeField, Tooltip("Node paths paired with node_path narration tags.")]
        private NodePathDef[] m_nodePathDefs;


        /// <summary>
        /// True from an intersection's calculated choices until its state leaves EXIT; Update
        /// counts idle time only while it holds.
        /// </summary>
        private bool m_isInIntersection;
        /// <summary>
        /// Idle seconds at the current intersection; set to negative infinity once linger narration
        /// is queued.
        /// </summary>
        private float m_currentIdleStagecoachSeconds;
        /// <summary>
        /// Node path waiting for enough travel before its narration is queued; null when nothing is
        /// pending.
        /// </summary>
        private NodePathDef m_currentNodePathDef;
        /// <summary>
        /// Captured during combat and consumed, then cleared, by TryPlayReturnFromCombat on the
        /// next driving entry.
        /// </summary>
        private BattleResult m_battleResult;
        /// <summary>
        /// Biome active when the battle result arrived; return narration plays only if the same
        /// biome instance is still active.
        /// </summary>
        private Assets.Code.Map.Generation.Biome.BiomeType m_battleResultBiomeType;

        private void Start()
        {
            AddGlobalListeners();
        }

        private void OnDestroy()
        {
            RemoveGlobalListeners();
        }

        private void AddGlobalListeners()
        {
            EventManager.AddListener<EventEnterBiome>(HandleEventEnterBiome, priority: -1000);
        }

        private void RemoveGlobalListeners()
        {
            EventManager.RemoveListener<EventEnterBiome>(HandleEventEnterBiome);
        }

        private void AddCombatListeners()
        {
            EventManager.AddListener<EventBattleResult>(HandleEventBattleResult, priority: -1000);
        }

        private void RemoveCombatListeners()
        {
            EventManager.RemoveListener<EventBattleResult>(HandleEventBattleResult);
        }

        private void AddDrivingListeners()
        {
            EventManager.AddListener<EventBiomeTitleStateChanged>(HandleEventBiomeTitleStateChanged, priority: -1000);
            EventManager.AddListener<EventDrivingUpdate>(HandleEventDrivingUpdate, priority: -1000);
            EventManager.AddListener<EventGameOver>(HandleEventGameOver, priority: -1000);
            EventManager.AddListener<EventNodePathTaken>(HandleEventNodePathTaken, priority: -1000);
            EventManager.AddListener<EventIntersectionCalculatedChoices>(HandleEventRoadIntersectionEnter, priority: -1000);
            EventManager.AddListener<EventIntersectionStateChanged>(HandleEventIntersectionStateChanged, priority: -1000);
            EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChanged, priority: -1000);
        }

        private void RemoveDrivingListeners()
        {
            EventManager.RemoveListener<EventBiomeTitleStateChanged>(HandleEventBiomeTitleStateChanged);
            EventManager.RemoveListener<EventDrivingUpdate>(HandleEventDrivingUpdate);
            EventManager.RemoveListener<EventGameOver>(HandleEventGameOver);
            EventManager.RemoveListener<EventNodePathTaken>(HandleEventNodePathTaken);
            EventManager.RemoveListener<EventIntersectionCalculatedChoices>(HandleEventRoadIntersectionEnter);
            EventManager.RemoveListener<EventIntersectionStateChanged>(HandleEventIntersectionStateChanged);
            EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChanged);
        }

        /// <summary>
        /// Each mode's listeners are removed again in OnGameModeExitComplete, so handlers run only
        /// while their mode is active. Entering driving also resets the intersection, node path and
        /// idle state so nothing left from an earlier driving session can fire.
        /// </summary>
        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            if (ReferenceEquals(enteringGameMode, GameModeType.COMBAT))
            {
                AddCombatListeners();
            }
            else if (ReferenceEquals(enteringGameMode, GameModeType.DRIVING))
            {
                AddDrivingListeners();

                m_isInIntersection = false;
                m_currentNodePathDef = null;
                m_currentIdleStagecoachSeconds = 0.0f;

                // Return narration is tried only when driving follows the RESULTS mode.
                if (ReferenceEquals(Singleton<GameModeMgr>.Instance.GetPreviousMode(), GameModeType.RESULTS))
                {
                    TryPlayReturnFromCombat();
                }
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (ReferenceEquals(exitingGameMode, GameModeType.COMBAT))
            {
                RemoveCombatListeners();
            }
            else if (ReferenceEquals(exitingGameMode, GameModeType.DRIVING))
            {
                RemoveDrivingListeners();
            }
        }

        private void HandleEventBattleResult(EventBattleResult evt)
        {
            m_battleResult = evt.m_BattleResult;
            m_battleResultBiomeType = RunBhv.ActiveBiome;
        }

        private void HandleEventEnterBiome(EventEnterBiome evt)
        {
            BiomeType biomeType = evt.m_biomeType;

            // Start, end and invalid biomes get no halfway narration. The travel ratio is read
            // only for playable maps; otherwise it stays 0.
            bool isRoadBiome = biomeType.IsValid() && !ReferenceEquals(biomeType.m_SubType, BiomeSubType.START) && !ReferenceEquals(biomeType.m_SubType, BiomeSubType.END);
            float travelRatio = 0.0f;
            if (isRoadBiome && SingletonMonoBehaviour<MapMgrBhv>.Instance.IsPlayable())
            {
                travelRatio = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetProgress().GetBiomeTravelRatio();
            }

            bool isAlmostDoneWithBiome = travelRatio < 0.5f; // We only have narration for when we're just starting out in a biome

            // The flag is set only when both conditions hold. Entering at a ratio of 0.1 allows
            // halfway narration, while 0.7 disables it.
            NarrationMgr.Instance.SaveInstance.CanPlayBiomeHalfwayNarration = isRoadBiome & isAlmostDoneWithBiome;
        }

        private void HandleEventBiomeTitleStateChanged(EventBiomeTitleStateChanged evt)
        {
            // Narration waits until the biome title stops displaying. It is tagged with the
            // lower-cased biome name and the biome group tag, and the valley barricade count
            // restarts at 0 for the new biome.
            if (evt.m_isDisplaying == false)
            {
                string biomeName = RunBhv.ActiveBiome.GetName();

                var biomeDef = SingletonMonoBehaviour<Library<string, BiomeDefinition>>.Instance.GetLibraryElement(biomeName);
                string biomeGroupTag = biomeDef.m_BiomeGroupTag;

                var narrationTags = new System.Collections.Generic.List<string>()
                {
                    biomeName.ToLowerInvariant(),
                    biomeGroupTag
                };
                NarrationMgr.Instance.Queue(NarrationType.BIOME_START, narrationTags);

                NarrationMgr.Instance.SaveInstance.CompletedValleyBarricadeCount = 0;
            }
        }

        private void HandleEventDrivingUpdate(EventDrivingUpdate evt)
        {
            // Skipped when there is no map manager, the map is not in a driving state, or the game
            // mode is changing.
            if (!SingletonMonoBehaviour<MapMgrBhv>.HasInstance(tryToFind: false)
                || !MapUtils.IsMapStateInDriving(SingletonMonoBehaviour<MapMgrBhv>.Instance.CurrentState)
                || Singleton<GameModeMgr>.Instance.IsChangingState())
            {
                return;
            }

            // A pending node path takes precedence, so the halfway check is not evaluated in that
            // update. With a minimum of 0.3, narration queues on the first update at 30% or more
            // of the path, then the def is cleared so it plays once.
            if (m_currentNodePathDef != null)
            {
                if (evt.BetweenNodesPercentage >= m_nodePathMinPercentTravelled)
                {
                    NarrationType narrationType = NarrationType.NODE_PATH;
                    NodeType nodeType = m_currentNodePathDef.m_nodeType.GetSelection();
                    var narrationTags = new System.Collections.Generic.List<string>()
                    {
                        nodeType.ToString().ToLowerInvariant()
                    };
                    NarrationMgr.Instance.Queue(narrationType, narrationTags);

                    m_currentNodePathDef = null;
                }
            }
            else if (evt.BetweenBiomesPercentage >= 0.5f
                    && NarrationMgr.Instance.SaveInstance.CanPlayBiomeHalfwayNarration)
            {
                // The save flag is cleared before queuing, and only HandleEventEnterBiome sets it
                // again, so halfway narration plays at most once per biome entry.
                NarrationMgr.Instance.SaveInstance.CanPlayBiomeHalfwayNarration = false;

                NarrationType narrationType = NarrationType.BIOME_HALFWAY;
                BiomeType biomeType = RunBhv.ActiveBiome;
                var biomeDef = SingletonMonoBehaviour<Library<string, BiomeDefinition>>.Instance.GetLibraryElement(biomeType.GetName());
                string biomeGroupTag = biomeDef.m_BiomeGroupTag;
                var narrationTags = new System.Collections.Generic.List<string>()
                {
                    biomeGroupTag
                };
                NarrationMgr.Instance.Queue(narrationType, narrationTags);
            }
        }

        private void HandleEventGameOver(EventGameOver evt)
        {
            // Ending the run restarts the barricade count that valley intro narration tags are
            // built from.
            NarrationMgr.Instance.SaveInstance.CompletedValleyBarricadeCount = 0;
        }

        private void HandleEventNodePathTaken(EventNodePathTaken evt)
        {
            var biomeType = RunBhv.ActiveBiome;

            // Node paths in start, end or invalid biomes are logged and ignored.
            if (!biomeType.IsValid() || ReferenceEquals(biomeType.m_SubType, BiomeSubType.START) || ReferenceEquals(biomeType.m_SubType, BiomeSubType.END))
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"Ignoring {evt.VisibleNodeType} node path narration in \"{biomeType}\" biome.", gameObject);
                return;
            }

            // The first def whose node type matches the visible node type is used.
            NodePathDef def = Array.Find(m_nodePathDefs, def => ReferenceEquals(def.m_nodeType.GetSelection(), evt.VisibleNodeType));
            if (def == null)
            {
                RedDebug.LogWarning(TextBasedEditorPrefsBaseType.NARRATION_TAG, $"No {nameof(NodePathDef)} found for {evt.VisibleNodeType} narration.", gameObject);
                return;
            }

            if (def.m_hasNarration)
            {
                // Only stored here; HandleEventDrivingUpdate queues it once enough of the path is
                // travelled. A path taken before that replaces it.
                m_currentNodePathDef = def;
            }
        }

        private void HandleEventRoadIntersectionEnter(EventIntersectionCalculatedChoices evt)
        {
            if (!SingletonMonoBehaviour<MapMgrBhv>.HasInstance(tryToFind: false)
                || !MapUtils.IsMapStateInDriving(SingletonMonoBehaviour<MapMgrBhv>.Instance.CurrentState))
            {
                return;
            }

            // A path count of 3 gives the "3way" tag; any other count, such as 2, gives "1way".
            bool is3Way = evt.m_pathCount == 3;

            NarrationType narrationType = NarrationType.ARRIVE_INTERSECTION;
            var narrationTags = new System.Collections.Generic.List<string>()
            {
                is3Way ? "3way" : "1way"
            };
            NarrationMgr.Instance.Queue(narrationType, narrationTags);

            // Entering an intersection starts a fresh idle timer, which also re-arms linger
            // narration after it was spent.
            m_isInIntersection = true;
            m_currentIdleStagecoachSeconds = 0.0f;
        }

        private void HandleEventIntersectionStateChanged(EventIntersectionStateChanged evt)
        {
            // Leaving the EXIT state marks the intersection as left, which stops idle counting in
            // Update.
            if (ReferenceEquals(evt.m_FromIntersectionState, IntersectionState.EXIT))
            {
                m_isInIntersection = false;
            }
        }

        private void HandleEventRunValueChanged(EventRunValueChanged evt)
        {
            RunValueType runValueType = evt.m_RunValueType;
            if (ReferenceEquals(runValueType, RunValueType.STAGE_COACH_ARMOR)
                || ReferenceEquals(runValueType, RunValueType.STAGE_COACH_WHEELS))
            {
                // Fires only on the change that takes armor or wheels from a positive value down
                // to a value that rounds to zero, such as 1 to 0. Later changes while already at 0
                // do not repeat it. The value type's name is the tag.
                if (evt.m_PreviousValue > 0 && MathUtils.RoundToInt(evt.m_CurrentValue) == 0)
                {
                    var narrationTags = new System.Collections.Generic.List<string>()
                    {
                        runValueType.GetName()
                    };
                    NarrationMgr.Instance.Queue(NarrationType.STAGECOACH_DAMAGE, narrationTags);
                }
            }
        }

        private void TryPlayReturnFromCombat()
        {
            // Nothing to play unless a battle result was captured during combat.
            if (m_battleResult == null)
            {
                return;
            }

            BiomeType biomeType = RunBhv.ActiveBiome;
            CombatSource combatSource = m_battleResult.m_CombatSource;
            bool canPlay = m_battleResult.IsBattleSequenceComplete && ReferenceEquals(biomeType, m_battleResultBiomeType);

            // Cleared before the check, so a result is used at most once, even when it cannot
            // play.
            m_battleResult = null;
            m_battleResultBiomeType = null;

            if (!canPlay)
            {
                return;
            }

            var biomeDef = SingletonMonoBehaviour<Library<string, BiomeDefinition>>.Instance.GetLibraryElement(biomeType.GetName());
            string biomeGroupTag = biomeDef.m_BiomeGroupTag;

            var narrationTags = new System.Collections.Generic.List<string>()
            {
                biomeGroupTag
            };

            // A combat source adds its name as a tag. A barricade in the valley intro biome also
            // raises the saved count before the count tag is built, so the tag includes this
            // battle.
            if (combatSource != null)
            {
                narrationTags.Add(combatSource.GetName());
                if (ReferenceEquals(combatSource, CombatSource.BARRICADE) && ReferenceEquals(biomeType, BiomeType.VALLEY_INTRO))
                {
                   NarrationMgr.Instance.SaveInstance.CompletedValleyBarricadeCount++;
                    narrationTags.Add(NarrationUtils.GetCompletedValleyIntroBarricadeCountTag());
                }
            }

            NarrationMgr.Instance.Queue(NarrationType.RETURN_FROM_COMBAT, narrationTags);
        }


        /// <summary>
        /// Idle time is measured only while driving, with a map manager present, inside an
        /// intersection, with player input enabled and a rigidbody to read.
        /// </summary>
        private void Update()
        {
            if (!ReferenceEquals(GameModeMgr.CurrentMode, GameModeType.DRIVING)
                || !SingletonMonoBehaviour<MapMgrBhv>.HasInstance(tryToFind: false)
                || !m_isInIntersection)
            {
                return;
            }

            IVehicleControl vehicleControl = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
            if (vehicleControl == null || !vehicleControl.IsPlayerInputEnabled)
            {
                return;
            }

            Rigidbody stagecoachRigidbody = vehicleControl.VehicleRigidbody;
            if (stagecoachRigidbody == null)
            {
                return;
            }

            // At or below the speed limit, time accumulates. With a 5 second target, five idle
            // seconds queue linger narration, and the inventory variant is chosen if the inventory
            // is open.
            if (stagecoachRigidbody.velocity.magnitude <= m_idleStagecoachSpeedLimit)
            {
                m_currentIdleStagecoachSeconds += Time.deltaTime;
                if (m_currentIdleStagecoachSeconds >= m_targetIdleStagecoachSeconds)
                {
                    bool isInventoryActive = SingletonMonoBehaviour<CommonUiBhv>.Instance.IsInventoryActive;

                    // Negative infinity keeps the sum below the target however long the coach
                    // idles. The else branch leaves it alone because it is not above 0, so linger
                    // narration plays once per intersection entry.
                    m_currentIdleStagecoachSeconds = float.NegativeInfinity;

                    NarrationType narrationType = isInventoryActive ? NarrationType.INTERSECTION_LINGER_INVENTORY : NarrationType.INTERSECTION_LINGER;
                    NarrationMgr.Instance.Queue(narrationType, null);
                }
            }
            else if (m_currentIdleStagecoachSeconds > 0.0f)
            {
                m_currentIdleStagecoachSeconds = 0.0f;
            }
        }
    }
}
