/*
 * Works out, for one performing actor, which equipped combat skills it may use this turn and which
 * actors each skill may target, and keeps the result as a list of SkillTargetEntry objects. Init
 * stores the performer and subscribes to queries and events through EventManager. OnStartTurn
 * records the turn type, and OnTurnSelect rebuilds the entries for that turn's skill type and then
 * either passes or lets the subclass pick a skill and target. OnEndTurn clears the entries. Debug
 * and act-out events rebuild them mid-turn, and the query handlers answer other systems from the
 * stored entries. Init must run before any event fires, because every handler dereferences
 * m_PerformerActor.
 */
using System.Collections.Generic;
using Assets.Code.Actor.Events;
using Assets.Code.ActOut.Events;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Combat.Queries;
using Assets.Code.Condition;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.UI.Events;
using Assets.Code.Utils;

namespace Assets.Code.Actor.ActorController
{
    public abstract class ActorControllerBase
    {
        /// <summary>
        /// Starts as COUNT but is always overwritten by the constructor, and readonly stops it from
        /// changing after that.
        /// </summary>
        public readonly ActorControllerType m_ActorControllerType = ActorControllerType.COUNT;
        private BattleTeams m_BattleTeams;
        /// <summary>
        /// Set by Init and nulled by Destroy. The query handlers read its m_ActorGuid, so they
        /// expect Init to have run.
        /// </summary>
        protected ActorInstance m_PerformerActor;
        /// <summary>
        /// Holds one entry per skill calculated since the last clear, including invalid ones with
        /// their failure reason. It is rebuilt by RefreshSkillMaps and emptied by OnEndTurn.
        /// </summary>
        protected List<SkillTargetEntry> m_SkillTargetEntries;
        /// <summary>
        /// Non-null only between OnStartTurn and OnEndTurn. RefreshSkillMaps recalculates only
        /// while it is set, so refreshes outside a turn just clear the entries.
        /// </summary>
        private BattleTurnType m_CurrentTurnType;

        public ActorControllerBase(ActorControllerType actorControllerType, BattleTeams battleTeams)
        {
            m_ActorControllerType = actorControllerType;

            m_BattleTeams = battleTeams;

            m_SkillTargetEntries = new List<SkillTargetEntry>();
        }

        /// <summary>
        /// Listeners are added here rather than in the constructor, so events only reach a
        /// controller that has a performer. Calling Init twice would register each handler twice.
        /// </summary>
        public void Init(ActorInstance performerActor)
        {
            m_PerformerActor = performerActor;

            AddEventListeners();
        }

        /// <summary>
        /// Pair with Init. The same handler set must be removed as was added, or the EventManager
        /// keeps calling a controller whose performer is null.
        /// </summary>
        public void Destroy()
        {
            m_PerformerActor = null;

            RemoveEventListeners();
        }

        private void AddEventListeners()
        {
            EventManager.AddListener<QueryIsValidSkill>(HandleQueryIsValidSkill);
            EventManager.AddListener<QueryIsSelectedSkillTarget>(HandleQueryIsSkillTarget);
            EventManager.AddListener<QuerySelectedSkillTargets>(HandleQuerySelectedSkillTargets);

            EventManager.AddListener<EventDebugActorAddToken>(HandleEventDebugActorAddToken);
            EventManager.AddListener<EventDebugActorAddBuff>(HandleEventDebugActorAddBuff);
            EventManager.AddListener<EventDebugActorAddDot>(HandleEventDebugActorAddDot);
            EventManager.AddListener<EventDebugActorAddQuirk>(HandleEventDebugActorAddQuirk);
            EventManager.AddListener<EventDebugActorApplyEffect>(HandleEventDebugActorApplyEffect);
            EventManager.AddListener<EventDebugActorAddCombatItem>(HandleEventDebugActorAddCombatItem);
            EventManager.AddListener<EventActorHealthDamage>(HandleEventActorHealthDamage);
            EventManager.AddListener<EventActorHealthHeal>(HandleEventActorHealthHeal);
            EventManager.AddListener<EventStressDamage>(HandleEventStressDamage);
            EventManager.AddListener<EventStressHeal>(HandleEventStressHeal);
            EventManager.AddListener<EventActorChangeClass>(HandleEventActorChangeClass);
            EventManager.AddListener<EventActOutApplied>(HandleEventActOutApplied);
            EventManager.AddListener<EventActorStatusChanged>(HandleEventActorStatusChanged);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<QueryIsValidSkill>(HandleQueryIsValidSkill);
            EventManager.RemoveListener<QueryIsSelectedSkillTarget>(HandleQueryIsSkillTarget);
            EventManager.RemoveListener<QuerySelectedSkillTargets>(HandleQuerySelectedSkillTargets);

            EventManager.RemoveListener<EventDebugActorAddToken>(HandleEventDebugActorAddToken);
            EventManager.RemoveListener<EventDebugActorAddBuff>(HandleEventDebugActorAddBuff);
            EventManager.RemoveListener<EventDebugActorAddDot>(HandleEventDebugActorAddDot);
            EventManager.RemoveListener<EventDebugActorAddQuirk>(HandleEventDebugActorAddQuirk);
            EventManager.RemoveListener<EventDebugActorApplyEffect>(HandleEventDebugActorApplyEffect);
            EventManager.RemoveListener<EventDebugActorAddCombatItem>(HandleEventDebugActorAddCombatItem);
            EventManager.RemoveListener<EventActorHealthDamage>(HandleEventActorHealthDamage);
            EventManager.RemoveListener<EventActorHealthHeal>(HandleEventActorHealthHeal);
            EventManager.RemoveListener<EventStressDamage>(HandleEventStressDamage);
            EventManager.RemoveListener<EventStressHeal>(HandleEventStressHeal);
            EventManager.RemoveListener<EventActorChangeClass>(HandleEventActorChangeClass);
            EventManager.RemoveListener<EventActOutApplied>(HandleEventActOutApplied);
            EventManager.RemoveListener<EventActorStatusChanged>(HandleEventActorStatusChanged);
        }

