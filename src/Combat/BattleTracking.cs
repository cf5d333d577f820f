/*
 * Records what happens during one battle by listening to combat events, and keeps per-round stall
 * bookkeeping. PostCreate subscribes the handlers and Destroy unsubscribes them. Between those
 * calls, finalized skills feed per-skill hit counts, the latest skill's affinity histories and the
 * hero actors that acted or invalidated this round. Deaths feed loot ids and killed actor ids, and
 * status activations feed per-actor tallies. Round start and end events drive StartStallRound and
 * EndStallRound, which use configuration, rules, team makeup and the round's invalidation ratio to
 * decide whether to trigger a stall event.
 */
namespace Assets.Code.Combat
{
    using Assets.Code.Actor;
    using Assets.Code.Actor.Events;
    using Assets.Code.Affinity;
    using Assets.Code.Combat.BattleConfiguration;
    using Assets.Code.Combat.Events;
    using Assets.Code.Events;
    using Assets.Code.Library;
    using Assets.Code.Run;
    using Assets.Code.Rules;
    using Assets.Code.Skill.Events;
    using static Assets.Code.Skill.SkillCalculation;
    using Assets.Code.Utils;
    using Assets.Code.Utils.Serialization;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using RedExternal;

    public class BattleTracking : IBattleSystem
    {
        /// <summary>
        /// Returned by GetJsonId to name this system's saved JSON data.
        /// </summary>
        public const string JSON_ID = "battle_tracking";

        /// <summary>
        /// Supplied by the constructor and read only by GetIsRoundStall to walk every team's
        /// actors.
        /// </summary>
        [DontSerializeToJson]
        private BattleTeams m_BattleTeams;

        /// <summary>
        /// Per-attacker damage record: a running damage-percent total per target for the whole
        /// battle, plus per-turn lists of target guids that ClearLastActorGuids resets.
        /// </summary>
        private class ActorDamageCount
        { 
            public readonly uint m_ActorGuid;
            
            // total health damage percent dealt by this actor, per target actor.
            private Dictionary<uint, float> m_TotalHealthDamagePercentDictionary;

            // list of actors that were attacked by this actor last turn
            private List<uint> m_LastAttackActorGuids;

            // list of actors that were crit by this actor last turn
            private List<uint> m_LastCritActorGuids;

            /// <summary>
            /// Targets this actor killed last turn, filled when a result reports IsKill.
            /// </summary>
            private List<uint> m_LastKillActorGuids;

            /// <summary>
            /// Targets that this actor's results sent into death's door last turn.
            /// </summary>
            private List<uint> m_LastEnterDeathsDoorActorGuids;

            public ActorDamageCount()
            {
                m_TotalHealthDamagePercentDictionary = new Dictionary<uint, float>();
                m_LastAttackActorGuids = new List<uint>();
                m_LastCritActorGuids = new List<uint>();
                m_LastKillActorGuids = new List<uint>();
                m_LastEnterDeathsDoorActorGuids = new List<uint>();
            }

            /// <summary>
            /// Chains to the parameterless constructor so every collection exists before the
            /// readonly guid is assigned; the parameterless form leaves the guid at 0.
            /// </summary>
            public ActorDamageCount(uint actorGuid)
                : this()
            {
                this.m_ActorGuid = actorGuid;
            }

            /// <summary>
            /// Empties only the per-turn lists; the damage totals keep accumulating across turns.
            /// </summary>
            public void ClearLastActorGuids()
            {
                m_LastAttackActorGuids.Clear();
                m_LastCritActorGuids.Clear();
                m_LastKillActorGuids.Clear();
                m_LastEnterDeathsDoorActorGuids.Clear();
            }

            /// <summary>
            /// Folds one result into the record. Its health damage percent goes into the target's
            /// running total and the target is appended to the attack list. The target also goes
            /// into the crit, kill and death's-door lists when the result says so. A target hit
            /// twice in a turn appears twice in each list it qualifies for.
            /// </summary>
            public void AddDamagingResult(ActorResult actorResult)
            {
                m_TotalHealthDamagePercentDictionary.AddValue(actorResult.m_TargetActorGuid, actorResult.HealthDamagePercent);

                m_LastAttackActorGuids.Add(actorResult.m_TargetActorGuid);

                if (actorResult.IsCrit)
                {
                    m_LastCritActorGuids.Add(actorResult.m_TargetActorGuid);
                }

                if (actorResult.IsKill)
                {
                    m_LastKillActorGuids.Add(actorResult.m_TargetActorGuid);
                }

                if (actorResult.IsEnteringDeathsDoor)
                {
                    m_LastEnterDeathsDoorActorGuids.Add(actorResult.m_TargetActorGuid);
                }
            }

