/*
 * Wraps one effect definition, with its source type and id, into a single application against a
 * performer and a target. The constructor fixes the random state once: whether the effect crits,
 * one range roll, and the list of quirks the target will gain. Every amount property is computed
 * on read through one of the two GetApplyValue overloads, so all amounts share that roll, the
 * caller's value change and multiplier, and the crit state. Apply marks the instance as applying
 * and lets the resist calculation veto it. If the effect is not resisted, Apply feeds it to the
 * combined result, runs the run-wide steps, and, when both actors exist, runs the per-actor steps
 * in a fixed order before marking the instance applied and displayed.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Bark;
using Assets.Code.Buff;
using Assets.Code.Combat.Events;
using Assets.Code.Dot;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Quirk;
using Assets.Code.Resist;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Utils;
using RedExternal;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Effect
{
    /// <summary>
    /// One rolled application of an effect; the rolled fields are only written during construction,
    /// except the crit override, which can be set later.
    /// </summary>
    public class EffectInstance
    {
        /// <summary>
        /// Definition plus source type and id; every property and Apply step reads the definition
        /// through this.
        /// </summary>
        private SourceDefinition<EffectDefinition> m_SourceEffect;
        /// <summary>
        /// Added to the definition's base value before the range roll and the multiplier are
        /// applied, in both GetApplyValue overloads.
        /// </summary>
        private float m_ValueChange;
        /// <summary>
        /// Scales the base, the change and the range part; in the int overload it also scales the
        /// cap on the ranged result.
        /// </summary>
        private float m_ValueMultiplier;

        /// <summary>
        /// Forces IsCrit true whatever the roll gave; set by OverrideCrit.
        /// </summary>
        private bool m_IsCritOverride;
        /// <summary>
        /// True only when the constructor was allowed to roll for crit; it feeds CanCrit and
        /// CanDoCritCalculation.
        /// </summary>
        private bool m_IsCritCalculateValid;
        /// <summary>
        /// Result of the crit roll in CalculateCrit; stays false when no roll was made.
        /// </summary>
        private bool m_IsCritCalculate;
        /// <summary>
        /// Passed on only when a token is added by id in ApplyTokens.
        /// </summary>
        private bool m_IsPopTextValid;
        private bool m_IsUiValid;

        /// <summary>
        /// One roll drawn in CalculateRange and reused by every ranged amount, so all amounts of
        /// this instance sit at the same relative point of their ranges. Editor prefs can pin it to
        /// 0 or 1.
        /// </summary>
        private float m_RangeRandomValue;
        private bool m_IsDisplayed;
        /// <summary>
        /// Together with m_ApplyHasCompleted this gives the three states: not applied, applying,
        /// applied.
        /// </summary>
        private bool m_ApplyHasStarted;
        private bool m_ApplyHasCompleted;

        /// <summary>
        /// Filled once at construction, so ApplyQuirk adds the quirks that were already drawn and
        /// never draws again.
        /// </summary>
        private List<QuirkDefinition> m_QuirksToAdd;

        /// <summary>
        /// Both public constructors chain here, so the quirk list exists before CalculateQuirks
        /// adds to it.
        /// </summary>
        private EffectInstance()
        {
            m_QuirksToAdd = new List<QuirkDefinition>();
        }

        /// <summary>
        /// Convenience overload that builds the SourceDefinition from its parts and forwards every
        /// other argument unchanged.
        /// </summary>
        public EffectInstance(EffectDefinition effect, SourceType sourceType, string sourceId, ActorInstance applyPerformerActor, ActorInstance applyTargetActor, float valueChange, float multiplier, bool isCritOverride, bool isCritCalculationValid, bool isPopTextValid, bool isUiValid)
            : this(new SourceDefinition<EffectDefinition>(effect, sourceType, sourceId), applyPerformerActor, applyTargetActor, valueChange, multiplier, isCritOverride, isCritCalculationValid, isPopTextValid, isUiValid)
        {
        }

        /// <summary>
        /// The order of steps matters: CalculateQuirks reads QuirkAddAmount, which goes through
        /// GetApplyValue, so the value change, the multiplier, the crit flags and the range roll
        /// must all be set before it runs.
        /// </summary>
        public EffectInstance(SourceDefinition<EffectDefinition> sourceEffect, ActorInstance applyPerformerActor, ActorInstance applyTargetActor, float valueChange, float valueMultiplier, bool isCritOverride, bool isCritCalculationValid, bool isPopTextValid, bool isUiValid) : this()
        {
            m_SourceEffect = sourceEffect;
            m_ValueChange = valueChange;
            m_ValueMultiplier = valueMultiplier;

            // If either actor is null, the relation counts as different teams when the crit rule
            // is checked.
            bool sameTeam = false;
            if (applyPerformerActor != null && applyTargetActor != null)
            {
                sameTeam = applyPerformerActor.TeamIndex == applyTargetActor.TeamIndex;
            }

            // Crit is considered only when the definition has a positive crit chance or its skill
            // attributes allow a crit for this team relation. Otherwise every crit flag stays
            // false and CanCrit is false.
            if (sourceEffect.Definition.m_CritChance > Mathf.Epsilon || sourceEffect.Definition.GetCanCritFromSkillAttributes(sameTeam))
            {
                // A forced crit comes from the caller, from a crit chance of 1 or more, or from
                // the editor test pref. On this path m_IsCritCalculateValid stays false, so
                // CanDoCritCalculation is false even though IsCrit is true.
                if (isCritOverride || sourceEffect.Definition.m_CritChance >= 1 || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_CRIT))
                {
                    OverrideCrit();
                }
                else if (isCritCalculationValid)
                {
                    m_IsCritCalculateValid = true;
                    CalculateCrit();
                }
            }

            // Runs before CalculateQuirks because the random quirk count can be ranged and so
            // reads this roll.
            CalculateRange();

            // With no target, no quirks are collected, neither the fixed ones nor the random ones.
            if (applyTargetActor != null)
            {
                CalculateQuirks(applyTargetActor);
            }

            // Stored last; nothing in the constructor reads these flags.
            m_IsPopTextValid = isPopTextValid;
            m_IsUiValid = isUiValid;
        }

        /// <summary>
        /// Rolls once on the EFFECT random stream against the definition's crit chance.
        /// </summary>
        private void CalculateCrit()
        {
            m_IsCritCalculate = RandomContainer.CheckValue(RandomIdentifier.EFFECT, m_SourceEffect.Definition.m_CritChance);
        }

        /// <summary>
        /// The editor prefs are checked in order, so "always min" wins when both are set; only the
        /// random path uses the EFFECT stream.
        /// </summary>
        private void CalculateRange()
        {
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.EFFECT_ALWAYS_RANGE_MIN))
            {
                m_RangeRandomValue = 0;
            }
            else if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.EFFECT_ALWAYS_RANGE_MAX))
            {
                m_RangeRandomValue = 1;
            }
            else
            {
                m_RangeRandomValue = RandomContainer.GetValue(RandomIdentifier.EFFECT);
            }
        }

        /// <summary>
        /// Fixed quirks from the definition come first, then up to QuirkAddAmount random picks from
        /// the target's quirk bag, filtered by the definition's rarity and tag.
        /// </summary>
        private void CalculateQuirks(ActorInstance applyTargetActor)
        {
            // These are added even when the target has no quirk container, but ApplyQuirk only
            // runs when a container exists.
            if (EffectDefinition.Quirks.Count > 0)
            {
                m_QuirksToAdd.AddRange(EffectDefinition.Quirks);
            }

            // The random part needs a positive amount and a quirk container on the target.
            if (QuirkAddAmount > 0 && applyTargetActor.QuirkContainer != null)
            {
                Bag<QuirkDefinition> bag = applyTargetActor.QuirkContainer.GetQuirksBag(EffectDefinition.m_QuirkAddRarity, EffectDefinition.m_QuirkAddTag);

                // QuirkAddAmount is evaluated again at each loop check; it gives the same number
                // because its inputs were set earlier in the constructor.
                for (int i = 0; i < QuirkAddAmount; i++)
                {
                    // If the bag runs out, the rest of the iterations add nothing, so fewer quirks
                    // than the amount can be drawn. Null picks are skipped as well.
                    if (bag.CanGetRandomValue())
                    {
                        QuirkDefinition quirkDefinition = bag.GetRandomValue(RandomIdentifier.QUIRK_RANDOM);
                        if (quirkDefinition != null)
                        {
                            m_QuirksToAdd.Add(quirkDefinition);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Amounts are computed on read, so later reads of every amount include the crit
        /// multiplier. The quirks already drawn at construction do not change.
        /// </summary>
        public void OverrideCrit()
        {
            m_IsCritOverride = true;
        }

        public void SetDisplayed()
        {
            m_IsDisplayed = true;
        }

        public void OnApplyStart()
        {
            m_ApplyHasStarted = true;
        }

        /// <summary>
        /// Finishing an apply also counts as being displayed.
        /// </summary>
        public void OnApplyEnd()
        {
            m_ApplyHasCompleted = true;
            SetDisplayed();
        }

        public EffectDefinition EffectDefinition => m_SourceEffect.Definition;
        public SourceType SourceType => m_SourceEffect.SourceType;
        public string SourceId => m_SourceEffect.SourceId;

        /// <summary>
        /// True if either the roll or the override says crit.
        /// </summary>
        public bool IsCrit => m_IsCritCalculate || m_IsCritOverride;
        public bool IsCritOverride => m_IsCritOverride;
        /// <summary>
        /// True when a crit was either allowed to be rolled or forced.
        /// </summary>
        public bool CanCrit => m_IsCritCalculateValid || m_IsCritOverride;
        /// <summary>
        /// Allows a crit roll only when rolling was permitted and the instance is not already a
        /// crit, so a crit is never rolled twice.
        /// </summary>
        public bool CanDoCritCalculation => m_IsCritCalculateValid && !IsCrit;

        public bool IsDisplayed => m_IsDisplayed;
        /// <summary>
        /// True only between OnApplyStart and OnApplyEnd, which covers every step Apply runs.
        /// </summary>
        public bool IsApplying => m_ApplyHasStarted && !m_ApplyHasCompleted;
        public bool IsApplied => m_ApplyHasCompleted;

        /// <summary>
        /// Read-only view of the list drawn at construction.
        /// </summary>
        public IReadOnlyList<QuirkDefinition> QuirksToAdd => m_QuirksToAdd;

        /// <summary>
        /// Start and end are marked on both branches, so a resisted effect still ends up applied
        /// and displayed.
        /// </summary>
        public void Apply(ActorInstance performerActor, ActorInstance targetActor, EffectApplyCombinedResult effectApplyCombinedResult)
        {
            OnApplyStart();

            // A true result is treated as a resist: only a log line is written and none of the
            // steps below run.
            if (ResistCalculation.CalculateEffect(performerActor, targetActor, this, m_SourceEffect.SourceType))
            {
                if (performerActor != null && targetActor != null)
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.EFFECT_TAG, targetActor.LogString + " resisted " + m_SourceEffect.Definition.m_Id + " from " + performerActor.LogString);
                }
                else
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.EFFECT_TAG, "resisted " + m_SourceEffect.Definition.m_Id + "");
                }
            }
            else
            {
                if (performerActor != null && targetActor != null)
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.EFFECT_TAG, performerActor.LogString + " applying " + m_SourceEffect.Definition.m_Id + " to " + targetActor.LogString);
                }
                else
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.EFFECT_TAG, "applying " + m_SourceEffect.Definition.m_Id + "");
                }

                // The combined result is handed this instance before any side effect runs.
                effectApplyCombinedResult.Combine(performerActor, targetActor, this);

                // These run-wide steps do not touch the actors, so they run even when the
                // performer or the target is null.
                ApplyCampaign();
                ApplyLoot();
                ApplyMap();
                ApplyArena();
                ApplyStageCoach();

                // Every per-actor step below dereferences both actors, so all of them are skipped
                // unless both are present.
                if (performerActor != null && targetActor != null)
                {
                    ApplyMove(performerActor, targetActor);
                    ApplyTokens(performerActor, targetActor);
                    ApplyTurn(performerActor, targetActor);
                    ApplyBuffs(performerActor, targetActor);
                    ApplyDots(performerActor, targetActor);
                    ApplyChangeClass(performerActor, targetActor);
                    ApplyDeath(performerActor, targetActor);
                    ApplySummon(performerActor, targetActor);
                    ApplyBark(performerActor, targetActor);
                    ApplyClear(performerActor, targetActor);

                    // ApplyQuirk calls the container directly, so a target without one skips only
                    // this step.
                    if (targetActor.QuirkContainer != null)
                    {
                        ApplyQuirk(performerActor, targetActor);
                    }

                    ApplyAffinity(performerActor, targetActor);
                    ApplyCapture(performerActor, targetActor);
                    ApplyUpdate(performerActor, targetActor);
                    ApplySkill(performerActor, targetActor);
                }
            }

            OnApplyEnd();
        }

        /// <summary>
        /// Each run value is either overwritten or changed by its amount; only the change path is
        /// given the source type. An empty map does nothing.
        /// </summary>
        private void ApplyCampaign()
        {
            foreach (KeyValuePair<RunValueType, float> runValueSubType in EffectDefinition.RunValues)
            {
                if (EffectDefinition.m_RunValuesIsSetTo)
                {
                    SingletonMonoBehaviour<RunBhv>.Instance.RunValues.SetValue(runValueSubType.Key, runValueSubType.Value);
                }
                else
                {
                    SingletonMonoBehaviour<RunBhv>.Instance.RunValues.ChangeValue(runValueSubType.Key, runValueSubType.Value, m_SourceEffect.SourceType);
                }
            }
        }

        /// <summary>
        /// Nothing happens without loot ids. The reason is EFFECT unless the definition supplies an
        /// override, while the reason id always comes from the definition.
        /// </summary>
        private void ApplyLoot()
        {
            if (m_SourceEffect.Definition.m_LootIds.Count > 0)
            {
                LootReason lootReason = LootReason.EFFECT;
                if (m_SourceEffect.Definition.m_LootReasonOverride != null)
                {
                    lootReason = m_SourceEffect.Definition.m_LootReasonOverride;
                }

                SingletonMonoBehaviour<RunBhv>.Instance.LootManager.AddAndShowLoot(EffectDefinition.m_LootIds, SingletonMonoBehaviour<RunBhv>.Instance.PlayerInventory, lootReason, EffectDefinition.m_LootReasonId, SourceType);
            }
        }

        /// <summary>
        /// For node types and for route types alike, a positive "number of" field draws that many
        /// values from a Bag built from the list, and zero or less takes the whole list. A list
        /// with no entries leaves its argument null, not empty.
        /// </summary>
        private void ApplyMap()
        {
            if (EffectDefinition.m_ScoutNodeTypes.Count > 0 || EffectDefinition.m_ScoutRouteTypes.Count > 0)
            {
                List<NodeType> nodeTypes = null;
                if (EffectDefinition.m_ScoutNodeTypes.Count > 0)
                {
                    nodeTypes = new List<NodeType>();
                    if (EffectDefinition.m_ScoutNumberOfNodeTypes > 0)
                    {
                        Bag<NodeType> bag = new Bag<NodeType>(EffectDefinition.m_ScoutNodeTypes);
                        // Example: node types [A, B, C] with a number of 2 makes two draws; a draw
                        // is skipped whenever the bag reports it cannot give a value.
                        for (int i = 0; i < EffectDefinition.m_ScoutNumberOfNodeTypes; i++)
                        {
                            if (bag.CanGetRandomValue())
                            {
                                nodeTypes.Add(bag.GetRandomValue(RandomIdentifier.EFFECT));
                            }
                        }
                    }
                    else
                    {
                        nodeTypes.AddRange(EffectDefinition.m_ScoutNodeTypes);
                    }
                }

                List<RouteType> routeTypes = null;
                if (EffectDefinition.m_ScoutRouteTypes.Count > 0)
                {
                    routeTypes = new List<RouteType>();
                    if (EffectDefinition.m_ScoutNumberOfRouteTypes > 0)
                    {
                        Bag<RouteType> bag = new Bag<RouteType>(EffectDefinition.m_ScoutRouteTypes);
                        for (int i = 0; i < EffectDefinition.m_ScoutNumberOfRouteTypes; i++)
                        {
                            if (bag.CanGetRandomValue())
                            {
                                routeTypes.Add(bag.GetRandomValue(RandomIdentifier.EFFECT));
                            }
                        }
                    }
                    else
                    {
                        routeTypes.AddRange(EffectDefinition.m_ScoutRouteTypes);
                    }
                }

                // Fires once with whatever lists were built; a null list means that kind of filter
                // was not configured.
                EventTriggerScout.Trigger(EffectDefinition.m_ScoutNumberOfRows, EffectDefinition.m_ScoutRevealChance, nodeTypes, routeTypes);
            }
        }

        /// <summary>
        /// If both ids are set, the start event fires before the stop event.
        /// </summary>
        private void ApplyArena()
        {
            if (EffectDefinition.m_ArenaModifierStartId != null)
            {
                EventArenaModifierStart.Trigger(EffectDefinition.m_ArenaModifierStartId);
            }

            if (EffectDefinition.m_ArenaModifierStopId != null)
            {
                EventArenaModifierStop.Trigger(EffectDefinition.m_ArenaModifierStopId);
            }
        }

        private void ApplyStageCoach()
        {
            if (EffectDefinition.m_StageCoachUpgradeRemoveId != null)
            {
                SingletonMonoBehaviour<RunBhv>.Instance.StageCoach.TryRemoveStageCoachUpgradeItem(EffectDefinition.m_StageCoachUpgradeRemoveId);
            }
        }

        /// <summary>
        /// Move uses the int overload, which accepts a negative base value, so both directions are
        /// possible.
        /// </summary>
        private void ApplyMove(ActorInstance performerActor, ActorInstance targetActor)
        {
            if (Move != 0)
            {
                // A BLOCK_MOVE token, consumed through the skill token rules, cancels the move;
                // shuffle and sort below still run.
                if (!TokenConsumeInSkill.AttemptConsumeToken(performerActor.TokenContainer, targetActor.TokenContainer, TokenType.BLOCK_MOVE))
                {
                    targetActor.MoveTeamPosition(Move, SourceType, performerActor.ActorGuid);
                }
            }

            // Shuffle and sort each set a target position; if both are configured, the sort call
            // is made after the shuffle.
            if (EffectDefinition.m_Shuffle)
            {
                QueryActorValidShuffleRank queryShuffleRank = QueryActorValidShuffleRank.Trigger(targetActor.m_ActorGuid);
                targetActor.SetTargetTeamPosition(queryShuffleRank.m_ShuffleTargetTeamPosition, SourceType, performerActor.ActorGuid);
            }

            // COUNT serves as the "no sort" value here.
            if (EffectDefinition.m_SortType != ActorSortType.COUNT)
            {
                QueryActorValidSortTeamPosition query = QueryActorValidSortTeamPosition.Trigger(targetActor.m_ActorGuid, EffectDefinition.m_SortType);
                targetActor.SetTargetTeamPosition(query.m_SortTargetTeamPosition, SourceType, performerActor.ActorGuid);
            }
        }

        /// <summary>
        /// Runs add, remove, convert, steal, copy and invert in that order, all on the target's
        /// token container except steal and copy, which also add to the performer.
        /// </summary>
        private void ApplyTokens(ActorInstance performerActor, ActorInstance targetActor)
        {
            #region Add
            if (TokenAddAmount > 0)
            {
                // The id path and the tag path are independent; if both are set, the target gets
                // both sets of tokens.
                if (EffectDefinition.m_TokenAddId != null)
                {
                    TokenDefinition definition = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(EffectDefinition.m_TokenAddId);

                    if (definition != null)
                    {
                        // Only this add passes the pop-text and UI flags; the id must resolve in
                        // the token library or nothing is added.
                        targetActor.TokenContainer.Add(definition, EffectDefinition.m_IsSourceOnly, EffectDefinition.m_IsLockedTeamPosition, SourceType, SourceId, performerActor.m_ActorGuid, TokenAddAmount, true, m_IsPopTextValid, m_IsUiValid);
                    }
                }
                if (EffectDefinition.m_TokenAddTag != null)
                {
                    targetActor.TokenContainer.AddRandomTokensWithTag(EffectDefinition.m_TokenAddTag, EffectDefinition.m_IsSourceOnly, TokenAddAmount, EffectDefinition.m_IsLockedTeamPosition, SourceType, SourceId, performerActor.m_ActorGuid);
                }
            }
            #endregion
            #region Remove
            if (TokenRemoveAmount > 0)
            {
                if (EffectDefinition.m_TokenRemoveId != null)
                {
                    // Each call removes at most one instance, so the loop asks for
                    // TokenRemoveAmount separate removals.
                    for (int i = 0; i < TokenRemoveAmount; i++)
                    {
                        targetActor.TokenContainer.RemoveInstanceWithId(EffectDefinition.m_TokenRemoveId, EffectDefinition.m_TokenRemoveRandom, EffectDefinition.m_IsSourceOnly, SourceType, SourceId, performerActor.ActorGuid);
                    }
                }
                if (EffectDefinition.m_TokenRemoveTag != null)
                {
                    for (int i = 0; i < TokenRemoveAmount; i++)
                    {
                        targetActor.TokenContainer.RemoveInstanceWithTag(EffectDefinition.m_TokenRemoveTag, EffectDefinition.m_TokenRemoveRandom, EffectDefinition.m_IsSourceOnly, SourceType, SourceId, performerActor.ActorGuid);
                    }
                }
            }
            #endregion
            #region Convert
            // Conversion needs a positive amount, at least one source list and a target token id.
            if (TokenConvertAmount > 0)
            {
                if (EffectDefinition.m_TokenConvertFromTokenIds.Count > 0 || EffectDefinition.m_TokenConvertFromDotTags.Count > 0)
                {
                    if (EffectDefinition.m_TokenConvertToId != null)
                    {
                        int toConvertAmount = TokenConvertAmount;

                        // Each pass tries every token id once and then every dot tag once, and
                        // each success consumes one unit. Example: amount 3, ids [X], tags [D],
                        // target holds one X and five D: pass one removes X and a D (1 left), pass
                        // two finds no X and removes a D (0 left).
                        while (toConvertAmount > 0)
                        {
                            bool removedSuccessfully = false;

                            foreach (string fromTokenId in EffectDefinition.m_TokenConvertFromTokenIds)
                            {
                                if (targetActor.TokenContainer.RemoveInstanceWithId(fromTokenId, EffectDefinition.m_TokenRemoveRandom, EffectDefinition.m_IsSourceOnly, SourceType, SourceId, performerActor.ActorGuid))
                                {
                                    removedSuccessfully = true;
                                    toConvertAmount -= 1;
                                }
                                if (toConvertAmount <= 0)
                                {
                                    break;
                                }
                            }

                            foreach (string fromDotTag in EffectDefinition.m_TokenConvertFromDotTags)
                            {
                                if (targetActor.DotContainer.RemoveInstanceWithTag(fromDotTag, EffectDefinition.m_DotRemoveRandom, EffectDefinition.m_IsSourceOnly, SourceType, SourceId, performerActor.ActorGuid))
                                {
                                    removedSuccessfully = true;
                                    toConvertAmount -= 1;
                                }
                                if (toConvertAmount <= 0)
                                {
                                    break;
                                }
                            }

                            // A pass that removes nothing ends the loop, so the loop cannot spin
                            // when the sources run dry.
                            if (!removedSuccessfully)
                            {
                                break;
                            }
                        }

                        // The number of tokens added equals the number of units removed; in the
                        // example above this gives 3.
                        int addAmount = TokenConvertAmount - toConvertAmount;
                        if (addAmount > 0)
                        {
                            TokenDefinition tokenDefinitionToConvertTo = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(EffectDefinition.m_TokenConvertToId);
                            // Converted tokens are never locked to a team position.
                            targetActor.TokenContainer.Add(tokenDefinitionToConvertTo, EffectDefinition.m_IsSourceOnly, false, SourceType, SourceId, performerActor.m_ActorGuid, addAmount);
                        }
                    }
                }
            }
            #endregion

            // Steal removes the moved tokens from the target; copy leaves them in place.
            TransferTokens(TokenStealAmount, EffectDefinition.m_TokenStealTags, true);
            TransferTokens(TokenCopyAmount, EffectDefinition.m_TokenCopyTags, false);

            // Builds a deck of target tokens that match the tags and the source-only rule, then
            // moves at most the smaller of the amount and the deck size to the performer. The
            // performer is recorded as the source, and the copies are not position-locked.
            void TransferTokens(int transferTokenAmount, IReadOnlyList<string> transferTokenTags, bool removeTokenOnTarget)
            {
                if (transferTokenAmount > 0 && transferTokenTags.Count > 0)
                {
                    Deck<TokenInstance> tokenDeck = new Deck<TokenInstance>(targetActor.TokenContainer.GetInstancesWithTags(transferTokenTags, EffectDefinition.m_IsSourceOnly, performerActor.m_ActorGuid));
                    int transferCount = MathUtils.Min(tokenDeck.GetNumberOfValues(), transferTokenAmount);
                    for (int i = 0; i < transferCount; i++)
                    {
                        TokenInstance tokenInstance = tokenDeck.GetRandomValue(RandomIdentifier.EFFECT);
                        performerActor.TokenContainer.Add(tokenInstance.Definition, EffectDefinition.m_IsSourceOnly, false, SourceType, SourceId, performerActor.m_ActorGuid);

                        if (removeTokenOnTarget)
                        {
                            targetActor.TokenContainer.Remove(tokenInstance, SourceType, SourceId, performerActor.ActorGuid);
                        }
                    }
                }
            }

            // Only tokens that have an invert token, whose id is listed and that pass the
            // source-only check are eligible.
            if (TokenInvertAmount > 0 && EffectDefinition.m_TokenInvertIds.Count > 0)
            {
                IReadOnlyList<TokenInstance> tokenInstancesToInvert = targetActor.TokenContainer.GetInstances(delegate (TokenInstance instance)
                {
                    return instance.Definition.InvertToken != null && ListUtils.Contains(EffectDefinition.m_TokenInvertIds, instance.Definition.Id) && instance.GetIsSourceOnly(EffectDefinition.m_IsSourceOnly, performerActor.m_ActorGuid);
                });

                // The first tokens of the filtered list are taken in list order, not at random.
                int invertTokenCount = MathUtils.Min(TokenInvertAmount, tokenInstancesToInvert.Count);

                // All chosen tokens are removed before any inverted token is added.
                for (int i = 0; i < invertTokenCount; i++)
                {
                    TokenInstance tokenInstanceToInvert = tokenInstancesToInvert[i];
                    targetActor.TokenContainer.Remove(tokenInstanceToInvert, SourceType, SourceId, performerActor.m_ActorGuid);
                }

                for (int i = 0; i < invertTokenCount; i++)
                {
                    TokenInstance tokenInstanceToInvert = tokenInstancesToInvert[i];
                    targetActor.TokenContainer.Add(tokenInstanceToInvert.Definition.InvertToken, EffectDefinition.m_IsSourceOnly, EffectDefinition.m_IsLockedTeamPosition, SourceType, SourceId, performerActor.m_ActorGuid);
                }
            }
        }

        private void ApplyTurn(ActorInstance performerActor, ActorInstance targetActor)
        {
            // Adding and removing turns are independent events; both can fire from one effect.
            if (AddTurn > 0)
            {
                EventBattleAddTurn.Trigger(targetActor.m_ActorGuid, AddTurn, EffectDefinition.m_IsAddTurnEndRound, EffectDefinition.m_IsAddTurnValidOnExtraTurn);
            }

            if (RemoveTurn > 0)
            {
                EventBattleRemoveTurn.Trigger(targetActor.m_ActorGuid, RemoveTurn);
            }
        }

        /// <summary>
        /// Every listed buff is added first; then whole tags are cleared; then single instances of
        /// one tag are removed, once per unit of BuffRemoveAmount.
        /// </summary>
        private void ApplyBuffs(ActorInstance performerActor, ActorInstance targetActor)
        {
            foreach (BuffDefinition buffDefinition in EffectDefinition.Buffs)
            {
                targetActor.BuffContainer.Add(buffDefinition, EffectDefinition.m_IsLockedTeamPosition, SourceType, SourceId, performerActor.ActorGuid);
            }
            #region Remove
            foreach (string buffTagToRemove in EffectDefinition.m_BuffRemoveAllTags)
            {
                targetActor.BuffContainer.RemoveAllInstancesWithTag(buffTagToRemove, EffectDefinition.m_IsSourceOnly, SourceType, SourceId, performerActor.ActorGuid);
            }
            if (BuffRemoveAmount > 0 && EffectDefinition.m_BuffRemoveTag != null)
            {
                for (int i = 0; i < BuffRemoveAmount; i++)
                {
                    targetActor.BuffContainer.RemoveInstanceWithTag(EffectDefinition.m_BuffRemoveTag, EffectDefinition.m_BuffRemoveRandom, EffectDefinition.m_IsSourceOnly, SourceType, SourceId, performerActor.ActorGuid);
                }
            }
            #endregion
        }

        private void ApplyDots(ActorInstance performerActor, ActorInstance targetActor)
        {
            // The dot id must resolve in the dot library; each of the DotAddAmount additions
            // carries this instance's crit state.
            if (EffectDefinition.HasDotAdd)
            {
                DotDefinition dotDefinition = SingletonMonoBehaviour<Library<string, DotDefinition>>.Instance.GetLibraryElement(EffectDefinition.m_DotAddId);
                if (dotDefinition != null)
                {
                    for (int i = 0; i < DotAddAmount; i++)
                    {
                        targetActor.DotContainer.Add(dotDefinition, EffectDefinition.m_IsLockedTeamPosition, IsCrit, SourceType, SourceId, performerActor);
                    }
                }
            }
            #region Remove
            // Removal by id, then clearing by tag, then clearing by type; all three can run in one
            // application.
            if (DotRemoveAmount > 0 && EffectDefinition.m_DotRemoveId != null)
            {
                for (int i = 0; i < DotRemoveAmount; i++)
                {
                    targetActor.DotContainer.RemoveInstanceWithId(EffectDefinition.m_DotRemoveId, EffectDefinition.m_DotRemoveRandom, EffectDefinition.m_IsSourceOnly, SourceType, SourceId, performerActor.ActorGuid);
                }
            }
            foreach (string dotTagToRemove in EffectDefinition.m_DotRemoveAllTags)
            {
                targetActor.DotContainer.RemoveAllInstancesWithTag(dotTagToRemove, EffectDefinition.m_IsSourceOnly, SourceType, SourceId, performerActor.ActorGuid);
            }
            if (EffectDefinition.m_DotRemoveAllTypes.Count > 0)
            {
                targetActor.DotContainer.RemoveAllInstancesWithTypes(EffectDefinition.m_DotRemoveAllTypes, EffectDefinition.m_IsSourceOnly, SourceType, SourceId, performerActor.ActorGuid);
            }
            #endregion

            // As with tokens, steal removes the dot from the target and copy keeps it.
            TransferDots(DotStealAmount, EffectDefinition.m_DotStealTags, true);
            TransferDots(DotCopyAmount, EffectDefinition.m_DotCopyTags, false);

            // Each moved dot is rebuilt for the performer with the original's value change,
            // multiplier and remaining duration, and keeps the original's position lock.
            void TransferDots(int transferDotAmount, IReadOnlyList<string> transferDotTags, bool removeDotOnTarget)
            {
                if (transferDotAmount > 0 && transferDotTags.Count > 0)
                {
                    Deck<DotInstance> dotDeck = new Deck<DotInstance>(targetActor.DotContainer.GetInstancesWithTags(transferDotTags, EffectDefinition.m_IsSourceOnly, performerActor.ActorGuid));
                    int transferCount = MathUtils.Min(dotDeck.GetNumberOfValues(), transferDotAmount);
                    for (int i = 0; i < transferCount; i++)
                    {
                        DotInstance dotInstance = dotDeck.GetRandomValue(RandomIdentifier.EFFECT);
                        DotInstance newDotInstance = new DotInstance(dotInstance.Definition, performerActor, SourceType, SourceId, performerActor.ActorGuid, 0, dotInstance.m_EffectValueChange, dotInstance.m_EffectValueMultiplier);
                        newDotInstance.SetDurationAmount(dotInstance.GetDurationAmount());
                        performerActor.DotContainer.Add(newDotInstance, dotInstance.IsLockedTeamPosition, true);

                        if (removeDotOnTarget)
                        {
                            targetActor.DotContainer.Remove(dotInstance, SourceType, SourceId, performerActor.ActorGuid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The death class flag is set before the kill, so a kill from the same effect already sees
        /// it.
        /// </summary>
        private void ApplyDeath(ActorInstance performerActor, ActorInstance targetActor)
        {
            if (EffectDefinition.m_IgnoreDeathClass)
            {
                targetActor.SetDeathClassIgnored();
            }

            if (EffectDefinition.m_IsKill)
            {
                targetActor.Kill(DeathType.EFFECT, SourceType, SourceId, 0, performerActor.m_ActorGuid);
            }
        }

        private void ApplyChangeClass(ActorInstance performerActor, ActorInstance targetActor)
        {
            if (EffectDefinition.m_ChangeClassActorId != null)
            {
                // Carries the target's team and current actor data id along with the new class id.
                EventActorChangeClass.Trigger(targetActor.m_ActorGuid, targetActor.TeamIndex, targetActor.ActorDataId, EffectDefinition.m_ChangeClassActorId, true, m_SourceEffect.SourceType, m_SourceEffect.SourceId);
            }
        }

        private void ApplySummon(ActorInstance performerActor, ActorInstance targetActor)
        {
            if (EffectDefinition.m_SummonClassActorId != null)
            {
                // Queues a summon on the target's team, not the performer's.
                EventSummonQueueActor.Trigger(targetActor.TeamIndex, EffectDefinition.m_SummonClassActorId, EffectDefinition.m_SummonLocationType, EffectDefinition.m_SummonIfRoom, EffectDefinition.m_SummonIsWave);
            }
        }

        private void ApplyBark(ActorInstance performerActor, ActorInstance targetActor)
        {
            if (EffectDefinition.m_BarkId != null)
            {
                // The bark is queued with the whole source effect rather than played at once.
                BarkTriggerQueueElement barkTriggerQueueElement = new BarkTriggerQueueElement(targetActor.ActorGuid, m_SourceEffect);
                SingletonMonoBehaviour<RunBhv>.Instance.BarkManager.QueueBarkTrigger(barkTriggerQueueElement);
            }
        }

        private void ApplyClear(ActorInstance performerActor, ActorInstance targetActor)
        {
            if (EffectDefinition.m_ClearSkillCooldowns)
            {
                targetActor.ClearSkillCooldowns();
            }
        }

        /// <summary>
        /// Adds the quirks drawn at construction, then removes up to QuirkRemoveAmount matching
        /// instances.
        /// </summary>
        private void ApplyQuirk(ActorInstance performerActor, ActorInstance targetActor)
        {
            foreach (QuirkDefinition quirkDefinition in QuirksToAdd)
            {
                targetActor.QuirkContainer.Add(quirkDefinition, SourceType, SourceId, performerActor.ActorGuid);
            }

            #region Remove
            if (QuirkRemoveAmount > 0)
            {
                System.Predicate<QuirkInstance> predicate = null;
                // Matches by id, by locked state and by source; this predicate is used only when
                // no remove tag is set.
                if (EffectDefinition.m_QuirkRemoveId != null)
                {
                    predicate = delegate (QuirkInstance quirkInstance)
                    {
                        bool valid = true;
                        valid &= quirkInstance.Definition.Id == EffectDefinition.m_QuirkRemoveId;
                        valid &= quirkInstance.IsLocked() == EffectDefinition.m_QuirkRemoveIsLocked;
                        valid &= quirkInstance.GetIsSourceOnly(EffectDefinition.m_IsSourceOnly, performerActor.ActorGuid);

                        return valid;
                    };
                }
                // Assigned second, so when both an id and a tag are set, this tag predicate
                // replaces the id predicate.
                if (EffectDefinition.m_QuirkRemoveTag != null)
                {
                    predicate = delegate (QuirkInstance quirkInstance)
                    {
                        bool valid = true;
                        valid &= ListUtils.Contains(quirkInstance.Definition.Tags, EffectDefinition.m_QuirkRemoveTag);
                        // Only quirks whose locked state equals the configured flag can match.
                        valid &= quirkInstance.IsLocked() == EffectDefinition.m_QuirkRemoveIsLocked;

                        return valid;
                    };
                }

                // Neither an id nor a tag set means nothing is removed, even with a positive
                // amount.
                if (predicate != null)
                {
                    targetActor.QuirkContainer.RemoveInstances(predicate, QuirkRemoveAmount, EffectDefinition.m_QuirkRemoveRandom, EffectDefinition.m_IsSourceOnly, SourceType, SourceId, performerActor.ActorGuid);
                }
            }
            #endregion
        }

        /// <summary>
        /// The int overload allows negative changes, so leanings can move either way; zero skips
        /// the whole step.
        /// </summary>
        private void ApplyAffinity(ActorInstance performerActor, ActorInstance targetActor)
        {
            if (AffinityLeaningChange != 0)
            {
                // When performer and target are the same actor, only the performer's membership of
                // a connection is checked.
                bool isSelf = performerActor.m_ActorGuid == targetActor.m_ActorGuid;

                int count = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetNumberOfConnections();
                for (int i = 0; i < count; i++)
                {
                    var connection = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetConnectionAtIndex(i);

                    // Only active connections that contain the performer, and the target unless it
                    // is the performer, get the change.
                    if (connection.IsActive)
                    {
                        bool valid = true;
                        valid &= ListUtils.Contains(connection.ActorGuids, performerActor.ActorGuid);
                        if (!isSelf)
                        {
                            valid &= ListUtils.Contains(connection.ActorGuids, targetActor.ActorGuid);
                        }

                        if (valid)
                        {
                            connection.ChangeLeaning(AffinityLeaningChange, performerActor.ActorGuid, SourceType);
                        }

                    }
                }
            }
        }

        private void ApplyCapture(ActorInstance performerActor, ActorInstance targetActor)
        {
            // Capture and release are separate flags; if both are set, both fire, capture first.
            if (EffectDefinition.m_Capture)
            {
                EventActorCapture.Trigger(targetActor.ActorGuid, performerActor.ActorGuid);
            }
            if (EffectDefinition.m_Release)
            {
                EventActorRelease.Trigger(targetActor.ActorGuid);
            }
        }

        private void ApplyUpdate(ActorInstance performerActor, ActorInstance targetActor)
        {
            if (EffectDefinition.m_UpdateLockedTeamPosition)
            {
                targetActor.UpdateIsLockedTeamPosition();
            }
        }

        private void ApplySkill(ActorInstance performerActor, ActorInstance targetActor)
        {
            // Unequip runs before equip, so an id listed in both ends up equipped.
            if (EffectDefinition.m_SkillUnequipId != null)
            {
                targetActor.SetCombatSkillEquipped(EffectDefinition.m_SkillUnequipId, false);
            }

            if (EffectDefinition.m_SkillEquipId != null)
            {
                targetActor.SetCombatSkillEquipped(EffectDefinition.m_SkillEquipId, true);
            }
        }

        /// <summary>
        /// Float path: base plus change, plus roll times range, times the multiplier, times one
        /// plus the crit multiplier. Example: base 4, range 2, change 1, roll 0.5, multiplier 1.5,
        /// crit multiplier 0.5 gives 6, then 9, then 13.5.
        /// </summary>
        private float GetApplyValue(float effectValue, float effectRange)
        {
            float applyValue = 0;
            // A base and a range that are both zero or less give 0, so a negative float base with
            // no range never applies.
            if (effectValue > 0 || effectRange > 0)
            {
                applyValue = effectValue + m_ValueChange;

                if (effectRange > 0)
                {
                    applyValue += m_RangeRandomValue * effectRange;
                }

                applyValue *= m_ValueMultiplier;

                if (IsCrit)
                {
                    applyValue *= 1 + m_SourceEffect.Definition.m_CritMultiplier;
                }
            }

            return applyValue;
        }

        /// <summary>
        /// Int path: it accepts any nonzero base, including a negative one, but only a positive
        /// range. Example: base 2, range 2, no change, multiplier 1. A roll of 0.5 gives 2 plus
        /// floor(3 × 0.5) = 3, and a roll of 1 gives 5, capped to 4.
        /// </summary>
        private int GetApplyValue(int effectValue, int effectRange)
        {
            int applyValue = 0;
            if (effectValue != 0 || effectRange > 0)
            {
                applyValue = MathUtils.RoundToInt((effectValue + m_ValueChange) * (m_ValueMultiplier));

                if (effectRange > 0)
                {
                    // Using range + 1 spreads the rolls evenly across the values from 0 to range;
                    // the cap below removes the extra value a roll of exactly 1 would give.
                    applyValue += MathUtils.FloorToInt((effectRange + 1) * m_RangeRandomValue * m_ValueMultiplier);
                    // The cap is built from the raw base without the value change, and it is
                    // applied before crit, so a crit result can exceed it.
                    applyValue = MathUtils.Min(applyValue, effectValue + (int)(effectRange * m_ValueMultiplier));
                }

                // Example: a capped 3 with a crit multiplier of 1 becomes 6.
                if (IsCrit)
                {
                    applyValue = MathUtils.RoundToInt(applyValue * (1 + m_SourceEffect.Definition.m_CritMultiplier));
                }
            }

            return applyValue;
        }

        /// <summary>
        /// Every amount property is recomputed on each read, so it follows the crit state at the
        /// moment it is read.
        /// </summary>
        public int Move => GetApplyValue(EffectDefinition.m_Move, EffectDefinition.m_MoveRange);

        /// <summary>
        /// Stress amounts use the float path; the steps in this class do not read them, but the
        /// combined result receives this instance.
        /// </summary>
        public float StressDamage => GetApplyValue(EffectDefinition.m_StressDamage, EffectDefinition.m_StressDamageRange);
        public float StressDamageUpTo => GetApplyValue(EffectDefinition.m_StressDamageUpTo, EffectDefinition.m_StressDamageUpToRange);
        public float StressDamageDownFromMax => GetApplyValue(EffectDefinition.m_StressDamageDownFromMax, EffectDefinition.m_StressDamageDownFromMaxRange);
        public float StressHeal => GetApplyValue(EffectDefinition.m_StressHeal, EffectDefinition.m_StressHealRange);
        public float StressHealDownTo => GetApplyValue(EffectDefinition.m_StressHealDownTo, EffectDefinition.m_StressHealDownToRange);
        public float StressHealDownFromMax => GetApplyValue(EffectDefinition.m_StressHealDownFromMax, EffectDefinition.m_StressHealDownFromMaxRange);

        /// <summary>
        /// Token amounts use the int path; ApplyTokens reads most of them more than once, and each
        /// read recomputes the same value.
        /// </summary>
        public int TokenAddAmount => GetApplyValue(EffectDefinition.m_TokenAddAmount, EffectDefinition.m_TokenAddAmountRange);
        public int TokenRemoveAmount => GetApplyValue(EffectDefinition.m_TokenRemoveAmount, EffectDefinition.m_TokenRemoveAmountRange);
        public int TokenConvertAmount => GetApplyValue(EffectDefinition.m_TokenConvertAmount, EffectDefinition.m_TokenConvertAmountRange);
        public int TokenStealAmount => GetApplyValue(EffectDefinition.m_TokenStealAmount, EffectDefinition.m_TokenStealAmountRange);
        public int TokenCopyAmount => GetApplyValue(EffectDefinition.m_TokenCopyAmount, EffectDefinition.m_TokenCopyAmountRange);
        public int TokenInvertAmount => GetApplyValue(EffectDefinition.m_TokenInvertAmount, EffectDefinition.m_TokenInvertAmountRange);

        /// <summary>
        /// Turn counts are only applied in ApplyTurn when positive.
        /// </summary>
        public int AddTurn => GetApplyValue(EffectDefinition.m_AddTurn, EffectDefinition.m_AddTurnRange);
        public int RemoveTurn => GetApplyValue(EffectDefinition.m_RemoveTurn, EffectDefinition.m_RemoveTurnRange);

        /// <summary>
        /// Health amounts use the float path, so a base of zero or less with no range reads as 0.
        /// </summary>
        public float HealthDamageAmount => GetApplyValue(EffectDefinition.m_HealthDamageAmount, EffectDefinition.m_HealthDamageAmountRange);
        public float HealthDamagePercent => GetApplyValue(EffectDefinition.m_HealthDamagePercent, EffectDefinition.m_HealthDamagePercentRange);
        public float HealthDamageDownToPercent => GetApplyValue(EffectDefinition.m_HealthDamageDownToPercent, EffectDefinition.m_HealthDamageDownToPercentRange);
        public float HealthHealAmount => GetApplyValue(EffectDefinition.m_HealthHealAmount, EffectDefinition.m_HealthHealAmountRange);
        public float HealthHealPercent => GetApplyValue(EffectDefinition.m_HealthHealPercent, EffectDefinition.m_HealthHealPercentRange);
        public float HealthHealUpToPercent => GetApplyValue(EffectDefinition.m_HealthHealUpToPercent, EffectDefinition.m_HealthHealUpToPercentRange);

        /// <summary>
        /// QuirkAddAmount is read during construction, before any later OverrideCrit call.
        /// </summary>
        public int BuffRemoveAmount => GetApplyValue(EffectDefinition.m_BuffRemoveAmount, EffectDefinition.m_BuffRemoveAmountRange);
        public int QuirkAddAmount => GetApplyValue(EffectDefinition.m_QuirkAddAmount, EffectDefinition.m_QuirkAddAmountRange);
        public int QuirkRemoveAmount => GetApplyValue(EffectDefinition.m_QuirkRemoveAmount, EffectDefinition.m_QuirkRemoveAmountRange);
        public int DotAddAmount => GetApplyValue(EffectDefinition.m_DotAddAmount, EffectDefinition.m_DotAddAmountRange);
        public int DotRemoveAmount => GetApplyValue(EffectDefinition.m_DotRemoveAmount, EffectDefinition.m_DotRemoveAmountRange);
        public int DotStealAmount => GetApplyValue(EffectDefinition.m_DotStealAmount, EffectDefinition.m_DotStealAmountRange);
        public int DotCopyAmount => GetApplyValue(EffectDefinition.m_DotCopyAmount, EffectDefinition.m_DotCopyAmountRange);

        /// <summary>
        /// Int path with sign kept, so a negative configured change gives a negative leaning
        /// change.
        /// </summary>
        public int AffinityLeaningChange => GetApplyValue(EffectDefinition.m_AffinityLeaningChange, EffectDefinition.m_AffinityLeaningChangeRange);
    }
}