        /// <summary>
        /// Only answers queries for this controller's performer. It copies the validity of the
        /// first entry with the requested skill id, and leaves the query unchanged when no entry
        /// matches, for example after OnEndTurn has cleared the list.
        /// </summary>
        private void HandleQueryIsValidSkill(QueryIsValidSkill isValidSkillQuery)
        {
            if (isValidSkillQuery.m_PerformerActorGuid == m_PerformerActor.m_ActorGuid)
            {
                foreach (var skillTargetEntry in m_SkillTargetEntries)
                {
                    if (skillTargetEntry.m_SkillId == isValidSkillQuery.m_SelectedSkillId)
                    {
                        isValidSkillQuery.m_ValidityType = skillTargetEntry.ValidityType;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the performer's currently selected skill rather than a skill carried by the query.
        /// The loop has no break, so if several entries share the skill id, the last one decides
        /// both flags. With no selected skill, the query is left unchanged.
        /// </summary>
        private void HandleQueryIsSkillTarget(QueryIsSelectedSkillTarget isSkillTargetQuery)
        {
            if (isSkillTargetQuery.m_PerformerActorGuid == m_PerformerActor.m_ActorGuid)
            {
                var skillId = m_PerformerActor.GetSelectedSkillId();
                if (skillId != null)
                {
                    foreach (var skillTargetEntry in m_SkillTargetEntries)
                    {
                        if (skillTargetEntry.m_SkillId == skillId)
                        {
                            isSkillTargetQuery.m_IsValidTarget = skillTargetEntry.m_ValidTargetActorGuids.Contains(
                                isSkillTargetQuery.m_TargetActorGuid);
                            isSkillTargetQuery.m_IsStealthedTarget = skillTargetEntry.m_StealthedTargetActorGuids
                                .Contains(isSkillTargetQuery.m_TargetActorGuid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the selected skill's valid and stealthed target guids to the query's lists.
        /// AddRangeUnique keeps each guid once, even when several entries match or other responders
        /// also fill the lists.
        /// </summary>
        private void HandleQuerySelectedSkillTargets(QuerySelectedSkillTargets skillTargetQuery)
        {
            if (skillTargetQuery.m_PerformerActorGuid == m_PerformerActor.m_ActorGuid)
            {
                var skillId = m_PerformerActor.GetSelectedSkillId();
                if (skillId != null)
                {
                    foreach (var skillTargetEntry in m_SkillTargetEntries)
                    {
                        if (skillTargetEntry.m_SkillId == skillId)
                        {
                            skillTargetQuery.m_ValidTargetActorGuids
                                .AddRangeUnique(skillTargetEntry.m_ValidTargetActorGuids);
                            skillTargetQuery.m_StealthedTargetActorGuids.AddRangeUnique(skillTargetEntry
                                .m_StealthedTargetActorGuids);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears with an event only when there is something to clear, then recalculates for the
        /// current turn's skill type. The true flag keeps the entries and raises
        /// EventActorControllerCalculatedValidSkills.
        /// </summary>
        private void RefreshSkillMaps()
        {
            if (m_SkillTargetEntries.Count > 0)
            {
                ClearValidSkillTargetEntries(true);
            }

            if (m_CurrentTurnType != null)
            {
                CalculateValidCombatSkillTargetEntries(m_CurrentTurnType.m_SkillType, true);
            }
        }

        /// <summary>
        /// None of the debug handlers inspect their event, so every controller with listeners
        /// refreshes on any such event, whichever actor it was aimed at.
        /// </summary>
        private void HandleEventDebugActorAddToken(EventDebugActorAddToken debugActorAddTokenEvent)
        {
            RefreshSkillMaps();
        }

        private void HandleEventDebugActorAddBuff(EventDebugActorAddBuff debugActorAddBuffEvent)
        {
            RefreshSkillMaps();
        }

        private void HandleEventDebugActorAddDot(EventDebugActorAddDot debugActorAddDotEvent)
        {
            RefreshSkillMaps();
        }

        private void HandleEventDebugActorApplyEffect(EventDebugActorApplyEffect debugActorApplyEffectEvent)
        {
            RefreshSkillMaps();
        }

        private void HandleEventDebugActorAddCombatItem(EventDebugActorAddCombatItem debugACtorAddCombatItem)
        {
            RefreshSkillMaps();
        }

        private void HandleEventDebugActorAddQuirk(EventDebugActorAddQuirk debugActorAddQuirkEvent)
        {
            RefreshSkillMaps();
        }

        /// <summary>
        /// Refreshes only for debug-sourced damage. Damage that puts the actor into death's door is
        /// skipped here, because that case refreshes through HandleEventActorStatusChanged when the
        /// DEATHS_DOOR status turns active from a debug source.
        /// </summary>
        private void HandleEventActorHealthDamage(EventActorHealthDamage actorHealthDamageEvent)
        {
            if (actorHealthDamageEvent.m_SourceType == SourceType.DEBUG)
            {
                if (!actorHealthDamageEvent.IsEnteringDeathsDoor)
                {
                    RefreshSkillMaps();
                }
            }
        }

        private void HandleEventActorHealthHeal(EventActorHealthHeal actorHealthHealEvent)
        {
            if (actorHealthHealEvent.m_SourceType == SourceType.DEBUG)
            {
                RefreshSkillMaps();
            }
        }

        private void HandleEventStressDamage(EventStressDamage stressDamageEvent)
        {
            if (stressDamageEvent.m_SourceType == SourceType.DEBUG)
            {
                RefreshSkillMaps();
            }
        }

        private void HandleEventStressHeal(EventStressHeal stressHealEvent)
        {
            if (stressHealEvent.m_SourceType == SourceType.DEBUG)
            {
                RefreshSkillMaps();
            }
        }

        private void HandleEventActorChangeClass(EventActorChangeClass actorChangeClassEvent)
        {
            if (actorChangeClassEvent.m_SourceType == SourceType.DEBUG)
            {
                RefreshSkillMaps();
            }
        }

        /// <summary>
        /// Unlike the other event handlers, this one does not look at the source type. It refreshes
        /// for any act-out whose type definition has m_IsClearSkillPotentialResults set.
        /// </summary>
        private void HandleEventActOutApplied(EventActOutApplied actOutAppliedEvent)
        {
            if (actOutAppliedEvent.m_SourceActOut.Definition.m_Type.m_IsClearSkillPotentialResults)
            {
                RefreshSkillMaps();
            }
        }

        /// <summary>
        /// All three conditions must hold: death's door becoming active, not ending, and coming
        /// from a debug source.
        /// </summary>
        private void HandleEventActorStatusChanged(EventActorStatusChanged actorStatusChanged)
        {
            if (actorStatusChanged.m_ActorStatusType == ActorStatusType.DEATHS_DOOR
                && actorStatusChanged.m_IsActive == true
                && actorStatusChanged.m_SourceType == SourceType.DEBUG)
            {
                RefreshSkillMaps();
            }
        }

        /// <summary>
        /// Appends to m_SkillTargetEntries without clearing it first, so callers that want a fresh
        /// set clear beforehand, as RefreshSkillMaps does. With saveCalculation false, the run acts
        /// as a dry check: it returns whether any skill is valid, then empties the whole list,
        /// including entries that were there before the call. Returns false without calculating
        /// when nothing is equipped for the skill type.
        /// </summary>
        public bool CalculateValidCombatSkillTargetEntries(SkillType skillType, bool saveCalculation)
        {
            var hasValidSkills = false;

            if (m_PerformerActor.GetEquippedCombatSkillIds(skillType, true).Count > 0)
            {
                hasValidSkills = CalculateValidSkillTargetEntries(m_PerformerActor.GetEquippedCombatSkillIds(skillType, true),
                    saveCalculation);
            }

            return hasValidSkills;
        }

        /// <summary>
        /// Builds one entry per skill id in list order, then adjusts validity across entries for
        /// forced targets and forced skills. It returns true when at least one entry in the whole
        /// list is still valid afterwards.
        /// </summary>
        private bool CalculateValidSkillTargetEntries(IReadOnlyList<string> toCalculateSkillIds, bool saveCalculation)
        {
            var hasValidSkills = false;

            // Pass skills start usable unless the editor pref disables them. Once any pass skill
            // produces a valid entry, this flips to false, so later pass skills in the list get
            // INVALID_PASS. For example, with pass skills A then B both otherwise usable, A is
            // VALID and B is INVALID_PASS.
            var passSkillValid = !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType
                .BATTLE_DISABLE_PASS_SKILLS);

            // Despite the flag name feeding it, this collects skills that forced targeting can
            // override: hostile skills that do not ignore FORCED_TARGET tokens. forcedSkillIds
            // collects the skills that actually reached a forced target.
            var validSkillIds = new List<string>();
            var forcedSkillIds = new List<string>();

            foreach (var skillId in toCalculateSkillIds)
            {
                SkillTargetEntry skillTargetEntry = null;

                var targetActorGuids = new List<uint>();
                var forcedTargetActorGuids = new List<uint>();
                // Filled by GetTargetSkillTargetValidityType with hostile stealthed actors
                // rejected because of stealth. The list below instead holds stealthed actors that
                // were accepted as targets.
                var stealthedTargetActorGuids = new List<uint>();
                var stealthedPotentialTargetActorGuids = new List<uint>();

                var isForcedSkill = false;
                var isPassSkill = false;

                var toCalculateSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillId);

                // Performer-side checks such as launch rank, limit, cooldown, block, cost and pass
                // come first. If any fails, no target is examined and the entry carries that
                // reason.
                var skillTargetValidityType = GetPerformerSkillTargetValidityType(m_PerformerActor, toCalculateSkill,
                    passSkillValid);
                if (skillTargetValidityType.m_IsValid)
                {
                    IReadOnlyList<ActorInstance> potentialTargetActors;

                    var isMultiHitSkill = false;
                    var isFriendlySkill = false;
                    if (toCalculateSkill != null)
                    {
                        isMultiHitSkill = toCalculateSkill.m_IsMultiHit;
                        isFriendlySkill = toCalculateSkill.m_IsFriendly;
                        isForcedSkill = toCalculateSkill.m_IsForced;
                        isPassSkill = toCalculateSkill.IsPassSkill;
                    }

                    // Friendly skills are never subject to forced targeting, and an ignore of
                    // FORCED_TARGET from any of the skill's token ignore definitions also exempts
                    // the skill.
                    var addToForcedSkillIds = true;
                    addToForcedSkillIds &= !isFriendlySkill;

                    if (toCalculateSkill != null)
                    {
                        foreach (var tokenIgnoreDefinition in toCalculateSkill.TokenIgnores)
                        {
                            if (tokenIgnoreDefinition != null)
                            {
                                if (tokenIgnoreDefinition.m_IgnoredTokenTypes.Contains(TokenType.FORCED_TARGET))
                                {
                                    addToForcedSkillIds = false;
                                }
                            }
                        }
                    }

                    if (addToForcedSkillIds)
                    {
                        validSkillIds.Add(skillId);
                    }

                    potentialTargetActors = m_BattleTeams.GetFriendlyActors(m_PerformerActor, toCalculateSkill);

                    var isSelfTargetOnlyCalculation = false;
                    var hasValidStealthedTargets = false;
                    var hasValidNonStealthedTargets = false;

                    // A hostile multi-hit skill is checked with stealth ignored, so stealthed
                    // enemies stay in its target list. This flag is passed as ignoreStealth below.
                    if (isMultiHitSkill && !isFriendlySkill)
                    {
                        isSelfTargetOnlyCalculation = true;
                    }

                    // When no target is valid, the entry reports the failure with the largest
                    // EnumValue seen, starting from INVALID_TARGET. Failures from the launch check
                    // per target are not recorded here.
                    var toSetSkillTargetValidityType = SkillTargetValidityType.INVALID_TARGET;
                    foreach (var potentialTargetActor in potentialTargetActors)
                    {
                        // Token ignores for this performer and target pairing are applied before
                        // the launch and target checks, so those checks see them. They are cleared
                        // on both actors at the end of each iteration so they do not carry over to
                        // the next candidate.
                        TokenIgnoreCalculation.AddIgnoredFromSkill(m_PerformerActor, potentialTargetActor, toCalculateSkill);

                        // Launch rank is rechecked per target because the ignores just applied can
                        // change whether EXTRA_LAUNCH counts on the performer.
                        var canActorLaunchSkill = GetCanActorLaunchSkill(m_PerformerActor, toCalculateSkill);
                        if (canActorLaunchSkill)
                        {
                            var skillTargetValidity = GetTargetSkillTargetValidityType(m_PerformerActor, toCalculateSkill, potentialTargetActor,
                                isSelfTargetOnlyCalculation, stealthedTargetActorGuids);
                            if (skillTargetValidity.m_IsValid)
                            {
                                targetActorGuids.Add(potentialTargetActor.m_ActorGuid);
                                if (GetIsStealthedTarget(potentialTargetActor))
                                {
                                    hasValidStealthedTargets = true;

                                    stealthedPotentialTargetActorGuids.Add(potentialTargetActor.ActorGuid);
                                }
                                else
                                {
                                    hasValidNonStealthedTargets = true;
                                }

                                // A target counts as forced only for skills that forced targeting
                                // can override and only while it holds a FORCED_TARGET token as a
                                // target.
                                if (addToForcedSkillIds && potentialTargetActor.TokenContainer
                                        .GetHasTokenAsTarget(TokenType.FORCED_TARGET))
                                {
                                    forcedTargetActorGuids.Add(potentialTargetActor.m_ActorGuid);
                                }
                            }
                            else
                            {
                                if (toSetSkillTargetValidityType.EnumValue < skillTargetValidity.EnumValue)
                                {
                                    toSetSkillTargetValidityType = skillTargetValidity;
                                }
                            }
                        }

                        m_PerformerActor.TokenContainer.ClearCalculationTokenIgnores();
                        potentialTargetActor.TokenContainer.ClearCalculationTokenIgnores();
                    }

                    // The all-targets conditions of a multi-hit skill are skipped while the
                    // skill-condition test pref is on. Otherwise every condition must hold for
                    // every collected target. The first failure stops both loops and empties the
                    // target and forced lists, which turns the whole skill invalid for this turn.
                    if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_SKILL_CONDITIONS))
                    {
                        if (isMultiHitSkill && toCalculateSkill != null)
                        {
                            if (!toCalculateSkill.MultiHitAllTargetsConditionDefinitions.IsEmpty())
                            {
                                var toSetSkillAsValid = true;
                                foreach (var targetActorGuid in targetActorGuids)
                                {
                                    var conditionInput = new ConditionCalculation.Input(
                                        m_PerformerActor.ActorGuid, targetActorGuid, toCalculateSkill);

                                    foreach (var conditionDefinition in toCalculateSkill
                                                 .MultiHitAllTargetsConditionDefinitions)
                                    {
                                        toSetSkillAsValid &= ConditionCalculation.IsConditionMet(conditionDefinition,
                                            conditionInput);
                                        if (!toSetSkillAsValid)
                                        {
                                            break;
                                        }
                                    }

                                    if (!toSetSkillAsValid)
                                    {
                                        break;
                                    }
                                }

                                if (!toSetSkillAsValid)
                                {
                                    targetActorGuids.Clear();
                                    forcedTargetActorGuids.Clear();
                                }
                            }
                        }
                    }

                    // Because stealth was ignored for this skill, a target set made only of
                    // stealthed actors is dropped. For example, two valid enemies both stealthed
                    // give no targets, while one stealthed and one not keeps both.
                    if (isSelfTargetOnlyCalculation)
                    {
                        if (hasValidStealthedTargets && !hasValidNonStealthedTargets)
                        {
                            targetActorGuids.Clear();
                        }
                    }

                    // With forced targets, a single-target skill may only aim at those forced
                    // actors. A multi-hit skill keeps all its targets and passes the forced ones
                    // so trimming prefers to keep them. In both cases the entry is VALID_FORCED.
                    if (forcedTargetActorGuids.Count > 0)
                    {
                        var toSetTargetActorGuids = isMultiHitSkill
                            ? targetActorGuids
                            : forcedTargetActorGuids;
                        IReadOnlyList<uint> toSetForcedTargetActorGuids = isMultiHitSkill
                            ? forcedTargetActorGuids
                            : null;

                        CalculateForcedTargets(toCalculateSkill, toSetTargetActorGuids, toSetForcedTargetActorGuids,
                            stealthedPotentialTargetActorGuids, stealthedTargetActorGuids, potentialTargetActors);

                        var skillTargetValidity = SkillTargetValidityType.VALID_FORCED;
                        skillTargetEntry = new SkillTargetEntry(skillId, isForcedSkill, skillTargetValidity,
                            toSetTargetActorGuids, stealthedTargetActorGuids);
                        forcedSkillIds.Add(skillId);
                    }
                    else if (targetActorGuids.Count > 0)
                    {
                        CalculateForcedTargets(toCalculateSkill, targetActorGuids, null, stealthedPotentialTargetActorGuids,
                            stealthedTargetActorGuids, potentialTargetActors);

                        var skillTargetValidity = SkillTargetValidityType.VALID;

                        skillTargetEntry = new SkillTargetEntry(skillId, isForcedSkill, skillTargetValidity,
                            targetActorGuids, stealthedTargetActorGuids);
                    }
                    else
                    {
                        // No valid target: the entry keeps the failure reason gathered in the
                        // target loop.
                        skillTargetEntry = new SkillTargetEntry(skillId, isForcedSkill, toSetSkillTargetValidityType,
                            targetActorGuids, stealthedTargetActorGuids);
                    }
                }
                else
                {
                    // The performer checks failed. isForcedSkill and isPassSkill are still false
                    // here because they are only read in the branch above, so this entry neither
                    // counts as a forced skill nor uses up the pass slot.
                    skillTargetEntry = new SkillTargetEntry(skillId, isForcedSkill, skillTargetValidityType,
                        targetActorGuids, stealthedTargetActorGuids);
                }

                if (skillTargetEntry != null)
                {
                    m_SkillTargetEntries.Add(skillTargetEntry);

                    if (skillTargetEntry.IsValid)
                    {
                        if (isPassSkill)
                        {
                            passSkillValid = false;
                        }
                    }
                }
            }

            // When some skill hit a forced target, every valid overridable skill that did not
            // becomes INVALID_FORCED. For example, if an enemy holds FORCED_TARGET, hostile skill
            // X that reaches it stays VALID_FORCED, hostile skill Y that cannot reach it turns
            // INVALID_FORCED, and friendly skill Z is untouched.
            if (forcedSkillIds.Count > 0)
            {
                foreach (var skillTargetEntry in m_SkillTargetEntries)
                {
                    if (skillTargetEntry.IsValid)
                    {
                        if (validSkillIds.Contains(skillTargetEntry.m_SkillId))
                        {
                            if (!forcedSkillIds.Contains(skillTargetEntry.m_SkillId))
                            {
                                skillTargetEntry.SetValidityType(SkillTargetValidityType.INVALID_FORCED);
                            }
                        }
                    }
                }
            }

            // This and the next loop scan the whole entry list, not only this call's skills. One
            // valid forced skill makes every other valid non-forced entry INVALID_FORCED.
            var hasForcedSkill = false;
            foreach (var skillTargetEntry in m_SkillTargetEntries)
            {
                if (skillTargetEntry.m_IsForcedSkill)
                {
                    if (skillTargetEntry.IsValid)
                    {
                        hasForcedSkill = true;
                    }
                }
            }

            if (hasForcedSkill)
            {
                foreach (var skillTargetEntry in m_SkillTargetEntries)
                {
                    if (!skillTargetEntry.m_IsForcedSkill)
                    {
                        if (skillTargetEntry.IsValid)
                        {
                            skillTargetEntry.SetValidityType(SkillTargetValidityType.INVALID_FORCED);
                        }
                    }
                }
            }

            foreach (var skillTargetEntry in m_SkillTargetEntries)
            {
                if (skillTargetEntry.IsValid)
                {
                    hasValidSkills = true;
                }
            }

            if (saveCalculation)
            {
                // The event carries the performer's guid and whether the performer's controller
                // currently accepts input.
                EventActorControllerCalculatedValidSkills.Trigger(m_PerformerActor.m_ActorGuid,
                    m_PerformerActor.Controller.GetIsInputValid());
            }
            else
            {
                ClearValidSkillTargetEntries(false);
            }

            return hasValidSkills;
        }

        /// <summary>
        /// Empties the list whether or not the event is sent. The false form is used after a
        /// dry-run calculation, so listeners are not told about a list they never saw.
        /// </summary>
        private void ClearValidSkillTargetEntries(bool sendEvent)
        {
            m_SkillTargetEntries.Clear();
            if (sendEvent)
            {
                EventActorControllerClearValidSkills.Trigger(m_PerformerActor.m_ActorGuid);
            }
        }

        /// <summary>
        /// A linear scan that is true only when an entry for the skill id exists and is valid. It
        /// returns false for every skill once the entries are cleared.
        /// </summary>
        public bool GetIsValidSkill(string skillId)
        {
            var isValidSkill = false;

            foreach (var skillTargetEntry in m_SkillTargetEntries)
            {
                if (skillTargetEntry.m_SkillId == skillId)
                {
                    if (skillTargetEntry.IsValid)
                    {
                        isValidSkill = true;
                        break;
                    }
                }
            }

            return isValidSkill;
        }

        /// <summary>
        /// Only target membership is checked, not the entry's validity, so targets listed on an
        /// invalid entry still report true.
        /// </summary>
        public bool GetIsValidSkillTarget(string skillId, uint targetActorGuid)
        {
            var isValidSkillTarget = false;

            foreach (var skillTargetEntry in m_SkillTargetEntries)
            {
                if (skillTargetEntry.m_SkillId == skillId)
                {
                    if (skillTargetEntry.m_ValidTargetActorGuids.Contains(targetActorGuid))
                    {
                        isValidSkillTarget = true;
                        break;
                    }
                }
            }

            return isValidSkillTarget;
        }

        /// <summary>
        /// Reads the rejected-stealthed list, so it is true for actors this skill could not target
        /// because of stealth.
        /// </summary>
        public bool GetIsStealthedTarget(string skillId, uint targetActorGuid)
        {
            var isStealthedTarget = false;

            foreach (var skillTargetEntry in m_SkillTargetEntries)
            {
                if (skillTargetEntry.m_SkillId == skillId)
                {
                    if (skillTargetEntry.m_StealthedTargetActorGuids.Contains(targetActorGuid))
                    {
                        isStealthedTarget = true;
                        break;
                    }
                }
            }

            return isStealthedTarget;
        }

        /// <summary>
        /// Returns a new list on every call. The entries themselves are shared with
        /// m_SkillTargetEntries, so SetValidityType changes show through it.
        /// </summary>
        public IReadOnlyList<SkillTargetEntry> GetValidSkillTargetEntries()
        {
            var skillTargetEntries = new List<SkillTargetEntry>();

            foreach (var skillTargetEntry in m_SkillTargetEntries)
            {
                if (skillTargetEntry.IsValid)
                {
                    skillTargetEntries.Add(skillTargetEntry);
                }
            }

            return skillTargetEntries;
        }

        /// <summary>
        /// Stealth counts only when the actor has teammates, so a lone actor holding a STEALTH
        /// token is still treated as visible.
        /// </summary>
        private bool GetIsStealthedTarget(ActorInstance potentialTargetActor)
        {
            var isStealthedTarget = false;

            if (potentialTargetActor.GetHasTeammates())
            {
                if (potentialTargetActor.TokenContainer.GetHasTokenAsTarget(TokenType.STEALTH))
                {
                    isStealthedTarget = true;
                }
            }

            return isStealthedTarget;
        }

        /// <summary>
        /// A null skill is VALID. Either editor test pref makes any skill VALID_EDITOR_PREFS
        /// without further checks. Otherwise the first failing check in the order launch, limit,
        /// cooldown, block, cost, pass sets the result. For example, a skill both on cooldown and
        /// too expensive reports INVALID_COOLDOWN.
        /// </summary>
        private SkillTargetValidityType GetPerformerSkillTargetValidityType(ActorInstance performerActor,
            ActorDataSkill skill, bool isPassSkillValid)
        {
            var skillTargetValidityType = SkillTargetValidityType.VALID;
            if (skill != null)
            {
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_SKILL_CONDITIONS)
                    || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS))
                {
                    skillTargetValidityType = SkillTargetValidityType.VALID_EDITOR_PREFS;
                }
                else
                {
                    if (!GetCanActorLaunchSkill(performerActor, skill))
                    {
                        skillTargetValidityType = SkillTargetValidityType.INVALID_LAUNCH;
                    }
                    else if (!performerActor.GetIsUnderSkillLimit(skill))
                    {
                        skillTargetValidityType = SkillTargetValidityType.INVALID_LIMIT;
                    }
                    else if (!performerActor.GetIsSkillCooledDown(skill))
                    {
                        skillTargetValidityType = SkillTargetValidityType.INVALID_COOLDOWN;
                    }
                    else if (performerActor.GetIsSkillBlocked(skill, true))
                    {
                        skillTargetValidityType = SkillTargetValidityType.INVALID_SKILL_BLOCK;
                    }
                    else if (!SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetHasEnoughValue(
                                 skill.m_UseCostType, skill.m_UseCostValue))
                    {
                        skillTargetValidityType = SkillTargetValidityType.INVALID_COST;
                    }
                    else if (skill.IsPassSkill && !isPassSkillValid)
                    {
                        skillTargetValidityType = SkillTargetValidityType.INVALID_PASS;
                    }
                }
            }

            return skillTargetValidityType;
        }

        /// <summary>
        /// A null skill can always launch. Otherwise the performer's rank from m_BattleTeams,
        /// together with its size, must be a launch rank of the skill, unless the performer holds
        /// an EXTRA_LAUNCH token.
        /// </summary>
        private bool GetCanActorLaunchSkill(ActorInstance performerActor, ActorDataSkill skill)
        {
            var canLaunchSkill = false;

            if (skill != null)
            {
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_SKILL_CONDITIONS)
                    || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS))
                {
                    canLaunchSkill = true;
                }
                else
                {
                    var performerRank = m_BattleTeams.GetRankFromActor(performerActor);
                    canLaunchSkill = skill.GetHasLaunchRank(performerRank, performerActor.Size)
                                     || performerActor.TokenContainer.GetHasTokenAsPerformer(TokenType.EXTRA_LAUNCH);
                }
            }
            else
            {
                canLaunchSkill = true;
            }

            return canLaunchSkill;
        }

        /// <summary>
        /// Decides whether a target suits the skill and returns VALID_TARGET, INVALID_CONDITION
        /// when only the skill's conditions failed, or INVALID_TARGET for every other rejection. It
        /// also records hostile stealthed targets in stealthedActorGuids when they are rejected for
        /// stealth.
        /// </summary>
        private SkillTargetValidityType GetTargetSkillTargetValidityType(ActorInstance performerActor, ActorDataSkill skill,
            ActorInstance targetActor, bool ignoreStealth, List<uint> stealthedActorGuids)
        {
            var skillTargetValidityType = SkillTargetValidityType.INVALID_TARGET;
            var hasTargetRank = false;
            if (performerActor != null && targetActor != null)
            {
                var isTargetable = true;

                // A target without class data is always targetable. With class data, the class
                // flag decides unless the skill is always targetable.
                if (targetActor.ActorDataClass != null)
                {
                    var isAlwaysTargetable = false;
                    if (skill != null)
                    {
                        isAlwaysTargetable = skill.m_IsAlwaysTargetable;
                    }

                    if (isAlwaysTargetable)
                    {
                        isTargetable = true;
                    }
                    else
                    {
                        isTargetable = targetActor.ActorDataClass.m_IsTargetable;
                    }
                }

                if (isTargetable)
                {
                    var isToSelf = false;
                    var isTargetFriendly = false;
                    var toSelfTargetValid = false;
                    if (skill != null)
                    {
                        isToSelf = performerActor.m_ActorGuid == targetActor.m_ActorGuid;

                        if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_SKILL_CONDITIONS)
                            || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType
                                .BATTLE_COVERAGE_TEST_ALL_SKILLS))
                        {
                            // In editor test mode, a multi-hit skill accepts targets whose team
                            // position falls within the number of its target ranks. For example,
                            // with three target ranks, positions 0 to 2 pass.
                            if (skill.m_IsMultiHit)
                            {
                                hasTargetRank = targetActor.TeamPosition <
                                                skill.GetTargetRanks(performerActor).Count;
                            }
                            else if (skill.m_IsOnlySelfTargetValid)
                            {
                                hasTargetRank = isToSelf;
                            }
                            else
                            {
                                hasTargetRank = true;
                            }
                        }
                        else
                        {
                            var isSkillBlockedOnTarget =
                                targetActor.GetIsSkillBlocked(skill, false);
                            if (isSkillBlockedOnTarget)
                            {
                                hasTargetRank = false;
                            }
                            else
                            {
                                // Friendliness must match the skill. A friendly skill needs a
                                // same-team target and a hostile skill needs the other team, then
                                // the front-rank and size check decides. If that check fails, only
                                // a single-target skill can still pass, through an EXTRA_TARGET
                                // token on the performer or the target.
                                isTargetFriendly = performerActor.TeamIndex == targetActor.TeamIndex;

                                toSelfTargetValid = skill.m_IsFriendlySelfTargetValid;

                                var isMultiHitSkill = skill.m_IsMultiHit;
                                if (skill.m_IsOnlySelfTargetValid)
                                {
                                    hasTargetRank = isToSelf;
                                }
                                else if (skill.m_IsFriendly == isTargetFriendly)
                                {
                                    if (skill.GetHasTargetRank(performerActor.GetFrontRank(), performerActor.Size,
                                            targetActor.GetFrontRank(), targetActor.Size))
                                    {
                                        hasTargetRank = true;
                                    }
                                    else if (!isMultiHitSkill)
                                    {
                                        hasTargetRank = performerActor.TokenContainer
                                                            .GetHasTokenAsPerformer(TokenType.EXTRA_TARGET)
                                                        || targetActor.TokenContainer.GetHasTokenAsTarget(
                                                            TokenType.EXTRA_TARGET);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without skill data, any actor on the other team is a target and allies
                        // never are.
                        hasTargetRank = performerActor.TeamIndex != targetActor.TeamIndex;
                    }

                    if (hasTargetRank)
                    {
                        // isTargetFriendly is set only for unblocked pairings in the non-editor
                        // path, so there a self pairing passes only when the skill has
                        // m_IsFriendlySelfTargetValid.
                        if (isTargetFriendly && isToSelf)
                        {
                            hasTargetRank = toSelfTargetValid;
                        }
                    }

                    if (hasTargetRank)
                    {
                        // Target blocking is read from the controller's own performer.
                        var isBlockedTarget = m_PerformerActor.GetIsTargetBlocked(targetActor.m_ActorGuid);
                        if (isBlockedTarget)
                        {
                            hasTargetRank = false;
                        }
                    }

                    if (hasTargetRank)
                    {
                        // isTargetFriendly stays false outside the non-editor skill path, so there
                        // any stealthed target with teammates is rejected unless stealth is
                        // ignored.
                        if (!ignoreStealth)
                        {
                            if (!isTargetFriendly)
                            {
                                if (GetIsStealthedTarget(targetActor))
                                {
                                    stealthedActorGuids.Add(targetActor.m_ActorGuid);

                                    hasTargetRank = false;
                                }
                            }
                        }
                    }
                }

                if (hasTargetRank)
                {
                    if (!TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_SKILL_CONDITIONS)
                        && !TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType
                            .BATTLE_COVERAGE_TEST_ALL_SKILLS))
                    {
                        if (skill != null)
                        {
                            var conditionInput = new ConditionCalculation.Input(performerActor, targetActor, skill);

                            // Both the any-conditions and the all-conditions must pass. Conditions
                            // run only after the target passed every rank check, so
                            // INVALID_CONDITION means only conditions failed.
                            hasTargetRank &= ConditionCalculation.IsAnyConditionsMet(
                                skill.AnyConditionDefinitions, conditionInput);
                            hasTargetRank &= ConditionCalculation.IsAllConditionsMet(
                                skill.AllConditionDefinitions, conditionInput);

                            if (!hasTargetRank)
                            {
                                skillTargetValidityType = SkillTargetValidityType.INVALID_CONDITION;
                            }
                        }
                    }
                }
            }

            if (hasTargetRank)
            {
                skillTargetValidityType = SkillTargetValidityType.VALID_TARGET;
            }

            return skillTargetValidityType;
        }

        /// <summary>
        /// Despite the name, this only trims multi-hit skills down to m_MultiHitTargetLimit. A
        /// limit of zero or less means no trimming, and single-target skills are never changed. The
        /// target list is edited in place.
        /// </summary>
        private void CalculateForcedTargets(ActorDataSkill toCalculateSkill, List<uint> targetActorGuids,
            IReadOnlyList<uint> forcedTargetActorguids, IReadOnlyList<uint> stealthedPotentialTargetActorGuids,
            IReadOnlyList<uint> stealthedTargetActorGuids, IReadOnlyList<ActorInstance> potentialTargetActors)
        {
            if (toCalculateSkill != null)
            {
                if (toCalculateSkill.m_IsMultiHit && toCalculateSkill.m_MultiHitTargetLimit > 0)
                {
                    // Actors standing in any guaranteed rank are removed from the pool that may be
                    // dropped, so they always stay targeted.
                    var nonGuaranteedHitActorGuids = new List<uint>(targetActorGuids);
                    foreach (var potentialTargetActor in potentialTargetActors)
                    {
                        foreach (var guaranteedRank in toCalculateSkill.MultiHitGuaranteedRanks)
                        {
                            if (potentialTargetActor.GetContainsRank(guaranteedRank))
                            {
                                nonGuaranteedHitActorGuids.Remove(potentialTargetActor.ActorGuid);
                            }
                        }
                    }

                    // Drops the overflow, but never more than the droppable pool. For example,
                    // with 4 targets, a limit of 2 and one target in a guaranteed rank, the pool
                    // is 3 and min(2, 3) removes 2. When the count is within the limit, the result
                    // is zero or less and nothing is removed.
                    var removeHits =
                        MathUtils.Min(targetActorGuids.Count - toCalculateSkill.m_MultiHitTargetLimit, nonGuaranteedHitActorGuids.Count);
                    if (removeHits > 0)
                    {
                        // Shuffling first means actors that compare equal are not always removed
                        // in the same order.
                        nonGuaranteedHitActorGuids.Randomize(RandomIdentifier.ACTOR_CONTROLLER);
                        nonGuaranteedHitActorGuids.Sort((actorGuidA, actorGuidB) =>
                        {
                            var comparison = 0;

                            if (comparison == 0)
                            {
                                var guaranteedA = false;
                                var guaranteedB = false;

                                if (forcedTargetActorguids != null)
                                {
                                    guaranteedA = forcedTargetActorguids.Contains(actorGuidA);
                                    guaranteedB = forcedTargetActorguids.Contains(actorGuidB);
                                }

                                // false sorts before true, so non-forced actors come to the front
                                // and are popped first, keeping forced targets where possible.
                                comparison = guaranteedA.CompareTo(guaranteedB);
                            }

                            if (comparison == 0)
                            {
                                var stealthedA = false;
                                var stealthedB = false;

                                if (stealthedTargetActorGuids != null)
                                {
                                    stealthedA = stealthedPotentialTargetActorGuids.Contains(actorGuidA);
                                    stealthedB = stealthedPotentialTargetActorGuids.Contains(actorGuidB);
                                }

                                // The operands are reversed here, so stealthed actors sort ahead
                                // of visible ones and are removed first among equally forced
                                // actors.
                                comparison = stealthedB.CompareTo(stealthedA);
                            }

                            return (comparison);
                        });

                        for (var i = 0; i < removeHits; i++)
                        {
                            var actorGuid = nonGuaranteedHitActorGuids.PopFront();
                            targetActorGuids.Remove(actorGuid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The subclass chooses the skill, and a null choice raises no event, leaving the performer
        /// without a selection.
        /// </summary>
        protected void AttemptSelectSkill()
        {
            var selectedSkillId = SelectSkilIId();

            if (selectedSkillId != null)
            {
                EventSkillSelectionChanged
                    .Trigger(true, m_PerformerActor.m_ActorGuid, selectedSkillId, false, false);
            }
        }

        /// <summary>
        /// Zero is the "no target" value here and in OnTurnSelect, so a subclass returns 0 to
        /// select nothing.
        /// </summary>
        protected void AttemptSelectTarget()
        {
            var selectedTargetGuid = SelectTargetGuid();

            if (selectedTargetGuid != 0u)
            {
                EventSelectActor.Trigger(selectedTargetGuid, false);
            }
        }

        public abstract bool GetIsInputValid();
        protected abstract bool CalculateIsSkip();
        protected abstract string SelectSkilIId();
        protected abstract uint SelectTargetGuid();

        /// <summary>
        /// Only stores the turn type. Entries are built later by OnTurnSelect.
        /// </summary>
        public void OnStartTurn(BattleTurnType currentTurnType)
        {
            m_CurrentTurnType = currentTurnType;
        }

        /// <summary>
        /// Refreshes first so CalculateIsSkip and the subclass choices see this turn's entries. A
        /// skip raises EventBattlePass. Otherwise the AI runner updates first and may already set a
        /// skill or target, and the subclass is asked only for whichever of the two is still
        /// missing.
        /// </summary>
        public void OnTurnSelect()
        {
            RefreshSkillMaps();

            if (CalculateIsSkip())
            {
                EventBattlePass.Trigger(m_PerformerActor.m_ActorGuid);
            }
            else
            {
                if (m_PerformerActor.AiRunner != null)
                {
                    m_PerformerActor.AiRunner.Update();
                }

                if (m_PerformerActor.GetSelectedSkillId() == null)
                {
                    AttemptSelectSkill();
                }

                if (m_PerformerActor.GetSelectedTargetActorGuid() == 0u)
                {
                    AttemptSelectTarget();
                }
            }
        }

        /// <summary>
        /// Nulling the turn type makes later refreshes from debug events only clear the entries
        /// until the next OnStartTurn.
        /// </summary>
        public void OnEndTurn()
        {
            ClearValidSkillTargetEntries(true);

            m_CurrentTurnType = null;
        }

        public void OnRestartTurn()
        {
            // Saved before OnEndTurn, which sets the field to null.
            var currentType = m_CurrentTurnType;
            OnEndTurn();
            OnStartTurn(currentType);
            OnTurnSelect();
        }

        public BattleTurnType GetCurrentTurnType()
        {
            return m_CurrentTurnType;
        }

        /// <summary>
        /// Default automated-turn hooks: ready at once, with no forced crit or miss. Subclasses may
        /// override them.
        /// </summary>
        public virtual bool IsReadyToCompleteAutomatedTurn()
        {
            return true;
        }

        public virtual bool NextAutomatedTurnIsCrit()
        {
            return false;
        }

        public virtual bool NextAutomatedTurnIsMiss()
        {
            return false;
        }
    }
}