            public float GetTotalHealthDamagePercent(uint actorGuid)
            {
                return m_TotalHealthDamagePercentDictionary.TryGetValue(actorGuid);
            }

            public IReadOnlyList<uint> LastAttackActorGuids
            {
                get { return m_LastAttackActorGuids; }
            }

            public IReadOnlyList<uint> LastCritActorGuids
            {
                get { return m_LastCritActorGuids; }
            }

            public IReadOnlyList<uint> LastKillActorGuids
            {
                get { return m_LastKillActorGuids; }
            }

            public IReadOnlyList<uint> LastEnterDeathsDoorActorGuids
            {
                get { return m_LastEnterDeathsDoorActorGuids; }
            }
        }

        /// <summary>
        /// Per-actor log of status activations; each activation is appended, so repeats of one type
        /// are kept and counted.
        /// </summary>
        private class ActorStatusCount
        {
            public readonly uint m_ActorGuid;

            private List<ActorStatusType> m_ActorStatusTypes;

            public ActorStatusCount()
            {
                m_ActorStatusTypes = new List<ActorStatusType>();
            }

            public ActorStatusCount(uint actorGuid)
                : this()
            {
                this.m_ActorGuid = actorGuid;
            }

            public void AddActorStatus(ActorStatusType actorStatusType)
            {
                m_ActorStatusTypes.Add(actorStatusType);
            }

            /// <summary>
            /// Linear count of entries equal to the given type, 0 when none were recorded; for
            /// recorded types A, B, A, asking for A returns 2.
            /// </summary>
            public int GetNumberOfActorStatuses(ActorStatusType countActorStatusType)
            {
                int counter = 0;
                foreach (ActorStatusType counter_actorStatusType in m_ActorStatusTypes)
                {
                    if (counter_actorStatusType == countActorStatusType)
                    {
                        counter++;
                    }
                }
                return counter;
            }
        }

        /// <summary>
        /// Loot ids from every death in the battle, in death order, duplicates kept.
        /// </summary>
        private List<string> m_DeathLootIds;
        private List<ActorStatusCount> m_ActorStatusCounts;
        /// <summary>
        /// Data id of each dying actor, one entry per death event.
        /// </summary>
        private List<string> m_KilledActorDataIds;
        /// <summary>
        /// Number of hitting target results per skill id.
        /// </summary>
        private Dictionary<string, int> m_HitSkillIdCounts;

        /// <summary>
        /// Whether stall checks apply at all in this battle; set in PostCreate from the
        /// configuration, it stays false when PostCreate gets no configuration.
        /// </summary>
        [DontSerializeToJson]
        private bool m_StallIsBattleValid;
        /// <summary>
        /// Whether the current round may still be judged a stall; StartStallRound sets it and any
        /// stall-invalidating skill clears it for the rest of the round.
        /// </summary>
        private bool m_StallIsCurrentRoundValid;
        /// <summary>
        /// Hero performers that finished a skill this round, each once; the denominator of the
        /// invalidation ratio.
        /// </summary>
        private List<uint> m_StallActioningActorGuids;
        /// <summary>
        /// Hero performers whose skill had a stall-invalidating result this round, each once; the
        /// numerator of that ratio.
        /// </summary>
        private List<uint> m_StallInvalidatingActorGuids;

        /// <summary>
        /// Affinity histories from the most recent finalized skill only.
        /// </summary>
        private List<AffinitySkillHistory> m_LastSkillAffinitySkillHistories;

