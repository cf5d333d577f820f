/*
 * Drives a combat encounter through a sequence of BattleState values, with at most one transition
 * per Update call. While the queue is empty, UpdateState runs for the current state and queues the
 * next one. A later Update dequeues it, and SetState runs OnExitState for the old state and
 * OnEnterState for the new one, then raises EventBattleStateChanged. Event handlers added in
 * PostCreate push states such as END_TURN or START_RETREAT into the same FIFO queue, so outside
 * input and the normal turn flow share one ordered path. Turn order, teams, skill calculation and
 * battle conditions are injected collaborators that the states call at fixed points in a turn.
 */
using System.Collections.Generic;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Effect;
using Assets.Code.Events;
using Assets.Code.ActOut;
using Assets.Code.Actor;
using Assets.Code.Rules;
using Assets.Code.Source;
using Assets.Code.Actor.Events;
using Assets.Code.Campaign;
using Assets.Code.Combat.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Token;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Code.Combat
{
    /// <summary>
    /// Lifecycle order: construct, PostCreate to queue the first state and add listeners, then
    /// Update called repeatedly, then Destroy.
    /// </summary>
    public class BattleStateMachine : IBattleSystem
    {
        /// <summary>
        /// Seconds the machine waits before leaving IN_TURN_CALCULATE when both coverage test
        /// preferences are on; at 60 frames a second this is about 30 Update calls.
        /// </summary>
        private const float AUTOMATED_TEST_STATE_TRANSITION_PAUSE_TIME = 0.5f;

        /// <summary>
        /// Holds the current action's calculation from IN_TURN_CALCULATE until it is reset on
        /// leaving IN_TURN_AFTER_APPLY.
        /// </summary>
        private Skill.SkillCalculation m_BattleSkillCalculation;
        private BattleTurnOrder m_BattleTurnOrder;
        private BattleTeams m_BattleTeams;
        private BattleConditions m_BattleConditions;

        /// <summary>
        /// Pending states in arrival order; Update removes at most one per call, so a state queued
        /// by a handler is entered only after those already waiting.
        /// </summary>
        private Queue<BattleState> m_NextStateQueue;
        /// <summary>
        /// Counts down in seconds; while it is above zero Update neither dequeues nor updates a
        /// state.
        /// </summary>
        private float m_StateTransitionPauseTimer;

        /// <summary>
        /// Starts as INACTIVE, and Destroy sets it back to INACTIVE without running OnExitState.
        /// </summary>
        private BattleState m_CurrentState = BattleState.INACTIVE;

        /// <summary>
        /// Taken from the configuration in PostCreate and applied once, on entering START.
        /// </summary>
        private IReadOnlyList<EffectDefinition> m_StartActorlessEffects;

        /// <summary>
        /// Applied each time EventBattleStartRound is received.
        /// </summary>
        private IReadOnlyList<EffectDefinition> m_StartRoundActorlessEffects;
        
        
        /// <summary>
        /// Only stores the collaborators; no state is queued and no listener is added until
        /// PostCreate.
        /// </summary>
        public BattleStateMachine(BattleTeams battleTeams, BattleTurnOrder battleTurnOrder, Skill.SkillCalculation battleSkillCalculation, BattleConditions battleConditions)
        {
            m_BattleTeams = battleTeams;
            m_BattleTurnOrder = battleTurnOrder;
            m_BattleSkillCalculation = battleSkillCalculation;
            m_BattleConditions = battleConditions;
            m_NextStateQueue = new Queue<BattleState>();
        }

        public void Create()
        {
        }

        /// <summary>
        /// Queues exactly one initial state. LOAD skips START, so a loaded battle does not reapply
        /// the start effects or reset the combat save folder, and it moves on to BEFORE_TURN on the
        /// next tick.
        /// </summary>
        public void PostCreate(BattleConfigurationDefinition battleConfiguration, CombatSource combatSource, bool isLoad)
        {
            m_StartActorlessEffects = battleConfiguration.ActorlessEffects;
            m_StartRoundActorlessEffects = battleConfiguration.ActorlessRoundStartEffects;
            m_NextStateQueue.Enqueue(isLoad ? BattleState.LOAD : BattleState.START);
            AddEventListeners();
        }

        /// <summary>
        /// Removing the listeners stops handlers from queuing states after the battle ends;
        /// clearing the queue drops any transition still pending.
        /// </summary>
        public void Destroy(BattleResult battleResult)
        {
            m_NextStateQueue.Clear();
            m_CurrentState = BattleState.INACTIVE;
            RemoveEventListeners();
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<EventSelectActor>(HandleEventSelectActor, false, 0);
            EventManager.AddListener<EventDebugActorAddToken>(HandleEventDebugActorAddToken, false, 0);
            EventManager.AddListener<EventDebugActorApplyEffect>(HandleEventDebugActorApplyEffect, false, 0);
            EventManager.AddListener<EventActorDeath>(HandleEventActorDeath, false, 0);
            EventManager.AddListener<EventBattlePass>(HandleEventBattlePass, false, 0);
            EventManager.AddListener<EventBattleRetreat>(HandleEventBattleRetreat, false, 0);
            EventManager.AddListener<EventBattleStall>(HandleEventBattleStall, false, 0);
            EventManager.AddListener<EventBattleRetreatFailed>(HandleEventBattleRetreatFailed, false, 0);
            EventManager.AddListener<EventActorChangeClass>(HandleEventActorChangeClass, false, 0);
            // Registered with priority 1000, while every other handler here uses 0.
            EventManager.AddListener<EventBattleStartRound>(HandleEventBattleStartRound, false, 1000);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventSelectActor>(HandleEventSelectActor);
            EventManager.RemoveListener<EventDebugActorAddToken>(HandleEventDebugActorAddToken);
            EventManager.RemoveListener<EventDebugActorApplyEffect>(HandleEventDebugActorApplyEffect);
            EventManager.RemoveListener<EventActorDeath>(HandleEventActorDeath);
            EventManager.RemoveListener<EventBattlePass>(HandleEventBattlePass);
            EventManager.RemoveListener<EventBattleRetreat>(HandleEventBattleRetreat);
            EventManager.RemoveListener<EventBattleStall>(HandleEventBattleStall);
            EventManager.RemoveListener<EventBattleRetreatFailed>(HandleEventBattleRetreatFailed);
            EventManager.RemoveListener<EventActorChangeClass>(HandleEventActorChangeClass);
            EventManager.RemoveListener<EventBattleStartRound>(HandleEventBattleStartRound);
        }

        /// <summary>
        /// User input counts only in IN_TURN_SELECT. If a skill is already chosen, the clicked
        /// actor becomes the target when the controller accepts input and the target is valid for
        /// that skill. If no skill is chosen and the battle test controls preference is on, the
        /// clicked actor is inserted as the next turn and the current turn ends. Non-user
        /// selections skip every check and always set the target.
        /// </summary>
        private void HandleEventSelectActor(EventSelectActor selectActorEvent)
        {
            bool notifySkillSelectionChange = false;
            uint sourceActorGuid = 0;
            uint targetActorGuid = 0;
            string skillId = null;

            ActorInstance currentActorInstance = m_BattleTurnOrder.GetCurrentActor();

            if (selectActorEvent.m_IsUserInput)
            {
                if (m_CurrentState == BattleState.IN_TURN_SELECT)
                {
                    string selectedSkillId = currentActorInstance.GetSelectedSkillId();

                    // Skill selection in progress
                    if (selectedSkillId != null)
                    {
                        if (currentActorInstance.Controller.GetIsInputValid() && currentActorInstance.Controller.GetIsValidSkillTarget(currentActorInstance.GetSelectedSkillId(), selectActorEvent.m_ActorGuid))
                        {
                            notifySkillSelectionChange = true;
                            sourceActorGuid = currentActorInstance.m_ActorGuid;
                            targetActorGuid = selectActorEvent.m_ActorGuid;
                            skillId = selectedSkillId;
                        }
                    }
                    else if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_CONTROLS))
                    {
                        m_BattleTurnOrder.InsertNextTurn(selectActorEvent.m_ActorGuid);
                        EventDebugChangeActor.Trigger(selectActorEvent.m_ActorGuid);
                        QueueNextState(BattleState.END_TURN);
                    }
                }
            }
            else
            {
                notifySkillSelectionChange = true;
            }

            // Setting the target also queues SKILL_BLOCK act outs for the selected skill.
            // EventSkillTargetSelected fires only on the user path, because sourceActorGuid stays
            // 0 for non-user selections.
            if (notifySkillSelectionChange)
            {
                currentActorInstance.SetSelectedTargetActorGuid(selectActorEvent.m_ActorGuid);
                QueueSkillActouts(ActOutType.SKILL_BLOCK, currentActorInstance.ActorGuid, currentActorInstance.GetSelectedTargetActorGuid(), currentActorInstance.GetSelectedSkill());

                if (sourceActorGuid != 0)
                {
                    EventSkillTargetSelected.Trigger(sourceActorGuid, targetActorGuid, skillId);
                }
            }
        }

        /// <summary>
        /// After a debug token is added, the current skill selection is announced again with all
        /// flags false, but only while the current actor has a skill selected.
        /// </summary>
        private void HandleEventDebugActorAddToken(EventDebugActorAddToken debugActorAddTokenEvent)
        {
            ActorInstance currentActorInstance = m_BattleTurnOrder.GetCurrentActor();

            if (currentActorInstance != null)
            {
                if (currentActorInstance.GetSelectedSkillId() != null)
                {
                    EventSkillSelectionChanged.Trigger(false, currentActorInstance.m_ActorGuid, currentActorInstance.GetSelectedSkillId(), false, false);
                }
            }
        }

        /// <summary>
        /// Builds an effect instance with SourceType.DEBUG and applies it directly from source to
        /// target. If either guid fails to resolve or the definition is null, nothing is applied
        /// and an error is logged.
        /// </summary>
        private void HandleEventDebugActorApplyEffect(EventDebugActorApplyEffect debugActorApplyEfffectEvent)
        {
            ActorInstance sourceActorInstance = m_BattleTeams.GetActorFromActorGuid(debugActorApplyEfffectEvent.m_SourceActorGuid);
            ActorInstance targetActorInstance = m_BattleTeams.GetActorFromActorGuid(debugActorApplyEfffectEvent.m_TargetActorGuid);
            EffectDefinition effectDefinition = debugActorApplyEfffectEvent.m_EffectDefinition;

            if (sourceActorInstance != null && targetActorInstance != null && effectDefinition != null)
            {
                EffectInstance effectInstance = new EffectInstance(effectDefinition, Source.SourceType.DEBUG, null, sourceActorInstance, targetActorInstance, 0, 1, debugActorApplyEfffectEvent.m_IsCrit, false, true, true);
                EffectApply.Apply(sourceActorInstance, targetActorInstance, effectInstance);
            }
            else
            {
                Debug.LogErrorFormat("DebugActorApplyEffect: Failed with source:{0} target:{1} effect id:{2}", debugActorApplyEfffectEvent.m_SourceActorGuid, debugActorApplyEfffectEvent.m_TargetActorGuid, debugActorApplyEfffectEvent.m_EffectDefinition?.m_Id);
            }
        }

        private void HandleEventActorDeath(EventActorDeath actorDeath)
        {
            // Relies on the EnumValue order of BattleState. Only a death of the current actor from
            // BEFORE_TURN through IN_TURN_PERFORM, both included, cuts the turn short; in later
            // states the normal flow continues.
            if (actorDeath.m_DyingActorGuid == m_BattleTurnOrder.GetCurrentActorActorGuid() && m_CurrentState.EnumValue >= BattleState.BEFORE_TURN.EnumValue && m_CurrentState.EnumValue <= BattleState.IN_TURN_PERFORM.EnumValue)
            {
                QueueNextState(BattleState.END_TURN);
            }
        }

        private void HandleEventBattlePass(EventBattlePass battlePassEvent)
        {
            // A pass is ignored outside IN_TURN_SELECT.
            if (m_CurrentState == BattleState.IN_TURN_SELECT)
            {
                QueueNextState(BattleState.END_TURN);
            }
        }
        
        private void HandleEventBattleRetreat(EventBattleRetreat battleRetreatEvent)
        {
            // Retreat is queued in any state, without checking the current one.
            QueueNextState(BattleState.START_RETREAT);
        }
        
        private void HandleEventBattleStall(EventBattleStall battleStallEvent)
        {
            // A stall applies three rule-defined effect sets: one set with no actor, one set for
            // each party actor, and one set on a single party actor drawn from the COMBAT random
            // stream.
            EffectApply.Apply(new Effect.AppliedEffects.Input<EffectDefinition>(RulesManager.GetRules<CombatRules>().StallEffects), SourceType.STALL);

            IReadOnlyList<ActorInstance> partyActors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();
            
            foreach (var partyActor in partyActors)
            {
                EffectApply.Apply(new Effect.AppliedEffects.Input<EffectDefinition>(RulesManager.GetRules<CombatRules>().StallPerHeroEffects, partyActor), SourceType.STALL);
            }

            ActorInstance singleStallTargetActor = partyActors.GetRandomValue(RandomIdentifier.COMBAT);

            EffectApply.Apply(new Effect.AppliedEffects.Input<EffectDefinition>(RulesManager.GetRules<CombatRules>().StallSingleHeroEffects, singleStallTargetActor), SourceType.STALL);
        }

        private void HandleEventBattleRetreatFailed(EventBattleRetreatFailed battleRetreatFailedEvent)
        {
            // A failed retreat ends the turn only from START_TURN or IN_TURN_SELECT; in every
            // other state it is ignored.
            if (m_CurrentState == BattleState.START_TURN || m_CurrentState == BattleState.IN_TURN_SELECT)
            {
                QueueNextState(BattleState.END_TURN);
            }
        }

        private void HandleEventActorChangeClass(EventActorChangeClass actorChangeClassEvent)
        {
            // A class change by the current actor during selection ends the turn, so the actor
            // does not keep selecting in IN_TURN_SELECT.
            if (m_CurrentState == BattleState.IN_TURN_SELECT && actorChangeClassEvent.m_ActorGuid == m_BattleTurnOrder.GetCurrentActorActorGuid())
            {
                Debug.LogError("Battle: Changing class during in turn select so going to next turn");
                QueueNextState(BattleState.END_TURN);
            }
        }

        private void HandleEventBattleStartRound(EventBattleStartRound battleStartRoundEvent)
        {
            EffectApply.Apply(new Effect.AppliedEffects.Input<EffectDefinition>(m_StartRoundActorlessEffects), SourceType.COMBAT);
        }

        public string GetJsonId()
        {
            // The machine keeps no save data of its own: no id, no JSON, and loading does nothing.
            // A loaded battle resumes through the LOAD state queued in PostCreate.
            return null;
        }

        public JToken SaveToJson()
        {
            return null;
        }

        public void LoadFromJson(JObject data)
        {
        }

        public BattleState GetState()
        {
            return m_CurrentState;
        }

        public BattleState GetNextState()
        {
            // Returns the head of the queue without removing it, or null when nothing is queued.
            BattleState nextState = null;
            if (!m_NextStateQueue.IsEmpty())
            {
                nextState = m_NextStateQueue.Peek();
            }
            return nextState;
        }

        /// <summary>
        /// Each call does one of four things: nothing when paused, count down the timer, enter one
        /// queued state, or run the current state's update so that it queues the next. Example: in
        /// IN_TURN_PERFORM with an empty queue, one call queues IN_TURN_APPLY and the next call
        /// enters it, which applies the skill results.
        /// </summary>
        public void Update(int pauseOnStateMask = 0)
        {
            // Each bit of the mask stands for one state by its integer value. If the current state
            // converts to 3, a mask with value 8 freezes the machine in that state; the default of
            // 0 never pauses.
            if (((1 << (int)m_CurrentState) & pauseOnStateMask) != 0)
            {
                return;
            }
            
            // Once the timer reaches zero, the same call goes on to the transition. A 0.5 timer
            // therefore ends on the first frame where the summed delta time reaches 0.5.
            if (m_StateTransitionPauseTimer > 0)
            {
                m_StateTransitionPauseTimer -= Time.deltaTime;
                if (m_StateTransitionPauseTimer > 0)
                {
                    return;
                }
                
                // Allow state transition so unpause actor as we are going to transition next state
                EventActorSetAnimationPause.Trigger(false);
            }
            
            if (!m_NextStateQueue.IsEmpty())
            {
                BattleState nextState = m_NextStateQueue.Dequeue();
                // A dequeued state equal to the current one is dropped. END_TURN queued twice in a
                // row is entered once, but a repeat with another state between them is entered
                // again.
                if (nextState != m_CurrentState)
                {
                    SetState(nextState);
                }
            }
            else
            {
                UpdateState(m_CurrentState);
            }
        }
        
        /// <summary>
        /// Pending team changes are processed before the enqueue, using the flags of the current
        /// state rather than those of the state being queued.
        /// </summary>
        private void QueueNextState(BattleState nextState)
        {
            OnQueueNextState(m_CurrentState);
            m_NextStateQueue.Enqueue(nextState);
        }

        /// <summary>
        /// Exit hooks run before the new state is stored and enter hooks after, so OnExitState
        /// still sees the old state as current. The event reports guid 0 and team index -1 when
        /// there is no current actor.
        /// </summary>
        private void SetState(BattleState enterState)
        {
            BattleState oldState = m_CurrentState;
            OnExitState(m_CurrentState);
            m_CurrentState = enterState;
            OnEnterState(m_CurrentState);
            ActorInstance currentActorInstance = m_BattleTurnOrder.GetCurrentActor();
            uint currentActorGuid = 0;
            int currentTeamIndex = -1;
            if (currentActorInstance != null)
            {
                currentActorGuid = currentActorInstance.ActorGuid;
                currentTeamIndex = currentActorInstance.TeamIndex;
            }
            EventBattleStateChanged.Trigger(oldState, m_CurrentState, currentActorGuid, currentTeamIndex, m_BattleTurnOrder.GetCurrentTurnType());
        }

        private void OnEnterState(BattleState enterState)
        {
            // The start effects use the list stored in PostCreate; entering LOAD does not apply
            // them.
            if (enterState == BattleState.START)
            {
                EffectApply.Apply(new Effect.AppliedEffects.Input<EffectDefinition>(m_StartActorlessEffects), SourceType.COMBAT);
            }
            else if (enterState == BattleState.BEFORE_TURN)
            {
                // Start new round when first actor
                if (m_BattleTurnOrder.GetIsAtStartOfNewRound())
                {
                    m_BattleTurnOrder.StartRound();
                }
            }
            else if (enterState == BattleState.IN_TURN_CALCULATE)
            {
                ActorInstance currentActorInstance = m_BattleTurnOrder.GetCurrentActor();
                // The calculation is fed only when the actor's selection is complete, and
                // SKILL_BEFORE act outs come from the final result just computed.
                if (currentActorInstance != null && currentActorInstance.GetIsSelectionComplete())
                {
                    SkillCalculation.Input skillInput = new SkillCalculation.Input(currentActorInstance.m_ActorGuid, currentActorInstance.GetSelectedSkillId(), currentActorInstance.GetSelectedTargetActorGuid());
                    m_BattleSkillCalculation.SetFinalInput(skillInput);
                    QueueSkillActouts(ActOutType.SKILL_BEFORE, m_BattleSkillCalculation.FinalResult);
                }
            }
            else if (enterState == BattleState.IN_TURN_PERFORM)
            {
                // The order matters: the performer moves toward the target first, then
                // SKILL_ADDITIONAL act outs are queued from the result, and only then are the
                // results finalized.
                ApplySkillStartEffects();
                if (m_BattleSkillCalculation.FinalResult != null && m_BattleSkillCalculation.FinalResult.GetIsSkillAdditionalActOutValid())
                {
                    QueueSkillActouts(ActOutType.SKILL_ADDITIONAL, m_BattleSkillCalculation.FinalResult);
                }

                m_BattleSkillCalculation.FinalizeResults();
            }
            else if (enterState == BattleState.IN_TURN_APPLY)
            {
                // Applies the results that were finalized on entering IN_TURN_PERFORM.
                m_BattleSkillCalculation.ApplyResults();
            }
            else if (enterState == BattleState.DELAY_TURN)
            {
                ActorInstance currentActorInstance = m_BattleTurnOrder.GetCurrentActor();
                BattleTurnType currentTurnType = m_BattleTurnOrder.GetCurrentTurnType();
                if (currentActorInstance != null)
                {
                    // The delayed turn keeps the current turn type and is inserted only when a
                    // current actor exists.
                    m_BattleTurnOrder.InsertDelayedTurn(currentActorInstance.m_ActorGuid, currentTurnType);
                }
            }
            else if (enterState == BattleState.START_RETREAT)
            {
                // Retreat effects follow the same pattern as a stall: a set with no actor, a set
                // for each party actor, and a set on one random party actor, all with
                // SourceType.RETREAT.
                EffectApply.Apply(new Effect.AppliedEffects.Input<EffectDefinition>(RulesManager.GetRules<CombatRules>().RetreatEffects), SourceType.RETREAT);
                
                IReadOnlyList<ActorInstance> partyActors = SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetPartyActors();
            
                foreach (var partyActor in partyActors)
                {
                    EffectApply.Apply(new Effect.AppliedEffects.Input<EffectDefinition>(RulesManager.GetRules<CombatRules>().RetreatPerHeroEffects, partyActor), SourceType.RETREAT);
                }

                ActorInstance singleRetreatTargetActor = partyActors.GetRandomValue(RandomIdentifier.COMBAT);

                EffectApply.Apply(new Effect.AppliedEffects.Input<EffectDefinition>(RulesManager.GetRules<CombatRules>().RetreatSingleHeroEffects, singleRetreatTargetActor), SourceType.RETREAT);
            }
            else if (enterState == BattleState.END_RETREAT)
            {
                // END_RETREAT hands the outcome to the battle conditions and has no update branch,
                // so the machine stays in that state.
                m_BattleConditions.Retreat();
            }
        }

        /// <summary>
        /// Runs only when the queue is empty and picks the next state. States without a branch,
        /// such as END_RETREAT and INACTIVE, stay put until something else is queued.
        /// </summary>
        private void UpdateState(BattleState updateState)
        {
            if (updateState == BattleState.START)
            {
                QueueNextState(BattleState.BEFORE_TURN);
            }
            else if (updateState == BattleState.BEFORE_TURN)
            {
                ActorInstance currentActorInstance = m_BattleTurnOrder.GetCurrentActor();
                BattleState nextState = BattleState.START_TURN;

                // No actor left so go straight to after turn
                if (currentActorInstance == null)
                {
                    nextState = BattleState.AFTER_TURN;
                }
                else if (m_BattleTurnOrder.GetCurrentTurnType().m_IsTurnTokenConsumeValid)
                {
                    if (currentActorInstance.TokenContainer.AttemptConsumeToken(TokenType.SKIP_TURN) != null)
                    {
                        nextState = BattleState.SKIP_TURN;
                    }
                    else if (currentActorInstance.TokenContainer.AttemptConsumeToken(TokenType.DELAY_TURN) != null)
                    {
                        nextState = BattleState.DELAY_TURN;
                    }
                }
                QueueNextState(nextState);
            }
            else if (updateState == BattleState.SKIP_TURN)
            {
                QueueNextState(BattleState.AFTER_TURN);
            }
            else if (updateState == BattleState.START_TURN)
            {
                // Moves on to selection unless something is already waiting.
                if (GetNextState() == null)
                {
                    QueueNextState(BattleState.IN_TURN_SELECT);
                }
            }
            else if (updateState == BattleState.IN_TURN_SELECT)
            {
                // Selection waits: this state queues nothing until the controller completes the
                // selection or the current actor is gone.
                ActorInstance currentActorInstance = m_BattleTurnOrder.GetCurrentActor();

                // Actor has died so move straight to end of turn.
                if (currentActorInstance == null)
                {
                    QueueNextState(BattleState.AFTER_TURN);
                }
                else if (currentActorInstance.GetIsSelectionComplete())
                {
                    QueueNextState(BattleState.IN_TURN_CALCULATE);
                }              
            }
            else if (updateState == BattleState.IN_TURN_CALCULATE)
            {
                ActorInstance actorInstance = m_BattleTurnOrder.GetCurrentActor();

                // Going from in turn select to calculate will always perform
                if (actorInstance != null)
                {
                    // If the selection is no longer complete, the machine goes back to
                    // IN_TURN_SELECT instead of performing.
                    if (actorInstance.GetIsSelectionComplete())
                    {
                        QueueNextState(BattleState.IN_TURN_PERFORM);

                        // With both coverage preferences on, animations pause and the timer holds
                        // the IN_TURN_PERFORM transition that was just queued for
                        // AUTOMATED_TEST_STATE_TRANSITION_PAUSE_TIME.
                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS) && TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ADD_DELAYS))
                        {
                            EventActorSetAnimationPause.Trigger(true, 0, "Pause");
                            m_StateTransitionPauseTimer = AUTOMATED_TEST_STATE_TRANSITION_PAUSE_TIME;
                        }
                    }
                    else
                    {
                        QueueNextState(BattleState.IN_TURN_SELECT);
                    }
                }
            }
            else if (updateState == BattleState.IN_TURN_PERFORM)
            {
                QueueNextState(BattleState.IN_TURN_APPLY);
            }
            else if (updateState == BattleState.IN_TURN_APPLY)
            {
                QueueNextState(BattleState.IN_TURN_AFTER_APPLY);
            }
            else if (updateState == BattleState.IN_TURN_AFTER_APPLY)
            {
                // A free action loops back to selection. Leaving IN_TURN_AFTER_APPLY runs
                // OnExitState on both paths, so the calculation is reset before the next
                // selection.
                if (m_BattleSkillCalculation.GetIsInFreeAction())
                {
                    // Reselect skill
                    QueueNextState(BattleState.IN_TURN_SELECT);
                }
                else
                {
                    QueueNextState(BattleState.END_TURN);
                }
            }
            else if (updateState == BattleState.END_TURN)
            {
                QueueNextState(BattleState.AFTER_TURN);
            }
            else if (updateState == BattleState.DELAY_TURN)
            {
                QueueNextState(BattleState.AFTER_TURN);
            }
            else if (updateState == BattleState.AFTER_TURN)
            {
                // When the game is over, AFTER_TURN queues nothing and the battle stays in that
                // state.
                if (!SingletonMonoBehaviour<RunBhv>.Instance.GameManager.IsGameOver())
                {
                    QueueNextState(BattleState.BEFORE_TURN);
                }
            }
            else if (updateState == BattleState.START_RETREAT)
            {
                QueueNextState(BattleState.END_RETREAT);
            }
            // Load can't do anything after battle manager creates in post create
            else if (updateState == BattleState.LOAD)
            {
                QueueNextState(BattleState.BEFORE_TURN);
            }
        }

        private void OnQueueNextState(BattleState currentState)
        {
            // Movement and add/remove changes waiting on the teams are processed only when the
            // current state's flags ask for one of them, and only the requested kinds are passed
            // on.
            if (currentState.m_IsProcessQueueNextStateMovement || currentState.m_IsProcessQueueNextStateAddRemove)
            {
                m_BattleTeams.ProcessQueueNextStateChanges(currentState.m_IsProcessQueueNextStateMovement, currentState.m_IsProcessQueueNextStateAddRemove);
            }
        }
        
        private void OnExitState(BattleState exitState)
        {
            if (exitState == BattleState.START)
            {
                // Leaving START resets the combat save folder and then saves the game mode, after
                // the start effects were applied on entry.
                SaveUtils.ResetCombatSaveFolder();
                SaveUtils.SaveCurrentGameMode(null);
            }
            else if (exitState == BattleState.IN_TURN_AFTER_APPLY)
            {
                SkillCalculation.SkillResult skillResult = m_BattleSkillCalculation.FinalResult;
                // SKILL_AFTER act outs must be queued before Reset discards the result; with no
                // result only the reset happens.
                if (skillResult != null)
                {
                    QueueSkillActouts(ActOutType.SKILL_AFTER, skillResult);
                }
                m_BattleSkillCalculation.Reset();
            }
            else if (exitState == BattleState.END_TURN)
            {
                // In coverage testing, an actor that has finished its test turns is marked for
                // destruction and killed with a DEBUG death at the end of its turn.
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS))
                {
                    ActorInstance currentActor = m_BattleTurnOrder.GetCurrentActor();
                    if (currentActor.IsReadyToEndAutomatedTestTurn())
                    {
                        currentActor.SetToDestroyInAutomatedTest();
                        currentActor.Kill(DeathType.DEBUG, Source.SourceType.DEBUG, null, 0, currentActor.m_ActorGuid);
                    }
                }
            }
            else if (exitState == BattleState.AFTER_TURN)
            {
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS))
                {
                    // In coverage mode the turn advances only when the actor is gone or done, so
                    // the same actor takes repeated turns until IsReadyToEndAutomatedTestTurn
                    // returns true.
                    ActorInstance currentActor = m_BattleTurnOrder.GetCurrentActor();
                    // Increment works as normal with the exception that we only move onto next actor's turn if the actor is null OR ready to move onto next turn
                    if (currentActor == null)
                    {
                        m_BattleTurnOrder.IncrementTurn();
                    }
                    else if (currentActor.IsReadyToEndAutomatedTestTurn())
                    {
                        m_BattleTurnOrder.IncrementTurn();
                    }
                }
                else
                {
                    m_BattleTurnOrder.IncrementTurn();
                }

                // The round ends as soon as the increment leaves no turns, so the next BEFORE_TURN
                // sees a new round. The game mode is saved at the end of every turn.
                if (m_BattleTurnOrder.GetIsOutOfTurns())
                {
                    m_BattleTurnOrder.EndRound();
                }
                
                SaveUtils.SaveCurrentGameMode(null);
            }
        }

        public bool GetIsStateValidForEnd()
        {
            // Returns false when there is no state; otherwise the answer comes from the state's
            // own flag.
            bool isValidForEnd = false;
            if (m_CurrentState != null)
            {
                isValidForEnd = m_CurrentState.m_IsValidForEnd;
            }
            return isValidForEnd;
        }

        private void ApplySkillStartEffects()
        {
            // Only skills marked move-to-target that have a nonzero target move the performer to
            // the target's team position, as a SKILL source attributed to the performer.
            ActorInstance currentActorInstance = m_BattleTurnOrder.GetCurrentActor();
            string skillId = currentActorInstance.GetSelectedSkillId();
            uint targetActorGuid = currentActorInstance.GetSelectedTargetActorGuid();
            ActorDataSkill skillData = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillId);
            if (skillData != null && skillData.m_IsMoveToTarget && targetActorGuid != 0)
            {
                ActorInstance targetActorInstance = m_BattleTeams.GetActorFromActorGuid(targetActorGuid);
                currentActorInstance.SetTargetTeamPosition(targetActorInstance.TeamPosition, SourceType.SKILL, currentActorInstance.ActorGuid);
            }
        }

        /// <summary>
        /// No act outs are queued when the skill is null or the performer targets itself. An
        /// immediate type still selects the next COMBAT act out, so that queue moves on even when
        /// nothing was added.
        /// </summary>
        private void QueueSkillActouts(ActOutType actOutType, uint performerActorGuid, uint targetActorGuid, ActorDataSkill skill)
        {
            if (skill != null && performerActorGuid != targetActorGuid)
            {
                ActOutSkillParameters skillParameters = new ActOutSkillParameters(skill, true, false);
                SingletonMonoBehaviour<RunBhv>.Instance.ActOutManager.QueuePotentialActOuts(actOutType, performerActorGuid, targetActorGuid, skillParameters, null, null);
            }

            if (actOutType.m_IsImmediate)
            {
                SingletonMonoBehaviour<RunBhv>.Instance.ActOutManager.SelectNextActOut(ActOutQueueType.COMBAT);
            }
        }

        /// <summary>
        /// Looks up the skill by the result's id and queues one act out for each actor result that
        /// allows it, carrying that result's hit and guard flags; the guid-based overload always
        /// passes hit true and guard false.
        /// </summary>
        private void QueueSkillActouts(ActOutType actOutType, SkillCalculation.SkillResult skillResult)
        {
            ActorDataSkill skill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillResult.m_SkillId);
            if (skill != null)
            {
                foreach (SkillCalculation.ActorResult actorResult in skillResult.ActorResults)
                {
                    if (actorResult.IsActOutValid)
                    {
                        ActOutSkillParameters skillParameters = new ActOutSkillParameters(skill, actorResult.IsHit, actorResult.IsGuarding);
                        SingletonMonoBehaviour<RunBhv>.Instance.ActOutManager.QueuePotentialActOuts(actOutType, actorResult.m_PerformerActorGuid, actorResult.m_TargetActorGuid, skillParameters, null, null);
                    }
                }
            }

            if (actOutType.m_IsImmediate)
            {
                SingletonMonoBehaviour<RunBhv>.Instance.ActOutManager.SelectNextActOut(ActOutQueueType.COMBAT);
            }
        }
    }
}
