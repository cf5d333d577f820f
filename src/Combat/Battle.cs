/*
 * Runs one battle as a set of cooperating systems for teams, tracking, turn order, conditions,
 * skill calculation and the state machine, built in dependency order and driven through a shared
 * list. A battle is either created from BattleParameters or loaded from JSON, and both paths
 * finish in PostCreate, which reads the current combat scenario from RunBhv. Update advances the
 * state machine around stress and bark trigger processing. When the end conditions or game over
 * are met, BattleEnd builds the result, grants loot, destroys the systems and raises the result
 * event.
 */
using Assets.Code.Combat;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.BattleModifier;
using Assets.Code.Combat.Events;
using Assets.Code.Game;
using Assets.Code.Map;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Stress;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Assets.Code.Combat
{
    public class Battle : IJsonSerializable
    {
        /// <summary>
        /// Systems are excluded from per-field serialization because ToJson and the JSON
        /// constructor save and load each one under its own json id.
        /// </summary>
        [DontSerializeToJson]
        private bool m_IsActive = false;

        [DontSerializeToJson]
        private List<IBattleSystem> m_BattleSystems;

        [DontSerializeToJson]
        private BattleTeams m_BattleTeams;
        [DontSerializeToJson]
        private BattleTracking m_BattleTracking;
        [DontSerializeToJson]
        private BattleTurnOrder m_BattleTurnOrder;
        [DontSerializeToJson]
        private BattleConditions m_BattleConditions;
        [DontSerializeToJson]
        private SkillCalculation m_BattleSkillCalculation;
        [DontSerializeToJson]
        private BattleStateMachine m_BattleStateMachine;

        /// <summary>
        /// Set only by the parameter constructor. Unlike the system fields, it is left to per-field
        /// serialization.
        /// </summary>
        public readonly BattleModifierDefinition m_BattleModifier;

        /// <summary>
        /// Each system receives the ones built before it, so this order cannot be rearranged
        /// freely. The list order is also the order used for PostCreate, Destroy, saving and
        /// loading.
        /// </summary>
        public Battle()
        {
            m_BattleSystems = new List<IBattleSystem>();

            m_BattleTeams = new BattleTeams();
            m_BattleSystems.Add(m_BattleTeams);

            m_BattleTracking = new BattleTracking(m_BattleTeams);
            m_BattleSystems.Add(m_BattleTracking);

            m_BattleTurnOrder = new BattleTurnOrder(m_BattleTeams);
            m_BattleSystems.Add(m_BattleTurnOrder);

            m_BattleConditions = new BattleConditions(m_BattleTeams, m_BattleTurnOrder);
            m_BattleSystems.Add(m_BattleConditions);

            m_BattleSkillCalculation = new SkillCalculation(m_BattleTeams, m_BattleTurnOrder, m_BattleTracking);
            m_BattleSystems.Add(m_BattleSkillCalculation);

            m_BattleStateMachine = new BattleStateMachine(m_BattleTeams, m_BattleTurnOrder, m_BattleSkillCalculation, m_BattleConditions);
            m_BattleSystems.Add(m_BattleStateMachine);
        }

        public Battle(BattleParameters battleParameters) : this()
        {
            m_BattleModifier = battleParameters.m_BattleModifierDefinition;
            // Create runs in a fixed order that differs from construction: conditions are created
            // after skill calculation here, although they are built before it.
            m_BattleTeams.Create(battleParameters.m_BattleTeamParameters, m_BattleModifier);
            m_BattleTracking.Create();
            m_BattleTurnOrder.Create(battleParameters.m_BattleTurnOrderParameters);
            m_BattleSkillCalculation.Create();
            m_BattleConditions.Create();
            m_BattleStateMachine.Create();
            PostCreate(isLoad: false);
        }

        private void PostCreate(bool isLoad)
        {
            // RunBhv's CombatScenarioData must already hold the current battle configuration,
            // because every system is given it here. m_IsActive turns true only after all systems
            // have run.
            foreach(IBattleSystem battleSystem in m_BattleSystems)
            {
                battleSystem.PostCreate(SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.CurrentBattleConfiguration, SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.m_LoadedFrom, isLoad);
            }
            m_IsActive = true;
        }

        public void Destroy(BattleResult battleResult)
        {
            // Systems may receive a null result, as BattleExit passes. Clearing the list means a
            // second Destroy reaches no systems, although the system fields still refer to them.
            foreach (IBattleSystem battleSystem in m_BattleSystems)
            {
                battleSystem.Destroy(battleResult);
            }
            m_BattleSystems.Clear();
            m_IsActive = false;
        }

        public Battle(JToken data) : this()
        {
            // Per-field data is applied first, and then each system with a non-null json id loads
            // from the object stored under that key. A system whose key is missing or not an
            // object logs an error and keeps its freshly constructed state, since Create is never
            // called on this path.
            JsonSerializationUtils.PerFieldApplyTo(this, data);

            foreach (IBattleSystem battleSystem in m_BattleSystems)
            {
                string jsonId = battleSystem.GetJsonId();
                if (jsonId != null)
                {
                    if (data[jsonId] is JObject jsonBattleSystemData)
                    {
                        battleSystem.LoadFromJson(jsonBattleSystemData);
                    }
                    else
                    {
                        UnityEngine.Debug.LogErrorFormat("Battle: Save missing data for battle system {0}", jsonId);
                    }
                }
            }
            PostCreate(isLoad: true);
        }

        public JToken ToJson()
        {
            JObject data = JsonSerializationUtils.PerFieldToJson(this) as JObject;

            foreach (IBattleSystem battleSystem in m_BattleSystems)
            {
                string jsonId = battleSystem.GetJsonId();
                if (jsonId != null)
                {
                    // JObject.Add throws if the key already exists, so json ids must be unique and
                    // must not clash with a per-field property name.
                    data.Add(jsonId, battleSystem.SaveToJson());
                }
            }
     
            return data;
        }

        /// <summary>
        /// pauseOnStateMask is passed straight to the state machine, and the default of 0 is
        /// forwarded unchanged.
        /// </summary>
        public void Update(int pauseOnStateMask = 0)
        {
            BattleState state = m_BattleStateMachine.GetState();
            bool updateStateMachine = true;

            if (state.m_IsValidForStressTriggersProcess)
            {
                // While AttemptProcessTrigger returns true, the state machine is skipped for that
                // update, which also postpones the end check.
                updateStateMachine = !SingletonMonoBehaviour<RunBhv>.Instance.StressManager.AttemptProcessTrigger();
            }

            if (state.m_IsValidForBarkTriggersProcess)
            {
                // Barks need to process every update even if stress triggers are processing to flag for removal
                SingletonMonoBehaviour<RunBhv>.Instance.BarkManager.AttemptProcessTrigger();
            }

            if (updateStateMachine)
            {
                m_BattleStateMachine.Update(pauseOnStateMask);
                // The end check runs only in states that allow it, so a met condition or game over
                // waits until such a state is reached.
                if (m_BattleStateMachine.GetIsStateValidForEnd())
                {
                    if (m_BattleConditions.CheckForEnd() || SingletonMonoBehaviour<RunBhv>.Instance.GameManager.IsGameOver())
                    {
                        BattleEnd();
                    }
                }
            }
        }

        public bool GetIsActive()
        {
            return m_IsActive;
        }

        public bool AttemptRetreat()
        {
            bool retreated = false;

            // The chance comes from the run's RETREAT_CHANCE stat and is rolled on the COMBAT
            // random stream, and the debug pref forces success. The event flag is true when the
            // scenario has more than one battle configuration: 3 configurations give true, 1 gives
            // false.
            float retreatRate = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue(Assets.Code.Run.RunStatType.RETREAT_CHANCE);
            if (RandomContainer.CheckValue(RandomIdentifier.COMBAT, retreatRate) || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_RETREAT))
            {
                EventBattleRetreat.Trigger(SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData.BattleConfigurations.Count > 1);
                retreated = true;
            }
            else
            {
                EventBattleRetreatFailed.Trigger();
            }

            return retreated;
        }

        public void ForceEnd(bool isForceComplete)
        {
            // This does not call BattleEnd; the battle only finishes through the end check in
            // Update.
            m_BattleConditions.ForceEnd(isForceComplete);
        }

        private void BattleEnd()
        {
            CombatScenarioData combatScenarioData = SingletonMonoBehaviour<RunBhv>.Instance.CombatScenarioData;
            // The result is built before Destroy because it reads m_BattleConditions and
            // m_BattleTracking while those systems are still live. The result event is raised
            // last, after m_IsActive has become false.
            var battleResult = new BattleResult(combatScenarioData.BattleConfigurations, 
                combatScenarioData.CurrentBattleConfigurationIndex, 
                combatScenarioData.AdditionalBattleConfiguration,
                combatScenarioData.LootPreRolls, 
                m_BattleConditions, 
                m_BattleTracking, 
                combatScenarioData.m_LoadedFrom,
                combatScenarioData.StartingPartyActorGuids,
                combatScenarioData.m_StoryChoice,
                combatScenarioData.m_StoryActorDataId);

            //Loot
            if (battleResult.m_LootRewards != null)
            {
                SingletonMonoBehaviour<RunBhv>.Instance.LootManager.AddLoot(battleResult.m_LootRewards, SourceType.COMBAT, battleResult.m_LootReason,
                  battleResult.m_LootReasonId);
            }
            Destroy(battleResult);
            EventBattleResult.Trigger(battleResult);
        }

        // this is a complete invalid battle, we didnt end it the right away, force it to end
        public void BattleExit()
        {
            // With a null result, no loot is granted and no result event is raised.
            Destroy(null);
        }

        public bool GetHasCurrentActor()
        {
            return m_BattleTurnOrder.GetCurrentActor() != null;
        }

        public BattleState CurrentBattleState
        {
            get
            {
                return m_BattleStateMachine.GetState();
            }
        }

        public BattleState NextBattleState
        {
            get
            {
                return m_BattleStateMachine.GetNextState();
            }
        }

        public bool IsInFreeAction
        {
            get
            {
                return m_BattleSkillCalculation.GetIsInFreeAction();
            }
        }

        /// <summary>
        /// This property and GetCurrentActorGuid read the same value from turn order.
        /// </summary>
        public uint CurrentActorGuid { get { return m_BattleTurnOrder.GetCurrentActorActorGuid(); } }
        public uint GetCurrentActorGuid()
        {
            return m_BattleTurnOrder.GetCurrentActorActorGuid();
        }

        public int CurrentRound { get =>  m_BattleTurnOrder.GetRound(); }

        public int GetCurrentActorTeamIndex()
        {
            // Needs a current actor, so callers should check GetHasCurrentActor first.
            return m_BattleTurnOrder.GetCurrentActor().TeamIndex;
        }

        /// <summary>
        /// Falls back to 0 when m_BattleTracking is null; the lookups below follow the same guard
        /// pattern.
        /// </summary>
        public int GetHitSkillIdCount(string skillId)
        {
            int hitSkillIdCount = 0;
            if (m_BattleTracking != null)
            {
                hitSkillIdCount = m_BattleTracking.GetHitSkillIdCount(skillId);
            }
            return hitSkillIdCount;
        }

        public bool IsPartyInBattle => m_BattleTeams.GetIsPartyInBattle();

        public int GetActorStatusCountForBattle(uint actorGuid, Assets.Code.Actor.ActorStatusType actorStatusType)
        {
            int statusCount = 0;
            if (m_BattleTracking != null)
            {
                statusCount = m_BattleTracking.GetActorStatusCountForBattle(actorGuid, actorStatusType);
            }
            return statusCount;
        }

        public IReadOnlyList<string> GetKilledActorDataIds()
        {
            // Returns null rather than an empty list when tracking is absent, so callers must
            // check for null.
            IReadOnlyList<string> killedActorDataIds = null;
            if (m_BattleTracking != null)
            {
                killedActorDataIds = m_BattleTracking.KilledActorDataIds;
            }
            return killedActorDataIds;
        }

        public int GetNumberOfTeams()
        {
            int numberOfTeams = 0;
            if (m_BattleTeams != null)
            {
                numberOfTeams = m_BattleTeams.GetNumberOfTeams();
            }
            return numberOfTeams;
        }
    }
}
