/*
 * Owns a battle's ordered turn list and the cursor into it. StartRound rebuilds the list from the
 * teams, and the combat loop advances with IncrementTurn until GetIsOutOfTurns, then calls
 * EndRound; the round counter carries across rounds. Between PostCreate and Destroy it answers
 * turn order queries and edits the list for add turn, remove turn and actor death events. Those
 * handlers only touch entries after the current one. Turns hold actor guids, and turns whose actor
 * is gone or marked for removal are skipped when reached rather than deleted. The whole state
 * round-trips through SaveToJson and LoadFromJson.
 */
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Queries;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Rules;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Combat
{
    /// <summary>
    /// The turns of the current round: round start skills, then every actor's turns ordered by a
    /// speed roll, then round end skills. Turns can be delayed, added and removed during the round.
    /// </summary>
    public class BattleTurnOrder : IBattleSystem
    {
        public class Parameters
        {
            /// <summary>
            /// The team that acts last in the first round, or -1 for none.
            /// </summary>
            public int m_AmbushTeamIndex = -1;
        }

        /// <summary>
        /// One slot in the round; the same actor can hold several, of different types.
        /// </summary>
        private class Turn
        {
            public uint m_ActorGuid;
            public BattleTurnType m_TurnType;

            public Turn(uint actorGuid, BattleTurnType turnType)
            {
                m_ActorGuid = actorGuid;
                m_TurnType = turnType;
            }
        }

        public const string JSON_ID = "turn_order";

        private readonly BattleTeams m_BattleTeams;
        private readonly List<Turn> m_Turns = new List<Turn>();
        /// <summary>
        /// Team index from Parameters; it is only compared during round 1.
        /// </summary>
        private int m_AmbushTeamIndex = -1;
        /// <summary>
        /// It is 0 until the first StartRound, so the first round is 1.
        /// </summary>
        private int m_Round;
        /// <summary>
        /// Cursor into m_Turns; it equals Count once the round's turns are used up.
        /// </summary>
        private int m_TurnIndex;
        /// <summary>
        /// False before the first round and between EndRound and the next StartRound.
        /// </summary>
        private bool m_IsRoundActive;

        public BattleTurnOrder(BattleTeams battleTeams)
        {
            m_BattleTeams = battleTeams;
        }

        public void Create(Parameters parameters)
        {
            // Null parameters mean no ambush.
            m_AmbushTeamIndex = parameters != null ? parameters.m_AmbushTeamIndex : -1;
        }

        public void PostCreate(BattleConfigurationDefinition battleConfiguration, CombatSource combatSource, bool isLoad)
        {
            EventManager.AddListener<QueryTurnOrder>(HandleQueryTurnOrder);
            EventManager.AddListener<EventBattleAddTurn>(HandleEventBattleAddTurn);
            EventManager.AddListener<EventBattleRemoveTurn>(HandleEventBattleRemoveTurn);
            // After the dying actor's own death logic (PRIORITY_LOW) has changed it to its death class.
            EventManager.AddListener<EventActorDeath>(HandleEventActorDeath, false, EventManager.PRIORITY_VERY_LOW);
        }

        public void Destroy(BattleResult battleResult)
        {
            EventManager.RemoveListener<QueryTurnOrder>(HandleQueryTurnOrder);
            EventManager.RemoveListener<EventBattleAddTurn>(HandleEventBattleAddTurn);
            EventManager.RemoveListener<EventBattleRemoveTurn>(HandleEventBattleRemoveTurn);
            EventManager.RemoveListener<EventActorDeath>(HandleEventActorDeath);
            m_Turns.Clear();
        }

        public int GetRound()
        {
            return m_Round;
        }

        public int GetTurn()
        {
            return m_TurnIndex;
        }

        public bool GetIsAtStartOfNewRound()
        {
            return !m_IsRoundActive;
        }

        public bool GetIsOutOfTurns()
        {
            return m_TurnIndex >= m_Turns.Count;
        }

        public ActorInstance GetCurrentActor()
        {
            // Null once out of turns, or when the guid no longer maps to an actor.
            return GetIsOutOfTurns() ? null : m_BattleTeams.GetActorFromActorGuid(m_Turns[m_TurnIndex].m_ActorGuid);
        }

        public uint GetCurrentActorActorGuid()
        {
            ActorInstance actor = GetCurrentActor();
            // Here and in the turn order query, 0 stands for no actor.
            return actor != null ? actor.m_ActorGuid : 0;
        }

        public BattleTurnType GetCurrentTurnType()
        {
            return GetIsOutOfTurns() ? null : m_Turns[m_TurnIndex].m_TurnType;
        }

        public void StartRound()
        {
            ++m_Round;
            m_Turns.Clear();
            m_TurnIndex = 0;
            m_IsRoundActive = true;

            CombatRules combatRules = RulesManager.GetRules<CombatRules>();
            List<ActorInstance> actors = new List<ActorInstance>();
            List<(Turn turn, float speed, float tieBreaker, bool isAmbushed)> rolledTurns = new List<(Turn, float, float, bool)>();
            for (int teamIndex = 0; teamIndex < m_BattleTeams.GetNumberOfTeams(); ++teamIndex)
            {
                Team team = m_BattleTeams.GetTeam(teamIndex);
                // Ambush only shapes the first round's order.
                bool isAmbushed = m_Round == 1 && teamIndex == m_AmbushTeamIndex;
                for (int actorIndex = 0; actorIndex < team.GetNumberOfActors(); ++actorIndex)
                {
                    ActorInstance actor = team.GetActorAtIndex(actorIndex);
                    // Skipped actors get no turns of any type this round.
                    if (actor == null || actor.GetShouldRemoveFromTeam())
                    {
                        continue;
                    }
                    actors.Add(actor);

                    float speed = actor.GetClampedStatValue(ActorStatType.SPEED);
                    float tieBreaker = actor.GetClampedStatValue(ActorStatType.SPEED_TIE_BREAKER);
                    // Fractional stat values are truncated, and negative ones give no regular
                    // turns. The actor still joins the actors list, so its start and end round
                    // skills still get turns.
                    int numberOfTurns = Mathf.Max(0, (int)actor.GetClampedStatValue(ActorStatType.SPEED_NUMBER_OF_TURNS));
                    for (int i = 0; i < numberOfTurns; ++i)
                    {
                        // Each turn rolls separately. Without combat rules, both the roll and the
                        // extra-action penalty are 0.
                        float roll = combatRules != null ? RandomContainer.Range(RandomIdentifier.COMBAT, combatRules.m_TurnOrderSpeedRollRangeMin, combatRules.m_TurnOrderSpeedRollRangeMax) : 0.0f;
                        if (combatRules != null && combatRules.m_TurnOrderSpeedRollRound)
                        {
                            roll = Mathf.Round(roll);
                        }
                        float perExtraAction = combatRules != null ? combatRules.m_TurnOrderSpeedRollPerExtraAction : 0.0f;
                        // Each extra turn is pushed back by perExtraAction. For example, speed 10,
                        // rolls 1 and 2 and perExtraAction 5 give sort speeds 11 and 7.
                        rolledTurns.Add((new Turn(actor.m_ActorGuid, BattleTurnType.TURN), speed + roll - i * perExtraAction, tieBreaker, isAmbushed));
                    }
                }
            }

            // Ambushed actors act after everyone else, then higher speed first, then higher tie
            // breaker; equal turns keep team order.
            List<int> order = new List<int>();
            for (int i = 0; i < rolledTurns.Count; ++i)
            {
                order.Add(i);
            }
            // List.Sort isn't stable, so the last step compares indices, which follow team then
            // actor order.
            order.Sort((a, b) =>
            {
                // false sorts before true, which puts ambushed turns last. Speed and tie breaker
                // compare b to a for descending order.
                int compare = rolledTurns[a].isAmbushed.CompareTo(rolledTurns[b].isAmbushed);
                if (compare == 0) compare = rolledTurns[b].speed.CompareTo(rolledTurns[a].speed);
                if (compare == 0) compare = rolledTurns[b].tieBreaker.CompareTo(rolledTurns[a].tieBreaker);
                return compare != 0 ? compare : a.CompareTo(b);
            });

            foreach (ActorInstance actor in actors)
            {
                // Start round skills come first in team order, one per actor however many regular
                // turns it has.
                if (actor.GetHasEquippedCombatSkillOfType(SkillType.START_ROUND))
                {
                    m_Turns.Add(new Turn(actor.m_ActorGuid, BattleTurnType.START_ROUND));
                }
            }
            foreach (int index in order)
            {
                m_Turns.Add(rolledTurns[index].turn);
            }
            foreach (ActorInstance actor in actors)
            {
                if (actor.GetHasEquippedCombatSkillOfType(SkillType.END_ROUND))
                {
                    m_Turns.Add(new Turn(actor.m_ActorGuid, BattleTurnType.END_ROUND));
                }
            }

            // The event fires before the skip, so a first turn whose actor is gone by the time the
            // event returns is passed over.
            EventBattleStartRound.Trigger(m_Round);
            SkipInvalidTurns();
        }

        public void EndRound()
        {
            m_IsRoundActive = false;
            EventBattleEndRound.Trigger(m_Round);
        }

        public void IncrementTurn()
        {
            // The guard keeps the cursor from moving past Count when already out of turns.
            if (!GetIsOutOfTurns())
            {
                ++m_TurnIndex;
            }
            SkipInvalidTurns();
            EventBattleIncrementTurn.Trigger(m_TurnIndex, m_Turns.Count);
        }

        /// <summary>
        /// The given actor takes a regular turn right after the current one.
        /// </summary>
        public void InsertNextTurn(uint actorGuid)
        {
            // Taking the minimum with Count appends when the cursor is already past the last turn.
            // For example, a cursor of 2 with 5 turns inserts at 3.
            m_Turns.Insert(Mathf.Min(m_TurnIndex + 1, m_Turns.Count), new Turn(actorGuid, BattleTurnType.TURN));
        }

        /// <summary>
        /// The delayed turn comes back after the other turns of the round, before round end skills.
        /// </summary>
        public void InsertDelayedTurn(uint actorGuid, BattleTurnType turnType)
        {
            // A null type falls back to a regular turn.
            m_Turns.Insert(GetEndOfTurnsIndex(), new Turn(actorGuid, turnType ?? BattleTurnType.TURN));
        }

        private int GetEndOfTurnsIndex()
        {
            int index = m_Turns.Count;
            // Walks back over trailing END_ROUND turns but never reaches the current turn. With
            // [T,T,T,E,E] and the cursor at 1 it returns 3; with the cursor on the last E (4) it
            // returns 5, after the current turn.
            while (index > m_TurnIndex + 1 && m_Turns[index - 1].m_TurnType == BattleTurnType.END_ROUND)
            {
                --index;
            }
            return Mathf.Min(index, m_Turns.Count);
        }

        private bool GetIsTurnValid(Turn turn)
        {
            ActorInstance actor = m_BattleTeams.GetActorFromActorGuid(turn.m_ActorGuid);
            // Validity is checked only when a turn is reached or listed, so turns of removed
            // actors stay in the list.
            return actor != null && !actor.GetShouldRemoveFromTeam();
        }

        private void SkipInvalidTurns()
        {
            while (!GetIsOutOfTurns() && !GetIsTurnValid(m_Turns[m_TurnIndex]))
            {
                ++m_TurnIndex;
            }
        }

        private void HandleEventBattleAddTurn(EventBattleAddTurn addTurnEvent)
        {
            BattleTurnType currentTurnType = GetCurrentTurnType();
            // While an extra turn is running, only events marked valid on extra turns add
            // anything.
            if (currentTurnType != null && currentTurnType.m_IsExtra && !addTurnEvent.m_IsValidOnExtraTurn)
            {
                return;
            }
            for (int i = 0; i < addTurnEvent.m_AmountOfTurnsToAdd; ++i)
            {
                Turn turn = new Turn(addTurnEvent.m_ActorGuid, BattleTurnType.EXTRA_TURN);
                if (addTurnEvent.m_IsEndRound)
                {
                    // Each repeat lands after the extra turns already inserted and before the
                    // round end skills.
                    m_Turns.Insert(GetEndOfTurnsIndex(), turn);
                }
                else
                {
                    m_Turns.Insert(Mathf.Min(m_TurnIndex + 1, m_Turns.Count), turn);
                }
            }
        }

        private void HandleEventBattleRemoveTurn(EventBattleRemoveTurn removeTurnEvent)
        {
            int amountToRemove = removeTurnEvent.m_AmountOfTurnsToRemove;
            // Walks only the turns after the current one, and i stays put after a removal because
            // the list shifts left. Only regular TURN entries count, earliest first: with one to
            // remove and [EXTRA, TURN, TURN] ahead for the actor, the first TURN goes.
            for (int i = m_TurnIndex + 1; i < m_Turns.Count && amountToRemove > 0;)
            {
                Turn turn = m_Turns[i];
                if (turn.m_ActorGuid == removeTurnEvent.m_ActorGuid && turn.m_TurnType == BattleTurnType.TURN)
                {
                    m_Turns.RemoveAt(i);
                    --amountToRemove;
                }
                else
                {
                    ++i;
                }
            }
        }

        /// <summary>
        /// An actor that changed to its death class loses its remaining turns unless that class
        /// keeps them, and takes one right after the current turn when the class adds one.
        /// </summary>
        private void HandleEventActorDeath(EventActorDeath actorDeathEvent)
        {
            ActorInstance actor = m_BattleTeams.GetActorFromActorGuid(actorDeathEvent.m_DyingActorGuid);
            if (!actorDeathEvent.m_IsDeathClassValid || actor == null || actor.ActorDataClass == null)
            {
                return;
            }
            if (actor.ActorDataClass.m_DeathClassRemovesTurns)
            {
                // Runs backward so removals don't shift entries not yet visited. It stops before
                // the cursor, so the current turn survives.
                for (int i = m_Turns.Count - 1; i > m_TurnIndex; --i)
                {
                    if (m_Turns[i].m_ActorGuid == actor.m_ActorGuid)
                    {
                        m_Turns.RemoveAt(i);
                    }
                }
            }
            if (actor.ActorDataClass.m_DeathClassAddsTurn)
            {
                // Inserted after the removal, so the added turn isn't removed with the others.
                InsertNextTurn(actor.m_ActorGuid);
            }
        }

        private void HandleQueryTurnOrder(QueryTurnOrder query)
        {
            // Starts at the cursor, so the current turn is listed. Invalid turns are left out, and
            // START_ROUND turns are too unless the query asks for them.
            query.m_RemainingTurnOrder.Clear();
            for (int i = m_TurnIndex; i < m_Turns.Count; ++i)
            {
                Turn turn = m_Turns[i];
                if (GetIsTurnValid(turn) && (query.m_ShowStartRoundTurns || turn.m_TurnType != BattleTurnType.START_ROUND))
                {
                    query.m_RemainingTurnOrder.Add(turn.m_ActorGuid);
                }
            }

            query.m_CurrentFirstTurnActorGuid = 0;
            query.m_CurrentLastTurnActorGuid = 0;
            // Scans the whole round, past turns included, for the first and last valid regular
            // turns; both stay 0 when there are none.
            foreach (Turn turn in m_Turns)
            {
                if (turn.m_TurnType == BattleTurnType.TURN && GetIsTurnValid(turn))
                {
                    if (query.m_CurrentFirstTurnActorGuid == 0)
                    {
                        query.m_CurrentFirstTurnActorGuid = turn.m_ActorGuid;
                    }
                    query.m_CurrentLastTurnActorGuid = turn.m_ActorGuid;
                }
            }
        }

        public string GetJsonId()
        {
            return JSON_ID;
        }

        public JToken SaveToJson()
        {
            JArray turns = new JArray();
            foreach (Turn turn in m_Turns)
            {
                // Turn types are stored by name.
                turns.Add(new JObject { ["actor_guid"] = turn.m_ActorGuid, ["type"] = turn.m_TurnType.GetName() });
            }
            return new JObject
            {
                ["ambush_team_index"] = m_AmbushTeamIndex,
                ["round"] = m_Round,
                ["turn_index"] = m_TurnIndex,
                ["is_round_active"] = m_IsRoundActive,
                ["turns"] = turns,
            };
        }

        public void LoadFromJson(JObject data)
        {
            // Missing keys fall back to the values of a fresh battle.
            m_AmbushTeamIndex = (int?)data["ambush_team_index"] ?? -1;
            m_Round = (int?)data["round"] ?? 0;
            m_TurnIndex = (int?)data["turn_index"] ?? 0;
            m_IsRoundActive = (bool?)data["is_round_active"] ?? false;
            m_Turns.Clear();
            if (data["turns"] is JArray turns)
            {
                foreach (JToken turn in turns)
                {
                    BattleTurnType turnType = CustomEnum<BattleTurnType>.Cast((string)turn["type"]);
                    // Entries whose type name doesn't cast to a BattleTurnType are left out.
                    if (turnType != null)
                    {
                        m_Turns.Add(new Turn((uint)turn["actor_guid"], turnType));
                    }
                }
            }
        }
    }
}