        /// <summary>
        /// Allocates every collection so handlers and getters never see null.
        /// </summary>
        public BattleTracking(BattleTeams battleTeams)
        {
            m_DeathLootIds = new List<string>();
            m_ActorStatusCounts = new List<ActorStatusCount>();
            m_KilledActorDataIds = new List<string>();
            m_HitSkillIdCounts = new Dictionary<string, int>();

            m_StallActioningActorGuids = new List<uint>();
            m_StallInvalidatingActorGuids = new List<uint>();

            m_LastSkillAffinitySkillHistories = new List<AffinitySkillHistory>();

            this.m_BattleTeams = battleTeams;
        }

        public void Create()
        {
        }

        /// <summary>
        /// Listeners are added here rather than in the constructor or Create. isLoad is not
        /// consulted, so the battle-level stall flag is recomputed from configuration on load as
        /// well.
        /// </summary>
        public void PostCreate(BattleConfigurationDefinition battleConfiguration, CombatSource combatSource, bool isLoad)
        {
            AddEventListeners();

            if (battleConfiguration != null)
            {
                // don't track by default if stall invalidating.
                m_StallIsBattleValid = !battleConfiguration.m_IsStallInvalidating;
            }
        }

        /// <summary>
        /// Pairs with PostCreate, removing the five handlers added there.
        /// </summary>
        public void Destroy(BattleResult battleResult)
        {
            RemoveEventListeners();
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults, false, -1000);
            EventManager.AddListener<EventActorDeath>(HandleEventActorDeath, false, 0);
            EventManager.AddListener<EventActorStatusChanged>(HandleEventActorStatusChanged, false, -1000);

            EventManager.AddListener<EventBattleStartRound>(HandleEventBattleStartRound, false, -100);
            EventManager.AddListener<EventBattleEndRound>(HandleEventBattleEndRound, false, -100);                    
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventSkillFinalizeResults>(HandleEventSkillFinalizeResults);
            EventManager.RemoveListener<EventActorDeath>(HandleEventActorDeath);

            EventManager.RemoveListener<EventActorStatusChanged>(HandleEventActorStatusChanged);

            EventManager.RemoveListener<EventBattleStartRound>(HandleEventBattleStartRound);
            EventManager.RemoveListener<EventBattleEndRound>(HandleEventBattleEndRound);            
        }

