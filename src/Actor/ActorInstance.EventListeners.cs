/*
 * Connects one actor instance to the global EventManager and reacts to the events and queries that
 * concern it. Handlers are grouped into a general set that RemoveEventListeners tears down, a
 * party set and a team set, each group with add and remove methods that must name the same
 * handlers. Every handler first decides whether the event is about this actor by comparing its
 * guid, class, team index or inventories, and ignores it otherwise. A death is handled in two
 * passes: one for kill credit, loot, class change, spawns and chain deaths, the other for death
 * effects on the actors that survive. Roster status changes drive the party, hire and capture
 * hooks and the roster enter and exit effects.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Assets.Code.Library;
using Assets.Code.Data;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Assets.Code.Events;
using Assets.Code.Profile.Events;
using Assets.Code.Quirk.Events;
using Assets.Code.Actor.ActorController;
using Assets.Code.Actor.Events;
using Assets.Code.Map.Events;
using Assets.Code.Combat;
using Assets.Code.Skill.Events;
using Assets.Code.Item;
using Assets.Code.Item.Events;
using Assets.Code.Trinket;
using Assets.Code.Memory;
using Assets.Code.Campaign;
using Assets.Code.Campaign.Events;
using Assets.Code.UI.Events;
using Assets.Code.ActOut.Events;
using Assets.Code.Source;
using Assets.Code.Game.Events;
using Assets.Code.Affinity.Events;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Condition;
using Assets.Code.Actor.Queries;
using Assets.Code.Boss.Events;
using Assets.Code.Combat.Events;
using Assets.Code.Effect;
using Assets.Code.Combat.Queries;
using Assets.Code.Doom.Events;


namespace Assets.Code.Actor
{
    public partial class ActorInstance : ILibraryElement<uint>, IReadOnlyActorInstance
    {
        #region Event Listeners

        /// <summary>
        /// Unsubscribes every general handler from EventManager. A handler left registered would
        /// still be invoked for later events of its type and would keep acting on this instance.
        /// </summary>
        public void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventActorChangeClass>(HandleEventActorChangeClass);
            EventManager.RemoveListener<EventActorDeath>(HandleEventActorDeathEffects);
            EventManager.RemoveListener<EventActorDeath>(HandleEventActorDeathLogic);
            EventManager.RemoveListener<EventRosterEntryStatusChanged>(HandleEventRosterEntryStatusChanged);
            EventManager.RemoveListener<EventSkillSelectionChanged>(HandleEventSkillSelectionChanged);
            EventManager.RemoveListener<Skill.Events.EventSkillFinalizeResults>(HandleEventSkillFinalizeResults);
            EventManager.RemoveListener<EventTestStatusBarChange>(HandleEventTestStatusBarChange);
            EventManager.RemoveListener<EventDebugActorAddToken>(HandleEventDebugActorAddToken);
            EventManager.RemoveListener<EventDebugActorAddBuff>(HandleEventDebugActorAddBuff);
            EventManager.RemoveListener<EventDebugActorAddDot>(HandleEventDebugActorAddDot);
            EventManager.RemoveListener<EventDebugActorAddQuirk>(HandleEventDebugActorAddQuirk);
            EventManager.RemoveListener<EventDebugActorRemoveToken>(HandleEventDebugActorRemoveToken);
            EventManager.RemoveListener<EventDebugActorRemoveBuff>(HandleEventDebugActorRemoveBuff);
            EventManager.RemoveListener<EventDebugActorRemoveDot>(HandleEventDebugActorRemoveDot);
            EventManager.RemoveListener<EventDebugActorRemoveQuirk>(HandleEventDebugActorRemoveQuirk);
            EventManager.RemoveListener<EventDebugActorAddCombatItem>(HandleEventDebugActorAddCombatItem);
            EventManager.RemoveListener<EventAffinityRelationshipApplied>(HandleEventAffinityRelationshipApplied);
            EventManager.RemoveListener<EventAffinityRelationshipCanceled>(HandleEventAffinityRelationshipCanceled);
            EventManager.RemoveListener<EventAffinityConnectionDestroyed>(HandleEventAffinityConnectionDestroyed);
            EventManager.RemoveListener<QueryDeathChainActors>(HandleQueryDeathChainActors);
            EventManager.RemoveListener<EventProfileUnlock>(HandleEventProfileUnlock);
            EventManager.RemoveListener<EventActorSurviveDeathsDoor>(HandleEventActorSurviveDeathsDoor);
            EventManager.RemoveListener<EventRunValueChanged>(HandleEventRunValueChanged);
            EventManager.RemoveListener<EventProfileValueChanged>(HandleEventProfileValueChanged);
            EventManager.RemoveListener<QueryActorInstanceWithClass>(HandleQueryActorInstanceWithClass);
            EventManager.RemoveListener<EventSelectBoss>(HandleEventSelectBoss);
            EventManager.RemoveListener<EventCampaignStarted>(HandleEventCampaignStarted);

            EventManager.RemoveListener<EventRunStarted>(HandleEventRunStarted);
            EventManager.RemoveListener<EventActorReset>(HandleEventActorReset);
            
            EventManager.RemoveListener<EventActorTryResetSelection>(HandleEventActorTryResetSelection);
        }

        /// <summary>
        /// Subscribes the handlers for inventory, map travel, affinity, act-out, quirk and
        /// doom-reset events. RemovePartyEventListeners must list the same handlers, or one of them
        /// stays subscribed after the actor leaves this state.
        /// </summary>
        void AddPartyEventListeners()
        {
            EventManager.AddListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
            EventManager.AddListener<EventReachedNode>(HandleEventReachedNode);
            // Priority -100 places this handler at a non-default position among the
            // EventEnterBiome listeners. The matching removal call passes no priority.
            EventManager.AddListener<Map.Events.EventEnterBiome>(HandleEventEnterBiome, priority: -100);
            EventManager.AddListener<EventAffinityConnectionLeaningChange>(HandleEventAffinityConnectionLeaningChange);
            EventManager.AddListener<ActOut.Events.EventQueuePotentialActOuts>(HandleEventQueuePotentialActOuts);
            EventManager.AddListener<ActOut.Events.EventActOutApplied>(HandleEventActOutApplied);
            EventManager.AddListener<EventQuirkAdded>(HandleEventQuirkAdded);
            EventManager.AddListener<EventDoomResetScreenClosed>(HandleEventDoomResetScreenClosed);
        }

        /// <summary>
        /// Mirror of AddPartyEventListeners. It unsubscribes the same eight handlers for the same
        /// event types.
        /// </summary>
        void RemovePartyEventListeners()
        {
            EventManager.RemoveListener<EventInventoryItemQtyChange>(HandleEventInventoryItemQtyChange);
            EventManager.RemoveListener<EventReachedNode>(HandleEventReachedNode);
            EventManager.RemoveListener<EventEnterBiome>(HandleEventEnterBiome);
            EventManager.RemoveListener<EventAffinityConnectionLeaningChange>(HandleEventAffinityConnectionLeaningChange);
            EventManager.RemoveListener<ActOut.Events.EventQueuePotentialActOuts>(HandleEventQueuePotentialActOuts);
            EventManager.RemoveListener<ActOut.Events.EventActOutApplied>(HandleEventActOutApplied);
            EventManager.RemoveListener<EventQuirkAdded>(HandleEventQuirkAdded);
            EventManager.RemoveListener<EventDoomResetScreenClosed>(HandleEventDoomResetScreenClosed);
        }

        /// <summary>
        /// Subscribes the combat-side handlers for battle state, rounds, passes, team positions,
        /// health and stress changes, arena modifiers and two queries. RemoveTeamEventListeners
        /// must stay in step with this list.
        /// </summary>
        void AddTeamEventListeners()
        {
            EventManager.AddListener<EventBattleStateChanged>(HandleEventBattleStateChanged);

            EventManager.AddListener<EventBattleStartRound>(HandleEventBattleStartRound);
            // The end-of-round handler is registered with priority 100, unlike the other battle
            // handlers, which use the default.
            EventManager.AddListener<EventBattleEndRound>(HandleEventBattleEndRound, priority: 100);

            EventManager.AddListener<EventBattlePass>(HandleEventBattlePass);

            EventManager.AddListener<EventTeamPositionChange>(HandleEventTeamPositionChange);

            EventManager.AddListener<QueryActOutSelectedSkillActors>(HandleQueryActOutEquippedSkillActors);

            EventManager.AddListener<EventActorHealthDamage>(HandleCombatEventActorHealthDamage);
            EventManager.AddListener<EventActorHealthHeal>(HandleCombatEventActorHealthHeal);
            EventManager.AddListener<EventStressDamage>(HandleCombatEventStressDamage);
            EventManager.AddListener<EventStressHeal>(HandleCombatEventStressHeal);
            EventManager.AddListener<EventArenaModifierChanged>(HandleEventArenaModifierChanged);

            EventManager.AddListener<QueryOverstressedActors>(HandleQueryOverstressedActors);
        }

        /// <summary>
        /// Mirror of AddTeamEventListeners, removing exactly the handlers added there.
        /// </summary>
        void RemoveTeamEventListeners()
        {
            EventManager.RemoveListener<EventBattleStateChanged>(HandleEventBattleStateChanged);

            EventManager.RemoveListener<EventBattleStartRound>(HandleEventBattleStartRound);
            EventManager.RemoveListener<EventBattleEndRound>(HandleEventBattleEndRound);

            EventManager.RemoveListener<EventBattlePass>(HandleEventBattlePass);

            EventManager.RemoveListener<EventTeamPositionChange>(HandleEventTeamPositionChange);

            EventManager.RemoveListener<QueryActOutSelectedSkillActors>(HandleQueryActOutEquippedSkillActors);

            EventManager.RemoveListener<EventActorHealthDamage>(HandleCombatEventActorHealthDamage);
            EventManager.RemoveListener<EventActorHealthHeal>(HandleCombatEventActorHealthHeal);
            EventManager.RemoveListener<EventStressDamage>(HandleCombatEventStressDamage);
            EventManager.RemoveListener<EventStressHeal>(HandleCombatEventStressHeal);
            EventManager.RemoveListener<EventArenaModifierChanged>(HandleEventArenaModifierChanged);

            EventManager.RemoveListener<QueryOverstressedActors>(HandleQueryOverstressedActors);
        }
        
        /// <summary>
        /// Applies a class change only when the event names this actor's guid. The steps run in
        /// order: the new class data is set, OnActorSetClass receives the previous class id, the
        /// visual resource is swapped, cosmetics are cleared, and CHANGE_CLASS effects are applied
        /// last so they run against the new class data.
        /// </summary>
        void HandleEventActorChangeClass(EventActorChangeClass actorChangeClassEvent)
        {
            if (actorChangeClassEvent.m_ActorGuid == m_ActorGuid)
            {
                SetActorData(actorChangeClassEvent.m_NewActorClassId);
                OnActorSetClass(actorChangeClassEvent.m_PreviousActorClassId);
                var actorResource = Singleton<ResourceDatabaseActors>.Instance.GetResource(actorChangeClassEvent.m_NewActorClassId);
                // The resource is swapped only while the application is playing and the database
                // has a resource for the new class id; otherwise the current resource is kept.
                if (Application.isPlaying && actorResource != null)
                {
                    SetResource(actorResource);
                }
                // Palette, skin and weapon kit ids are cleared so no choice made under the
                // previous class carries over to the new one.
                m_ActorPaletteId = null;
                m_ActorSkinId = null;
                m_ActorWeaponKitId = null;

                Effect.EffectApply.Apply(this, ActorDataEffectType.CHANGE_CLASS);
            }
        }

        bool GetIsDeathActorFromEvent(EventActorDeath actorDeathEvent)
        {
            return m_ActorGuid == actorDeathEvent.m_DyingActorGuid;
        }

        /// <summary>
        /// True only when this actor has a class, that class's m_DeathChainIds contains the dying
        /// actor's data id, and both actors share a team index. With no class the result is false.
        /// Example: the dying actor has data id "A" on team 1 and this class lists "A", but this
        /// actor is on team 0, so the result is false.
        /// </summary>
        bool GetIsDeathChainFromEvent(EventActorDeath actorDeathEvent)
        {
            bool isDeathChainActor = false;
            if (ActorDataClass != null)
            {
                isDeathChainActor = true;
                isDeathChainActor &= ListUtils.Contains<string>(ActorDataClass.m_DeathChainIds, actorDeathEvent.m_DyingActorDataId);
                isDeathChainActor &= actorDeathEvent.m_DyingActorTeamIndex == TeamIndex;
            }
            return isDeathChainActor;
        }
        
        /// <summary>
        /// Runs three independent checks against one death event, so a single instance can act as
        /// killer, as the dying actor and as a chained actor in turn.
        /// </summary>
        void HandleEventActorDeathLogic(EventActorDeath actorDeathEvent)
        {
            // Kill credit: if this actor's guid is among the killers, one kill is counted under
            // the dying actor's data id and one under each of its active tags. Nothing is counted
            // when the library no longer has the dying actor.
            if (ListUtils.Contains<uint>(actorDeathEvent.m_KillingActorGuids, m_ActorGuid))
            {
                var dyingActor = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorDeathEvent.m_DyingActorGuid);
                if (dyingActor != null)
                {
                    IncrementActorCount(ActorCountType.KILL_ACTOR_ID, dyingActor.ActorDataId);
                    IncrementActorCounts(ActorCountType.KILL_ACTOR_TAG, dyingActor.GetActiveTags());
                }
            }

            if (GetIsDeathActorFromEvent(actorDeathEvent))
            {
                // The dying actor's combat skill and trinket inventories are emptied into the
                // run's next loot window before any class change.
                SingletonMonoBehaviour<RunBhv>.Instance.LootManager.EmptyInventoryIntoNextWindowLoot(m_CombatSkillInventory);
                SingletonMonoBehaviour<RunBhv>.Instance.LootManager.EmptyInventoryIntoNextWindowLoot(m_TrinketInventory);
                if (actorDeathEvent.m_IsDeathClassValid)
                {
                    // The class is captured before the class-change event fires, so the death
                    // spawn lists below come from the class the actor died as rather than from its
                    // death class.
                    ActorDataClass currentActorDataClass = m_ActorDataClass;
                    EventActorChangeClass.Trigger(m_ActorGuid, TeamIndex, ActorDataId, m_DeathActorDataId, false, actorDeathEvent.m_SourceType);

                    if (currentActorDataClass != null)
                    {
                        // Front spawns are inserted at this actor's position, and each one pushes
                        // both indices back by one. Example: at position 2 with two front ids, the
                        // fronts go to 2 and 3 and the back index moves from 3 to 5. Every back
                        // spawn is then triggered at index 5.
                        int frontInsertIndex = m_TeamPosition;
                        int backInsertIndex = m_TeamPosition + 1;
                        foreach (string deathFrontClassId in currentActorDataClass.m_DeathFrontActorClassIds)
                        {
                            EventCreateActor.Trigger(TeamIndex, frontInsertIndex, deathFrontClassId, true, true);
                            frontInsertIndex++;
                            backInsertIndex++;
                        }

                        foreach (string deathBackClassId in currentActorDataClass.m_DeathBackActorClassIds)
                        {
                            EventCreateActor.Trigger(TeamIndex, backInsertIndex, deathBackClassId, true, true);
                        }
                    }
                }

                // Only the Detach presentation takes the dying actor out of its team here; other
                // presentations leave it in place.
                if (actorDeathEvent.m_DeathType.m_DeathPresentationType == DeathPresentationType.Detach)
                {
                    SetShouldRemoveFromTeam();
                }
            }

            // A chained death kills this actor with DeathType.CHAIN and passes along the original
            // source type, source ids and killer guids.
            if (GetIsDeathChainFromEvent(actorDeathEvent))
            {
                Kill(DeathType.CHAIN, actorDeathEvent.m_SourceType, actorDeathEvent.m_SourceIds, 0.0f, actorDeathEvent.m_KillingActorGuids);
            }
        }

        /// <summary>
        /// Applies death-triggered effects, but only on other actors that have a team, and only
        /// when the death type allows effects and the dying actor's class sets
        /// m_IsEffectsReasonValid. Two effect sets are applied with the same condition input: the
        /// dying actor's own effects of a team-death type, and then this actor's effects of a death
        /// type.
        /// </summary>
        void HandleEventActorDeathEffects(EventActorDeath actorDeathEvent)
        {
            bool isDeathActor = GetIsDeathActorFromEvent(actorDeathEvent);
            if (m_Team != null && isDeathActor == false && actorDeathEvent.m_DeathType.m_IsEffectsValid)
            {
                var dyingActor = SingletonMonoBehaviour<Library.Library<uint, ActorInstance>>.Instance.GetLibraryElement(actorDeathEvent.m_DyingActorGuid);
                bool isDeathTypeValid = false;
                if (dyingActor.ActorDataClass != null)
                {
                    isDeathTypeValid = dyingActor.ActorDataClass.m_IsEffectsReasonValid;
                }

                if (isDeathTypeValid)
                {
                    var conditionInput = new ConditionCalculation.Input(dyingActor, this);
                    var dyingActorEffects = dyingActor.ActorData.GetDataContainerSum<ActorDataEffects>();
                    // The friendly or enemy variant depends only on team index equality. Example:
                    // the dying actor is on team 1 and this actor is on team 1, which selects
                    // FRIENDLY_DEATH_TEAM here and FRIENDLY_DEATH below; on team 0 the ENEMY
                    // variants are chosen.
                    var dyingActorEffectType = TeamIndex == actorDeathEvent.m_DyingActorTeamIndex ?
                    ActorDataEffectType.FRIENDLY_DEATH_TEAM :
                    ActorDataEffectType.ENEMY_DEATH_TEAM;
                    Effect.EffectApply.Apply(new Assets.Code.Effect.AppliedEffects.Input<Source.SourceDefinition<Effect.EffectDefinition>>(dyingActor, this, conditionInput), dyingActorEffects, dyingActorEffectType);
                    var myActorEffects = ActorData.GetDataContainerSum<ActorDataEffects>();
                    var myActorEffectType = TeamIndex == actorDeathEvent.m_DyingActorTeamIndex ?
                    ActorDataEffectType.FRIENDLY_DEATH :
                    ActorDataEffectType.ENEMY_DEATH;
                    Effect.EffectApply.Apply(new Assets.Code.Effect.AppliedEffects.Input<Source.SourceDefinition<Effect.EffectDefinition>>(dyingActor, this, conditionInput), myActorEffects, myActorEffectType);
                }
            }
        }

        /// <summary>
        /// For a removal aimed at this actor, the team removal flag is always set. The destroy flag
        /// is also set when the event asks for destruction.
        /// </summary>
        void HandleEventActorRemove(EventActorRemove removeActorEvent)
        {
            if (m_ActorGuid == removeActorEvent.m_ActorGuid)
            {
                if (removeActorEvent.m_ShouldDestroy)
                {
                    SetShouldDestroy();
                }
                SetShouldRemoveFromTeam();
            }
        }

        /// <summary>
        /// Collects every reason to refresh into one flag so that RefreshStats runs at most once
        /// per event, even when several checks match.
        /// </summary>
        void HandleEventInventoryItemQtyChange(EventInventoryItemQtyChange evt)
        {
            bool isRefreshNeeded = false;

            if (evt.m_inventory == m_CombatSkillInventory)
            {
                isRefreshNeeded = true;
            }

            if (evt.m_inventory == m_TrinketInventory)
            {
                isRefreshNeeded = true;
            }

            if (evt.m_inventory == m_MemoryInventory)
            {
                isRefreshNeeded = true;
            }

            // A stage coach inventory change triggers a refresh only for items that define
            // external buffs, and only while a stage coach exists.
            if(SingletonMonoBehaviour<RunBhv>.Instance.StageCoach != null 
                && SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.GetIsStageCoachInventory(evt.m_inventory) 
                && evt.m_itemDef.GetDataExternalBuffs() != null)
            {
                isRefreshNeeded = true;
            }

            if (evt.m_inventory == SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory)
            {
                isRefreshNeeded = true;
            }

            // Character sheet notifications are checked only for combat and trinket items changing
            // in the player inventory. Other item types still refresh stats through the check
            // above.
            if (evt.m_inventory == SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory)
            {
                if (evt.m_itemDef.m_type == ItemType.COMBAT || evt.m_itemDef.m_type == ItemType.TRINKET)
                {
                    CheckForCharacterSheetNotifications();
                }
            }
            if (isRefreshNeeded)
            {
                RefreshStats();
            }
        }

        /// <summary>
        /// Reacts only to roster changes for this actor's guid. The checks are not exclusive, so
        /// one transition can run several hooks; leaving the party for IDLE, for example, runs
        /// OnRemovedFromParty and, if the actor is hired, OnHireEnd.
        /// </summary>
        void HandleEventRosterEntryStatusChanged(EventRosterEntryStatusChanged rosterEntryStatusChangedEvent)
        {
            if (rosterEntryStatusChangedEvent.m_ActorGuid == m_ActorGuid)
            {
                if (rosterEntryStatusChangedEvent.m_ToRosterStatus == RosterStatusType.PARTY)
                {
                    bool isLoading = rosterEntryStatusChangedEvent.m_FromRosterStatus == RosterStatusType.LOAD;
                    // The source actor guid is passed only when the previous status is marked as a
                    // replacement; otherwise OnAddedToParty gets 0.
                    uint sourceActorGuid = rosterEntryStatusChangedEvent.m_FromRosterStatus.m_IsReplacement ? rosterEntryStatusChangedEvent.m_ToSourceActorGuid : 0;
                    OnAddedToParty(isLoading, sourceActorGuid);
                    // OnHireStart runs only for the HIRE to PARTY transition, after the party
                    // hook.
                    if (rosterEntryStatusChangedEvent.m_FromRosterStatus == RosterStatusType.HIRE)
                    {
                        OnHireStart();
                    }   
                }

                if (rosterEntryStatusChangedEvent.m_FromRosterStatus == RosterStatusType.PARTY)
                {
                    OnRemovedFromParty();
                    // The hire ends only when the actor goes from the party to IDLE while
                    // m_IsHired is set; moving to any other status keeps the hire.
                    if(rosterEntryStatusChangedEvent.m_ToRosterStatus == RosterStatusType.IDLE && m_IsHired)
                    {
                        OnHireEnd();
                    }
                }

                if (rosterEntryStatusChangedEvent.m_ToRosterStatus == RosterStatusType.CAPTURED)
                {
                    OnCaptured(rosterEntryStatusChangedEvent.m_ToSourceActorGuid);
                }

                if (rosterEntryStatusChangedEvent.m_FromRosterStatus == RosterStatusType.CAPTURED)
                {
                    // OnReleased receives the captor guid and the duration count recorded for the
                    // captured status.
                    OnReleased(rosterEntryStatusChangedEvent.m_FromSourceActorGuid, rosterEntryStatusChangedEvent.m_FromRosterStatusDurationCount);
                }

                // The reserve path is set only when no memory slot is filled.
                if (rosterEntryStatusChangedEvent.m_ToRosterStatus == RosterStatusType.RESERVE && GetMemoryInventory().GetNumberOfFilledSlots() == 0)
                {
                    SetActorPathToReserve();
                }

                // Exit effects for the old status are applied before enter effects for the new
                // one. Each uses a roster-sourced condition input keyed by the status name, and a
                // null status on either side skips that half.
                if (rosterEntryStatusChangedEvent.m_FromRosterStatus != null)
                {
                    var conditionInput = new ConditionCalculation.Input(Source.SourceType.ROSTER, rosterEntryStatusChangedEvent.m_FromRosterStatus.GetName());
                    Effect.EffectApply.Apply(new Assets.Code.Effect.AppliedEffects.Input<Source.SourceDefinition<Effect.EffectDefinition>>(this, conditionInput), this, ActorDataEffectType.ROSTER_STATUS_EXIT);
                }

                if (rosterEntryStatusChangedEvent.m_ToRosterStatus != null)
                {
                    var conditionInput = new ConditionCalculation.Input(Source.SourceType.ROSTER, rosterEntryStatusChangedEvent.m_ToRosterStatus.GetName());
                    Effect.EffectApply.Apply(new Assets.Code.Effect.AppliedEffects.Input<Source.SourceDefinition<Effect.EffectDefinition>>(this, conditionInput), this, ActorDataEffectType.ROSTER_STATUS_ENTER);
                }
            }
        }

        /// <summary>
        /// Selection and deselection both apply only to events for this actor's guid. A selection
        /// is ignored once selection is complete, but a deselection is applied whatever the
        /// completion state.
        /// </summary>
        void HandleEventSkillSelectionChanged(EventSkillSelectionChanged evt)
        {
            if (evt.m_IsSelected)
            {
                if ((evt.m_ActorGuid == m_ActorGuid) && !GetIsSelectionComplete())
                {
                    bool foundValidInput = true;
                    // Only user-driven selections must pass the controller's input check;
                    // selections not flagged as user input are accepted directly.
                    if (evt.m_IsUserInput)
                    {
                        foundValidInput = this.m_ActorController.GetIsInputValid();
                    }
                    if (foundValidInput)
                    {
                        SetSelectedSkill(evt.m_SkillId);
                    }
                }
            }
            else
            {
                if (evt.m_ActorGuid == m_ActorGuid)
                {
                    DeselectSkill();
                }
            }
        }
        #endregion
    }
}
