/*
 * Keeps the combat tokens held by one actor and answers the battle code's questions about them:
 * how many of a type apply, which may be spent by a performer or a target, and what spending them
 * does. Adding a token first tries to negate or replace existing stacks, and only otherwise stores
 * a new instance, then trims any stacks above a post-add limit. A shared list of calculation
 * ignores filters every count and consume query. The skill, skill-result and skill-hit start and
 * end calls set flags that choose instant, delayed or untracked consumption, so each start needs
 * its matching end.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Actor.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Source;
using Assets.Code.Token.Events;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.Token
{
    public class TokenContainer : ActorContainer<TokenInstance, TokenDefinition>
    {
        /// <summary>
        /// Aggregate of the data effects and external buffs of every held token's definition,
        /// rebuilt from scratch whenever the number of instances changes and exposed through
        /// ActorData.
        /// </summary>
        [DontSerializeToJson] private DataContainer m_ActorData;
        /// <summary>
        /// Scratch data handed to TokenInstance.Consume; it sits under the actor's data only
        /// between OnStartSkillCalculation and OnEndSkillCalculation, and it is emptied at the end.
        /// </summary>
        [DontSerializeToJson] private DataContainer m_SkillActorData;

        /// <summary>
        /// Ignore definitions that make count and consume queries skip tokens by type or id;
        /// AddCalculationTokenIgnore keeps each entry in the list at most once.
        /// </summary>
        [DontSerializeToJson] private List<TokenIgnoreDefinition> m_CalculationTokenIgnores;

        /// <summary>
        /// While this flag or the result-calculation flag is set, AttemptConsumeTokens uses delayed
        /// or untracked consumption instead of instant.
        /// </summary>
        [DontSerializeToJson] private bool m_IsInSkillCalculation;
        [DontSerializeToJson] private bool m_IsInSkillResultCalculation;
        /// <summary>
        /// Set for preview-only result calculations; either this or the hit flag alone makes
        /// IsUntracked true.
        /// </summary>
        [DontSerializeToJson] private bool m_SkillResultIsUntracked;
        /// <summary>
        /// Set when the current skill hit missed, so a miss consumes tokens as untracked.
        /// </summary>
        [DontSerializeToJson] private bool m_SkillHitIsUntracked;
        /// <summary>
        /// Input for token condition checks, present only between OnStartSkillResultCalculation and
        /// OnEndSkillResultCalcuation.
        /// </summary>
        [DontSerializeToJson] private ConditionCalculation.Input m_ConditionCalculationInput;

        public DataContainer ActorData => m_ActorData;
        /// <summary>
        /// Also picks which consumed state GetIsCurrentConsumed reports, so consume limits and
        /// consumed counts differ between real and preview or missed passes.
        /// </summary>
        public bool IsUntracked => m_SkillResultIsUntracked || m_SkillHitIsUntracked;

        public TokenContainer() : base()
        {
            // Only the aggregate actor data is tagged with SourceType.TOKEN; the skill scratch
            // data carries no source type.
            m_ActorData = new DataContainer(SourceType.TOKEN);
            m_SkillActorData = new DataContainer();

            m_CalculationTokenIgnores = new List<TokenIgnoreDefinition>();
        }

        protected override void InitInternal()
        {
            AddEventListeners();
        }

        protected override void DestroyInternal()
        {
            RemoveEventListeners();
        }

        protected override void OnChangeNumberOfInstancesInternal()
        {
            // Clearing first and re-adding keeps the aggregate equal to the current stacks;
            // AddChild is called once per stack, so three stacks of one definition add its effects
            // three times.
            m_ActorData.Clear();
            for (int i = 0; i < GetNumberOfInstances(); i++)
            {
                TokenInstance tokenInstance = GetInstanceAtIndex(i);
                // Empty slots are skipped, so a null instance adds nothing to the aggregate.
                if (tokenInstance != null)
                {
                    // Either data block may be absent on a definition, and each is checked on its
                    // own.
                    if (tokenInstance.Definition.ActorDataEffects != null)
                    {
                        m_ActorData.AddChild(tokenInstance.Definition.ActorDataEffects);
                    }
                    if (tokenInstance.Definition.DataExternalBuffs != null)
                    {
                        m_ActorData.AddChild(tokenInstance.Definition.DataExternalBuffs);
                    }
                }
            }
        }

        protected override void OnBeforeDecrementDurations()
        {
        }

        protected override void OnDecrementDuration(TokenInstance tokenInstance)
        {
        }

        protected override void OnAfterDecrementDurations()
        {
        }

        protected override void OnAddedInstance(TokenInstance tokenInstance, bool sendEvent)
        {
            // The definition's ignores are registered when a stack arrives and unregistered in
            // OnRemovedInstance, keeping them in step with the held stacks.
            AddPersistentTokenIgnores(tokenInstance.Definition.TokenIgnores);
        }

        protected override void OnRemovedInstance(TokenInstance tokenInstance, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent)
        {
            RemovePersistentTokenIgnores(tokenInstance.Definition.TokenIgnores);

            if (sendEvent)
            {
                // The removal event carries the source type, id and actor so listeners can tell
                // what removed the token, plus the locked team position flag of the removed
                // instance.
                EventTokenRemoved.Trigger(ActorInstance, tokenInstance.Definition, sourceType, sourceId, sourceActorGuid, tokenInstance.IsLockedTeamPosition);
            }
        }

        protected override bool GetIsCombatSpecificInternal()
        {
            return true;
        }

        protected override bool GetIsBlockingValid(TokenDefinition tokenDefinition)
        {
            // A definition that matches a current calculation ignore through its consume types,
            // remove types or id does not count for blocking.
            return !IsCalculationTokenIgnored(tokenDefinition);
        }

        protected override void OnLoadFromJson()
        {
        }

        private void AddEventListeners()
        {
            // Registered from InitInternal and removed in DestroyInternal; each AddListener needs
            // its matching RemoveListener, or a destroyed container would keep handling events.
            EventManager.AddListener<EventBattleStateChanged>(HandleEventBattleStateChanged);
            EventManager.AddListener<EventTokenEnsureExclusiveSource>(HandleEventTokenRemoveWithSource);
            EventManager.AddListener<EventActorDeath>(HandleEventActorDeath);
            EventManager.AddListener<EventActorCapture>(HandleEventActorCapture);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventBattleStateChanged>(HandleEventBattleStateChanged);
            EventManager.RemoveListener<EventTokenEnsureExclusiveSource>(HandleEventTokenRemoveWithSource);
            EventManager.RemoveListener<EventActorDeath>(HandleEventActorDeath);
            EventManager.RemoveListener<EventActorCapture>(HandleEventActorCapture);
        }

        private void HandleEventBattleStateChanged(EventBattleStateChanged battleStateChangedEvent)
        {
            // Calculation ignores last at most until AFTER_TURN, even when no skill calculation
            // ended and cleared them.
            if (battleStateChangedEvent.m_ToBattleState == BattleState.AFTER_TURN)
            {
                ClearCalculationTokenIgnores();
            }
        }

        private void HandleEventTokenRemoveWithSource(EventTokenEnsureExclusiveSource tokenEnsureExclusiveSourceEvent)
        {
            // Every container that listens gets this event, raised by Add for exclusive-source
            // tokens; it names the holder, the new source and the token id, and each container
            // picks a predicate by its own role.
            Predicate<IActorContainerInstance> removePredicate;

            // If this TokenContainer is the conatiner of the token, need to check if token has the right source
            if (m_ActorGuid == tokenEnsureExclusiveSourceEvent.m_ContainerActorGuid)
            {
                // On the holder, stacks of the id from any other source are dropped; sourceless
                // stacks (guid 0) and stacks already from the new source stay. Example: stacks of
                // X from actors 5 and 7, new source 7, so only the stack from 5 is removed.
                removePredicate = (IActorContainerInstance actorContainerInstance) =>
                {
                    bool shouldRemove = false;

                    TokenInstance tokenInstance = actorContainerInstance as TokenInstance;
                    if (tokenInstance.SourceActorGuid != 0 && tokenInstance.SourceActorGuid != tokenEnsureExclusiveSourceEvent.m_SourceActorGuid)
                    {
                        if (tokenInstance.Definition.m_Id == tokenEnsureExclusiveSourceEvent.m_TokenId)
                        {
                            shouldRemove = true;
                        }
                    }

                    return shouldRemove;
                };
            }
            // Else if this TokenContainer is from the source of the token, need to remove the token regardless of source
            else if (m_ActorGuid == tokenEnsureExclusiveSourceEvent.m_SourceActorGuid)
            {
                // On the new source actor itself, every stack of the id goes, with no check of who
                // applied it.
                removePredicate = (IActorContainerInstance actorContainerInstance) =>
                {
                    bool shouldRemove = false;

                    if (actorContainerInstance.ActorContainerDefinition.Id == tokenEnsureExclusiveSourceEvent.m_TokenId)
                    {
                        shouldRemove = true;
                    }

                    return shouldRemove;
                };
            }
            // Else need to check if holder of token or source of token has the current token container
            // as the token source, and the token is the specified token id
            else
            {
                // Example: holder 3 gets X from new source 7; a third actor holding X from 3 or
                // from 7 loses it, while X from 9 or with no source stays.
                removePredicate = (IActorContainerInstance actorContainerInstance) =>
                {
                    bool shouldRemove = false;

                    TokenInstance tokenInstance = actorContainerInstance as TokenInstance;
                    if (tokenInstance.SourceActorGuid != 0)
                    {
                        if ((tokenInstance.SourceActorGuid == tokenEnsureExclusiveSourceEvent.m_ContainerActorGuid)
                            || (tokenInstance.SourceActorGuid == tokenEnsureExclusiveSourceEvent.m_SourceActorGuid))
                        {
                            if (tokenInstance.Definition.m_Id == tokenEnsureExclusiveSourceEvent.m_TokenId)
                            {
                                shouldRemove = true;
                            }
                        }
                    }

                    return shouldRemove;
                };
            }

            // Every removal made here is recorded as SourceType.COMBAT and credited to the new
            // source actor.
            RemoveAllInstances(removePredicate, SourceType.COMBAT, null, tokenEnsureExclusiveSourceEvent.m_SourceActorGuid);
        }

        private void HandleEventActorDeath(EventActorDeath actorDeathEvent)
        {
            // The dying actor's own container is skipped; the others drop stacks flagged
            // m_IsRemovedOnSourceDeath whose source is the dead actor, crediting the first killing
            // actor.
            if (actorDeathEvent.m_DyingActorGuid != m_ActorGuid)
            {
                RemoveAllInstances(actorContainerInstance =>
                {
                    TokenInstance tokenInstance = actorContainerInstance as TokenInstance;
                    return tokenInstance.Definition.m_IsRemovedOnSourceDeath && actorDeathEvent.m_DyingActorGuid == tokenInstance.SourceActorGuid;
                }, SourceType.DEATH, null, actorDeathEvent.m_KillingActorGuids.First());
            }
        }

        private void HandleEventActorCapture(EventActorCapture actorCaptureEvent)
        {
            // Same pattern as death: stacks flagged m_IsRemovedOnSourceCapture whose source is the
            // captured actor are removed and credited to the capturing performer.
            if (actorCaptureEvent.m_CapturedActorGuid != m_ActorGuid)
            {
                RemoveAllInstances(actorContainerInstance =>
                {
                    TokenInstance tokenInstance = actorContainerInstance as TokenInstance;
                    return tokenInstance.Definition.m_IsRemovedOnSourceCapture && actorCaptureEvent.m_CapturedActorGuid == tokenInstance.SourceActorGuid;
                }, SourceType.CAPTURE, null, actorCaptureEvent.m_PerformerActorGuid);
            }
        }
        
        public void Add(TokenDefinition tokenDefinition, bool isSourceOnly, bool isLockedTeamPosition, SourceType sourceType, string sourceId, uint sourceActorGuid)
        {
            // Adds a single stack.
            Add(tokenDefinition, isSourceOnly, isLockedTeamPosition, sourceType, sourceId, sourceActorGuid, 1);
        }

        public void Add(TokenDefinition tokenDefinition, bool isSourceOnly, bool isLockedTeamPosition, SourceType sourceType, string sourceId, uint sourceActorGuid, int addAmount)
        {
            // Defaults fire the added event and allow both pop text and UI text.
            Add(tokenDefinition, isSourceOnly, isLockedTeamPosition, sourceType, sourceId, sourceActorGuid, addAmount, true, true, true);
        }

        /// <summary>
        /// Each loop pass handles one incoming stack, which negates an existing token, replaces
        /// one, or becomes a new instance; only the last case counts toward numberOfTokensAdded, so
        /// the added event reports only stacks really stored. The recursive Add for replacements
        /// passes false for the added event, so those stacks are reported only by the replaced
        /// event.
        /// </summary>
        public void Add(TokenDefinition tokenDefinition, bool isSourceOnly, bool isLockedTeamPosition, SourceType sourceType, string sourceId, uint sourceActorGuid, int addAmount, bool triggerAddEvent, bool isPopTextValid, bool isUiTextValid)
        {
            int numberOfTokensAdded = 0;
            // Process token addition per instance
            int endTokenCount = tokenDefinition.ClampAddAmount(ActorInstance, addAmount);
            // The clamped amount is the loop count, so a clamp result of zero or less adds,
            // negates and replaces nothing.
            for (int i = 0; i < endTokenCount; i++)
            {
                bool hasNegateEvent = false;
                bool hasReplaceEvent = false;

                if (!hasNegateEvent)
                {
                    // See if the current token can negate all stacks of a certain token
                    foreach (string negateAllId in tokenDefinition.m_NegateAllIds)
                    {
                        // All stacks of the first negate-all id present are removed; the break
                        // stops at the first success, so one incoming stack cancels one id's
                        // stacks and is itself not added.
                        bool removed = RemoveAllInstancesWithId(negateAllId, isSourceOnly, sourceType, sourceId, sourceActorGuid, false);

                        // Send token negated event
                        if (removed)
                        {
                            hasNegateEvent = true;
                            EventTokenNegated.Trigger(m_ActorGuid, tokenDefinition.m_Id, negateAllId, sourceType, sourceId, isLockedTeamPosition, isPopTextValid, isUiTextValid);
                            break;
                        }
                    }
                }

                if (!hasNegateEvent)
                {
                    // See if the current token can negate single stack of a certain token
                    foreach (string negateId in tokenDefinition.m_NegateIds)
                    {
                        // Removes one stack only; with two stacks of the negated id, adding one
                        // token leaves one behind.
                        bool removed = RemoveInstanceWithId(negateId, false, isSourceOnly, sourceType, sourceId, sourceActorGuid, false);

                        // Send token negated event
                        if (removed)
                        {
                            hasNegateEvent = true;
                            EventTokenNegated.Trigger(m_ActorGuid, tokenDefinition.m_Id, negateId, sourceType, sourceId, isLockedTeamPosition, isPopTextValid, isUiTextValid);
                            break;
                        }
                    }
                }

                if (!hasNegateEvent && !hasReplaceEvent)
                {
                    // See if the current token can replace any token
                    foreach (KeyValuePair<List<string>, List<string>> replaceIdEntry in tokenDefinition.m_ReplaceIds)
                    {
                        // Each entry maps ids to remove onto ids to add; the first removable id in
                        // the first matching entry is swapped for every add id of that entry, and
                        // the incoming stack is not stored.
                        foreach (string removeId in replaceIdEntry.Key)
                        {
                            bool removed = RemoveInstanceWithId(removeId, false, isSourceOnly, sourceType, sourceId, sourceActorGuid, false);

                            if (removed)
                            {
                                foreach (string addId in replaceIdEntry.Value)
                                {
                                    // Add ids are looked up in the shared token library; an
                                    // unknown id is logged and skipped while the removal still
                                    // stands.
                                    TokenDefinition tokenDefinitionToAdd = SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElement(addId);
                                    if (tokenDefinitionToAdd != null)
                                    {
                                        // Add the replaced token
                                        Add(tokenDefinitionToAdd, isSourceOnly, isLockedTeamPosition, sourceType, sourceId, sourceActorGuid, 1, false, isPopTextValid, isUiTextValid);

                                        // Send token replaced event
                                        EventTokenReplaced.Trigger(m_ActorGuid, tokenDefinition.m_Id, removeId, addId, sourceType, sourceId, isLockedTeamPosition, isPopTextValid, isUiTextValid);
                                    }
                                    else
                                    {
                                        Debug.LogErrorFormat("Token: {0} Replace add id is invalid token {1}", tokenDefinition.m_Id, addId);
                                    }
                                }

                                // Marks the swap done so the outer entry loop also stops: one
                                // replacement per incoming stack.
                                hasReplaceEvent = true;
                                break;
                            }
                        }

                        if (hasReplaceEvent)
                        {
                            break;
                        }
                    }
                }

                // Need to add the token if no negate or replace events occurred
                if (!hasNegateEvent && !hasReplaceEvent)
                {
                    // Send event to ensure only one source of the token exists
                    if (tokenDefinition.m_IsExclusiveSource)
                    {
                        // Raised before the new instance exists, so this container's own
                        // holder-branch handler, if it receives the event, cannot remove the stack
                        // about to be added.
                        EventTokenEnsureExclusiveSource.Trigger(tokenDefinition.m_Id, m_ActorGuid, sourceActorGuid);
                    }

                    // Each stored stack is its own TokenInstance, which is why counts elsewhere
                    // loop over instances instead of reading a number.
                    Add(new TokenInstance(tokenDefinition, ActorInstance, !isUiTextValid, sourceType, sourceId, sourceActorGuid), isLockedTeamPosition, true);
                    numberOfTokensAdded++;
                }
            }

            if (numberOfTokensAdded > 0)
            {
                // A limit of zero or less means no cap. Example: limit 3, two held, three added
                // gives 5, so excess is 2; two stacks of the id are removed and the reported count
                // drops from 3 to 1.
                int postAddLimit = tokenDefinition.GetPostAddLimit(ActorInstance);
                if (postAddLimit > 0)
                {
                    // The count skips stacks hidden by current calculation ignores, so the excess
                    // is measured against the visible stacks only.
                    int numberOfExcessTokens = GetNumberOfTokensWithId(tokenDefinition.m_Id) - postAddLimit;
                    if (numberOfExcessTokens > 0)
                    {
                        for (int i = 0; i < numberOfExcessTokens; i++)
                        {
                            RemoveInstanceWithId(tokenDefinition.m_Id, false, isSourceOnly, sourceType, sourceId, sourceActorGuid, true);
                        }
                        numberOfTokensAdded -= numberOfExcessTokens;
                    }
                }

                // The subtraction can bring the count to zero or below, for example four visible
                // stacks against a limit of 3 with one added gives -1, and then no added event is
                // sent.
                if (triggerAddEvent && numberOfTokensAdded > 0)
                {
                    // Send token added event
                    EventTokenAdded.Trigger(m_ActorGuid, tokenDefinition.m_Id, sourceType, sourceId, numberOfTokensAdded, 
                        isLockedTeamPosition, isPopTextValid, isUiTextValid);
                }
            }
        }

        public void AddRandomTokensWithTag(string tag, bool isSourceOnly, int amount, bool isLockedTeamPosition, SourceType sourceType, string sourceId, uint sourceActorGuid)
        {
            // The candidate pool is every library token carrying the tag that the actor's skill
            // attribute container does not block; it is built once before any picks.
            Bag<TokenDefinition> bag = new Bag<TokenDefinition>(SingletonMonoBehaviour<Library<string, TokenDefinition>>.Instance.GetLibraryElements(tokenDefinition =>
            {
                bool isValid = true;

                isValid &= tokenDefinition.Tags.Contains(tag);
                isValid &= !ActorInstance.GetIsSkillAttributeContainerBlocked(tokenDefinition);

                return isValid;
            }));

            for (int i = 0; i < amount; i++)
            {
                // When the bag can no longer give a value, the remaining iterations add nothing,
                // so fewer than amount tokens may be added.
                if (bag.CanGetRandomValue())
                {
                    TokenDefinition tokenDefinition = bag.GetRandomValue(RandomIdentifier.TOKEN);
                    // Each pick goes through the full Add path, so a random token can still negate
                    // or replace rather than be stored.
                    Add(tokenDefinition, isSourceOnly, isLockedTeamPosition, sourceType, sourceId, sourceActorGuid, 1);
                }
            }
        }

        public void OnStartSkillCalculation()
        {
            // Attaching the scratch data under the actor's data lets it take part in the actor's
            // data for the whole skill calculation.
            ActorInstance.ActorData.AddChild(m_SkillActorData);

            m_IsInSkillCalculation = true;
        }

        public void OnEndSkillCalculation()
        {
            // Detach before clearing, then drop the calculation ignores, so neither scratch data
            // nor ignores from one skill reach the next.
            ActorInstance.ActorData.RemoveChild(m_SkillActorData);
            m_SkillActorData.Clear();

            ClearCalculationTokenIgnores();

            m_IsInSkillCalculation = false;
        }

        public void OnStartSkillResultCalculation(ConditionCalculation.Input conditionCalculationInput, bool isPreviewOnly)
        {
            // Kept for IsTokenConditionMet; a preview-only calculation marks the following
            // consumes as untracked.
            m_ConditionCalculationInput = conditionCalculationInput;
            m_SkillResultIsUntracked = isPreviewOnly;

            m_IsInSkillResultCalculation = true;
        }

        public void OnEndSkillResultCalcuation()
        {
            m_ConditionCalculationInput = null;
            m_SkillResultIsUntracked = false;

            m_IsInSkillResultCalculation = false;
        }

        public void OnStartSkillHitCalculation(bool isHit)
        {
            // A miss makes the following consumes untracked; OnEndSkillHitCalculation resets it.
            m_SkillHitIsUntracked = !isHit;
        }

        public void OnEndSkillHitCalculation()
        {
            m_SkillHitIsUntracked = false;
        }

        public bool GetHasTokenAsPerformer(TokenType tokenType)
        {
            // Checks tokens in the performer role only.
            return GetHasToken(tokenType, true, false);
        }

        public bool GetHasTokenAsTarget(TokenType tokenType)
        {
            return GetHasToken(tokenType, false, true);
        }

        /// <summary>
        /// The role flags go to each definition's GetIsPerformerTargetValid, so a token may count
        /// for one role and not the other.
        /// </summary>
        public bool GetHasToken(TokenType tokenType, bool isPerformer, bool isTarget)
        {
            return GetNumberOfTokensOfType(tokenType, isPerformer, isTarget) > 0;
        }

        public int GetNumberOfTokensOfType(TokenType tokenType, bool isPerformer, bool isTarget)
        {
            int numberOfTokens = 0;

            // A type-wide ignore of the asked type gives 0 straight away; otherwise each instance
            // is also checked for an id-level ignore.
            if (!IsCalculationTokenTypeIgnored(tokenType))
            {
                for (int i = 0; i < GetNumberOfInstances(); i++)
                {
                    TokenInstance tokenInstance = GetInstanceAtIndex(i);
                    if (!IsCalculationTokenIdIgnored(tokenInstance.Definition.m_Id) && tokenInstance.Definition.GetIsPerformerTargetValid(tokenType, isPerformer, isTarget)
                        && tokenInstance.Definition.GetHasType(tokenType))
                    {
                        numberOfTokens++;
                    }
                }
            }

            return numberOfTokens;
        }

        /// <summary>
        /// With checkIgnored, a stack is skipped if its definition is ignored through any consume
        /// type, remove type or its id, which is broader than the checks in
        /// GetNumberOfTokensOfType.
        /// </summary>
        public int GetNumberOfTokensWithId(string tokenId, bool checkIgnored = true)
        {
            int numberOfTokens = 0;

            for (int i = 0; i < GetNumberOfInstances(); i++)
            {
                TokenInstance tokenInstance = GetInstanceAtIndex(i);

                bool countToken = true;
                if (checkIgnored)
                {
                    countToken = !IsCalculationTokenIgnored(tokenInstance.Definition);
                }

                if (countToken && tokenInstance.Definition.m_Id == tokenId)
                {
                    numberOfTokens++;
                }
            }

            return numberOfTokens;
        }

        public IReadOnlyList<TokenInstance> GetRemoveDelayedTokens()
        {
            // Returns the instances whose own state says their removal is delayed.
            return GetInstances(token => token.GetIsRemoveDelayed());
        }

        public IReadOnlyList<TokenInstance> GetConsumeAttemptedTokens()
        {
            return GetInstances(token => token.GetIsConsumeAttempted());
        }

        /// <summary>
        /// Resets the consume state of every held instance.
        /// </summary>
        public void ResetConsumedTokens()
        {
            for (int i = 0; i < GetNumberOfInstances(); i++)
            {
                GetInstanceAtIndex(i).ResetConsume();
            }
        }

        public void AddCalculationTokenIgnore(TokenIgnoreDefinition tokenIgnore)
        {
            // Keeps each ignore at most once, so a single RemoveCalculationTokenIgnore call is
            // enough to take it out again.
            if (!m_CalculationTokenIgnores.Contains(tokenIgnore))
            {
                m_CalculationTokenIgnores.Add(tokenIgnore);
            }
        }

        public void AddCalculationTokenIgnores(IReadOnlyList<TokenIgnoreDefinition> tokenIgnores)
        {
            // Each entry is added one by one, so duplicates inside the list are also dropped.
            foreach (TokenIgnoreDefinition tokenIgnore in tokenIgnores)
            {
                AddCalculationTokenIgnore(tokenIgnore);
            }
        }

        public void RemoveCalculationTokenIgnore(TokenIgnoreDefinition tokenIgnore)
        {
            // Removes one entry; an ignore that is not in the list leaves it unchanged.
            m_CalculationTokenIgnores.Remove(tokenIgnore);
        }

        public void ClearCalculationTokenIgnores()
        {
            m_CalculationTokenIgnores.Clear();
        }

        /// <summary>
        /// A definition is ignored when any of its consume types, any of its remove types, or its
        /// id is in an ignore. Example: consume types [A] and an ignore listing type A gives true
        /// even if the id is not listed. A null list counts as no ignores and gives false.
        /// </summary>
        public static bool IsCalculationTokenIgnored(IReadOnlyList<TokenIgnoreDefinition> tokenIgnores, TokenDefinition tokenDefinition)
        {
            bool isIgnored = false;

            if (!isIgnored)
            {
                foreach (TokenType consumeType in tokenDefinition.m_ConsumeTypes)
                {
                    if (IsCalculationTokenTypeIgnored(tokenIgnores, consumeType))
                    {
                        isIgnored = true;
                        break;
                    }
                }
            }

            if (!isIgnored)
            {
                foreach (TokenType removeType in tokenDefinition.m_RemoveTypes)
                {
                    if (IsCalculationTokenTypeIgnored(tokenIgnores, removeType))
                    {
                        isIgnored = true;
                        break;
                    }
                }
            }

            if (!isIgnored)
            {
                isIgnored = IsCalculationTokenIdIgnored(tokenIgnores, tokenDefinition.m_Id);
            }

            return isIgnored;
        }

        public bool IsCalculationTokenIgnored(TokenDefinition tokenDefinition)
        {
            return IsCalculationTokenIgnored(m_CalculationTokenIgnores, tokenDefinition);
        }

        /// <summary>
        /// True if any ignore lists the type; a null list means nothing is ignored.
        /// </summary>
        public static bool IsCalculationTokenTypeIgnored(IReadOnlyList<TokenIgnoreDefinition> calculationTokenIgnores, TokenType tokenType)
        {
            bool isIgnored = false;

            if (calculationTokenIgnores != null)
            {
                foreach (TokenIgnoreDefinition tokenIgnore in calculationTokenIgnores)
                {
                    if (tokenIgnore.m_IgnoredTokenTypes.Contains(tokenType))
                    {
                        isIgnored = true;
                        break;
                    }
                }
            }

            return isIgnored;
        }

        private bool IsCalculationTokenTypeIgnored(TokenType tokenType)
        {
            return IsCalculationTokenTypeIgnored(m_CalculationTokenIgnores, tokenType);
        }

        /// <summary>
        /// Same as the type check but matches token ids; a null list means nothing is ignored.
        /// </summary>
        public static bool IsCalculationTokenIdIgnored(IReadOnlyList<TokenIgnoreDefinition> tokenIgnores, string tokenId)
        {
            bool isIgnored = false;

            if (tokenIgnores != null)
            {
                foreach (TokenIgnoreDefinition tokenIgnore in tokenIgnores)
                {
                    if (tokenIgnore.m_IgnoredTokenIds.Contains(tokenId))
                    {
                        isIgnored = true;
                        break;
                    }
                }
            }

            return isIgnored;
        }

        private bool IsCalculationTokenIdIgnored(string tokenId)
        {
            return IsCalculationTokenIdIgnored(m_CalculationTokenIgnores, tokenId);
        }

        /// <summary>
        /// A null list means no source is ignored; the guid 0 of a sourceless token is ignored only
        /// if 0 is in the list.
        /// </summary>
        private bool IsTokenSourceActorGuidIgnored(IReadOnlyList<uint> ignoredSourceActorGuids, uint sourceActorGuid)
        {
            bool isIgnored = false;

            if (ignoredSourceActorGuids != null)
            {
                isIgnored = ignoredSourceActorGuids.Contains(sourceActorGuid);
            }

            return isIgnored;
        }

        private bool IsTokenConditionMet(TokenDefinition tokenDefinition)
        {
            // A definition with no condition always counts as met. With a condition but no stored
            // input, an error is logged and the token still counts as met.
            bool isConditionMet = true;
            if (tokenDefinition != null && tokenDefinition.ConditionDefinition != null)
            {
                if (m_ConditionCalculationInput != null)
                {
                    isConditionMet = ConditionCalculation.IsConditionMet(tokenDefinition.ConditionDefinition, m_ConditionCalculationInput);
                }
                else
                {
                    Debug.LogErrorFormat("TokenContainer: Trying to check condition of {0} with no condition calculation input", tokenDefinition.m_Id);
                }
            }

            return isConditionMet;
        }

        public IReadOnlyList<TokenIgnoreDefinition> GetCalculationTokenIgnores()
        {
            // The read-only wrapper stops callers from editing the list, but they still see later
            // additions and clears.
            return m_CalculationTokenIgnores.AsReadOnly();
        }

        public TokenConsumedResult AttemptConsumeToken(TokenType tokenType, IReadOnlyList<TokenIgnoreDefinition> externalTokenIgnores, IReadOnlyList<uint> ignoredSourceActorGuids)
        {
            // At most one attempt and one consume, valid for performer and target alike; returns
            // null when nothing was consumed.
            IReadOnlyList<TokenConsumedResult> consumedResults = AttemptConsumeTokens(tokenType, 1, 1, true, true, externalTokenIgnores, ignoredSourceActorGuids);
            return consumedResults.IsEmpty() ? null : consumedResults.First();
        }

        public TokenConsumedResult AttemptConsumeToken(TokenType tokenType)
        {
            return AttemptConsumeToken(tokenType, null, null);
        }

        // If token is consumed, the performer allows it to be consumed even if the performer is being targeted for that token
        public TokenConsumedResult AttemptConsumeTokenAsPerformer(TokenType tokenType, IReadOnlyList<TokenIgnoreDefinition> externalTokenIgnores, IReadOnlyList<uint> ignoredSourceActorGuids)
        {
            // Performer role only; one attempt, one consume.
            IReadOnlyList<TokenConsumedResult> consumedResults = AttemptConsumeTokens(tokenType, 1, 1, true, false, externalTokenIgnores, ignoredSourceActorGuids);
            return consumedResults.IsEmpty() ? null : consumedResults.First();
        }

        public IReadOnlyList<TokenConsumedResult> AttemptConsumeAllTokensAsPerformer(TokenType tokenType)
        {
            // The instance count serves as both caps, so every candidate can be tried and
            // consumed.
            int maxTokenCount = GetNumberOfInstances();
            return AttemptConsumeTokens(tokenType, maxTokenCount, maxTokenCount, true, false, null, null);
        }

        public TokenConsumedResult AttemptConsumeTokenAsPerformer(TokenType tokenType)
        {
            return AttemptConsumeTokenAsPerformer(tokenType, null, null);
        }

        public TokenConsumedResult AttemptConsumeTokenAsTarget(TokenType tokenType, IReadOnlyList<TokenIgnoreDefinition> externalTokenIgnores, IReadOnlyList<uint> ignoredSourceActorGuids)
        {
            // Target role only; one attempt, one consume.
            IReadOnlyList<TokenConsumedResult> consumedResults = AttemptConsumeTokens(tokenType, 1, 1, false, true, externalTokenIgnores, ignoredSourceActorGuids);
            return consumedResults.IsEmpty() ? null : consumedResults.First();
        }

        public TokenConsumedResult AttemptConsumeTokenAsTarget(TokenType tokenType)
        {
            return AttemptConsumeTokenAsTarget(tokenType, null, null);
        }

        public IReadOnlyList<TokenConsumedResult> AttemptConsumeAllTokensAsTarget(TokenType tokenType)
        {
            int maxTokenCount = GetNumberOfInstances();
            return AttemptConsumeTokens(tokenType, maxTokenCount, maxTokenCount, false, true, null, null);
        }

        /// <summary>
        /// Candidates are filtered, sorted by priority and walked in order; each one under its
        /// consume limit uses one attempt. A consume-type match (after any chance roll) or a
        /// highlight match consumes it and adds a result, and a remove-type or always-remove match
        /// alone marks it for removal. The loop stops at the consume cap or the attempt cap, and
        /// one sweep then removes whatever is marked.
        /// </summary>
        public IReadOnlyList<TokenConsumedResult> AttemptConsumeTokens(TokenType tokenType, int maxConsumeAttemptAmount, int maxConsumeAmount, bool isPerformer, bool isTarget,
            IReadOnlyList<TokenIgnoreDefinition> externalTokenIgnores, IReadOnlyList<uint> ignoredSourceActorGuids)
        {
            TokenConsumeType tokenConsumeType = TokenConsumeType.INSTANT;
            // Outside any skill calculation tokens are consumed instantly; inside one, a preview
            // or a missed hit gives untracked, and anything else gives delayed.
            if (m_IsInSkillCalculation || m_IsInSkillResultCalculation)
            {
                if (IsUntracked)
                {
                    tokenConsumeType = TokenConsumeType.UNTRACKED;
                }
                else
                {
                    tokenConsumeType = TokenConsumeType.DELAYED;
                }
            }

            int numberOfTokensConsumed = 0;
            List<TokenConsumedResult> consumedResults = new List<TokenConsumedResult>();

            int triedConsumeAmount = 0;

            // A cap of zero or less, or a type-wide ignore of the asked type, returns an empty
            // list without touching any token.
            if (maxConsumeAmount > 0 && !IsCalculationTokenTypeIgnored(tokenType))
            {
                IReadOnlyList<TokenInstance> potentialTokenInstances = GetPotentialTokensToConsume(tokenType, isPerformer, isTarget, externalTokenIgnores, ignoredSourceActorGuids);
                if (potentialTokenInstances.Count > 0)
                {
                    foreach (TokenInstance tokenInstance in potentialTokenInstances)
                    {
                        // Stacks at their consume limit are skipped without using an attempt.
                        if (GetIsUnderTokenConsumeLimit(tokenInstance.Definition))
                        {
                            triedConsumeAmount++;

                            // NOTE: Consume logic will trigger if even ONE of the consume types match, but only if the token stacks has not been consumed yet during this test.
                            bool consumedBecauseOfType = false;
                            if (tokenInstance.Definition.m_ConsumeTypes.Contains(tokenType))
                            {
                                consumedBecauseOfType = true;

                                // Roll for chance consume against token stack
                                if (tokenInstance.Definition.m_Chance > 0)
                                {
                                    // The editor test setting turns every chance roll into a
                                    // success.
                                    if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_TOKEN_ALWAYS_CONSUME))
                                    {
                                        consumedBecauseOfType = true;
                                    }
                                    else
                                    {
                                        // Only a positive chance is rolled; a chance of zero or
                                        // less leaves the type match as an automatic consume.
                                        consumedBecauseOfType = RandomContainer.CheckValue(RandomIdentifier.TOKEN, tokenInstance.Definition.m_Chance);
                                    }
                                }
                            }

                            // NOTE: Remove logic matches ALL matching remove types, because in this case the removal types must be processed as an AND
                            // operation instead of an OR operation
                            bool consumedBecauseOfRemove = false;
                            // m_AlwaysRemove marks the stack on any attempt, even when the asked
                            // type is not among its remove types.
                            if (tokenInstance.Definition.m_RemoveTypes.Contains(tokenType) || tokenInstance.Definition.m_AlwaysRemove)
                            {
                                consumedBecauseOfRemove = true;
                            }

                            bool consumedBecauseOfHighlight = false;
                            if (tokenInstance.Definition.m_HighlightTypes.Contains(tokenType))
                            {
                                consumedBecauseOfHighlight = true;
                            }

                            // Actually consume the token if one of the types match and it was not consumed before for this test
                            if (consumedBecauseOfType || consumedBecauseOfHighlight)
                            {
                                // A highlight match always consumes as untracked, whatever mode
                                // was picked above; the skill scratch data is handed to the
                                // instance here.
                                tokenInstance.Consume(consumedBecauseOfHighlight ? TokenConsumeType.UNTRACKED : tokenConsumeType, m_ActorGuid, this, BuffContainer, m_SkillActorData);
                                consumedResults.Add(new TokenConsumedResult(m_ActorGuid, tokenInstance.Definition.m_Chance, 
                                    tokenInstance.SourceType, tokenInstance.SourceId, tokenInstance.SourceActorGuid));

                                numberOfTokensConsumed++;
                            }
                            // Have processing ignore token regardless of result
                            else if (consumedBecauseOfRemove)
                            {
                                // Marked for removal but not consumed: no result is added and the
                                // consume cap is not counted down.
                                tokenInstance.ForceShouldRemove(tokenConsumeType);
                            }

                            // Example: attempt cap 1 and consume cap 1; the first eligible
                            // candidate is tried, and the loop ends after it whether or not its
                            // roll succeeded.
                            if (numberOfTokensConsumed >= maxConsumeAmount)
                            {
                                break;
                            }

                            if (triedConsumeAmount >= maxConsumeAttemptAmount)
                            {
                                break;
                            }
                        }
                    }

                    // Removal happens in one sweep after the loop, crediting COMBAT with no source
                    // actor; it covers any instance reporting it should be removed, not only those
                    // tried here.
                    RemoveAllInstances(tokenInstance => tokenInstance.GetShouldRemove(ActorInstance), SourceType.COMBAT, null, 0u);
                }
            }

            return consumedResults;
        }

        /// <summary>
        /// A definition with a consume limit of zero or less is never limited. Example: limit 2 and
        /// two instances of the same definition already consumed in the current tracked or
        /// untracked state gives false. Definitions are compared by reference.
        /// </summary>
        private bool GetIsUnderTokenConsumeLimit(TokenDefinition tokenDefinition)
        {
            bool isValid = true;

            if (tokenDefinition.m_ConsumeLimit > 0)
            {
                int numberOfMatchingTokens = 0;

                for (int i = 0; i < GetNumberOfInstances(); i++)
                {
                    TokenInstance potentialTokenInstance = GetInstanceAtIndex(i);
                    if (potentialTokenInstance.Definition == tokenDefinition && potentialTokenInstance.GetIsCurrentConsumed(IsUntracked))
                    {
                        numberOfMatchingTokens++;
                    }
                }

                isValid = numberOfMatchingTokens < tokenDefinition.m_ConsumeLimit;
            }

            return isValid;
        }

        private IReadOnlyList<TokenInstance> GetPotentialTokensToConsume(TokenType tokenType, bool isPerformer, bool isTarget, 
            IReadOnlyList<TokenIgnoreDefinition> externalTokenIgnores, IReadOnlyList<uint> ignoredSourceActorGuids)
        {
            // Sorts by higher consume priority first; for priorities 1 and 5, the 5 comes first.
            // List.Sort is not stable, so the order of equal priorities is not fixed.
            int CompareConsumePriority(TokenInstance tokenInstanceA, TokenInstance tokenInstanceB)
            {
                return tokenInstanceB.Definition.m_ConsumePriority - tokenInstanceA.Definition.m_ConsumePriority;
            }

            List<TokenInstance> potentialTokenInstances = new List<TokenInstance>();
            for (int i = 0; i < GetNumberOfInstances(); i++)
            {
                // A candidate must not already be consumed earlier, must fit the role and type,
                // must not be ignored by id in the container's or the caller's ignores, must not
                // come from an ignored source, and must meet its condition.
                TokenInstance tokenInstance = GetInstanceAtIndex(i);

                // IMPORTANT:
                // This check must be done, because when in combat, and a token is being added via a 
                // performer token that affects a target, the source and target position actually have 
                // the same token container (e.g. performer sees a token on the target that is from the performer)
                // (e.g. skill that adds speed on target based on performer token)
                if (!tokenInstance.GetIsPreviousConsumed()
                    && tokenInstance.Definition.GetIsPerformerTargetValid(tokenType, isPerformer, isTarget)
                    && tokenInstance.Definition.GetHasType(tokenType)
                    && !IsCalculationTokenIdIgnored(tokenInstance.Definition.m_Id)
                    && !IsCalculationTokenIdIgnored(externalTokenIgnores, tokenInstance.Definition.m_Id)
                    && !IsTokenSourceActorGuidIgnored(ignoredSourceActorGuids, tokenInstance.SourceActorGuid)
                    && IsTokenConditionMet(tokenInstance.Definition))
                {
                    potentialTokenInstances.Add(tokenInstance);
                }
            }

            if (potentialTokenInstances.Count > 0)
            {
                potentialTokenInstances.Sort(CompareConsumePriority);
            }

            return potentialTokenInstances;
        }

        public int GetNumberOfTokensConsumed(TokenType tokenType)
        {
            // Unlike the other counts, calculation ignores are not applied here; every instance
            // with the type that is consumed in the current tracked or untracked state is counted.
            int numberOfTokens = 0;

            for (int i = 0; i < GetNumberOfInstances(); i++)
            {
                TokenInstance tokenInstance = GetInstanceAtIndex(i);
                if (tokenInstance.Definition.GetHasType(tokenType) && tokenInstance.GetIsCurrentConsumed(IsUntracked))
                {
                    numberOfTokens++;
                }
            }

            return numberOfTokens;
        }

        /// <summary>
        /// Returns the float chance of the first token instance considered consumable.
        /// Used for displaying token chance on HUD, so this will always return chance for
        /// the performer's tokens onto the performer / target of the token
        /// </summary>
        private float GetChanceOfFirstConsumeTokenOfType(TokenType tokenType, bool isPerformer, bool isTarget,
            IReadOnlyList<TokenIgnoreDefinition> externalTokenIgnores, IReadOnlyList<uint> ignoredSourceActorGuids)
        {
            // Returns 0 when no candidate exists; otherwise the chance of the highest priority
            // candidate, which is the one AttemptConsumeTokens would try first.
            float chance = 0;

            IReadOnlyList<TokenInstance> potentialTokenInstances = GetPotentialTokensToConsume(tokenType, isPerformer, isTarget, externalTokenIgnores, ignoredSourceActorGuids); 
            if (potentialTokenInstances.Count > 0)
            {
                chance = potentialTokenInstances[0].Definition.m_Chance;
            }

            return chance;
        }

        public float GetChanceOfFirstConsumeTokenAsPerformer(TokenType tokenType)
        {
            // Performer role, with no extra ignores or ignored sources.
            return GetChanceOfFirstConsumeTokenOfType(tokenType, true, false, null, null);
        }

        public float GetChanceOfFirstConsumeTokenAsTarget(TokenType tokenType)
        {
            // Target role, with no extra ignores or ignored sources.
            return GetChanceOfFirstConsumeTokenOfType(tokenType, false, true, null, null);
        }
    }
}