        private void HandleEventSkillFinalizeResults(EventSkillFinalizeResults skillFinalizeResultsEvent)
        {
            // A skill whose library data is stall invalidating voids the whole current round,
            // whoever used it; an id missing from the library skips this check.
            ActorDataSkill skill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillFinalizeResultsEvent.m_SkillId);
            if (skill != null)
            {
                if (skill.m_IsStallInvalidating)
                {
                    this.m_StallIsCurrentRoundValid = false;
                    RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, "Stall: Invalidating From Skill: " + skill.Id);
                }
            }

            bool killSkillStallInvalidating = false;

            // Only hero-team performers count toward the ratio denominator.
            if (skillFinalizeResultsEvent.m_PerformerTeamIndex == BattleTeams.HERO_TEAM_INDEX)
            {
                this.m_StallActioningActorGuids.AddIfDoesntContain(skillFinalizeResultsEvent.m_PerformerGuid);
            }

            // Cleared before the loop so the list holds only this skill's results.
            m_LastSkillAffinitySkillHistories.Clear();                        

            foreach (ActorResult actorResult in skillFinalizeResultsEvent.m_ActorResults)
            {
                // Only results performed by the hero team can mark the performer as invalidating,
                // and one such result is enough.
                if (actorResult.m_PerformerTeamIndex == BattleTeams.HERO_TEAM_INDEX && actorResult.m_IsStallInvalidating)
                {
                    killSkillStallInvalidating = true;
                }

                // Which results qualify is decided by the run's affinity manager.
                if (SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetIsAffinityValidActorResult(actorResult))
                {
                    AffinitySkillHistory affinitySkillHistory = new AffinitySkillHistory(actorResult);

                    m_LastSkillAffinitySkillHistories.Add(affinitySkillHistory);
                }

                // Only target, riposte-target and act-out-target results that hit are counted.
                // Each one adds one, so a skill hitting three targets adds 3 under its id.
                if (actorResult.m_Type == ResultType.TARGET || actorResult.m_Type == ResultType.RIPOSTE_TARGET || actorResult.m_Type == ResultType.ACT_OUT_TARGET)
                {
                    if (actorResult.IsHit)
                    {                        
                        m_HitSkillIdCounts.Increment(actorResult.m_SkillId);
                    }
                }
            }

            // The performer is recorded instead of voiding the round, so GetIsRoundStall can weigh
            // invalidations against all hero actions.
            if (killSkillStallInvalidating)
            {
                this.m_StallInvalidatingActorGuids.AddIfDoesntContain(skillFinalizeResultsEvent.m_PerformerGuid);
                RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, string.Format("Stall: Counting Invalidation Actor {0} for: {1}", skillFinalizeResultsEvent.m_PerformerGuid, skillFinalizeResultsEvent.m_SkillId));
            }
        }

        private void HandleEventActorDeath(EventActorDeath actorDeathEvent)
        {
            ActorDataClass dyingActorDataClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(actorDeathEvent.m_DyingActorDataId);
            if (dyingActorDataClass != null)
            {
                // Chain deaths take the class's chain loot ids; any other death type takes its
                // normal death loot ids.
                m_DeathLootIds.AddRange(actorDeathEvent.m_DeathType == DeathType.CHAIN ? dyingActorDataClass.m_DeathChainLootIds : dyingActorDataClass.m_DeathLootIds);
            }

            // Added even when the class lookup fails, so this list can hold deaths that yielded no
            // loot.
            m_KilledActorDataIds.Add(actorDeathEvent.m_DyingActorDataId);
        }

        private void HandleEventActorStatusChanged(EventActorStatusChanged evt)
        {
            // Deactivations are ignored; only activations are tallied.
            if (evt.m_IsActive)
            {
                ActorStatusCount actorStatusCount = null;
                // Linear search for the actor's tally; one is created on first activation, so each
                // guid has at most one entry.
                foreach (ActorStatusCount counter_actorStatusCount in m_ActorStatusCounts)
                {
                    if (counter_actorStatusCount.m_ActorGuid == evt.m_ActorGuid)
                    {
                        actorStatusCount = counter_actorStatusCount;
                        break;
                    }
                }

                if (actorStatusCount == null)
                {
                    actorStatusCount = new ActorStatusCount(evt.m_ActorGuid);

                    m_ActorStatusCounts.Add(actorStatusCount);
                }

                actorStatusCount.AddActorStatus(evt.m_ActorStatusType);
            }
        }

        private void HandleEventBattleStartRound(EventBattleStartRound battleStartRoundEvent)
        {
            this.StartStallRound(battleStartRoundEvent.m_Round);
        }

        private void HandleEventBattleEndRound(EventBattleEndRound battleEndRoundEvent)
        {
            this.EndStallRound();
        }

        public string GetJsonId()
        {
            return JSON_ID;
        }

        public JToken SaveToJson()
        {
            return JsonSerializationUtils.PerFieldToJson(this);
        }

        public void LoadFromJson(JObject data)
        {
            JsonSerializationUtils.PerFieldApplyTo(this, data);
        }

        public int GetHitSkillIdCount(string skillId)
        {
            return m_HitSkillIdCounts.TryGetValue(skillId);
        }

        /// <summary>
        /// Assigns rather than adds on a match; since the status handler keeps one tally per guid,
        /// this gives that actor's count, or 0 for an actor never seen.
        /// </summary>
        public int GetActorStatusCountForBattle(uint actorGuid, ActorStatusType actorStatusType)
        {
            int counter = 0;
            foreach (ActorStatusCount actorStatusCount in m_ActorStatusCounts)
            {
                if (actorStatusCount.m_ActorGuid == actorGuid)
                {
                    counter = actorStatusCount.GetNumberOfActorStatuses(actorStatusType);
                }
            }
            return counter;
        }

        /// <summary>
        /// Judges the round in two stages. First every team is scanned: any actor whose class is
        /// stall invalidating rules out a stall. Team 0 needs at least m_StallMinNumberOfHeroes
        /// stall-counted actors, and every other team needs between 1 and m_StallMaxNumberOfEnemies
        /// of them. Then the share of acting heroes that invalidated must not exceed
        /// m_StallInvalidatingThresholdPercent.
        /// </summary>
        public bool GetIsRoundStall()
        {
            // Starts true, so the team scan always runs; later checks can only turn it false.
            bool statCounts = true;

            if (statCounts)
            {
                for (int i = 0; i < m_BattleTeams.GetNumberOfTeams(); ++i)
                {
                    int stallCountedCounter = 0;

                    Team counter_team = m_BattleTeams.GetTeam(i);
                    if (counter_team != null)
                    {
                        for (int j = 0; j < counter_team.GetNumberOfActors(); ++j)
                        {
                            ActorInstance counter_actorInstance = counter_team.GetActorAtIndex(j);
                            if (counter_actorInstance != null)
                            {
                                ActorDataClass counter_actorData = counter_actorInstance.ActorDataClass;
                                if (counter_actorData != null)
                                {
                                    if (counter_actorData.m_IsStallCounted)
                                    {
                                        stallCountedCounter++;
                                    }

                                    if (counter_actorData.m_IsStallInvalidating)
                                    {
                                        statCounts = false;
                                    }
                                }
                            }
                        }
                    }

                    // Index 0 is treated as the hero team.
                    if (i == 0)
                    {
                        RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, string.Format("Stall: Number Of Heroes: {0}", stallCountedCounter));

                        statCounts &= stallCountedCounter >= RulesManager.GetRules<CombatRules>().m_StallMinNumberOfHeroes;
                    }
                    else
                    {
                        RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, string.Format("Stall: Number Of Enemies: {0}", stallCountedCounter));

                        // With a maximum of 3, counts 1 to 3 pass while 0 or 4 fail.
                        statCounts &= stallCountedCounter > 0 && !(stallCountedCounter > RulesManager.GetRules<CombatRules>().m_StallMaxNumberOfEnemies);
                    }
                }
            }

            if (statCounts)
            {
                // One invalidating hero out of 4 acting gives 0.25, which fails only if the
                // threshold is below 0.25. When both lists are empty the division is 0f/0f, which
                // is NaN; any comparison with NaN is false, so the result stays true.
                float invalidatingActorsPercent = (float)m_StallInvalidatingActorGuids.Count / (float)m_StallActioningActorGuids.Count;

                RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, string.Format("Stall: Invalidating Percent: {0}", invalidatingActorsPercent));

                if (invalidatingActorsPercent > RulesManager.GetRules<CombatRules>().m_StallInvalidatingThresholdPercent)
                {
                    statCounts = false;
                }
            }
            
            return statCounts;
        }
        /// <summary>
        /// A round may count as a stall only if the battle allows it and the round is at least
        /// m_StallMinRound, unless the editor test preference waives the minimum. With a minimum of
        /// 3, rounds 1 and 2 are invalid. Both per-round lists are emptied, so this must run before
        /// the round's skills finish.
        /// </summary>
        public void StartStallRound(int round)
        {
            this.m_StallIsCurrentRoundValid = m_StallIsBattleValid && (RulesManager.GetRules<CombatRules>().m_StallMinRound <= round || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_DISABLE_STALL_MIN_ROUND));

            this.m_StallActioningActorGuids.Clear();
            this.m_StallInvalidatingActorGuids.Clear();
        }

        /// <summary>
        /// Triggers EventBattleStall when the round is judged a stall. The preference that disables
        /// stalls wins over the one that forces them; otherwise only a round still valid reaches
        /// GetIsRoundStall.
        /// </summary>
        public void EndStallRound()
        {
            bool isStall = false;
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_DISABLE_STALL))
            {
                isStall = false;
            }
            else if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_ALWAYS_STALL))
            {
                isStall = true;
            }
            else if (m_StallIsCurrentRoundValid)
            {
                isStall = GetIsRoundStall();
            }

            if (isStall)
            {
                EventBattleStall.Trigger();
            }
        }

        /// <summary>
        /// Returns the live list typed as read-only, so holders of it see later additions.
        /// </summary>
        public IReadOnlyList<string> DeathLootIds
        {
            get { return m_DeathLootIds; }
        }

        public IReadOnlyList<string> KilledActorDataIds
        {
            get { return m_KilledActorDataIds; }
        }

        /// <summary>
        /// Cleared and refilled on every finalized skill, so it reflects only the latest one.
        /// </summary>
        public IReadOnlyList<AffinitySkillHistory> LastSkillAffinitySkillHistories
        {
            get { return m_LastSkillAffinitySkillHistories; }
        }
    }
}
