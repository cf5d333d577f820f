/*
 * Tracks the progress of one run and rebuilds the stat and effect layers that depend on it. Game
 * events and game-mode callbacks drive all of this. RunManager owns a tree of data containers.
 * Their children are cleared and refilled as the boss, inn, run level, current battle and current
 * biome change, and stat queries and node effects read the summed tree. Event handlers keep
 * per-run and per-biome counts and histories. These feed the biome goal state machine, the run
 * level selection and the analytics events sent at node, combat, biome and inn boundaries.
 * InitPreLoad registers the handlers, InitPostLoad rebuilds from fields that a load fills, and
 * Destroy unregisters the handlers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RedExternal;
using System;
using System.Collections.Generic;
using Assets.Code.Utils.Serialization;
using UnityEngine;
using UnityEngine.Events;
using Assets.Code.Events;
using Assets.Code.Data;
using Assets.Code.Analytics;
using Assets.Code.Analytics.Events;
using Assets.Code.Utils;
using Assets.Code.Inn;
using Assets.Code.Inn.Events;
using Assets.Code.Map.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Actor;
using Assets.Code.Combat.Events;
using Assets.Code.Game;
using Assets.Code.Map;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Game.Events;
using Assets.Code.Math;
using Assets.Code.Library;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Map.Generation.Biome.Events;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Boss.Events;
using Assets.Code.Boss;
using Assets.Code.Item.Events;
using Assets.Code.Item;
using Assets.Code.Doom.Events;
using Assets.Code.Source;
using Assets.Code.Embark;
using Assets.Code.Rules;
using Assets.Code.Campaign;
using Assets.Code.Condition;
using Assets.Code.Affinity;
using Assets.Code.Loot;
using Assets.Code.Run.Events;
using Assets.Code.Utils.Version;
using Assets.Code.Profile;
using Assets.Systems.Installers;

namespace Assets.Code.Run
{
    /// <summary>
    /// Saved and loaded through JsonSerializationUtils one field at a time. Fields tagged
    /// DontSerializeToJson are skipped, so the data containers start empty after a load and are
    /// refilled by InitPostLoad, OnGameModeEnterStart and the inn, boss and run-level rebuild
    /// methods.
    /// </summary>
    public class RunManager : IRunSaveFileTarget
    {
        #region Privates

        /// <summary>
        /// Root of the run-wide stat tree. The constructor hangs the boss, inn, run level, battle,
        /// biome and biome-modifier run containers under it, so GetStatValue and ApplyNodeEffects
        /// see the sum of all of them.
        /// </summary>
        [DontSerializeToJson]
        private DataContainer m_RunDataContainer;
        /// <summary>
        /// Actor-facing root. Its only child set up here is the biome-modifier actor container,
        /// which carries the current modifier's external buffs.
        /// </summary>
        [DontSerializeToJson]
        private DataContainer m_ActorDataContainer;
        /// <summary>
        /// Party-facing root. Its child collects the PartyDataContainer of every run level that
        /// UpdateRunLevel selects.
        /// </summary>
        [DontSerializeToJson]
        private DataContainer m_PartyDataContainer;
        /// <summary>
        /// Rebuilt by OnUpdateBoss whenever m_Boss changes and after a load; it holds at most the
        /// boss's RunDataStats.
        /// </summary>
        [DontSerializeToJson]
        private DataContainer m_BossDataContainer;
        /// <summary>
        /// Cleared and refilled by SetInnData with either the inn's own layers or its next-biome
        /// layers, plus those of each inn bonus.
        /// </summary>
        [DontSerializeToJson]
        private DataContainer m_InnDataContainer;
        /// <summary>
        /// Holds the RunDataContainer of each run level matched by UpdateRunLevel. GetBaseStatValue
        /// sums only this subtree.
        /// </summary>
        [DontSerializeToJson]
        private DataContainer m_RunLevelDataContainer;
        [DontSerializeToJson]
        private DataContainer m_RunLevelPartyDataContainer;
        /// <summary>
        /// Gets the selected battle configuration's RunDataStats on
        /// EventBattleConfigurationSelected. It is emptied on every EventBattleResult, so battle
        /// stats last only for that battle.
        /// </summary>
        [DontSerializeToJson]
        private DataContainer m_BattleDataContainer;
        /// <summary>
        /// Holds the most recent biome's RunDataStats from CurrentBiomeStartPreGeneration until
        /// CurrentBiomeEnd clears it.
        /// </summary>
        [DontSerializeToJson]
        private DataContainer m_BiomeDataContainer;
        /// <summary>
        /// Run stats of m_CurrentBiomeModifier. It is filled in CurrentBiomeStartPreGeneration and
        /// cleared in CurrentBiomeEnd, together with the actor-side container below.
        /// </summary>
        [DontSerializeToJson]
        private DataContainer m_BiomeModifierRunDataContainer;
        [DontSerializeToJson]
        private DataContainer m_BiomeModifierActorDataContainer;
        /// <summary>
        /// The inn whose layers are in m_InnDataContainer. When the next biome is generated, its id
        /// goes into m_InnHistory, and InitPostLoad reapplies it after a load.
        /// </summary>
        private InnDefinition m_InnDefinition;
        /// <summary>
        /// Owned by this class and never replaced. SetInnData copies incoming bonuses into it, so
        /// callers may reuse or change their own list afterwards.
        /// </summary>
        private List<InnBonusDefinition> m_InnBonusDefinitions;
        /// <summary>
        /// A new id is made in InnStart and sent again in InnEnd, so the start and end analytics
        /// events of one inn visit carry the same id.
        /// </summary>
        private Guid m_InnGuid = Guid.Empty;
        private List<string> m_InnHistory;
        /// <summary>
        /// Made in CombatStart and sent again in CombatEnd, pairing the two analytics events of one
        /// combat.
        /// </summary>
        private Guid m_CombatGuid = Guid.Empty;
        /// <summary>
        /// MaxValue means not yet stamped. GetRunStartTimestamp replaces any value later than the
        /// current UTC time with now, so the first query stamps it.
        /// </summary>
        private DateTime m_runStartTimestamp = DateTime.MaxValue;

        //Log Data
        private NodeType m_LastReachedNodeType;
        /// <summary>
        /// Keep before-node and after-node effects to once per stretch between nodes. The driving
        /// update and the node-reached handler may both try to apply them, and only
        /// EventExecuteNodeCompleted clears the flags again.
        /// </summary>
        private bool m_HasAppliedBeforeNodeEffects = false;
        private bool m_HasAppliedAfterNodeEffects = false;
        private List<BiomeType> m_BiomeHistory;
        /// <summary>
        /// Nodes reached in the current biome. It is reset to 0 when a biome is entered (not on
        /// load), raised after each reached node is logged, and tested against the doom interval
        /// when a node completes.
        /// </summary>
        private int m_NodeCount;
        /// <summary>
        /// Last round number reported by EventBattleStartRound; CombatEnd reports it as the round
        /// count of the finished combat.
        /// </summary>
        private int m_RoundCount;
        private int m_InnCount;
        /// <summary>
        /// Running total of hero upgrade points gained; decreases are never subtracted.
        /// </summary>
        private int m_HeroPointCount;
        /// <summary>
        /// Incremented on each reset of the DOOM run value and passed to EventDoomReset; a test
        /// pref can overwrite it in InitPostLoad.
        /// </summary>
        private int m_DoomResetCount;
        /// <summary>
        /// One history id per combat configuration used, duplicates kept, so
        /// GetBattleConfigurationHistoryCount can count repeats.
        /// </summary>
        private List<string> m_BattleConfigurationHistory;
        /// <summary>
        /// Pre-incremented in CombatStart, so the first combat of a run reports 1; CombatEnd
        /// reports the same value without changing it.
        /// </summary>
        private int m_CombatCount;

        /// <summary>
        /// Node types whose execution completed in this biome, in order and with repeats.
        /// NODE_VISITED goals and GetNodeTypeExecutedCountForBiome count entries in it.
        /// </summary>
        private List<NodeType> m_BiomeExecutedNodeTypes;

        /// <summary>
        /// Per-biome combat sources and tags for started and completed battles. They are cleared on
        /// entering a biome and counted by the BATTLE_* biome goal types.
        /// </summary>
        private List<CombatSource> m_BiomeStartedCombatSources;
        private List<CombatSource> m_BiomeCompletedCombatSources;
        private List<string> m_BiomeStartedCombatTags;
        private List<string> m_BiomeCompletedCombatTags;

        /// <summary>
        /// Goal, reward and modifier for the current biome. They are set when the next biome is
        /// embarked, can be replaced by test overrides at biome start, and are nulled again in
        /// CurrentBiomeEnd.
        /// </summary>
        private BiomeGoalDefinition m_CurrentBiomeGoal;
        /// <summary>
        /// IN_PROGRESS is the only state that UpdateBiomeGoalState changes, so once FAILED or
        /// COMPLETED is reached it stays until CurrentBiomeEnd sets INACTIVE.
        /// </summary>
        private BiomeGoalState m_CurrentBiomeGoalState;
        private BiomeGoalRewardInstance m_CurrentBiomeGoalReward;
        private BiomeModifierDefinition m_CurrentBiomeModifier;
        /// <summary>
        /// Set when the INN mode is being entered and cleared when the INN mode is left;
        /// IsReadyForInn reports it.
        /// </summary>
        private bool m_HasEndedBiomeThisInn;

        /// <summary>
        /// Reward of the last biome whose goal ended COMPLETED. AttemptCollectBiomeGoalLoot reads
        /// it, and it is cleared by the next CurrentBiomeGoalStart or by a biome ending without
        /// completion.
        /// </summary>
        private BiomeGoalRewardInstance m_PreviousCompletedBiomeGoalReward;

        /// <summary>
        /// Banter counts for the current node. Both reset in HandleEventReachedNode, and the
        /// tick-trigger count caps how often GetIsBanterTickTrigger can return true.
        /// </summary>
        private int m_BanterTickTriggerCount = 0;
        private int m_BanterActOutCount = 0;

        /// <summary>
        /// Serialized elapsed play time at the moment of the last contextual save; LoadFromJson
        /// copies it into m_sessionStartTime.
        /// </summary>
        private float m_timeAtSave;
        [DontSerializeToJson]
        private float m_sessionStartTime;

        /// <summary>
        /// Boss of this run. It comes from the save, a test pref, a random roll in InitPostLoad or
        /// EventSelectBoss, and each change must be followed by OnUpdateBoss so its stats reach the
        /// run tree.
        /// </summary>
        private BossDefinition m_Boss;

        #endregion Privates

        #region Constructors

        public RunManager()
        {
            //Run Data//
            m_RunDataContainer = new DataContainer();

            //Actor Data//
            m_ActorDataContainer = new DataContainer();

            //Party Data//
            m_PartyDataContainer = new DataContainer();

            //Inn Data//
            m_InnBonusDefinitions = new List<InnBonusDefinition>();
            // Each child container is created once here and kept for the manager's lifetime. Later
            // code only clears and refills these children and never reassigns the fields, so the
            // parent links built here stay valid.
            m_BossDataContainer = new DataContainer();
            m_RunDataContainer.AddChild(m_BossDataContainer);
            m_InnDataContainer = new DataContainer();
            m_RunDataContainer.AddChild(m_InnDataContainer);
            m_RunLevelDataContainer = new DataContainer();
            m_RunDataContainer.AddChild(m_RunLevelDataContainer);
            m_RunLevelPartyDataContainer = new DataContainer();
            m_PartyDataContainer.AddChild(m_RunLevelPartyDataContainer);
            m_BattleDataContainer = new DataContainer();
            m_RunDataContainer.AddChild(m_BattleDataContainer);
            // The biome and biome-modifier containers are given a SourceType so their
            // contributions can be told apart from other run data.
            m_BiomeDataContainer = new DataContainer(SourceType.BIOME);
            m_RunDataContainer.AddChild(m_BiomeDataContainer);
            m_BiomeModifierRunDataContainer = new DataContainer(SourceType.BIOME_MODIFIER);
            m_RunDataContainer.AddChild(m_BiomeModifierRunDataContainer);
            m_BiomeModifierActorDataContainer = new DataContainer(SourceType.BIOME_MODIFIER);
            m_ActorDataContainer.AddChild(m_BiomeModifierActorDataContainer);

            //Log Data
            m_BiomeHistory = new List<BiomeType>();
            m_BiomeExecutedNodeTypes = new List<NodeType>();
            m_BiomeStartedCombatSources = new List<CombatSource>();
            m_BiomeCompletedCombatSources = new List<CombatSource>();
            m_BiomeStartedCombatTags = new List<string>();
            m_BiomeCompletedCombatTags = new List<string>();
            m_InnHistory = new List<string>();
            m_BattleConfigurationHistory = new List<string>();
        }

        #endregion Constructors

        #region Init/Destroy

        /// <summary>
        /// Registers every handler, then selects run levels from the current biome history. On a
        /// fresh run the typical-biome count is 0, so any level with a minimum above 0 is left out.
        /// </summary>
        public void InitPreLoad()
        {
            AddEventListeners();
            UpdateRunLevel();
        }

        public void InitPostLoad()
        {
            // While the current mode is INN, the inn's own layers are used; otherwise its
            // next-biome layers are used, matching the choice HandleEventInnStateChanged makes.
            // Passing m_InnBonusDefinitions itself relies on the reference check inside
            // SetInnData.
            SetInnData(m_InnDefinition, m_InnBonusDefinitions, GameModeMgr.CurrentMode == GameModeType.INN);

            // Editor test ids are appended after any history already present. Ids that do not cast
            // to a BiomeType are skipped, and the run level is recomputed because the typical
            // count may have changed.
            string[] biomeHistoryTestIds = TextBasedEditorPrefs.GetStrings(TextBasedEditorPrefsBaseType.RUN_TEST_BIOME_HISTORY);
            if (biomeHistoryTestIds != null)
            {
                foreach (string biomeHistoryTestId in biomeHistoryTestIds)
                {
                    BiomeType testBiome = CustomEnum<BiomeType>.Cast(biomeHistoryTestId);
                    if (testBiome != null)
                    {
                        m_BiomeHistory.Add(testBiome);
                    }
                }
            }
            UpdateRunLevel();

            // A valid test boss id replaces whatever boss is already set, including one from a
            // save. An unknown id only logs an error and leaves m_Boss unchanged.
            string bossId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.RUN_TEST_BOSS);
            if (!StringUtils.IsNullOrEmpty(bossId))
            {
                BossDefinition bossDefinition = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetLibraryElement(bossId);
                if (bossDefinition != null)
                {
                    m_Boss = bossDefinition;
                }
                else
                {
                    Debug.LogError("Run: Invalid run_test_boss:[" + bossId + "]");
                }
            }

            // Boss selection below only runs when no boss came from the save or the test pref.
            if (m_Boss == null)
            {
                // With biome overrides, a random boss is wanted unless a START biome is
                // overridden; an END override instead takes a library boss whose end biome equals
                // that override. Overrides are scanned in order, and a START entry stops the scan,
                // leaving any earlier END match in place.
                bool rollBossForOverrides = false;
                //Force a boss if there is a biome override and there isn't an override for the end biome //
                if(Singleton<MapGenerationOverridesMgr>.Instance.HasBiomeOverride())
                { 
                    rollBossForOverrides = true;
                    BiomeGenerationOverride biomeGenerationOverride = Singleton<MapGenerationOverridesMgr>.Instance.GetBiomeGenerationOverride();
                    for(int i = 0; i < Singleton<MapGenerationOverridesMgr>.Instance.GetNumberOfOverridenBiomes(); i++)
                    {
                        BiomeGenerationData biomeGenerationData = biomeGenerationOverride.GetOverriddenBiome(i);
                        if(biomeGenerationData.GetBiomeType().m_SubType == BiomeSubType.START)
                        {
                            //Don't roll a random boss if we override the first biome //
                            rollBossForOverrides = false;
                            break;
                        }

                        else if(biomeGenerationData.GetBiomeType().m_SubType == BiomeSubType.END)
                        {
                            // Walks every element of the boss library despite the variable name.
                            // The break ends only this inner search, so the outer scan over
                            // overridden biomes carries on.
                            int biomeCount = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetNumberOfLibraryElements();
                            for(int k = 0; k < biomeCount; k++)
                            {
                                BossDefinition bossDefinition = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetLibraryElementAtIndex(k);
                                if(bossDefinition.m_EndBiomeType == biomeGenerationData.GetBiomeType())
                                {
                                    m_Boss = bossDefinition;
                                    rollBossForOverrides = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                //Boss Does not matter if we are skipping the valley //
                else if (Singleton<MapGenerationOverridesMgr>.Instance.SkipValleyBiome())
                {
                    // Skipping the valley biome always rolls a boss. Without overrides, a roll
                    // happens only if one of the three debug flags is set; otherwise m_Boss stays
                    // null.
                    rollBossForOverrides = true;
                }
                else
                {
                    rollBossForOverrides |= CombatSystemsInstaller.IsDebug;
                    rollBossForOverrides |= InnSystemsInstaller.IsDebug;
                    rollBossForOverrides |= SingletonMonoBehaviour<EmbarkBhv>.Instance.IsDebug;
                }
                
                if(rollBossForOverrides)
                {
                    // The local predicate gives weight 1 to bosses with an end biome type and 0 to
                    // the rest; the RandomIdentifier.BOSS stream supplies the roll.
                    m_Boss = SingletonMonoBehaviour<Library<string, BossDefinition>>.Instance.GetLibraryElementRandom(RandomBossPredicate, RandomIdentifier.BOSS);
                
                    float RandomBossPredicate(BossDefinition boss)
                    {
                        float weight = 0;
                        if (boss.m_EndBiomeType != null)
                        {
                            weight = 1;
                        }

                        return weight;
                    }
                }
            }
            // Runs even when the boss came from a save, because the boss container is not
            // serialized and starts empty.
            OnUpdateBoss();

            // The test pref is checked as a flag and then read as an int under the same key,
            // overwriting the saved doom reset count.
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.RUN_TEST_DOOM_RESET_COUNT))
            {
                m_DoomResetCount = TextBasedEditorPrefs.GetInt(TextBasedEditorPrefsBaseType.RUN_TEST_DOOM_RESET_COUNT);
            }
        }

        public void Destroy()
        {
            // Must be paired with InitPreLoad, since EventManager keeps the handler delegates
            // registered until they are removed here.
            RemoveEventListeners();
        }

        #endregion Init/Destroy

        #region ISaveFileTarget

        public JToken SaveToJson(SaveGameContext saveGameContext)
        {
            // Stores the total elapsed time so it carries across sessions. For example, with 120
            // seconds carried in and a context time of 30, 150 is saved; a missing context adds 0.
            m_timeAtSave = m_sessionStartTime + (saveGameContext?.Time ?? 0);
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public JToken SaveToJson()
        {
            // Does not refresh m_timeAtSave, so the saved time is whatever the last contextual
            // save stored.
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public void LoadFromJson(JObject data)
        {
            // Overwrites the serialized fields in place; the tagged containers and
            // m_sessionStartTime are not touched by this call.
            JsonSerializationUtils.PerFieldApplyTo(this, data);

            // HACK: Fix run data if corrupted.
            if (m_CurrentBiomeGoalReward != null)
            {
                // A reward counts as valid only when its loot pre-roll exists and holds at least
                // one loot reward; otherwise a new one is rolled from the current goal.
                bool hasValidBiomeGoalReward = false;
                if (m_CurrentBiomeGoalReward.LootPreRoll != null)
                {
                    hasValidBiomeGoalReward = m_CurrentBiomeGoalReward.LootPreRoll.LootRewards.Count > 0;
                }

                if (!hasValidBiomeGoalReward)
                {
                    m_CurrentBiomeGoalReward = BiomeCalculation.RollBiomeGoalReward(m_CurrentBiomeGoal);
                    Debug.LogError("Biome Goal: Biome goal reward not valid, re-rolling");
                }
            }

            // Resumes the elapsed-time clock from the saved total, so LogTime continues from where
            // the previous session stopped.
            m_sessionStartTime = m_timeAtSave;
        }

        #endregion ISaveFileTarget

        #region Event Listeners

        private void AddEventListeners()
        {
            // Each AddListener here has a matching RemoveListener in RemoveEventListeners; a new
            // handler needs both. Some handlers pass an explicit priority (-1000, or 1000 for boss
            // selection), which must be kept when they are edited.
            EventManager.AddListener<EventReachedNode>(HandleEventReachedNode, false);
            EventManager.AddListener<EventExecuteNodeStarted>(HandleEventExecuteNodeStarted, false, -1000);
            EventManager.AddListener<EventExecuteNodeCompleted>(HandleEventExecuteNodeCompleted, false, -1000);
            EventManager.AddListener<EventExecuteRoadEventCompleted>(HandleEventExecuteRoadEventCompleted, false, -1000);
            EventManager.AddListener<EventNextBiomeEmbarked>(HandleEventNextBiomeEmbarked, false);
            EventManager.AddListener<EventEnterBiome>(HandleEventEnterBiome, false);
            EventManager.AddListener<EventGeneratingBiome>(HandleEventGeneratingBiome, false);
            EventManager.AddListener<EventInnStateChanged>(HandleEventInnStateChanged, false);
            EventManager.AddListener<EventBattleStartRound>(HandleEventBattleStartRound, false);
            EventManager.AddListener<EventDrivingUpdate>(HandleEventDrivingUpdate, false);
            EventManager.AddListener<EventBattleConfigurationSelected>(HandleEventBattleConfigurationSelected, false);
            EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange, false, -1000);
            EventManager.AddListener<EventBattleBegin>(HandleEventBattleBegin, false);
            EventManager.AddListener<EventBattleResult>(HandleEventBattleResult, false);
            EventManager.AddListener<EventRunValueChanged>(HandleEventRunValueChanged, false);
            EventManager.AddListener<EventSelectBoss>(HandleEventSelectBoss, false, 1000);
            EventManager.AddListener<EventGameOver>(HandleEventGameOver, false);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventReachedNode>(HandleEventReachedNode);
            EventManager.RemoveListener<EventExecuteNodeStarted>(HandleEventExecuteNodeStarted);
            EventManager.RemoveListener<EventExecuteNodeCompleted>(HandleEventExecuteNodeCompleted);
            EventManager.RemoveListener<EventExecuteRoadEventCompleted>(HandleEventExecuteRoadEventCompleted);
            EventManager.RemoveListener<EventNextBiomeEmbarked>(HandleEventNextBiomeEmbarked);
            EventManager.RemoveListener<EventEnterBiome>(HandleEventEnterBiome);
            EventManager.RemoveListener<EventGeneratingBiome>(HandleEventGeneratingBiome);
            EventManager.RemoveListener<EventInnStateChanged>(HandleEventInnStateChanged);
            EventManager.RemoveListener<EventBattleStartRound>(HandleEventBattleStartRound);
            EventManager.RemoveListener<EventDrivingUpdate>(HandleEventDrivingUpdate);
            EventManager.RemoveListener<EventBattleConfigurationSelected>(HandleEventBattleConfigurationSelected);
            EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
            EventManager.RemoveListener<EventBattleBegin>(HandleEventBattleBegin);
            EventManager.RemoveListener<EventBattleResult>(HandleEventBattleResult);
            EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChanged);
            EventManager.RemoveListener<EventSelectBoss>(HandleEventSelectBoss);
            EventManager.RemoveListener<EventGameOver>(HandleEventGameOver);
        }

        private void HandleEventReachedNode(EventReachedNode reachNodeEvent)
        {
            // Applies before-node effects if the driving update never crossed its threshold, so
            // they still fire once before the node is counted.
            TryApplyBeforeNodeEffects();

            m_LastReachedNodeType = reachNodeEvent.m_NodeType;
            // Logged before the increment, so the first node of a biome is logged with count 0,
            // and m_NodeCount then becomes 1.
            LogNode(reachNodeEvent.m_NodeType);
            m_NodeCount++;

            // Banter limits apply per node, so both counters restart at each reached node.
            m_BanterTickTriggerCount = 0;
            m_BanterActOutCount = 0;
        }

        private void HandleEventExecuteNodeStarted(EventExecuteNodeStarted executeNodeStartedEvent)
        {
            ApplyNodeEffects(executeNodeStartedEvent.m_NodeType, ActorDataEffectType.NODE_EXECUTE_STARTED);
        }

        private void HandleEventExecuteNodeCompleted(EventExecuteNodeCompleted executeNodeCompletedEvent)
        {
            // Clears the once-per-stretch flags first so the drive to the next node can apply
            // before-node and after-node effects again.
            ClearAppliedNodeEffects();
            ApplyNodeEffects(executeNodeCompletedEvent.m_NodeType, ActorDataEffectType.NODE_EXECUTE_COMPLETED);

            // Uses the count raised when the node was reached. With a doom interval stat of 3,
            // node counts 3, 6 and 9 apply the doom effects and 4 does not.
            if (GetDoesNodeCountApplyNodeDoomEffects(m_NodeCount))
            {
                EffectApply.Apply(new Input<EffectDefinition>(
                    RulesManager.GetRules<DrivingRules>().NodeDoomEffects), SourceType.DOOM);
            }

            // Recorded before the goal update so NODE_VISITED goals already include the node that
            // just finished.
            m_BiomeExecutedNodeTypes.Add(executeNodeCompletedEvent.m_NodeType);
            UpdateBiomeGoalState();
        }

        private void HandleEventExecuteRoadEventCompleted(EventExecuteRoadEventCompleted executeRoadEventCompletedEvent)
        {
            // Only ROUTE road events apply route effects. If the event changed the game mode, the
            // route's m_ApplyEffectsOnGameModeChange must also be set; an unknown route id applies
            // nothing.
            if (executeRoadEventCompletedEvent.m_RoadEventCategory == RoadEventCategory.ROUTE)
            {
                RouteDefinition routeDefinition = SingletonMonoBehaviour<Library<string, RouteDefinition>>.Instance.GetLibraryElement(executeRoadEventCompletedEvent.m_RoadEventId);
                if (routeDefinition != null)
                {
                    bool applyEffects = true;

                    if (executeRoadEventCompletedEvent.m_DidChangeGameMode)
                    {
                        applyEffects &= routeDefinition.m_ApplyEffectsOnGameModeChange;
                    }

                    if (applyEffects)
                    {
                        EffectApply.Apply(new Input<EffectDefinition>(routeDefinition.ActorlessEffects), SourceType.ROUTE);
                    }
                }
            }
        }

        private void HandleEventNextBiomeEmbarked(EventNextBiomeEmbarked nextBiomeEmbarkedEvent)
        {
            // Stored for the biome ahead. CurrentBiomeStartPreGeneration layers the modifier and
            // CurrentBiomeGoalStart starts the goal once that biome is entered.
            m_CurrentBiomeGoal = nextBiomeEmbarkedEvent.m_biomeGoal;
            m_CurrentBiomeGoalReward = nextBiomeEmbarkedEvent.m_biomeGoalReward;
            m_CurrentBiomeModifier = nextBiomeEmbarkedEvent.m_biomeModifier;
        }

        private void HandleEventGeneratingBiome(EventGeneratingBiome generatingBiomeEvent)
        {
            // Appended before pre-generation so GetMostRecentBiome returns the biome being
            // generated. The inn recorded alongside is the one being left for it.
            m_BiomeHistory.Add(generatingBiomeEvent.m_biomeType);

            if(m_InnDefinition != null)
            {
                m_InnHistory.Add(m_InnDefinition.m_Id);
            }
            
            CurrentBiomeStartPreGeneration();
            // The new history entry can change the typical-biome count, so matching run levels are
            // reselected.
            UpdateRunLevel();
        }

        private void HandleEventEnterBiome(EventEnterBiome enterBiomeEvent)
        {
            // A fresh entry wipes all per-biome counters before the goal starts, so goal counts
            // begin at 0. A load keeps the current values.
            if (!enterBiomeEvent.m_IsLoad)
            {
                m_NodeCount = 0;
                m_BiomeExecutedNodeTypes.Clear();
                m_BiomeStartedCombatSources.Clear();
                m_BiomeCompletedCombatSources.Clear();
                m_BiomeStartedCombatTags.Clear();
                m_BiomeCompletedCombatTags.Clear();
                LogBiome(enterBiomeEvent.m_biomeType);
                UpdateRunLevel();
                CurrentBiomeGoalStart();
            }
        }

        private void HandleEventInnStateChanged(EventInnStateChanged innStateChangedEvent)
        {
            // Any state other than START, LOAD or END leaves the inn layers as they are.
            switch (innStateChangedEvent.m_ToInnState)
            {
                default:
                    {
                        break;
                    }
                // Start and load use the inn's own layers, while END swaps to the layers meant
                // for the next biome.
                case InnState.START:
                case InnState.LOAD:
                    {
                        SetInnData(innStateChangedEvent.m_InnDefinition, innStateChangedEvent.m_InnBonusDefinitions, true);
                        break;
                    }
                case InnState.END:
                    {
                        SetInnData(innStateChangedEvent.m_InnDefinition, innStateChangedEvent.m_InnBonusDefinitions, false);
                        break;
                    }
            }
        }

        private void HandleEventBattleStartRound(EventBattleStartRound battleStartRoundEvent)
        {
            // Overwritten each round, so after a battle it holds the number of the last round
            // started.
            m_RoundCount = battleStartRoundEvent.m_Round;
        }

        private void HandleEventDrivingUpdate(EventDrivingUpdate drivingUpdateEvent)
        {
            // Each threshold fires once the between-nodes percentage is strictly above it. With
            // thresholds 0.3 and 0.7, an update at 0.8 applies both in one call; the flags stop
            // repeats until the node completes.
            if (RulesManager.GetRules<DrivingRules>().m_betweenNodeBeforeNodePercentage < drivingUpdateEvent.BetweenNodesPercentage)
            {
                TryApplyBeforeNodeEffects();
            }

            if(RulesManager.GetRules<DrivingRules>().m_betweenNodeAfterNodePercentage < drivingUpdateEvent.BetweenNodesPercentage)
            {
                TryApplyAfterNodeEffects();
            }
        }

        private void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange inventoryItemQtyChangeEvent)
        {
            // Only changes to the stage coach's inventories can affect STAGE_COACH_ITEM_EQUIPPED
            // goals, so other inventories are ignored.
            if (SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetIsStageCoachInventory(inventoryItemQtyChangeEvent.m_inventory))
            {
                UpdateBiomeGoalState();
            }
        }

        private void HandleEventRunValueChanged(EventRunValueChanged runValueChangedEvent)
        {
            // Runs for every run value change, so RUN_VALUE goals see the new value at once.
            UpdateBiomeGoalState();

            if (runValueChangedEvent.m_RunValueType == RunValueType.HERO_UPGRADE_POINTS &&
                runValueChangedEvent.m_CurrentValue > runValueChangedEvent.m_PreviousValue)
            {
                // Only increases count. A change from 5 to 8 adds 3, and a drop adds nothing. Each
                // value is truncated to int before the difference is taken.
                m_HeroPointCount += (int)runValueChangedEvent.m_CurrentValue - (int)runValueChangedEvent.m_PreviousValue;
            }

            // Doom Effects
            if (runValueChangedEvent.m_RunValueType == RunValueType.DOOM &&
                runValueChangedEvent.m_IsReset)
            {
                // Only a reset of the DOOM value counts. The boss's doom-reset effects are applied
                // before EventDoomReset is raised with the new count.
                m_DoomResetCount++;

                if (m_Boss != null)
                {
                    EffectApply.Apply(new Input<EffectDefinition>(
                        m_Boss.DoomResetActorlessEffects), SourceType.COMBAT);
                }

                EventDoomReset.Trigger(m_DoomResetCount);
            }
        }

        private void HandleEventSelectBoss(EventSelectBoss selectBossEvent)
        {
            // A later selection replaces any boss chosen in InitPostLoad, and its stats are
            // swapped in right away.
            m_Boss = selectBossEvent.m_BossDefinition;
            OnUpdateBoss();
        }

        private void HandleEventBattleConfigurationSelected(EventBattleConfigurationSelected battleConfigurationSelected)
        {
            // Configurations without RunDataStats add nothing; any added stats stay until the next
            // battle result clears the container.
            if(battleConfigurationSelected.m_BattleConfiguration.RunDataStats != null)
            {
                m_BattleDataContainer.AddChild(battleConfigurationSelected.m_BattleConfiguration.RunDataStats);
            }
        }

        private void HandleEventBattleBegin(EventBattleBegin battleBeginEvent)
        {
            // Loading into a battle does not count it again as started in this biome.
            if(!battleBeginEvent.m_IsLoad)
            {
                m_BiomeStartedCombatSources.Add(battleBeginEvent.m_CombatSource);
                m_BiomeStartedCombatTags.AddRange(battleBeginEvent.m_BattleConfiguration.m_Tags);
                UpdateBiomeGoalState();
            }
        }

        private void HandleEventBattleResult(EventBattleResult battleResultEvent)
        {
            // Battle stats are dropped on every result, even when the battle sequence continues.
            m_BattleDataContainer.Clear();

            // Completed sources and tags are recorded only when the whole sequence is complete,
            // with tags taken from every configuration in it.
            if (battleResultEvent.m_BattleResult.IsBattleSequenceComplete)
            {
                m_BiomeCompletedCombatSources.Add(battleResultEvent.m_BattleResult.m_CombatSource);

                foreach(BattleConfigurationDefinition battleConfiguration in battleResultEvent.m_BattleResult.m_BattleConfigurations)
                {
                    m_BiomeCompletedCombatTags.AddRange(battleConfiguration.m_Tags);
                }
            }

            UpdateBiomeGoalState();
        }

        private void HandleEventGameOver(EventGameOver gameOverEvent)
        {
            // The final score fills the run-ended analytics event. Stamping the time afterwards
            // means later GetRunStartTimestamp calls return the game-over time.
            AnalyticsRunEndedEvent runEndedEvent = new AnalyticsRunEndedEvent();
            gameOverEvent.m_score.AddAnalyticsData(runEndedEvent);
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.SendEvent(runEndedEvent);
            m_runStartTimestamp = DateTime.UtcNow;
        }

        public bool GetHasVisitedInn(string innId)
        {
            // Inns enter the history only when a biome is generated after them, so the inn
            // currently occupied is not yet listed.
            return m_InnHistory.Contains(innId);
        }

        private void SetInnData(InnDefinition innDefinition, IReadOnlyList<InnBonusDefinition> innBonusDefinitions, bool isInInn)
        {
            // Cleared first so the layers of a previous inn or state never stack with the new
            // ones.
            m_InnDataContainer.Clear();

            m_InnDefinition = innDefinition;
            // InitPostLoad passes this same list. Clearing it before AddRange would empty the
            // source, so the copy is skipped when the lists are the same object.
            if (!ReferenceEquals(innBonusDefinitions, m_InnBonusDefinitions))
            {
                m_InnBonusDefinitions.Clear();
                m_InnBonusDefinitions.AddRange(innBonusDefinitions);
            }

            if (innDefinition != null)
            {
                // True selects the layers that apply inside the inn; false selects those meant for
                // the biome after it. Definitions without the chosen container add nothing.
                DataContainer innRunDataContainer = isInInn ? innDefinition.InnDataContainer : innDefinition.NextBiomeDataContainer;
                if (innRunDataContainer != null)
                {
                    m_InnDataContainer.AddChild(innRunDataContainer);
                }
            }

            if (innBonusDefinitions != null)
            {
                foreach (InnBonusDefinition innBonusDefinition in innBonusDefinitions)
                {
                    DataContainer innRunDataContainer = isInInn ? innBonusDefinition.InnDataContainer : innBonusDefinition.NextBiomeDataContainer;
                    if (innRunDataContainer != null)
                    {
                        m_InnDataContainer.AddChild(innRunDataContainer);
                    }
                }
            }
        }

        public int GetBattleConfigurationHistoryCount(string battleConfigurationId)
        {
            // Counts exact id matches in the history, for example 2 for an id used in two combats;
            // an unknown id gives 0.
            int count = 0;
            foreach(string historyId in m_BattleConfigurationHistory)
            {
                if(battleConfigurationId == historyId)
                {
                    count++;
                }
            }
            return count;
        }

        #endregion Event Listeners

        #region Stat Queries

        private RunDataStats GetRunDataStatsSumForStatType(DataContainer sourceDataContainer, RunStatType runStatType)
        {
            // Builds an empty stats object filtered to one stat type. It sums into it only the
            // children of the given container whose stat container holds that stat, so unrelated
            // data adds nothing.
            RunDataStats resultRunDataStats = new RunDataStats();
            resultRunDataStats.SetFilterStatType(runStatType);

            sourceDataContainer.AddToDataContainerSum(null, (IDataContainer actorData) =>
            {
                bool filterAgainstData = false;
                RunDataStats runDataStats = (RunDataStats)actorData;
                if (runDataStats != null)
                {
                    if (runDataStats.StatContainer.GetHasStat(runStatType))
                    {
                        filterAgainstData = true;
                    }
                }

                return filterAgainstData;
            }, ref resultRunDataStats);

            return resultRunDataStats;
        }

        /// <summary>
        /// Gets a run stat without the use of actors. All stats are sums of stats from other run statistic datas.
        /// </summary>
        public float GetStatValue(RunStatType runStatType, string subStatKey = null)
        {
            // Sums over the whole run tree; the true third argument differs from the unclamped
            // variant below, which passes false.
            return GetRunDataStatsSumForStatType(m_RunDataContainer, runStatType).StatContainer.GetStatTotal(runStatType, subStatKey, true);
        }

        public float GetStatValue(RunStatType runStatType, IReadOnlyList<string> subStatKeys)
        {
            return GetRunDataStatsSumForStatType(m_RunDataContainer, runStatType).StatContainer.GetStatTotal(runStatType, subStatKeys, false);
        }

        public float GetUnclampedStatValue(RunStatType runStatType, string subStatKey = null)
        {
            return GetRunDataStatsSumForStatType(m_RunDataContainer, runStatType).StatContainer.GetStatTotal(runStatType, subStatKey, false);
        }

        public float GetUnclampedStatValue(RunStatType runStatType, IReadOnlyList<string> subStatKeys)
        {
            return GetRunDataStatsSumForStatType(m_RunDataContainer, runStatType).StatContainer.GetStatTotal(runStatType, subStatKeys, false);
        }

        public float GetBaseStatValue(RunStatType runStatType, string subStatKey = null)
        {
            // Reads only the run-level subtree, leaving out boss, inn, battle, biome and modifier
            // contributions.
            return GetRunDataStatsSumForStatType(m_RunLevelDataContainer, runStatType).StatContainer.GetStatTotal(runStatType, subStatKey, true);
        }

#endregion Stat Queries

#region Game Mode Events

        /// <summary>
        /// A call that each game mode can make (and game logic can call) that would prevent the game mode change from happening.
        /// </summary>
        public bool OnGameModeEnterPreStart(GameModeType enteringGameMode, bool isLoad)
        {
            // Never blocks the change, since success stays true. Entering INN normally ends the
            // current biome first; on load the biome was already ended, so only the ready flag is
            // set.
            bool success = true;

            if (enteringGameMode == GameModeType.INN)
            {
                if (isLoad)
                {
                    m_HasEndedBiomeThisInn = true;
                    return success;
                }

                CurrentBiomeEnd();
                m_HasEndedBiomeThisInn = true;
            }

            return success;
        }

        public bool IsReadyForInn()
        {
            // True from the moment INN is entered until it is left.
            return m_HasEndedBiomeThisInn;
        }

        public void OnGameModeEnterStart(GameModeType enteringGameMode, bool isLoad)
        {
            // On load, the biome and modifier containers are empty because they are not
            // serialized. Any in-biome mode re-adds them from the restored history and modifier.
            if (isLoad)
            {
                if (enteringGameMode.m_isInBiome)
                {
                    CurrentBiomeStartPreGeneration();
                }
            }
            else if (enteringGameMode == GameModeType.INN)
            {
                // Entering the inn fresh announces completion of the last biome in the history;
                // with an empty history nothing is raised.
                BiomeType mostRecentBiome = GetMostRecentBiome();
                if (mostRecentBiome != null)
                {
                    EventCompleteBiome.Trigger(mostRecentBiome);
                }
            }
        }

        public void OnGameModeEnterComplete(GameModeType enteringGameMode, bool isLoad, CombatScenarioData combatScenarioData)
        {
            // Run level refresh, combat start analytics and inn start analytics all run only on
            // fresh entries, so a load does not recount combats or inns.
            if (!isLoad)
            {
                if (enteringGameMode == GameModeType.DRIVING)
                {
                    UpdateRunLevel();
                }

                else if (enteringGameMode == GameModeType.COMBAT)
                {
                    CombatStart(combatScenarioData);
                }

                else if (enteringGameMode == GameModeType.INN)
                {
                    InnStart();
                }
            }
        }

        public void OnGameModeExitComplete(GameModeType exitingGameMode)
        {
            if (exitingGameMode == GameModeType.COMBAT)
            {
                CombatEnd();
            }
            else if (exitingGameMode == GameModeType.INN)
            {
                // The ready flag is cleared before the inn-end analytics go out.
                m_HasEndedBiomeThisInn = false;
                //Must be before start//
                InnEnd();
            }
        }

        private void CombatStart(CombatScenarioData combatScenarioData)
        {
            // Records the main configuration and, when present, the additional one, so a combat
            // with both adds two history entries.
            m_BattleConfigurationHistory.Add(combatScenarioData.CurrentBattleConfiguration.BattleConfigurationHistoryId);
            if(combatScenarioData.AdditionalBattleConfiguration != null)
            {
                m_BattleConfigurationHistory.Add(combatScenarioData.AdditionalBattleConfiguration.BattleConfigurationHistoryId);
            }

            AnalyticsCombatStartEvent combatStartEvent = new AnalyticsCombatStartEvent();
            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, "Combat Start");
            LogCombat(combatStartEvent);
            LogBattleConfiguration(combatStartEvent);
            LogBattleModifier(combatStartEvent);
            IReadOnlyList<ActorInstance> partyActors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();
            combatStartEvent.LogEquippedTrinkets(partyActors);
            combatStartEvent.LogEquippedSkills(partyActors);
            combatStartEvent.LogEquippedCombatItems(partyActors);
            combatStartEvent.LogModifiedSkills(partyActors);
            // A new GUID and the pre-incremented counter go on the start event; CombatEnd reuses
            // both unchanged.
            m_CombatGuid = Guid.NewGuid();
            combatStartEvent?.AddBodyData("CombatGuid", m_CombatGuid);
            combatStartEvent?.AddBodyData("CombatCounter", ++m_CombatCount);
            combatStartEvent?.AddBodyData("BiomeCount", BiomeCount);
            combatStartEvent?.AddBodyData("TypicalBiomeCount", BiomeTypicalCount);
            combatStartEvent?.LogCurrentBiomeName();
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.SendEvent(combatStartEvent);
        }

        public void UpdateRunLevel()
        {
            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_LEVEL_TAG, "Update");
            int biomeTypicalCount = BiomeTypicalCount;
            // Both run-level containers are emptied and every matching level is re-added, so a
            // level that stops matching is dropped.
            m_RunLevelDataContainer.Clear();
            m_RunLevelPartyDataContainer.Clear();
            IEnumerable<RunLevelDefinition> runLevelDefinitions = SingletonMonoBehaviour<Library<string, RunLevelDefinition>>.Instance.GetLibraryElements(runLevelDefinition =>
            {
                bool success = true;

                success &= runLevelDefinition.GetIsUnlocked();

                // A bound of 0 means no bound on that side. With a minimum of 2 and a maximum of
                // 4, typical counts 2 to 4 match and 5 does not. Several levels can match and all
                // of them stack.
                if (runLevelDefinition.m_NumberOfTypicalBiomesMin > 0)
                {
                    success &= biomeTypicalCount >= runLevelDefinition.m_NumberOfTypicalBiomesMin;
                }

                if (runLevelDefinition.m_NumberOfTypicalBiomesMax > 0)
                {
                    success &= biomeTypicalCount <= runLevelDefinition.m_NumberOfTypicalBiomesMax;
                }

                return success;
            });

            foreach (RunLevelDefinition runLevelDefinition in runLevelDefinitions)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_LEVEL_TAG, "Current Run Level - [" + runLevelDefinition.m_Id + "]");
                m_RunLevelDataContainer.AddChild(runLevelDefinition.RunDataContainer);
                m_RunLevelPartyDataContainer.AddChild(runLevelDefinition.PartyDataContainer);
            }
        }

        private void CombatEnd()
        {
            AnalyticsCombatEndEvent combatEndEvent = new AnalyticsCombatEndEvent();
            // Sends the round count and combat context, plus the counter and GUID from
            // CombatStart, so analytics can pair start and end.
            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, string.Format("Combat End: {0} Rounds", m_RoundCount));
            combatEndEvent.AddBodyData("RoundCount", m_RoundCount);
            LogCombat(combatEndEvent);
            combatEndEvent?.LogCurrentBiomeName();
            combatEndEvent?.LogBattleConfiguration();
            combatEndEvent?.LogDeathblowCounts();
            combatEndEvent?.AddBodyData("CombatGuid", m_CombatGuid);
            combatEndEvent?.AddBodyData("CombatCounter", m_CombatCount);
            combatEndEvent?.AddBodyData("NodeType", SingletonMonoBehaviour<RunBhv>.Instance.RunManager.LastReachedNodeTypeName);
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.SendEvent(combatEndEvent);
        }

        public void LogBiome(BiomeType biomeType, bool forceStartDate = false)
        {
            AnalyticsBiomeStartEvent biomeStartEvent = new AnalyticsBiomeStartEvent();
            // Version and date are logged only while no TYPICAL biome is in the history, or when a
            // caller forces it.
            if (BiomeTypicalCount == 0 || forceStartDate)
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, string.Format("Started Date: {0}/{1}/{2}, Version:{3}",
                    DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, VersionInfoUtils.GetVersionNumber()));
                biomeStartEvent?.AddBodyData("Version",VersionInfoUtils.GetVersionNumber());
            }

            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, string.Format("Biome Start: {0}", biomeType));
            biomeStartEvent?.AddBodyData("BiomeType", biomeType.ToString());
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.SendEvent(biomeStartEvent);
        }

        private void InnStart()
        {
            AnalyticsInnStartEvent innStartEvent = new AnalyticsInnStartEvent();
            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, "Inn Start");
            LogInn(innStartEvent);
            // The inn counter is pre-incremented, so the first inn reports 1; InnEnd sends the
            // same GUID and counter.
            m_InnGuid = Guid.NewGuid();
            innStartEvent?.AddBodyData("InnGuid", m_InnGuid);
            innStartEvent?.AddBodyData("InnCounter", ++m_InnCount);
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.SendEvent(innStartEvent);
        }

        private void LogNode(NodeType nodeType)
        {
            AnalyticsNodeReachedEvent nodeEvent = new AnalyticsNodeReachedEvent();
            // Reports the node count before HandleEventReachedNode raises it, together with biome
            // counts and a snapshot of party, affinity, trinkets, inventory and run values.
            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, string.Format("Node: {0} Reached:{1}", m_NodeCount, nodeType.GetName()));
            nodeEvent.AddBodyData("NodeType", nodeType.GetName());
            nodeEvent.AddBodyData("NodeCount", m_NodeCount);
            nodeEvent.AddBodyData("BiomeCount", BiomeCount);
            nodeEvent.AddBodyData("TypicalBiomeCount", BiomeTypicalCount);
            nodeEvent.AddBodyData("HeroUpgradePoints", SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(RunValueType.HERO_UPGRADE_POINTS));
            LogTime(nodeEvent);
            LogParty(nodeEvent);
            LogAffinity(nodeEvent);
            LogTrinkets(nodeEvent);
            LogInventory(nodeEvent);
            LogRunValues(nodeEvent);
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.LogCachedData(nodeEvent);
            nodeEvent.LogCurrentBiomeName();
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.SendEvent(nodeEvent);
        }

        private void InnEnd()
        {
            AnalyticsInnEndEvent innEndEvent = new AnalyticsInnEndEvent();
            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, "Inn End");
            LogInn(innEndEvent);
            // Each skill-upgrade and consumed-item record is added to the event and then cleared,
            // so the next inn visit starts from empty records.
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.AddSkillUpgradedInfo(innEndEvent);
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.ClearSkillUpgradeInfo();
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.AddPurchasedItemsInfo(innEndEvent);
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.AddInnItemsConsumedInfo(innEndEvent);
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.ClearInnItemsConsumedInfo();
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.AddStagecoachItemChanges(innEndEvent);
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.ClearStagecoachEquippedItemSnapshot();
            innEndEvent?.AddBodyData("InnGuid", m_InnGuid);
            innEndEvent?.AddBodyData("InnCounter", m_InnCount);
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.SendEvent(innEndEvent);
            SingletonMonoBehaviour<AnalyticsBhv>.Instance.InnEndInventoryAddCheck();
        }

        private void LogParty(AnalyticsTitleEvent analyticsEvent)
        {
            IReadOnlyList<ActorInstance> partyActors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();
            IReadOnlyList<string> quirkTags = RulesManager.GetRules<RunRules>().m_LogQuirkTags;

            analyticsEvent?.StartPartyLog();
            foreach (ActorInstance actorInstance in partyActors)
            {
                // HpPercent is scaled to a percentage before rounding, so 0.456 becomes about 45.6
                // before MathUtils.Round.
                float healthPercent = MathUtils.Round(actorInstance.HpPercent * 100);
                string quirkAmount = "";
                string logStr = "Actor: [" + actorInstance.ActorDataId + "]";
                logStr += "(";
                logStr += string.Format("Hp %:{0}", healthPercent);
                logStr += ", ";
                logStr += string.Format("Stress: {0}", actorInstance.GetStress());
                logStr += ", ";
                // For each configured quirk tag, its instance count is appended, for example
                // "tagA: 2, tagB: 0". With no tags, quirkAmount stays empty and is sent that way.
                if(quirkTags.Count > 0)
                {
                    quirkAmount = "";
                    logStr = logStr == null ? "" : logStr;

                    foreach(string quirkTag in quirkTags)
                    {
                        if (quirkAmount.Length > 0)
                        {
                            quirkAmount += ", ";
                        }
                        int quirkCount = actorInstance.QuirkContainer.GetNumberOfInstancesWithTag(quirkTag);
                        quirkAmount += string.Format("{0}: {1}", quirkTag, quirkCount);
                    }

                    logStr += "Quirks: " + quirkAmount + " ";
                }
                logStr += ")";

                RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, logStr);
                analyticsEvent?.AddActorToPartyLog(actorInstance.ActorDataId, healthPercent, actorInstance.GetStress(), quirkAmount);
            }
            analyticsEvent?.EndPartyLog();
        }

        public BiomeType GetMostRecentBiome()
        {
            // Returns null for an empty history, which callers such as OnGameModeEnterStart check
            // before using it.
            BiomeType mostRecentBiome = null;

            if(m_BiomeHistory.Count > 0)
            {
                mostRecentBiome = m_BiomeHistory.Last();
            }

            return mostRecentBiome;
        }

        private int GetBiomeCount()
        {
            return m_BiomeHistory.Count;
        }

        /// <summary>
        /// Counts history entries of one subtype and skips null entries; BiomeTypicalCount and
        /// BiomeOptionalCount are built on this.
        /// </summary>
        private int GetBiomeCount(BiomeSubType biomeSubType)
        {
            int biomeCount = 0;
            foreach (BiomeType biomeType in m_BiomeHistory)
            {
                if (biomeType != null && biomeType.m_SubType == biomeSubType)
                {
                    biomeCount++;
                }
            }
            return biomeCount;
        }

        public int GetNodeTypeExecutedCountForBiome(NodeType nodeType)
        {
            int count = 0;
            foreach(NodeType executedNodeType in m_BiomeExecutedNodeTypes)
            {
                if(executedNodeType.Equals(nodeType))
                {
                    count++;
                }
            }
            return count;
        }

        public bool GetIsNextBiomeEndBiome()
        {
            bool success = false;
            if(m_Boss!=null && m_Boss.m_EndBiomeType!=null)
            {
                // Only a boss with an end biome can lead to an end biome. It becomes next once the
                // visited TYPICAL count reaches the planned count, for example 3 of 3.
                success = BiomeTypicalCount >= GetRunNumberOfTypicalBiomes();
            }
            return success;
        }

        public int GetRunNumberOfTypicalBiomes()
        {
            int value = 0;
            //We Already Rolled For The Current Biome Set By Overrides//
            if (Singleton<MapGenerationOverridesMgr>.Instance.HasBiomeOverride())
            {
                int numberOfOverrideBiomes = Singleton<MapGenerationOverridesMgr>.Instance.GetNumberOfOverridenBiomes();
                for (int i = 0; i < numberOfOverrideBiomes; i++)
                {
                    BiomeGenerationData biomeGenerationData = Singleton<MapGenerationOverridesMgr>.Instance.GetOverridenBiome(i);
                    if (biomeGenerationData.GetBiomeType().m_SubType == BiomeSubType.TYPICAL)
                    {
                        value++;
                    }
                }
            }
            else
            {
               value = (int)GetStatValue(RunStatType.RUN_GENERATION_NUMBER_OF_TYPICAL_BIOMES);
            }

            return value;
        }

        public bool RollIsOptionalBiomesValid()
        {
            bool success = true;
            // Both checks run before the roll, so the MAP_GEN random stream is drawn from only
            // when the minimum typical count is met and fewer optional biomes than planned typical
            // ones were visited.
            success &= BiomeTypicalCount >= RulesManager.GetRules<RunRules>().m_OptionalBiomeMinBiomeTypicalCount;
            success &= BiomeOptionalCount < GetRunNumberOfTypicalBiomes();
            if (success)
            {
                float chance = GetStatValue(RunStatType.RUN_GENERATION_OPTIONAL_BIOME_CHANCE);
                success &= RandomContainer.CheckValue(RandomIdentifier.MAP_GEN, chance);
            }
            return success;
        }

        public bool GetHasVisitedBiome(BiomeType biomeType)
        {
            return m_BiomeHistory.Contains(biomeType);
        }

        /// <summary>
        /// Calls every time a condition for biome goal completion or failure happens.
        /// </summary>
        private void UpdateBiomeGoalState()
        {
            // Failure is tested before completion, so a count meeting both thresholds ends FAILED.
            // EventBiomeGoalUpdated fires on every call made while IN_PROGRESS, including the call
            // that changes the state.
            if (m_CurrentBiomeGoalState == BiomeGoalState.IN_PROGRESS)
            {
                int biomeGoalCount = GetBiomeGoalCount();

                if(CalculateIsBiomeGoalFailed(biomeGoalCount))
                {
                    m_CurrentBiomeGoalState = BiomeGoalState.FAILED;
                }

                else if(CalculateIsBiomeGoalCompleted(biomeGoalCount))
                {
                    m_CurrentBiomeGoalState = BiomeGoalState.COMPLETED;
                }

                EventBiomeGoalUpdated.Trigger(m_CurrentBiomeGoal, m_CurrentBiomeGoalState);
            }
        }

        public int GetBiomeGoalCount()
        {
            int biomeGoalCount = 0;
            if (m_CurrentBiomeGoal != null)
            {
                // Adds a count for each of the goal's type strings. For NODE_VISITED with strings
                // A and B and executed nodes A, A, B, C, the total is 3. Strings that do not parse
                // for the goal's type add 0.
                foreach (string biomeGoalTypeString in m_CurrentBiomeGoal.TypeStrings)
                {
                    switch (m_CurrentBiomeGoal.m_Type)
                    {
                        case BiomeGoalType.STAGE_COACH_ITEM_EQUIPPED:
                        {
                            ItemSlotType itemSlotType = CustomEnum<ItemSlotType>.Cast(biomeGoalTypeString);
                            if (itemSlotType != null)
                            {
                                DataItemInventory dataItemInventory = SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetSlotInventory(itemSlotType);
                                if (dataItemInventory != null)
                                {
                                    biomeGoalCount += dataItemInventory.GetNumberOfFilledSlots();
                                }
                            }
                            break;
                        }

                        case BiomeGoalType.RUN_VALUE:
                        {
                            RunValueType runValueType = RunValueType.Parse(biomeGoalTypeString);
                            if (runValueType != null)
                            {
                                // NOTE: Rounds to nearest integer value before adding to total. This is typically almost always the desired behavior, but if floating point 
                                // precision is required, the count could be multiplied and rounded as an int to the nearest 2 decimal place value and divided by 100 before adding, etc.
                                biomeGoalCount += MathUtils.RoundToInt(SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(runValueType));
                            }
                            break;
                        }

                        case BiomeGoalType.NODE_VISITED:
                        {
                            NodeType nodeType = CustomEnum<NodeType>.Cast(biomeGoalTypeString);
                            if (nodeType != null)
                            {
                                foreach (NodeType executedNodeType in m_BiomeExecutedNodeTypes)
                                {
                                    if (executedNodeType == nodeType)
                                    {
                                        biomeGoalCount += 1;
                                    }
                                }
                            }
                            break;
                        }

                        case BiomeGoalType.BATTLE_STARTED_SOURCE:
                        {
                            CombatSource combatSource = CustomEnum<CombatSource>.Cast(biomeGoalTypeString);
                            if (combatSource != null)
                            {
                                foreach (CombatSource biomeStartedCombatSource in m_BiomeStartedCombatSources)
                                {
                                    if (biomeStartedCombatSource == combatSource)
                                    {
                                        biomeGoalCount += 1;
                                    }
                                }
                            }
                            break;
                        }

                        case BiomeGoalType.BATTLE_FINISHED_SOURCE:
                        {
                            CombatSource combatSource = CustomEnum<CombatSource>.Cast(biomeGoalTypeString);
                            if (combatSource != null)
                            {
                                foreach (CombatSource biomeCompletedCombatSource in m_BiomeCompletedCombatSources)
                                {
                                    if (biomeCompletedCombatSource == combatSource)
                                    {
                                        biomeGoalCount += 1;
                                    }
                                }
                            }
                            break;
                        }

                        case BiomeGoalType.BATTLE_STARTED_TAG:

                            // Tag goals compare the type string directly with recorded tags; a
                            // battle with two matching tags adds 2.
                            foreach (string biomeStartedCombatTag in m_BiomeStartedCombatTags)
                            {
                                if (biomeStartedCombatTag == biomeGoalTypeString)
                                {
                                    biomeGoalCount += 1;
                                }
                            }
                            break;

                        case BiomeGoalType.BATTLE_FINISHED_TAG:

                            foreach (string biomeCompletedCombatTag in m_BiomeCompletedCombatTags)
                            {
                                if (biomeCompletedCombatTag == biomeGoalTypeString)
                                {
                                    biomeGoalCount += 1;
                                }
                            }
                            break;
                    }
                }
            }
            return biomeGoalCount;
        }

        public bool CalculateIsBiomeGoalCompleted(int biomeGoalCount)
        {
            bool success = false;
            // A goal without a complete threshold is never completed here; CurrentBiomeEnd
            // completes it if it is still in progress.
            if (m_CurrentBiomeGoal != null && m_CurrentBiomeGoal.HasCompleteThreshold)
            {
                success = m_CurrentBiomeGoal.GetIsAtCompleteThreshold(biomeGoalCount);
            }
            return success;
        }

        public bool CalculateIsBiomeGoalFailed(int biomeGoalCount)
        {
            bool success = false;
            if (m_CurrentBiomeGoal != null && m_CurrentBiomeGoal.HasFailThreshold)
            {
                success = m_CurrentBiomeGoal.GetIsAtFailThreshold(biomeGoalCount);
            }
            return success;
        }

        public void AttemptCollectBiomeGoalLoot(UnityAction onFinished = null)
        {
            //Bail if we did not successfully complete the goal or don't have a reward//
            if (m_PreviousCompletedBiomeGoalReward != null && m_PreviousCompletedBiomeGoalReward.LootPreRoll.LootRewards.Count > 0)
            {
                SingletonMonoBehaviour<RunBhv>.Instance.LootManager.AddLoot(m_PreviousCompletedBiomeGoalReward.LootPreRoll.LootRewards, SourceType.BIOME_GOAL, LootReason.BIOME_GOAL, null);
                // Marks the pre-roll looted but keeps the reward field, so
                // IsPreviousBiomeGoalCompleted stays true until the next goal start clears it.
                m_PreviousCompletedBiomeGoalReward.LootPreRoll.SetIsLooted();

                //Value needs to stay null for biome goal//
                CombatSource combatSource = null;

                SingletonMonoBehaviour<RunBhv>.Instance.LootManager.ShowLoot(LootReason.BIOME_GOAL, m_PreviousCompletedBiomeGoalReward.m_BiomeGoalId, combatSource, onFinished, false);
            }
        }

        public void CurrentBiomeGoalStart()
        {
            //DEBUG//
            BiomeGoalDefinition testBiomeGoal = BiomeCalculation.GetTestBiomeGoal();
            if (testBiomeGoal != null)
            {
                m_CurrentBiomeGoal = testBiomeGoal;
            }

            // Test overrides come first, so the override reward is rolled for whichever goal is
            // now current.
            BiomeGoalRewardInstance biomeGoalRewardInstance = BiomeCalculation.GetTestBiomeGoalReward(m_CurrentBiomeGoal);
            if (biomeGoalRewardInstance != null)
            {
                m_CurrentBiomeGoalReward = biomeGoalRewardInstance;
            }


            // Drops the previous biome's completed reward. Collecting it must therefore happen
            // between CurrentBiomeEnd and this call.
            ResetPreviousBiomeGoal();

            if (m_CurrentBiomeGoal != null)
            {
                EventBiomeGoalStarted.Trigger(m_CurrentBiomeGoal, m_CurrentBiomeGoalReward);
                m_CurrentBiomeGoalState = BiomeGoalState.IN_PROGRESS;
                // Evaluated at once, so a goal whose threshold is already met, such as a RUN_VALUE
                // goal, can finish on entry.
                UpdateBiomeGoalState();
            }
        }

        public void CurrentBiomeStartPreGeneration()
        {
            // Layers the biome's stats and the current modifier's run stats and actor buffs;
            // CurrentBiomeEnd removes them all.
            BiomeType mostRecentBiomeType = GetMostRecentBiome();
            if (mostRecentBiomeType != null)
            {
                BiomeDefinition mostRecentBiomeDefinition = SingletonMonoBehaviour<Library<string, BiomeDefinition>>.Instance.GetLibraryElement(mostRecentBiomeType.GetName());
                if (mostRecentBiomeDefinition != null && mostRecentBiomeDefinition.RunDataStats!=null)
                {
                    m_BiomeDataContainer.AddChild(mostRecentBiomeDefinition.RunDataStats);
                }
            }

            //DEBUG//
            BiomeModifierDefinition biomeModifierDefinition = BiomeCalculation.GetTestBiomeModifier();
            if (biomeModifierDefinition != null)
            {
                m_CurrentBiomeModifier = biomeModifierDefinition;
            }
            
            //Biome Modifier Data//
            if(m_CurrentBiomeModifier != null)
            {
                if (m_CurrentBiomeModifier.RunDataStats != null)
                {
                    m_BiomeModifierRunDataContainer.AddChild(m_CurrentBiomeModifier.RunDataStats);
                }

                if (m_CurrentBiomeModifier.ActorDataExternalBuffs != null)
                {
                    m_BiomeModifierActorDataContainer.AddChild(m_CurrentBiomeModifier.ActorDataExternalBuffs);
                }
            }
        }

        public void CurrentBiomeEnd()
        {
            if (m_CurrentBiomeGoal != null)
            {
                //If a biome doesn't have a success threshold, and we are still in the biome goal in progress state, that is technically a win, and isn't checked on as we don't have triggers for biome end//
                if(!m_CurrentBiomeGoal.HasCompleteThreshold && m_CurrentBiomeGoalState == BiomeGoalState.IN_PROGRESS)
                {
                    m_CurrentBiomeGoalState = BiomeGoalState.COMPLETED;
                }

                EventBiomeGoalFinished.Trigger(m_CurrentBiomeGoal, m_CurrentBiomeGoalReward, m_CurrentBiomeGoalState);
            }

            // Only a completed goal with both a goal and a reward keeps the reward for collection
            // at the inn; any other outcome clears the previously kept reward.
            if(m_CurrentBiomeGoalState == BiomeGoalState.COMPLETED)
            {
                if(m_CurrentBiomeGoal != null && m_CurrentBiomeGoalReward != null)
                {
                    m_PreviousCompletedBiomeGoalReward = m_CurrentBiomeGoalReward;
                }
            }
            else
            {
                ResetPreviousBiomeGoal();
            }
            
            // Resets goal state and biome layers so stats from the finished biome no longer apply
            // during the inn.
            m_CurrentBiomeGoalState = BiomeGoalState.INACTIVE;
            m_CurrentBiomeGoal = null;
            m_CurrentBiomeGoalReward = null;
            m_CurrentBiomeModifier = null;
            
            m_BiomeDataContainer.Clear();
            m_BiomeModifierRunDataContainer.Clear();
            m_BiomeModifierActorDataContainer.Clear();
        }

        public void ResetPreviousBiomeGoal()
        {
            m_PreviousCompletedBiomeGoalReward = null;
        }

        public BiomeGoalDefinition GetCurrentBiomeGoal()
        {
            return m_CurrentBiomeGoal;
        }

        private void LogCombat(AnalyticsTitleEvent combatEvent)
        {
            // Shared snapshot for combat events. LogInn below adds trinkets and inventory to the
            // same set.
            LogTime(combatEvent);
            LogParty(combatEvent);
            LogAffinity(combatEvent);
            LogRunValues(combatEvent);
        }

        private void LogInn(AnalyticsTitleEvent innEvent)
        {
            LogTime(innEvent);
            LogParty(innEvent);
            LogAffinity(innEvent);
            LogTrinkets(innEvent);
            LogInventory(innEvent);
            LogRunValues(innEvent);
        }

        private void LogBattleModifier(AnalyticsTitleEvent analyticsEvent)
        {
            // Sends "none" when no battle modifier is active.
            string logString = "none";
            if (SingletonMonoBehaviour<CombatBhv>.Instance.CurrentBattleModifier != null)
            {
                logString = SingletonMonoBehaviour<CombatBhv>.Instance.CurrentBattleModifier.m_Id;
            }

            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, "Combat Modifier: " + logString);
            analyticsEvent?.AddBodyData("CombatModifier", logString);
        }

        private void LogBattleConfiguration(AnalyticsTitleEvent analyticsEvent)
        {
            string logString = "none";
            if (SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.CurrentBattleConfiguration != null)
            {
                logString = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.CurrentBattleConfiguration.m_Id;
            }

            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, "Combat Configuration: " + logString);
            analyticsEvent?.LogBattleConfiguration();
        }

        private void LogTime(AnalyticsTitleEvent analyticsEvent)
        {
            // Elapsed run time is the carried-in total plus this session's Time.time, so it keeps
            // growing across save and load.
            float time = m_sessionStartTime + Time.time;
            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, string.Format("Time Elapsed: {0} seconds", MathUtils.Round(time)));
            LogTimeToAnalytics(analyticsEvent);
        }

        public void LogTimeToAnalytics(AnalyticsTitleEvent analyticsEvent)
        {
            float time = m_sessionStartTime + Time.time;
            analyticsEvent?.AddBodyData("ElapsedTime", time);
        }

        private void LogAffinity(AnalyticsTitleEvent analyticsEvent)
        {
            int connectionAmount = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetNumberOfConnections();
            // With no affinity connections, nothing is logged and the analytics event is left
            // untouched.
            if (connectionAmount <= 0) return;


            for (int i = 0; i < connectionAmount; i++)
            {
                AffinityConnection affinityConnection = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetConnectionAtIndex(i);
                if (affinityConnection != null)
                {
                    // Each connection names two actor GUIDs that are looked up in the actor
                    // library. The log shows the relationship id when one exists or is pending,
                    // and otherwise the leaning.
                    string actorDataId1 = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(affinityConnection.ActorGuids[0]).ActorDataId;
                    string actorDataId2 = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(affinityConnection.ActorGuids[1]).ActorDataId;
                    string affinityString = affinityConnection.GetHasRelationship() ? affinityConnection.GetPendingOrCurrentRelationship().m_Id : affinityConnection.GetLeaning().ToString();

                    RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, "Affinities: " + actorDataId1 + "/" + actorDataId2 + " " + affinityString);
                }
            }

            analyticsEvent?.LogAffinity();
        }

        private void LogTrinkets(AnalyticsTitleEvent analyticsEvent)
        {
            int amountTrinkets = 0;
            IReadOnlyList<ActorInstance> partyActors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();
            foreach(ActorInstance actorInstance in partyActors)
            {
                // Totals filled trinket slots across the party, for example 2 + 1 + 0 = 3, and
                // reports the stage coach items separately.
                amountTrinkets+=actorInstance.GetTrinketInventory().GetNumberOfFilledSlots();
            }
            analyticsEvent.LogEquippedTrinkets(partyActors);

            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, string.Format("Trinkets Equipped: {0}", amountTrinkets));
            analyticsEvent?.AddBodyData("NumTrinketsEquipped", amountTrinkets);
            RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, string.Format("Stage Coach Trinkets Equipped: {0}",
                SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetNumberOfStageCoachItemsEquipped()));
            analyticsEvent?.AddBodyData("StageCoachTrinketsEquipped",
                SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetNumberOfStageCoachItemsEquipped());
        }

        private void LogInventory(AnalyticsTitleEvent analyticsEvent)
        {
            
            IReadOnlyList<string> itemIds =    RulesManager.GetRules<RunRules>().m_LogItemIds;
            // Only item ids configured in RunRules are logged. An empty list skips the inventory
            // section, and unknown ids log an error without stopping the loop.
            if (itemIds.Count <= 0) return;

            analyticsEvent?.StartInventoryLog();
            foreach (string itemId in itemIds)
            {
                ItemDefinition itemDefinition = SingletonMonoBehaviour<Library<string, ItemDefinition>>.Instance.GetLibraryElement(itemId);
                if (itemDefinition != null)
                {
                    int itemQty = SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory.GetItemQty(itemDefinition);

                    RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, string.Format("{0}: {1}", itemId, itemQty));
                    if (itemQty > 0)
                    {
                        analyticsEvent?.AddInventoryItem(itemId, itemQty);
                    }
                }

                else
                {
                    Debug.LogErrorFormat("Run Log: Has invalid log item id {0}", itemId);
                }
            }
            analyticsEvent?.EndInventoryLog();
        }

        private void LogRunValues(AnalyticsTitleEvent analyticsEvent)
        {
            // Walks every run value by index from 0 to COUNT, adding each under its own name.
            int numEntries = RunValueType.COUNT;
            for (int i = 0; i < numEntries; ++i)
            {
                RunValueType runValueType = CustomEnum<RunValueType>.Cast(i);
                float runValue = SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetValue(runValueType);
                RedDebug.Log(TextBasedEditorPrefsBaseType.RUN_TAG, string.Format("{0}:{1}", runValueType.GetName(), runValue));
                analyticsEvent?.AddBodyData(runValueType.GetName(), runValue);
            }
        }

        public void IncrementBanterCount(bool isTickTrigger)
        {
            // Called from outside to record a banter outcome; HandleEventReachedNode resets both
            // counts at each node.
            if(isTickTrigger)
            {
                m_BanterTickTriggerCount++;
            }
            else
            {
                m_BanterActOutCount++;
            }
        }

        public bool GetIsBanterTickTrigger()
        {
            bool success = false;
            // The always-act-out pref takes precedence over always-tick. Without either pref, a
            // tick trigger is rolled only while fewer than the rule's limit have happened at this
            // node.
            if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.AFFINITY_BANTER_ALWAYS_ACT_OUT))
            {
                success = false;
            }
            else if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.AFFINITY_BANTER_ALWAYS_TICK_TRIGGER))
            {
                success = true;
            }
            else
            {
                DrivingRules drivingRules = RulesManager.GetRules<DrivingRules>();
                if (m_BanterTickTriggerCount < drivingRules.m_banterTickTriggerLimit)
                {
                    success = RandomContainer.CheckValue(RandomIdentifier.BANTER, drivingRules.m_banterTickTriggerChance);
                }
            }
            return success;
        }

        private void ClearAppliedNodeEffects()
        {
            m_HasAppliedBeforeNodeEffects = false;
            m_HasAppliedAfterNodeEffects = false;
        }

        private void ApplyNodeEffects(NodeType nodeType, ActorDataEffectType actorDataEffectType)
        {
            // The node name is passed as a condition source; before-node and after-node calls pass
            // a null node type. The effects summed over the whole run tree are applied for the
            // given trigger type.
            ConditionCalculation.Input conditionInput = new ConditionCalculation.Input(SourceType.NODE, nodeType?.GetName());

            ActorDataEffects actorDataEffects = m_RunDataContainer.GetDataContainerSum<ActorDataEffects>(null, null);

            EffectApply.Apply(new Input<SourceDefinition<EffectDefinition>>(conditionInput), actorDataEffects, actorDataEffectType);
        }

        private void TryApplyBeforeNodeEffects()
        {
            // The flag is set before applying, so a second call in the same stretch does nothing;
            // the completed-node handler clears it.
            if (!m_HasAppliedBeforeNodeEffects)
            {
                m_HasAppliedBeforeNodeEffects = true;
                ApplyNodeEffects(null, ActorDataEffectType.NODE_BEFORE);
            }
        }

        private void TryApplyAfterNodeEffects()
        {
            if (!m_HasAppliedAfterNodeEffects)
            {
                m_HasAppliedAfterNodeEffects = true;
                ApplyNodeEffects(null, ActorDataEffectType.NODE_AFTER);
            }
        }

        public DateTime GetRunStartTimestamp()
        {
            // The first query after construction, or any query while the stamp is in the future,
            // stores the current UTC time.
            if (m_runStartTimestamp > DateTime.UtcNow)
            {
                m_runStartTimestamp = DateTime.UtcNow;
            }

            return m_runStartTimestamp;
        }

        public static float GetEditorSafeRunStatValue(RunStatType runStatType, string subStatKey = null)
        {
            // In edit mode no RunBhv exists, so the stat type's base value is returned in place of
            // the run sum.
            if (EditorApplicationUtils.IN_EDIT_MODE)
            {
                return runStatType.m_BaseValue;
            }

            return SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(runStatType, subStatKey);
        }

        private void OnUpdateBoss()
        {
            // Clearing first means a null boss or one without RunDataStats leaves the boss
            // container empty.
            m_BossDataContainer.Clear();

            if (m_Boss != null)
            {
                if (m_Boss.RunDataStats != null)
                {
                    m_BossDataContainer.AddChild(m_Boss.RunDataStats);
                }
            }
        }

        public bool GetDoesNodeCountApplyNodeDoomEffects(int nodeCount)
        {
            bool success = false;
            // Intervals of 0 or less turn doom effects off. For an interval of 4, counts 4 and 8
            // match. A count of 0 also satisfies the modulo test.
            int numberOfNodesPerDoomApplication = (int)GetStatValue(RunStatType.DOOM_EFFECT_NUMBER_OF_NODES);
            if (numberOfNodesPerDoomApplication > 0)
            {
                if (nodeCount == numberOfNodesPerDoomApplication ||
                    nodeCount % numberOfNodesPerDoomApplication == 0)
                {
                    success = true;
                }
            }
            return success;
        }

        public int GetAcademicsHonorariumScore()
        {
            // Scores 1 only when the current profile has never beaten this boss, its honorarium
            // count is below the boss's limit, and at least one TYPICAL biome was visited.
            int score = 0;
            if (m_Boss != null)
            {
                ProfileInstance profileInstance = SingletonMonoBehaviour<ProfileBhv>.Instance.GetCurrentProfile();
                if (profileInstance.GetBossVictoryCount(m_Boss.m_Id) == 0 &&
                    profileInstance.GetBossAcademicsHonorariumCount(m_Boss.m_Id) < m_Boss.m_AcademicsHonorariumLimit &&
                    BiomeTypicalCount >0)
                {
                    score = 1;
                }
            }

            return score;
        }
        #endregion Game Mode Events

        #region Gets

        /// <summary>
        /// Returns the live root container; callers that add children to it change every run stat
        /// sum.
        /// </summary>
        public DataContainer RunData
        {
            get
            {
                return m_RunDataContainer;
            }
        }

        public DataContainer ActorData
        {
            get
            {
                return m_ActorDataContainer;
            }
        }

        public DataContainer PartyData
        {
            get
            {
                return m_PartyDataContainer;
            }
        }

        public DataContainer RunLevelPartyDataContainer
        {
            get
            {
                return m_RunLevelPartyDataContainer;
            }
        }

        /** WARNING: Should never be updated outside of the event handlers.*/
        public int NodeCount
        {
            get
            {
                return m_NodeCount;
            }
        }

        /** WARNING: Should never be updated outside of the event handlers.*/
        public int BiomeCount
        {
            get
            {
                // Counts every history entry of any subtype, including test ids added in
                // InitPostLoad.
                return GetBiomeCount();
            }
        }

        public int BiomeTypicalCount
        {
            get
            {
                return GetBiomeCount(BiomeSubType.TYPICAL);
            }
        }

        public int BiomeOptionalCount
        {
            get
            {
                return GetBiomeCount(BiomeSubType.OPTIONAL);
            }
        }

        /** WARNING: Should never be updated outside of the event handlers.*/
        public int CombatCount
        {
            get
            {
                return m_CombatCount;
            }
        }

        /** WARNING: Should never be updated outside of the event handlers.*/
        public int InnCount
        {
            get
            {
                return m_InnCount;
            }
        }

        /** WARNING: Should never be updated outside of the event handlers.*/
        public int HeroPointCount
        {
            get
            {
                return m_HeroPointCount;
            }
        }

        /** WARNING: Should never be updated outside of the event handlers.*/
        public int DoomResetCount
        {
            get
            {
                return m_DoomResetCount;
            }
        }

        public string LastReachedNodeTypeName
        {
            get
            {
                // Reports "Unknown" until a node has been reached in this run.
                if (m_LastReachedNodeType == null)
                {
                    return "Unknown";
                }
                return m_LastReachedNodeType.GetName();
            }
        }

        public NodeType LastReachedNodeType
        {
            get
            {
                return m_LastReachedNodeType;
            }
        }

        public BiomeGoalDefinition CurrentBiomeGoal
        {
            get
            {
                return m_CurrentBiomeGoal;
            }
        }

        public BiomeGoalState CurrentBiomeGoalState
        {
            get
            {
                return m_CurrentBiomeGoalState;
            }
        }

        public BiomeGoalRewardInstance CurrentBiomeGoalReward
        {
            get
            {
                return m_CurrentBiomeGoalReward;
            }
        }

        public BiomeModifierDefinition CurrentBiomeModifier
        {
            get
            {
                return m_CurrentBiomeModifier;
            }
        }

        public BossDefinition Boss
        {
            get
            {
                return m_Boss;
            }
        }
        #endregion Gets

        public bool IsPreviousBiomeGoalCompleted
        {
            get
            {
                // True from a completed biome end until the next goal start or a biome end that is
                // not completed; looting does not clear it.
                return m_PreviousCompletedBiomeGoalReward != null;
            }
        }
    }
}
