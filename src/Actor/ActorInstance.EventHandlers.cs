/*
 * Event and query handlers for one actor, reacting to events that are broadcast to many actors.
 * Most handlers first compare a guid carried by the event with m_ActorGuid and act only for this
 * actor, while round, node and arena handlers act for every receiver. The handlers update the
 * actor's own state (skill histories, cooldowns, token, buff, dot and quirk containers,
 * relationship data, round count) and fire effects through EffectApply with the matching
 * ActorDataEffectType. Queries are answered by appending this actor's guid to a list carried on
 * the query object. Handlers that change containers finish with UpdateIsLockedTeamPosition so the
 * lock state reflects the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.ActOut;
using Assets.Code.ActOut.Events;
using Assets.Code.Affinity;
using Assets.Code.Affinity.Events;
using Assets.Code.Buff;
using Assets.Code.Combat;
using Assets.Code.Combat.ArenaModifier;
using Assets.Code.Combat.Events;
using Assets.Code.Condition;
using Assets.Code.Doom.Events;
using Assets.Code.Dot;
using Assets.Code.Duration;
using Assets.Code.Effect;
using Assets.Code.Game;
using Assets.Code.Game.Events;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Map.Events;
using Assets.Code.Math.Randomizer;
using Assets.Code.Quirk;
using Assets.Code.Quirk.Events;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Skill.Events;
using static Assets.Code.Skill.SkillCalculation;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Actor
{
    public partial class ActorInstance : ILibraryElement<uint>, IReadOnlyActorInstance
    {
        /// <summary>
        /// Runs on every actor for each finalized skill and handles three roles independently:
        /// performer, target, and killed target. One actor can therefore fill several roles for the
        /// same skill. Histories and counts use the skill's SkillHistoryId when the skill is in the
        /// library, so skills sharing a history id are tracked together; an unknown skill id falls
        /// back to the raw id.
        /// </summary>
        private void HandleEventSkillFinalizeResults(EventSkillFinalizeResults skillFinalizeResult)
        {
            string historyId = skillFinalizeResult.m_SkillId;

            ActorDataSkill skill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillFinalizeResult.m_SkillId);
            if (skill != null)
            {
                historyId = skill.SkillHistoryId;
            }

            // Performer role. An unknown skill records history and ticks durations but never gets
            // a cooldown, because all skill-driven flags stay at their defaults.
            if (skillFinalizeResult.m_PerformerGuid == m_ActorGuid)
            {
                bool ignoreSkillUse = false;
                // Starts from whether the turn type updates cooldowns, then the skill's flags
                // override it. Always-updating is checked first, so a skill flagged both
                // always-updating and free action still ends up true. A free action in a
                // cooldown-updating turn ends up false.
                bool addToUseDuration = skillFinalizeResult.m_BattleTurnType.m_IsCooldownUpdating;

                SkillCooldownInstance newCooldown = null;
                if (skill != null)
                {
                    ignoreSkillUse = skill.m_IgnoreUseHistory;
                    if (skill.m_IsAlwaysCooldownUpdating)
                    {
                        addToUseDuration = true;
                    }
                    else if (skill.m_IsFreeAction)
                    {
                        addToUseDuration = false;
                    }

                    // Only a positive cooldown creates an instance. A cooldown of zero or less
                    // leaves newCooldown null.
                    if (skill.m_Cooldown > 0)
                    {
                        newCooldown = new SkillCooldownInstance(skill);
                    }
                }

                if (!ignoreSkillUse)
                {
                   m_SkillUseHistory.Add(historyId);
                }

                // Runs before the new cooldown is added, so this duration update cannot include
                // the cooldown created by this very use.
                if (addToUseDuration)
                {
                    UpdateDuration(DurationType.SKILL_COOLDOWN);
                }

                if (newCooldown != null)
                {
                     m_SkillCooldowns.Add(newCooldown);
                }

                // Deducts the item use only when the skill belongs to an item in the combat skill
                // inventory. Whether a use is actually spent is decided by consumability inside
                // the called method.
                RemoveConsumableItemIfItemCombatSkill(skillFinalizeResult.m_SkillId);

                // Counted even when ignoreSkillUse kept the skill out of m_SkillUseHistory, so use
                // counts and use history can differ.
                IncrementActorCount(ActorCountType.SKILL_USE, historyId, 1);
            }

            // Target role. Recording is skipped only for a known skill flagged to ignore received
            // history.
            if (ListUtils.Contains(skillFinalizeResult.m_TargetGuids, m_ActorGuid))
            {
                bool ignoreReceivedHistory = false;
                if (skill != null)
                {
                    ignoreReceivedHistory = skill.m_IgnoreReceivedHistory;
                }

                if (!ignoreReceivedHistory)
                {
                    m_SkillReceivedHistory.Add(historyId);
                }
            }

            // This only acts when this actor is the killed target and has a death class id. If the
            // killing result lists class tags to ignore and the death class carries any of them,
            // the death class is marked ignored. A null ignore list leaves it alone.
            foreach (ActorResult actorResult in skillFinalizeResult.m_ActorResults)
            {
                if (actorResult.m_TargetActorGuid == m_ActorGuid && actorResult.IsKill && !StringUtils.IsNullOrEmpty(m_DeathActorDataId))
                {
                    IReadOnlyList<string> deathClassTagIgnores = actorResult.DeathClassTagIngores;
                    if (deathClassTagIgnores != null)
                    {
                        ActorDataClass deathClass = SingletonMonoBehaviour<Library<string, ActorDataClass>>.Instance.GetLibraryElement(m_DeathActorDataId);
                        if (deathClass != null && ListUtils.ContainsAny(deathClassTagIgnores, deathClass.GetTags(null)))
                        {
                            SetDeathClassIgnored();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The item check comes first, so skills that are not item-based leave the inventory
        /// untouched.
        /// </summary>
        private void RemoveConsumableItemIfItemCombatSkill(string skillId)
        {
            if (HasCombatSkillItemWithId(skillId))
            {
                RemoveOneUseOfCombatSkillItemIfConsumable(skillId);
            }
        }

        /// <summary>
        /// Health and stress changes are signed and use opposite conventions. Negative health is
        /// damage and positive is heal, while negative stress is heal and positive is damage. For
        /// example, health -5 calls ApplyHealthDamage(5), and stress -5 calls ApplyStressHeal(5). A
        /// change of zero does nothing for that bar.
        /// </summary>
        private void HandleEventTestStatusBarChange(EventTestStatusBarChange testStatusBarChangeEvent)
        {
            if (m_ActorGuid == testStatusBarChangeEvent.m_ActorGuid)
            {
                if (testStatusBarChangeEvent.m_HealthChange < 0f)
                {
                    ApplyHealthDamage(-testStatusBarChangeEvent.m_HealthChange, false, false, this, DeathType.DEBUG, SourceType.DEBUG, null, false);
                }

                if (testStatusBarChangeEvent.m_HealthChange > 0f)
                {
                    ApplyHealthHeal(testStatusBarChangeEvent.m_HealthChange, false, SourceType.DEBUG, false);
                }

                if (testStatusBarChangeEvent.m_StressChange < 0f)
                {
                    ApplyStressHeal(-testStatusBarChangeEvent.m_StressChange, SourceType.DEBUG);
                }

                if (testStatusBarChangeEvent.m_StressChange > 0f)
                {
                    ApplyStressDamage(testStatusBarChangeEvent.m_StressChange, SourceType.DEBUG);
                }

                // Recomputed after the status changes, since health or stress may affect whether
                // the position stays locked.
                UpdateIsLockedTeamPosition();
            }
        }

        private void HandleEventDebugActorAddToken(EventDebugActorAddToken debugActorAddTokenEvent)
        {
            if (m_ActorGuid == debugActorAddTokenEvent.m_ActorGuid)
            {
                // Adds the token with SourceType.DEBUG, passing the event's lock flag and the
                // event's source actor as the origin.
                m_TokenContainer.Add(debugActorAddTokenEvent.m_Token,
                                     false,
                                     debugActorAddTokenEvent.m_IsLockedTeamPosition,
                                     SourceType.DEBUG,
                                     null,
                                     debugActorAddTokenEvent.m_SourceActorGuid);
                UpdateIsLockedTeamPosition();
            }
        }

        private void HandleEventDebugActorAddBuff(EventDebugActorAddBuff debugActorAddBuffEvent)
        {
            if (m_ActorGuid == debugActorAddBuffEvent.m_ActorGuid)
            {
                // Unlike the token handler, this passes this actor's own guid as the source rather
                // than a guid from the event.
                m_BuffContainer.Add(debugActorAddBuffEvent.m_Buff,
                                    debugActorAddBuffEvent.m_IsLockedTeamPosition,
                                    SourceType.DEBUG,
                                    null,
                                    m_ActorGuid);
                UpdateIsLockedTeamPosition();
            }
        }

        private void HandleEventDebugActorAddDot(EventDebugActorAddDot debugActorAddDotEvent)
        {
            if (m_ActorGuid == debugActorAddDotEvent.m_ActorGuid)
            {
                // The source actor is resolved from the library by guid and passed on as-is, with
                // no null check. A guid that is not in the library therefore passes null.
                ActorInstance sourceActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(debugActorAddDotEvent.m_SourceActorGuid);
                m_DotContainer.Add(debugActorAddDotEvent.m_Dot, debugActorAddDotEvent.m_IsLockedTeamPosition, debugActorAddDotEvent.m_IsCrit, SourceType.DEBUG, null, sourceActor);
                UpdateIsLockedTeamPosition();
            }
        }

        private void HandleEventDebugActorAddQuirk(EventDebugActorAddQuirk debugActorAddQuirkEvent)
        {
            if (m_ActorGuid == debugActorAddQuirkEvent.m_ActorGuid)
            {
                // Quirks are added with source guid 0u, meaning no source actor is recorded.
                m_QuirkContainer.Add(debugActorAddQuirkEvent.m_Quirk, SourceType.DEBUG, null, 0u);
                UpdateIsLockedTeamPosition();
            }
        }

        /// <summary>
        /// Matches instances by comparing definition references, not ids. Each matching instance is
        /// removed, and the lock position is recomputed after each removal.
        /// </summary>
        private void HandleEventDebugActorRemoveToken(EventDebugActorRemoveToken debugActorRemoveTokenEvent)
        {
            if (m_ActorGuid == debugActorRemoveTokenEvent.m_ActorGuid)
            {
                IEnumerable<TokenInstance> tokenInstances = m_TokenContainer.GetInstances();
                foreach (TokenInstance instance in tokenInstances)
                {
                    if (instance.Definition == debugActorRemoveTokenEvent.m_Token)
                    {
                        m_TokenContainer.Remove(instance, SourceType.DEBUG, null, 0, true);
                        UpdateIsLockedTeamPosition();
                    }
                }
            }
        }

        /// <summary>
        /// Same removal pattern as tokens, applied to the buff container.
        /// </summary>
        private void HandleEventDebugActorRemoveBuff(EventDebugActorRemoveBuff debugActorRemoveBuffEvent)
        {
            if (m_ActorGuid == debugActorRemoveBuffEvent.m_ActorGuid)
            {
                IEnumerable<BuffInstance> instances = m_BuffContainer.GetInstances();
                foreach (BuffInstance instance in instances)
                {
                    if (instance.Definition == debugActorRemoveBuffEvent.m_Buff)
                    {
                        m_BuffContainer.Remove(instance, SourceType.DEBUG, null, 0, true);
                        UpdateIsLockedTeamPosition();
                    }
                }
            }
        }

        /// <summary>
        /// Same removal pattern, applied to the dot container.
        /// </summary>
        private void HandleEventDebugActorRemoveDot(EventDebugActorRemoveDot debugActorRemoveDotEvent)
        {
            if (m_ActorGuid == debugActorRemoveDotEvent.m_ActorGuid)
            {
                IEnumerable<DotInstance> dotInstances = m_DotContainer.GetInstances();
                foreach (DotInstance instance in dotInstances)
                {
                    if (instance.Definition == debugActorRemoveDotEvent.m_Dot)
                    {
                        m_DotContainer.Remove(instance, SourceType.DEBUG, null, 0, true);
                        UpdateIsLockedTeamPosition();
                    }
                }
            }
        }

        /// <summary>
        /// Same removal pattern, applied to the quirk container.
        /// </summary>
        private void HandleEventDebugActorRemoveQuirk(EventDebugActorRemoveQuirk debugActorRemoveQuirkEvent)
        {
            if (m_ActorGuid == debugActorRemoveQuirkEvent.m_ActorGuid)
            {
                IEnumerable<QuirkInstance> quirkInstances = m_QuirkContainer.GetInstances();
                foreach (QuirkInstance instance in quirkInstances)
                {
                    if (instance.Definition == debugActorRemoveQuirkEvent.m_Quirk)
                    {
                        m_QuirkContainer.Remove(instance, SourceType.DEBUG, null, 0, true);
                        UpdateIsLockedTeamPosition();
                    }
                }
            }
        }

        private void HandleEventDebugActorAddCombatItem(EventDebugActorAddCombatItem debugActorAddCombatItem)
        {
            if (m_ActorGuid == debugActorAddCombatItem.m_ActorGuid)
            {
                // Replaces the actor's combat skill inventory with a newly made one, so items held
                // in the previous inventory are no longer reachable from this actor. The new
                // inventory is then filled with the item's maximum quantity.
                m_CombatSkillInventory = InventoryUtils.MakeCombatSkillInventory(true);
                m_CombatSkillInventory.AddItems(debugActorAddCombatItem.m_ItemDefinition, debugActorAddCombatItem.m_ItemDefinition.m_maxQty, false);
            }
        }

        /// <summary>
        /// The from-state check runs before the to-state checks. A transition from END_TURN to
        /// START_TURN therefore runs OnEndTurn and then OnStartTurn, in that order, within one
        /// event.
        /// </summary>
        private void HandleEventBattleStateChanged(EventBattleStateChanged battleStateChangedEvent)
        {
            // Leaving either END_TURN or START_RETREAT counts as a turn ending.
            if (battleStateChangedEvent.m_FromBattleState == BattleState.END_TURN || battleStateChangedEvent.m_FromBattleState == BattleState.START_RETREAT)
            {
                OnEndTurn(battleStateChangedEvent.m_CurrentActorActorGuid, battleStateChangedEvent.m_CurrentActorTeamIndex, battleStateChangedEvent.m_CurrentTurnType);
            }
            if (battleStateChangedEvent.m_ToBattleState == BattleState.START)
            {
                EffectApply.Apply(this, ActorDataEffectType.COMBAT_START);
            }
            else if (battleStateChangedEvent.m_ToBattleState == BattleState.START_TURN)
            {
                OnStartTurn(battleStateChangedEvent.m_CurrentActorActorGuid, battleStateChangedEvent.m_CurrentActorTeamIndex, battleStateChangedEvent.m_CurrentTurnType, true);
            }
            else if (battleStateChangedEvent.m_ToBattleState == BattleState.IN_TURN_SELECT)
            {
                OnInTurnSelect(battleStateChangedEvent.m_CurrentActorActorGuid, battleStateChangedEvent.m_CurrentActorTeamIndex, battleStateChangedEvent.m_CurrentTurnType);
            }
            else if (battleStateChangedEvent.m_ToBattleState == BattleState.SKIP_TURN)
            {
                OnSkipTurn(battleStateChangedEvent.m_CurrentActorActorGuid, battleStateChangedEvent.m_CurrentActorTeamIndex, battleStateChangedEvent.m_CurrentTurnType);
            }
            else if (battleStateChangedEvent.m_ToBattleState == BattleState.DELAY_TURN)
            {
                OnDelayTurn(battleStateChangedEvent.m_CurrentActorActorGuid, battleStateChangedEvent.m_CurrentActorTeamIndex, battleStateChangedEvent.m_CurrentTurnType);
            }
            else if (battleStateChangedEvent.m_ToBattleState == BattleState.AFTER_TURN)
            {
                OnAfterAnyTurn(battleStateChangedEvent.m_CurrentTurnType);
            }
        }

        /// <summary>
        /// Only living actors tick round-start durations, consume round-start tokens and fire
        /// round-start effects.
        /// </summary>
        private void HandleEventBattleStartRound(EventBattleStartRound battleStartRoundEvent)
        {
            if (m_IsLiving)
            {
                UpdateDuration(DurationType.ROUND_START);
                m_TokenContainer.AttemptConsumeToken(TokenType.ROUND_START_BUFF);
                EffectApply.Apply(this, ActorDataEffectType.ROUND_START);
                // An actor whose clamped turn count is zero never gets a turn of its own. Its
                // performer turn-start and turn-end durations are ticked here once per round
                // instead, so they still expire.
                if (GetClampedStatValue(ActorStatType.SPEED_NUMBER_OF_TURNS) == 0)
                {
                    UpdateDuration(DurationType.PERFORMER_TURN_START);
                    UpdateDuration(DurationType.PERFORMER_TURN_END);
                }
            }
        }

        /// <summary>
        /// The round count increases on every actor, living or not, before the death-round check.
        /// </summary>
        private void HandleEventBattleEndRound(EventBattleEndRound battleEndRoundEvent)
        {
            m_RoundCount++;

            bool deathRoundReached = false;
            if (m_ActorDataClass != null && m_ActorDataClass.HasDeathRound)
            {
                // Example: with m_DeathRound 3, the count reaches 3 at the end of the third round
                // and the actor is killed. Any later round end also meets the check because it
                // uses >=.
                deathRoundReached = m_RoundCount >= m_ActorDataClass.m_DeathRound;
            }

            if (deathRoundReached)
            {
                // A killed actor skips the round-end duration update, round-end token consumption
                // and round-end effects.
                Kill(DeathType.ROUND, SourceType.COMBAT, null, 0f, m_ActorGuid);
            }
            else
            {
                UpdateDuration(DurationType.ROUND_END);
                m_TokenContainer.AttemptConsumeToken(TokenType.ROUND_END_BUFF);
                EffectApply.Apply(this, ActorDataEffectType.ROUND_END);
            }
        }

        /// <summary>
        /// Only actors listed in the relationship react. The relationship definition is used
        /// without a null check, so the id must exist in the library.
        /// </summary>
        private void HandleEventAffinityRelationshipApplied(EventAffinityRelationshipApplied affinityRelationshipAppliedEvent)
        {
            if (affinityRelationshipAppliedEvent.m_ActorGuids.Contains(m_ActorGuid))
            {
                AffinityRelationshipDefinition relationship = SingletonMonoBehaviour<Library<string, AffinityRelationshipDefinition>>.Instance.GetLibraryElement(affinityRelationshipAppliedEvent.m_AffinityRelationshipId);

                // Per-partner work covers act-out data for each other participant, plus the
                // unviewed marker and skill modifier roll. With two participants this loop body
                // runs once.
                foreach (uint otherActorGuid in affinityRelationshipAppliedEvent.m_ActorGuids)
                {
                    if (otherActorGuid != m_ActorGuid)
                    {
                        if (relationship.ActorDataActOut != null)
                        {
                            m_RelationshipActorData.AddChild(new ActorDataActOut(otherActorGuid, relationship.ActorDataActOut));
                        }
                        // When the event comes from loading, no unviewed marker or new skill
                        // modifier is added, so reloading does not add them again.
                        if (!affinityRelationshipAppliedEvent.m_IsLoad)
                        {
                            // The unviewed list holds each partner guid at most once. The
                            // notification check runs only when a guid is newly added.
                            if (!m_UnviewedRelationshipGuids.Contains(otherActorGuid))
                            {

                                m_UnviewedRelationshipGuids.Add(otherActorGuid);
                                CheckForCharacterSheetNotifications();
                            }

                            ApplyRelationshipSkillModifier(affinityRelationshipAppliedEvent.m_ActorGuids, relationship);
                        }
                    }
                }

                // External buffs and effects are attached once per relationship, outside the
                // partner loop.
                if(relationship.ActorDataExternalBuffs != null)
                {
                    m_RelationshipActorData.AddChild(relationship.ActorDataExternalBuffs);
                }

                if (relationship.ActorDataEffects != null)
                {
                    m_RelationshipActorData.AddChild(relationship.ActorDataEffects);
                }

                // ON_RELATIONSHIP effects receive a condition input naming the relationship as
                // source, with its id, so conditions can check which relationship fired them.
                ConditionCalculation.Input conditionInput = new ConditionCalculation.Input(this, SourceType.RELATIONSHIP, relationship.m_Id);
                EffectApply.Apply(new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(this, conditionInput), ActorDataEffectType.ON_RELATIONSHIP);
            }
        }

        /// <summary>
        /// Picks at most one skill modifier. A test id from text-based editor prefs wins when it is
        /// set and resolves in the library; an unknown test id is logged and falls through.
        /// Otherwise one modifier is drawn from the relationship's SkillModifiers, weighted by
        /// m_Chance, using the AFFINITY random stream. If the bag cannot produce a value, nothing
        /// is added.
        /// </summary>
        private void ApplyRelationshipSkillModifier(IReadOnlyList<uint> actorGuids, AffinityRelationshipDefinition affinityRelationship)
        {
            SkillModifierDefinition skillModifierDefinition = null;
            if (skillModifierDefinition == null)
            {
                string testSkillModifierId = TextBasedEditorPrefs.GetString(TextBasedEditorPrefsBaseType.AFFINITY_TEST_SKILL_MODIFIER);
                if (!StringUtils.IsNullOrEmpty(testSkillModifierId))
                {
                    skillModifierDefinition = SingletonMonoBehaviour<Library<string, SkillModifierDefinition>>.Instance.GetLibraryElement(testSkillModifierId);
                    if (skillModifierDefinition == null)
                    {
                        Debug.Log($"Skill Modifier: Invalid test skill modifier {testSkillModifierId}");
                    }
                }
            }

            if (skillModifierDefinition == null)
            {
                WeightedBag<SkillModifierDefinition> modifierWeightedBag = new WeightedBag<SkillModifierDefinition>();
                foreach (SkillModifierDefinition modifierDefinition in affinityRelationship.SkillModifiers)
                {
                    modifierWeightedBag.AddValueWeight(modifierDefinition, modifierDefinition.m_Chance);
                }

                if (modifierWeightedBag.CanGetRandomValue())
                {
                    skillModifierDefinition = modifierWeightedBag.GetRandomValue(RandomIdentifier.AFFINITY);
                }
            }

            if (skillModifierDefinition != null)
            {
                // The partner is actorGuids[0], unless that is this actor, in which case
                // actorGuids[1] is used. For example, with [7, 4] the actor 4 gets partner 7 and
                // actor 7 gets partner 4. The list needs at least two entries when this actor
                // comes first.
                uint otherActorGuid = actorGuids[0];
                if (otherActorGuid == ActorGuid)
                {
                    otherActorGuid = actorGuids[1];
                }

                // The modifier records the relationship as its source, with the relationship id
                // and the partner guid.
                SkillModifierInstance modifierInstance = new SkillModifierInstance(skillModifierDefinition, SourceType.RELATIONSHIP, affinityRelationship.m_Id, otherActorGuid);
                AddSkillModifier(modifierInstance);
            }
        }

        /// <summary>
        /// Cancellation and connection destruction both remove relationship data through the same
        /// call with the same inputs.
        /// </summary>
        private void HandleEventAffinityRelationshipCanceled(EventAffinityRelationshipCanceled affinityRelationshipCanceled)
        {
            RemoveRelationshipActorData(affinityRelationshipCanceled.m_ActorGuids, affinityRelationshipCanceled.m_AffinityRelationshipId);
        }

        private void HandleEventAffinityConnectionDestroyed(EventAffinityConnectionDestroyed affinityConnectionDestroyedEvent)
        {
            RemoveRelationshipActorData(affinityConnectionDestroyedEvent.m_ActorGuids, affinityConnectionDestroyedEvent.m_AffinityRelationshipId);
        }

        /// <summary>
        /// Answers the query by appending this actor's guid when its class lists the requested
        /// death chain id. The query collects guids from every actor that handles it.
        /// </summary>
        private void HandleQueryDeathChainActors(QueryDeathChainActors deathChainActorsQuery)
        {
            if (m_ActorDataClass.m_DeathChainIds.Contains(deathChainActorsQuery.m_DeathChainId))
            {
                deathChainActorsQuery.m_DeathChainActorGuids.Add(m_ActorGuid);
            }
        }

        /// <summary>
        /// Forwards every act-out parameter set unchanged, but only while this actor can act out.
        /// </summary>
        private void HandleEventQueuePotentialActOuts(EventQueuePotentialActOuts queueActOutEvent)
        {
            if (GetIsActOutValid())
            {
                QueueActouts(queueActOutEvent.m_ActOutType,
                             queueActOutEvent.m_PerformerActorGuid,
                             queueActOutEvent.m_TargetActorGuid,
                             queueActOutEvent.m_SkillParameters,
                             queueActOutEvent.m_StoryParameters,
                             queueActOutEvent.m_RestItemParameters);
            }
        }

        /// <summary>
        /// The clear-selection branch applies to every actor receiving the event, not only the
        /// performer or target. An actor with a completed selection has that skill blocked, its
        /// target cleared and its turn restarted through the controller.
        /// </summary>
        private void HandleEventActOutApplied(EventActOutApplied actOutAppliedEvent)
        {
            if (actOutAppliedEvent.m_SourceActOut.Definition.m_Type.m_IsClearSkillSelection)
            {
                if (GetIsSelectionComplete())
                {
                    m_ActOutBlockedSkillIds.Add(m_SelectedSkillId);
                    m_SelectedTargetActorGuid = 0;
                    m_ActorController.OnRestartTurn();
                }
            }

            if (actOutAppliedEvent.m_PerformerActorGuid == ActorGuid)
            {
                // Picks the first act-out skill, in m_ActOutSkills order, whose tags share any tag
                // with the act-out's additional skill tags. The break keeps that first match.
                if (actOutAppliedEvent.m_SourceActOut.Definition.m_Type.m_IsEquipActOutSkill)
                {
                    foreach (ActorDataSkill actOutSkill in m_ActOutSkills)
                    {
                        if (ListUtils.ContainsAny(actOutSkill.m_Tags, actOutAppliedEvent.m_SourceActOut.Definition.m_AdditionalSkillTags))
                        {
                            m_ActOutSelectedSkillId = actOutSkill.Id;
                            break;
                        }
                    }

                    // The error is logged only when the selected id is still null after the
                    // search.
                    if (m_ActOutSelectedSkillId == null)
                    {
                        Debug.LogError($"ActOut: {ActorDataId} has no valid ActOutSkill for actout: {actOutAppliedEvent.m_SourceActOut.Definition.m_Id}");
                    }
                }
            }

            if (actOutAppliedEvent.m_TargetActorGuid == ActorGuid)
            {
                // A rest-item block act-out is stored on its target so the block can be looked up
                // later.
                if (actOutAppliedEvent.m_SourceActOut.Definition.m_Type == ActOutType.REST_ITEM_BLOCK)
                {
                    m_ActOutBlockedRestItems.Add(actOutAppliedEvent.m_SourceActOut);
                }
            }
        }

        private void HandleEventQuirkAdded(EventQuirkAdded quirkAddedEvent)
        {
            CheckForCharacterSheetNotifications();
        }

        /// <summary>
        /// Applies the run boss's doom-reset hero effects to this actor, marked with
        /// SourceType.BOSS and the boss id. Nothing happens when the run has no boss.
        /// </summary>
        private void HandleEventDoomResetScreenClosed(EventDoomResetScreenClosed doomResetEvent)
        {
            if (SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss != null)
            {
                EffectApply.Apply(new AppliedEffects.Input<EffectDefinition>(SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.DoomResetHeroEffects, this),
                                  SourceType.BOSS,
                                  SingletonMonoBehaviour<RunBhv>.Instance.RunManager.Boss.m_Id);
            }
        }

        /// <summary>
        /// An actor counts as overstressed only when it is living, its class allows overstress, and
        /// its stress is at the maximum. A null class excludes it.
        /// </summary>
        private void HandleQueryOverstressedActors(QueryOverstressedActors overstressedActorsQuery)
        {
            if (m_IsLiving && m_ActorDataClass != null && m_ActorDataClass.CanOverstress && IsAtStressMax)
            {
                overstressedActorsQuery.m_OverstressedActorGuids.Add(m_ActorGuid);
            }
        }

        /// <summary>
        /// Loading a biome fires no enter effects and adds nothing to the biome-enter count, so
        /// counts are not inflated on reload.
        /// </summary>
        private void HandleEventEnterBiome(EventEnterBiome enterBiomeEvent)
        {
            if (!enterBiomeEvent.m_IsLoad)
            {
                EffectApply.Apply(this, ActorDataEffectType.ENTER_BIOME);
                IncrementActorCount(ActorCountType.BIOME_ENTER, enterBiomeEvent.m_biomeType.GetName(), 1);
            }
        }

        /// <summary>
        /// Only source types flagged as valid for combat events trigger reactions. The five effect
        /// types cover self, friendly team, random friendly, enemy team and random enemy.
        /// ApplyCombatEventEffects decides which ones apply to this actor from the affected actor's
        /// guid and team index.
        /// </summary>
        private void HandleCombatEventActorHealthDamage(EventActorHealthDamage actorHealthDamageEvent)
        {
            if (actorHealthDamageEvent.m_SourceType.m_IsCombatEventValid)
            {
                ApplyCombatEventEffects(actorHealthDamageEvent.m_ActorGuid,
                                        actorHealthDamageEvent.m_TeamIndex,
                                        ActorDataEffectType.COMBAT_HEALTH_DAMAGE,
                                        ActorDataEffectType.COMBAT_HEALTH_DAMAGE_FRIENDLY_TEAM,
                                        ActorDataEffectType.COMBAT_HEALTH_DAMAGE_FRIENDLY_TEAM_RANDOM,
                                        ActorDataEffectType.COMBAT_HEALTH_DAMAGE_ENEMY_TEAM,
                                        ActorDataEffectType.COMBAT_HEALTH_DAMAGE_ENEMY_TEAM_RANDOM);
            }
        }

        private void HandleCombatEventActorHealthHeal(EventActorHealthHeal actorHealthHealEvent)
        {
            if (actorHealthHealEvent.m_SourceType.m_IsCombatEventValid)
            {
                // Unlike the damage and stress handlers, heals also require a positive change, so
                // a heal of zero triggers no effects.
                if (actorHealthHealEvent.m_HealthChange > 0)
                {
                    ApplyCombatEventEffects(actorHealthHealEvent.m_ActorGuid,
                                            actorHealthHealEvent.m_TeamIndex,
                                            ActorDataEffectType.COMBAT_HEALTH_HEAL,
                                            ActorDataEffectType.COMBAT_HEALTH_HEAL_FRIENDLY_TEAM,
                                            ActorDataEffectType.COMBAT_HEALTH_HEAL_FRIENDLY_TEAM_RANDOM,
                                            ActorDataEffectType.COMBAT_HEALTH_HEAL_ENEMY_TEAM,
                                            ActorDataEffectType.COMBAT_HEALTH_HEAL_ENEMY_TEAM_RANDOM);
                }
            }
        }

        private void HandleCombatEventStressDamage(EventStressDamage stressDamageEvent)
        {
            if (stressDamageEvent.m_SourceType.m_IsCombatEventValid)
            {
                // Stress damage uses the same five-way pattern with the stress-damage effect
                // types.
                ApplyCombatEventEffects(stressDamageEvent.m_ActorGuid,
                                        stressDamageEvent.m_TeamIndex,
                                        ActorDataEffectType.COMBAT_STRESS_DAMAGE,
                                        ActorDataEffectType.COMBAT_STRESS_DAMAGE_FRIENDLY_TEAM,
                                        ActorDataEffectType.COMBAT_STRESS_DAMAGE_FRIENDLY_TEAM_RANDOM,
                                        ActorDataEffectType.COMBAT_STRESS_DAMAGE_ENEMY_TEAM,
                                        ActorDataEffectType.COMBAT_STRESS_DAMAGE_ENEMY_TEAM_RANDOM);
            }
        }

        private void HandleCombatEventStressHeal(EventStressHeal stressHealEvent)
        {
            if (stressHealEvent.m_SourceType.m_IsCombatEventValid)
            {
                // Stress heal uses the same five-way pattern with the stress-heal effect types and
                // no positive-amount check.
                ApplyCombatEventEffects(stressHealEvent.m_ActorGuid,
                                        stressHealEvent.m_TeamIndex,
                                        ActorDataEffectType.COMBAT_STRESS_HEAL,
                                        ActorDataEffectType.COMBAT_STRESS_HEAL_FRIENDLY_TEAM,
                                        ActorDataEffectType.COMBAT_STRESS_HEAL_FRIENDLY_TEAM_RANDOM,
                                        ActorDataEffectType.COMBAT_STRESS_HEAL_ENEMY_TEAM,
                                        ActorDataEffectType.COMBAT_STRESS_HEAL_ENEMY_TEAM_RANDOM);
            }
        }

        private void HandleEventArenaModifierChanged(EventArenaModifierChanged arenaModifierChangedEvent)
        {
            // Both the new and the previous modifier are resolved by id. An id missing from the
            // library passes null to SetArenaModifier.
            ArenaModifierDefinition toType = SingletonMonoBehaviour<Library<string, ArenaModifierDefinition>>.Instance.GetLibraryElement(arenaModifierChangedEvent.m_ArenaModifierToId);
            ArenaModifierDefinition fromType = SingletonMonoBehaviour<Library<string, ArenaModifierDefinition>>.Instance.GetLibraryElement(arenaModifierChangedEvent.m_ArenaModifierFromId);

            SetArenaModifier(toType, fromType, arenaModifierChangedEvent.m_IsLoad);
        }

        /// <summary>
        /// The effect type depends on whether this actor is one of the connection's two sides or an
        /// observer, and on the sign of the change. Zero counts as negative. For example, +2 for a
        /// participant gives POSITIVE_CHANGE_PARTICIPATING, while 0 for an observer gives
        /// NEGATIVE_CHANGE_OBSERVING.
        /// </summary>
        private void HandleEventAffinityConnectionLeaningChange(EventAffinityConnectionLeaningChange affinityConnectionLeaningChangeEvent)
        {
            bool isPositive = affinityConnectionLeaningChangeEvent.m_LeaningChange > 0;
            ActorDataEffectType actorDataEffectType = null;
            if (affinityConnectionLeaningChangeEvent.m_Connection.ActorGuids.Contains(m_ActorGuid))
            {
                actorDataEffectType = isPositive ? ActorDataEffectType.AFFINITY_LEANING_POSITIVE_CHANGE_PARTICIPATING : ActorDataEffectType.AFFINITY_LEANING_NEGATIVE_CHANGE_PARTICIPATING;
            }
            else
            {
                actorDataEffectType = isPositive ? ActorDataEffectType.AFFINITY_LEANING_POSITIVE_CHANGE_OBSERVING : ActorDataEffectType.AFFINITY_LEANING_NEGATIVE_CHANGE_OBSERVING;
            }

            EffectApply.Apply(this, actorDataEffectType);
        }

        /// <summary>
        /// Every actor receiving the event ticks node durations and counts the node type by name.
        /// Each actor then queues banter act-outs with itself as the performer.
        /// </summary>
        private void HandleEventReachedNode(EventReachedNode reachNodeEvent)
        {
            UpdateDuration(DurationType.NODE);
            IncrementActorCount(ActorCountType.NODE_REACHED, reachNodeEvent.m_NodeType.GetName(), 1);
            SingletonMonoBehaviour<RunBhv>.Instance.ActOutManager.QueuePotentialActOuts(ActOutType.BANTER, m_ActorGuid);
        }

        /// <summary>
        /// A pass is recorded under the literal key "pass" and ticks skill-cooldown durations like
        /// a cooldown-updating skill use. It adds no SKILL_USE count.
        /// </summary>
        private void HandleEventBattlePass(EventBattlePass battlePassEvent)
        {
            if (m_ActorGuid == battlePassEvent.m_ActorGuid)
            {
                m_SkillUseHistory.Add("pass");
                UpdateDuration(DurationType.SKILL_COOLDOWN);
            }
        }

        /// <summary>
        /// Requires that move effects are enabled for this change and that this actor is the one
        /// moved. MOVE always fires in that case.
        /// </summary>
        private void HandleEventTeamPositionChange(EventTeamPositionChange teamPositionChangeEvent)
        {
            if (teamPositionChangeEvent.m_IsMoveEffectsValid && m_ActorGuid == teamPositionChangeEvent.m_ActorGuid)
            {
                EffectApply.Apply(this, ActorDataEffectType.MOVE);

                // An extra friendly or enemy move effect fires only when another actor caused the
                // move: a nonzero source guid that is not the mover, and this actor must have a
                // team. The source counts as friendly when it is on this actor's team, and as
                // enemy otherwise.
                if (teamPositionChangeEvent.m_SourceActorGuid != 0 && teamPositionChangeEvent.m_SourceActorGuid != teamPositionChangeEvent.m_ActorGuid && m_Team != null)
                {
                    ActorDataEffectType actorDataEffectType = m_Team.GetHasActor(teamPositionChangeEvent.m_SourceActorGuid) ? ActorDataEffectType.MOVE_FRIENDLY : ActorDataEffectType.MOVE_ENEMY;
                    EffectApply.Apply(this, actorDataEffectType);
                }
            }
        }
    }
}
