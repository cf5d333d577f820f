/*
 * Calculates, caches and applies skill outcomes during a battle. When an actor's valid skills are
 * calculated, it builds a SkillResult for each performer-skill-target Input. Each target goes
 * through CalculateResult (hit, crit, damage, token consumption, effect gathering), and team,
 * neighbor, on-crit, modifier and riposte results are added around it. Those results feed skill
 * previews until SetFinalInput picks one; FinalizeResults then appends act-out results and sorts,
 * and ApplyResults pays the cost, removes consumed tokens and applies damage, heals and effects.
 * Every participant's token container is bracketed by OnStart and OnEnd calls. ClearResults
 * returns pooled previews and empties the cache.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using RedExternal;

using Newtonsoft.Json.Linq;

using Assets.Code.ActOut.Events;
using Assets.Code.Actor;
using ActorController = Assets.Code.Actor.ActorController;
using Assets.Code.Actor.Events;
using Assets.Code.Actor.Queries;
using Assets.Code.Affinity;
using Assets.Code.Combat;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Duration;
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Resist;
using Assets.Code.Rules;
using Assets.Code.Run;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Utils;
using Assets.Code.Skill.Events;
using Assets.Code.Skill.Queries;

namespace Assets.Code.Skill
{
    public partial class SkillCalculation : IBattleSystem
    {
        #region Constants
        /// <summary>
        /// Starting size of the SkillPreview pool, which expands past it when more previews are
        /// spawned.
        /// </summary>
        private const int ACTOR_RESULT_STARTING_POOL_SIZE = 128;
        #endregion // Constants
        #region Private Member Data
        private readonly BattleTeams m_BattleTeams;
        private readonly BattleTurnOrder m_BattleTurnOrder;
        private readonly BattleTracking m_BattleTracking;
        /// <summary>
        /// The chosen Input. While it is null the cache holds previews only, and the
        /// clear-valid-skills event is allowed to empty it.
        /// </summary>
        private Input m_FinalInput;
        /// <summary>
        /// Target GUIDs of the final result. FinalizeResults uses them to recalculate the final
        /// entry when the cache no longer holds it.
        /// </summary>
        private IReadOnlyList<uint> m_FinalTargetActorGuids;
        /// <summary>
        /// Cache keyed by Input, whose equality uses skill id, performer and target. Multi-hit
        /// skills store one SkillResult under several keys.
        /// </summary>
        private Dictionary<Input, SkillResult> m_PotentialResults;
        private ObjectPool<ActorResult.SkillPreview> m_SkillPreviewPool;
        #endregion // Private Member Data

        #region Constructors
        public SkillCalculation(BattleTeams battleTeams, BattleTurnOrder battleTurnOrder, BattleTracking battleTracking)
        {
            m_BattleTeams = battleTeams;
            m_BattleTurnOrder = battleTurnOrder;
            m_BattleTracking = battleTracking;

            m_PotentialResults = new Dictionary<Input, SkillResult>();
            m_SkillPreviewPool = new ObjectPool<ActorResult.SkillPreview>();
            m_SkillPreviewPool.Initialize(ACTOR_RESULT_STARTING_POOL_SIZE, ObjectPool<ActorResult.SkillPreview>.MaxCapacityBehaviour.Expand);
        }
        #endregion // Constructors

        #region IBattleSystem Methods
        public void Create()
        {
        }

        /// <summary>
        /// Listeners are added here and removed in Destroy.
        /// </summary>
        public void PostCreate(Combat.BattleConfiguration.BattleConfigurationDefinition battleConfiguration, CombatSource combatSource, bool isLoad)
        {
            AddEventListeners();
        }

        public void Destroy(BattleResult battleResult)
        {
            RemoveEventListeners();
        }
        #endregion // IBattleSystem Methods

        #region Save Data
        /// <summary>
        /// Nothing is saved or loaded; all results live only in memory.
        /// </summary>
        public string GetJsonId()
        {
            return null;
        }

        public JToken SaveToJson()
        {
            return null;
        }

        public void LoadFromJson(JObject data)
        {
        }
        #endregion // Save Data

        #region Public Methods
        public Input GetInput()
        {
            return m_FinalInput;
        }

        /// <summary>
        /// FinalResult looks up the cached result for the new input. When none is cached,
        /// m_FinalTargetActorGuids keeps its previous value.
        /// </summary>
        public void SetFinalInput(Input finalInput)
        {
            m_FinalInput = finalInput;
            SkillResult finalResult = FinalResult;
            if(finalResult != null)
            {
                m_FinalTargetActorGuids = finalResult.m_TargetActorGuids;
            }
        }

        /// <summary>
        /// Drops the final selection and recycles every cached preview.
        /// </summary>
        public void Reset()
        {
            m_FinalInput = null;
            m_FinalTargetActorGuids = null;
            ClearResults();
        }

        /// <summary>
        /// False when there is no final input or the skill is not in the library.
        /// </summary>
        public bool GetIsInFreeAction()
        {
            bool result = false;
            if(m_FinalInput != null)
            {
                ActorDataSkill skill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(m_FinalInput.m_SelectedSkillId);
                if(skill != null)
                {
                    result = skill.m_IsFreeAction;
                }
            }
            return result;
        }

        /// <summary>
        /// Overwrites any entry for an equal Input, so the latest calculation wins.
        /// </summary>
        public void AddPotentialResult(Input input, SkillResult skillResult)
        {
            if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_LOG_SKILL_CALCULATION))
            {
                input.DebugLog();
                skillResult.DebugLog();
            }
            m_PotentialResults[input] = skillResult;
        }

        /// <summary>
        /// Runs a full calculation for one performer and skill against the given targets and caches
        /// it. It opens token calculation on every participant, resolves guards, consumes rank
        /// tokens for single-target skills, calculates the skill and riposte results, and closes
        /// token calculation. Finally it collects the tokens to remove and finalizes the
        /// SkillResult.
        /// </summary>
        public SkillResult AddPotentialResult(Input input, IReadOnlyList<uint> inputTargetActorGuids)
        {
            SkillResult result = null;
            // TurnInformation is null when there is no turn order.
            ActorResult.TurnInformation turnInformation = m_BattleTurnOrder == null ? null : new ActorResult.TurnInformation(m_BattleTurnOrder.GetRound(), m_BattleTurnOrder.GetTurn());

            List<ActorInstance> participatingActors = new List<ActorInstance>();
            List<ActorResult> actorResults = new List<ActorResult>();
            List<ActorResult> previewOnlyActorResults = new List<ActorResult>();

            Cost cost = new Cost();

            // performer
            ActorInstance performerActor = m_BattleTeams.GetActorFromActorGuid(input.m_PerformerGuid);
            // Opens the token bookkeeping that is closed for every participant near the end of
            // this method.
            performerActor.TokenContainer.OnStartSkillCalculation();
            participatingActors.Add(performerActor);
            ActorDataSkill performerActorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(input.m_SelectedSkillId);
            // An unknown skill id still produces a result under the raw id, with no friendly,
            // multi-hit or cost settings.
            string performerResultSkillId = performerActorDataSkill != null ? performerActorDataSkill.Id : input.m_SelectedSkillId;
            bool performerResultSkillIsStallInvalidating = performerActorDataSkill != null ? performerActorDataSkill.m_IsStallInvalidating : false;
            // Registers the skill's token ignores for the performer before any guard or rank token
            // is consumed; CalculateSkillResults registers them again.
            TokenIgnoreCalculation.AddIgnoredFromSkill(performerActor, null, performerActorDataSkill);

            bool isFriendly = false;
            bool isMultiHit = false;
            if(performerActorDataSkill != null)
            {
                isFriendly = performerActorDataSkill.m_IsFriendly;
                isMultiHit = performerActorDataSkill.m_IsMultiHit;
                if(performerActorDataSkill.m_UseCostType != null)
                {
                    // The cost is only recorded here and is paid in ApplyResults.
                    cost.AddRunValue(performerActorDataSkill.m_UseCostType, performerActorDataSkill.m_UseCostValue);
                }
            }

            // targets
            List<uint> targetActorGuids = new List<uint>();
            List<TokenConsumedResult> guardTokenConsumeResults = new List<TokenConsumedResult>();
            // The copy lets the loop below append guards while walking the list. A for loop
            // re-reads Count on each pass, so appended guards are processed too and can themselves
            // be guarded.
            targetActorGuids.AddRange(inputTargetActorGuids);

            List<ActorInstance> targetActors = new List<ActorInstance>();
            for(int i = 0; i < targetActorGuids.Count; i++)
            {
                uint targetActorGuid = targetActorGuids[i];
                bool isGuarded = false;
                ActorInstance potentialTargetActor = m_BattleTeams.GetActorFromActorGuid(targetActorGuid);
                potentialTargetActor.TokenContainer.OnStartSkillCalculation();
                participatingActors.Add(potentialTargetActor);

                // For hostile skills, a GUARD token on the target redirects the hit: the consume
                // result's source actor is appended as a new target, a GUARDING token on the
                // guarded actor is consumed, and the guarded actor is left out of targetActors.
                // The check passes the performer's ignored tokens and, for multi-hit skills, the
                // whole target list.
                if(isFriendly == false)
                {
                    TokenConsumedResult guardTokenConsumeResult = potentialTargetActor.TokenContainer.AttemptConsumeTokenAsTarget(TokenType.GUARD, performerActor.TokenContainer.GetCalculationTokenIgnores(), isMultiHit ? targetActorGuids : null);
                    if(guardTokenConsumeResult != null)
                    {
                        potentialTargetActor.TokenContainer.AttemptConsumeTokenAsTarget(TokenType.GUARDING);
                        targetActorGuids.Add(guardTokenConsumeResult.m_SourceActorGuid);
                        guardTokenConsumeResults.Add(guardTokenConsumeResult);
                        isGuarded = true;
                    }
                }

                // Duplicates are skipped, so a guard that was also an original target appears
                // once.
                if(isGuarded == false && targetActors.Contains(potentialTargetActor) == false)
                {
                    targetActors.Add(potentialTargetActor);
                }
            }
            // targetActorGuids is rebuilt from the guard-resolved targets, and this list is what
            // SkillResult stores.
            targetActorGuids.Clear();
            foreach(ActorInstance targetActor in targetActors)
            {
                if(targetActor != null)
                {
                    targetActorGuids.Add(targetActor.m_ActorGuid);
                }
            }
            // A guard that was also an original target would otherwise be listed twice and have
            // its token calculation closed twice.
            ListUtils.RemoveAllDuplicates(participatingActors);

            // For single-target skills, using the skill from a rank it cannot normally launch from
            // consumes an EXTRA_LAUNCH token. Targeting a rank it cannot normally reach consumes
            // an EXTRA_TARGET token. Ranks use each actor's front rank and size.
            if(performerActorDataSkill != null && performerActorDataSkill.m_IsMultiHit == false)
            {
                foreach(ActorInstance targetActor in targetActors)
                {
                    if(performerActorDataSkill.GetHasLaunchRank(performerActor.GetFrontRank(), performerActor.Size) == false)
                    {
                        TokenConsumeInSkill.AttemptConsumeToken(performerActor.TokenContainer, targetActor.TokenContainer, TokenType.EXTRA_LAUNCH);
                    }
                    if(performerActorDataSkill.GetHasTargetRank(performerActor.GetFrontRank(), performerActor.Size, targetActor.GetFrontRank(), targetActor.Size) == false)
                    {
                        TokenConsumeInSkill.AttemptConsumeToken(performerActor.TokenContainer, targetActor.TokenContainer, TokenType.EXTRA_TARGET);
                    }
                }
            }

            // isPreviewOnly is false for the main skill. Riposte results calculated below may be
            // preview-only.
            CalculateSkillResults(performerActor, targetActors, guardTokenConsumeResults, performerActorDataSkill, performerResultSkillId, performerResultSkillIsStallInvalidating, turnInformation, false, actorResults, previewOnlyActorResults);

            // Calculate Riposte
            CalculateRiposteResults(input, performerResultSkillId, turnInformation, actorResults, previewOnlyActorResults);

            // Cleanup
            result = new SkillResult(performerActor.m_ActorGuid, performerActor.TeamIndex, targetActorGuids, performerResultSkillId, cost);

            // Every participant closes its token calculation before the tokens to remove are
            // collected and reset.
            foreach(ActorInstance participatingActor in participatingActors)
            {
                participatingActor.TokenContainer.OnEndSkillCalculation();
            }

            // GetResultTokensToRemove also resets each container's consumed tokens, so it runs
            // after every calculation, ripostes included.
            result.AddTokensToRemove(GetResultTokensToRemove(participatingActors));
            result.AddActorResults(actorResults);
            result.AddPreviewOnlyActorResults(previewOnlyActorResults);

            // FinalizeResults may move the performer's team position straight away and rolls
            // affinity triggers.
            result.FinalizeResults(performerActorDataSkill, m_BattleTeams, m_BattleTracking);

            AddPotentialResult(input, result);
            return result;
        }

        /// <summary>
        /// Called after SetFinalInput. It recalculates the final result if needed. Every actor that
        /// selected an act-out skill gets one calculation against a single target, and those
        /// results and tokens are appended to the final result before the selection is cleared.
        /// OnFinalize then sorts and records kills, and EventSkillFinalizeResults is raised.
        /// </summary>
        public void FinalizeResults()
        {
            // Add the result if it hasn't already been added
            if(m_PotentialResults.ContainsKey(m_FinalInput) == false)
            {
                // Restores the entry when the cache was cleared after SetFinalInput, using the
                // target GUIDs saved there.
                AddPotentialResult(m_FinalInput, m_FinalTargetActorGuids);
            }

            // Act Out calculation
            QueryActOutSelectedSkillActors performerActOutSelectedSkillActorsOutput = QueryActOutSelectedSkillActors.Trigger();
            // Each actor returned by the query gets one extra calculation, appended to the final
            // result.
            IReadOnlyList<uint> actOutSelectedSkillActorGuids = performerActOutSelectedSkillActorsOutput.m_ActOutSelectedSkillActorGuids;
            foreach(uint actOutSelectedSkillActorGuid in actOutSelectedSkillActorGuids)
            {
                ActorInstance actOutSelectedSkillActor = m_BattleTeams.GetActorFromActorGuid(actOutSelectedSkillActorGuid);
                if(actOutSelectedSkillActor != null)
                {
                    // The acting actor's token calculation is opened before its target's, and both
                    // are closed after CalculateSkillResults.
                    actOutSelectedSkillActor.TokenContainer.OnStartSkillCalculation();
                    List<ActorInstance> participatingActors = new List<ActorInstance>();
                    participatingActors.Add(actOutSelectedSkillActor);

                    ActorDataSkill actOutSelectedSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(actOutSelectedSkillActor.ActOutSelectedSkillId);

                    bool isActOutSelectedSkillFriendly = m_BattleTeams.GetIsActorsOnTheSameTeam(actOutSelectedSkillActorGuid, m_FinalInput.m_PerformerGuid);
                    // Here performerGuid holds the act-out target. A friendly act-out skill
                    // targets the final performer when the acting actor is on the performer's
                    // team, otherwise the selected target; a hostile skill reverses this. An enemy
                    // of the performer with a hostile act-out skill therefore targets the
                    // performer.
                    uint performerGuid = (actOutSelectedSkill.m_IsFriendly ? isActOutSelectedSkillFriendly : !isActOutSelectedSkillFriendly) ? m_FinalInput.m_PerformerGuid : m_FinalInput.m_SelectedTargetActorGuid;

                    List<ActorInstance> targetActors = new List<ActorInstance>();
                    // The act-out target is taken from the global actor library, not from the
                    // battle teams.
                    targetActors.Add(SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(performerGuid));

                    foreach(ActorInstance targetActor in targetActors)
                    {
                        targetActor.TokenContainer.OnStartSkillCalculation();
                    }
                    participatingActors.AddRange(targetActors);

                    foreach(ActorInstance participatingActor in participatingActors)
                    {
                        // Tokens the final result already plans to remove from these actors are
                        // marked with SetAsPreviousResult before the act-out is calculated.
                        SetPreviousResultTokenConsumes(participatingActor, FinalResult);
                    }

                    ActorResult.TurnInformation turnInformation = m_BattleTurnOrder == null ? null : new ActorResult.TurnInformation(m_BattleTurnOrder.GetRound(), m_BattleTurnOrder.GetTurn());

                    List<ActorResult> actorResults = new List<ActorResult>();

                    // Passes null for the preview-only list, so act-out results that fail IsValid
                    // are dropped instead of being kept for preview.
                    CalculateSkillResults(actOutSelectedSkillActor, targetActors, null, actOutSelectedSkill, actOutSelectedSkillActor.ActOutSelectedSkillId, actOutSelectedSkill.m_IsStallInvalidating, turnInformation, false, actorResults, null);

                    foreach(ActorInstance participatingActor in participatingActors)
                    {
                        participatingActor.TokenContainer.OnEndSkillCalculation();
                    }
                    // The act-out's tokens and results are appended to the final result rather
                    // than stored in a new SkillResult.
                    FinalResult.AddTokensToRemove(GetResultTokensToRemove(participatingActors));
                    FinalResult.AddActorResults(actorResults);
                    // The act-out selection is cleared once its results are added.
                    actOutSelectedSkillActor.ClearActOutSelectedSkillId();
                }
            }

            if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_LOG_SKILL_RESULT))
            {
                m_FinalInput.DebugLog();
                FinalResult.DebugLog();
            }

            // The team index defaults to 0 when the performer cannot be found.
            ActorInstance actor = m_BattleTeams.GetActorFromActorGuid(m_FinalInput.m_PerformerGuid);
            int teamIndex = actor != null ? actor.TeamIndex : 0;
            // OnFinalize sorts the results and records kills before listeners receive the event.
            FinalResult.OnFinalize(m_BattleTeams);
            EventSkillFinalizeResults.Trigger(FinalResult, teamIndex, m_BattleTurnOrder.GetCurrentTurnType());
        }

        /// <summary>
        /// Calculates every result of one skill use. That means a performer result when the
        /// performer is not a target, one CalculateResult per target, then on-crit, team,
        /// performer-after-target and neighbor effects, multi-hit token consumption and the skill
        /// modifier. Temporary skill buffs are added first and expired at the end through
        /// RemoveSkillBuffsCalculate. Results go to potentialValidActorResults, or, when invalid
        /// but previewable, to the preview-only list, which may be null.
        /// </summary>
        public void CalculateSkillResults(ActorInstance performerActor, List<ActorInstance> targetActors, List<TokenConsumedResult> guardTokenConsumeResults, ActorDataSkill actorDataSkill, string resultSkillId, bool reultSkillIsStallInvalidating, ActorResult.TurnInformation turnInformation, bool isPreviewOnly, List<ActorResult> potentialValidActorResults, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            bool isRiposte = false;
            bool isActOut = false;

            TokenIgnoreCalculation.AddIgnoredFromSkill(performerActor, null, actorDataSkill);

            performerActor.SetSelectedSkillActorData(actorDataSkill);
            foreach(ActorInstance targetActor in targetActors)
            {
                if(performerActor != targetActor)
                {
                    // Other targets have their selected skill data cleared for this calculation; a
                    // performer that targets itself keeps its own.
                    targetActor.ClearSelectedSkillActorData();
                }
            }

            if(actorDataSkill != null)
            {
                // isRiposte and isActOut only choose the main result's category in
                // CalculateResult.
                isRiposte = actorDataSkill.GetIsRiposte();
                isActOut = actorDataSkill.m_IsActOut;
            }

            // Skill buffs are added before any token is consumed and are expired by
            // RemoveSkillBuffsCalculate at the very end.
            AddSkillBuffsCalculate(actorDataSkill, performerActor, targetActors);

            // Skill-wide tokens are consumed once for the performer before any target is
            // processed.
            performerActor.TokenContainer.AttemptConsumeTokenAsPerformer(TokenType.SKILL_TOKEN_IGNORE);
            performerActor.TokenContainer.AttemptConsumeTokenAsPerformer(TokenType.SKILL_BUFF);
            performerActor.TokenContainer.AttemptConsumeTokenAsPerformer(TokenType.SKILL_EFFECT);

            // A null skill, meaning an unknown id, gets a minimum of 1 health damage; known skills
            // have no minimum.
            float minHealthDamage = 0.0f;
            if(actorDataSkill == null)
            {
                minHealthDamage = 1.0f;
            }

            // Non heat skills are always treated as successful hits for skill calculations
            if(targetActors.Contains(performerActor) == false)
            {
                // Passing isPerformerResult collects only PERFORMER effects for the performer,
                // without TARGET or TARGET_SELF. It runs only when the performer is not among the
                // targets, so those effects are gathered once either way.
                CalculateResult(performerActor, performerActor, null, null, true, actorDataSkill, resultSkillId, reultSkillIsStallInvalidating, turnInformation, false, false, 0.0f, null, isPreviewOnly, potentialValidActorResults, potentialPreviewOnlyActorResults);
            }

            ActorResult.Hit performerResultHit = null;
            // Marks where this use's results begin, so CalculateOnCritResults skips earlier
            // entries, such as the attack results a riposte answers.
            int performerActorResultStartIndex = potentialValidActorResults.Count;

            bool isMultiHitAttack = actorDataSkill != null ? actorDataSkill.GetIsMultiHitAttack() : false;
            // Multi-hit attacks roll the performer's hit once and share it across every target,
            // consuming all performer CRIT tokens up front. CalculateResutCrit then only counts
            // those already-consumed tokens for each target. Single-target attacks roll inside
            // CalculateResult instead.
            if(isMultiHitAttack)
            {
                foreach(ActorInstance targetActor in targetActors)
                {
                    TokenIgnoreCalculation.AddMultiHitSharedIgnoredFromSkill(performerActor, targetActor, actorDataSkill);
                }

                performerResultHit = CalculateResultHitPerformer(performerActor);

                performerActor.TokenContainer.OnStartSkillHitCalculation(performerResultHit.m_IsHit);

                performerActor.TokenContainer.AttemptConsumeAllTokensAsPerformer(TokenType.CRIT);
            }

            bool isMultiHitDamaging = actorDataSkill != null ? actorDataSkill.GetIsMultiHitDamaging() : false;
            // Multi-hit damaging skills consume the performer's calculate-damage tokens once here;
            // buffs with TOKEN_CALCULATE_DAMAGE duration are updated after all targets.
            if(isMultiHitDamaging)
            {
                performerActor.TokenContainer.AttemptConsumeTokenAsPerformer(TokenType.SKILL_CALCULATE_DAMAGE_TOKEN_IGNORE);
                performerActor.TokenContainer.AttemptConsumeTokenAsPerformer(TokenType.SKILL_CALCULATE_DAMAGE_BUFF);
            }

            foreach(ActorInstance targetActor in targetActors)
            {
                ActorInstance guardingActor = null;
                SourceType guardingSourceType = null;
                // Looks for the consume result whose m_SourceActorGuid is this target, the actor
                // appended at the guard step, and looks up its m_ActorGuid as guardingActor. If
                // several match, the last one wins.
                if(guardTokenConsumeResults != null)
                {
                    foreach(TokenConsumedResult guardTokenConsumeResult in guardTokenConsumeResults)
                    {
                        if(guardTokenConsumeResult.m_SourceActorGuid == targetActor.ActorGuid)
                        {
                            guardingActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(guardTokenConsumeResult.m_ActorGuid);
                            guardingSourceType = guardTokenConsumeResult.m_SourceType;
                        }
                    }
                }

                // Each target gets a full calculation. For multi-hit attacks the shared performer
                // roll is passed in, so CalculateResult does not roll again.
                CalculateResult(performerActor, targetActor, guardingActor, guardingSourceType, false, actorDataSkill, resultSkillId, reultSkillIsStallInvalidating, turnInformation, isRiposte, isActOut, minHealthDamage, performerResultHit, isPreviewOnly, potentialValidActorResults, potentialPreviewOnlyActorResults);
            }

            // The local AddTeamEffects captures this flag, so it has to be computed by the scan
            // below before the first AddTeamEffects call.
            bool isAnyResultCalculatedHit = false;
            // Adds team-wide and random-member effects for teamActor's team. The plain types
            // include teamActor and the OTHERS types exclude it. The HIT variants apply only when
            // some result was a calculated hit.
            void AddTeamEffects(ActorInstance performerActor, ActorInstance teamActor, ActorDataEffectType teamEffectType, ActorDataEffectType teamRandomEffectType, ActorDataEffectType teamHitEffectType, ActorDataEffectType teamHitRandomEffectType, ActorDataEffectType teamOthersEffectType, ActorDataEffectType teamOthersRandomEffectType, ActorDataEffectType teamOthersHitEffectType, ActorDataEffectType teamOthersHitRandomEffectType)
            {
                CalculateTeamResults(performerActor, teamActor, resultSkillId, reultSkillIsStallInvalidating, turnInformation, teamEffectType, teamRandomEffectType, true, potentialValidActorResults, potentialPreviewOnlyActorResults);
                CalculateTeamResults(performerActor, teamActor, resultSkillId, reultSkillIsStallInvalidating, turnInformation, teamOthersEffectType, teamOthersRandomEffectType, false, potentialValidActorResults, potentialPreviewOnlyActorResults);
                if(isAnyResultCalculatedHit)
                {
                    CalculateTeamResults(performerActor, teamActor, resultSkillId, reultSkillIsStallInvalidating, turnInformation, teamHitEffectType, teamHitRandomEffectType, true, potentialValidActorResults, potentialPreviewOnlyActorResults);
                    CalculateTeamResults(performerActor, teamActor, resultSkillId, reultSkillIsStallInvalidating, turnInformation, teamOthersHitEffectType, teamOthersHitRandomEffectType, false, potentialValidActorResults, potentialPreviewOnlyActorResults);
                }
            }

            // Scans the whole list, including results added before this call, such as the original
            // attack's when calculating a riposte.
            foreach(ActorResult actorResult in potentialValidActorResults)
            {
                if(actorResult.IsCalculatedHit)
                {
                    isAnyResultCalculatedHit = true;
                    break;
                }
            }

            CalculateOnCritResults(performerActor, resultSkillId, reultSkillIsStallInvalidating, turnInformation, potentialValidActorResults, performerActorResultStartIndex, potentialPreviewOnlyActorResults);

            // Team effects are resolved in order: the performer's team, the first target's team,
            // then the performer's friendly and enemy teams, each anchored on a single member.
            AddTeamEffects(performerActor, performerActor, ActorDataEffectType.PERFORMER_TEAM, ActorDataEffectType.PERFORMER_TEAM_MEMBER_RANDOM, ActorDataEffectType.PERFORMER_TEAM_HIT, ActorDataEffectType.PERFORMER_TEAM_HIT_MEMBER_RANDOM, ActorDataEffectType.PERFORMER_TEAM_OTHERS, ActorDataEffectType.PERFORMER_TEAM_OTHERS_MEMBER_RANDOM, ActorDataEffectType.PERFORMER_TEAM_HIT_OTHERS, ActorDataEffectType.PERFORMER_TEAM_HIT_OTHERS_MEMBER_RANDOM);

            if(targetActors.Count > 0)
            {
                AddTeamEffects(performerActor, targetActors.First(), ActorDataEffectType.TARGET_TEAM, ActorDataEffectType.TARGET_TEAM_MEMBER_RANDOM, ActorDataEffectType.TARGET_TEAM_HIT, ActorDataEffectType.TARGET_TEAM_HIT_MEMBER_RANDOM, ActorDataEffectType.TARGET_TEAM_OTHERS, ActorDataEffectType.TARGET_TEAM_OTHERS_MEMBER_RANDOM, ActorDataEffectType.TARGET_TEAM_HIT_OTHERS, ActorDataEffectType.TARGET_TEAM_HIT_OTHERS_MEMBER_RANDOM);
            }

            IReadOnlyList<ActorInstance> friendlyTeamActors = m_BattleTeams.GetFriendlyActors(performerActor);
            if(friendlyTeamActors != null && friendlyTeamActors.Count > 0)
            {
                // Friendly and enemy groups have no OTHERS types, and CalculateTeamResults returns
                // early when both types are null.
                AddTeamEffects(performerActor, friendlyTeamActors.First(), ActorDataEffectType.FRIENDLY_TEAM, ActorDataEffectType.FRIENDLY_TEAM_MEMBER_RANDOM, ActorDataEffectType.FRIENDLY_TEAM_HIT, ActorDataEffectType.FRIENDLY_TEAM_HIT_MEMBER_RANDOM, null, null, null, null);
            }

            // GetFriendlyActors with false gives the performer's enemies.
            IReadOnlyList<ActorInstance> enemyTeamActors = m_BattleTeams.GetFriendlyActors(performerActor, false);
            if(enemyTeamActors != null && enemyTeamActors.Count > 0)
            {
                AddTeamEffects(performerActor, enemyTeamActors.First(), ActorDataEffectType.ENEMY_TEAM, ActorDataEffectType.ENEMY_TEAM_MEMBER_RANDOM, ActorDataEffectType.ENEMY_TEAM_HIT, ActorDataEffectType.ENEMY_TEAM_HIT_MEMBER_RANDOM, null, null, null, null);
            }

            AddEffectsResult(ResultType.ADDITIONAL_EFFECTS, performerActor, performerActor, resultSkillId, reultSkillIsStallInvalidating, turnInformation, ActorDataEffectType.PERFORMER_AFTER_TARGET, potentialValidActorResults, potentialPreviewOnlyActorResults);

            // Multi-hit attacks collect the neighbors of all targets at once. Otherwise only the
            // first target's neighbors are used, with a condition input built from that target and
            // the skill.
            if(isMultiHitAttack)
            {
                CalculateNeighborResults(performerActor, performerActor, resultSkillId, reultSkillIsStallInvalidating, turnInformation, ActorDataEffectType.PERFORMER_NEIGHBORS, ActorDataEffectType.PERFORMER_NEIGHBOR_RANDOM, potentialValidActorResults, potentialPreviewOnlyActorResults);
                CalculateNeighborResults(performerActor, targetActors, resultSkillId, reultSkillIsStallInvalidating, turnInformation, ActorDataEffectType.TARGET_NEIGHBORS, ActorDataEffectType.TARGET_NEIGHBOR_RANDOM, potentialValidActorResults, potentialPreviewOnlyActorResults);
            }
            else
            {
                // Single target so just handle the first target
                ActorInstance firstTargetActor = null;
                ConditionCalculation.Input inputConditionCalculationInput = null;
                if(targetActors.Count > 0)
                {
                    firstTargetActor = targetActors.First();
                }

                if(firstTargetActor != null)
                {
                    inputConditionCalculationInput = new ConditionCalculation.Input(performerActor, firstTargetActor, actorDataSkill);
                }

                CalculateNeighborResults(performerActor, performerActor, resultSkillId, reultSkillIsStallInvalidating, inputConditionCalculationInput, turnInformation, ActorDataEffectType.PERFORMER_NEIGHBORS, ActorDataEffectType.PERFORMER_NEIGHBOR_RANDOM, potentialValidActorResults, potentialPreviewOnlyActorResults);
                if(firstTargetActor != null)
                {
                    CalculateNeighborResults(performerActor, firstTargetActor, resultSkillId, reultSkillIsStallInvalidating, inputConditionCalculationInput, turnInformation, ActorDataEffectType.TARGET_NEIGHBORS, ActorDataEffectType.TARGET_NEIGHBOR_RANDOM, potentialValidActorResults, potentialPreviewOnlyActorResults);
                }
            }

            // Closes the hit calculation opened for multi-hit attacks above.
            if(isMultiHitAttack)
            {
                performerActor.TokenContainer.OnEndSkillHitCalculation();
            }
            if(isMultiHitDamaging)
            {
                performerActor.BuffContainer.UpdateDuration(DurationType.TOKEN_CALCULATE_DAMAGE);
            }
            // For multi-hit attacks, post-damage tokens are consumed once for the performer. The
            // choice depends on the shared hit and on whether any result in the list was damaging
            // or a kill.
            if(isMultiHitAttack)
            {
                bool isResultDamaging = false;
                bool isResultKill = false;
                foreach(ActorResult potentialValidActorResult in potentialValidActorResults)
                {
                    if(potentialValidActorResult.IsDamaging)
                    {
                        isResultDamaging = true;
                    }
                    if(potentialValidActorResult.IsKill)
                    {
                        isResultKill = true;
                    }
                }
                foreach(TokenType tokenType in TokenConsumeInSkill.GetPostDamageCalculationTokenTypes(performerResultHit.m_IsHit, isResultDamaging, isResultKill, true))
                {
                    performerActor.TokenContainer.AttemptConsumeAllTokensAsPerformer(tokenType);
                }
            }

            // The skill modifier adds its own effect result when the performer's combat skill
            // instance has one active for this performer; ?. yields null for a skill the performer
            // lacks.
            SkillModifierInstance performerSkillModifier = performerActor.GetCombatSkillInstance(resultSkillId)?.SkillModifier;
            if(performerSkillModifier != null && performerSkillModifier.GetIsActive(performerActor.ActorGuid))
            {
                AddSkillModifierResult(ResultType.ADDITIONAL_EFFECTS, performerActor, resultSkillId, reultSkillIsStallInvalidating, turnInformation, performerSkillModifier, potentialValidActorResults, potentialPreviewOnlyActorResults);
            }

            // Expires SKILL_CALCULATE buffs and resumes stat refresh for the performer and each
            // target.
            RemoveSkillBuffsCalculate(performerActor, targetActors);
        }

        /// <summary>
        /// Adds the performer's PERFORMER_ON_CRIT_SINGLE effects once if any result from
        /// startResultIndex onward crit, however many targets crit; two crits in a multi-hit still
        /// add a single result.
        /// </summary>
        private void CalculateOnCritResults(ActorInstance performerActor, string resultSkillId, bool resultSkillIsStallInvalidating, ActorResult.TurnInformation turnInformation, List<ActorResult> potentialValidActorResults, int startResultIndex, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            bool isResultCrit = false;
            for(int i = startResultIndex; i < potentialValidActorResults.Count; i++)
            {
                isResultCrit |= potentialValidActorResults[i].IsCrit;
            }

            if(isResultCrit)
            {
                AddEffectsResult(ResultType.ADDITIONAL_EFFECTS, performerActor, performerActor, resultSkillId, resultSkillIsStallInvalidating, turnInformation, ActorDataEffectType.PERFORMER_ON_CRIT_SINGLE, potentialValidActorResults, potentialPreviewOnlyActorResults);
            }
        }
        #endregion // Public Methods

        #region Private Methods
        private void AddEventListeners()
        {
            EventManager.AddListener<EventActorControllerCalculatedValidSkills>(HandleEventActorControllerCalculatedValidSkills);
            EventManager.AddListener<EventActorControllerClearValidSkills>(HandleEventActorControllerClearValidSkills);
            EventManager.AddListener<QuerySkillPreview>(HandleQuerySkillPreview);
            EventManager.AddListener<EventActOutApplied>(HandleEventActOutApplied, false, 1000);
        }

        private void RemoveEventListeners()
        {
            EventManager.RemoveListener<EventActorControllerCalculatedValidSkills>(HandleEventActorControllerCalculatedValidSkills);
            EventManager.RemoveListener<EventActorControllerClearValidSkills>(HandleEventActorControllerClearValidSkills);
            EventManager.RemoveListener<QuerySkillPreview>(HandleQuerySkillPreview);
            EventManager.RemoveListener<EventActOutApplied>(HandleEventActOutApplied);
        }

        /// <summary>
        /// Fills the cache with one entry per skill and valid target so previews can be answered. A
        /// multi-hit skill is calculated once against all its valid targets, and that same
        /// SkillResult is stored under every target's Input; single-target skills get a separate
        /// calculation per target. A multi-hit skill with targets A, B and C therefore runs one
        /// calculation and adds three keys.
        /// </summary>
        private void HandleEventActorControllerCalculatedValidSkills(EventActorControllerCalculatedValidSkills actorControllerCalculatedValidSkillsEvent)
        {
            ActorInstance performerActorInstance = m_BattleTeams.GetActorFromActorGuid(actorControllerCalculatedValidSkillsEvent.m_PerformerActorGuid);
            if(performerActorInstance != null)
            {
                IReadOnlyList<ActorController.SkillTargetEntry> skillTargetEntries = performerActorInstance.Controller.GetValidSkillTargetEntries();
                if(skillTargetEntries != null)
                {
                    foreach(ActorController.SkillTargetEntry skillTargetEntry in skillTargetEntries)
                    {
                        bool isMultiHit = false;
                        ActorDataSkill skill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(skillTargetEntry.m_SkillId);
                        if(skill != null)
                        {
                            isMultiHit = skill.m_IsMultiHit;
                        }

                        SkillResult previousSkillResult = null;
                        foreach(uint validTargetActorGuid in skillTargetEntry.m_ValidTargetActorGuids)
                        {
                            Input skillResultInput = new Input(performerActorInstance.m_ActorGuid, skillTargetEntry.m_SkillId, validTargetActorGuid);

                            // Reuses the result calculated for the first valid target.
                            if(isMultiHit && previousSkillResult != null)
                            {
                                AddPotentialResult(skillResultInput, previousSkillResult);
                            }
                            else
                            {
                                // Create a SkillResult per valid skill target entry per valid target actor
                                IReadOnlyList<uint> targetActorGuids = null;
                                if(isMultiHit)
                                {
                                    targetActorGuids = skillTargetEntry.m_ValidTargetActorGuids;
                                }
                                else
                                {
                                    targetActorGuids = new List<uint>() { validTargetActorGuid };
                                }
                                SkillResult skillResult = AddPotentialResult(skillResultInput, targetActorGuids);

                                if(isMultiHit)
                                {
                                    previousSkillResult = skillResult;
                                }
                            }
                        } // end: foreach(uint validTargetActorGuid in skillTargetEntry.m_ValidTargetActorGuids)
                    } // end: foreach(ActorController.SkillTargetEntry skillTargetEntry in skillTargetEntries)
                } // end: if(skillTargetEntries != null)
            } // end: if(performerActorInstance != null)
        }

        private void HandleEventActorControllerClearValidSkills(EventActorControllerClearValidSkills actorControllerClearValidSkillsEvent)
        {
            // Here the FinalInput is used because a skill was just selected and the Potential Results have been found and
            // the selected one set to the Final Result. So without this check the other calculations will be cleared.
            if(m_FinalInput == null)
            {
                ClearResults();
            }
        }

        /// <summary>
        /// Answers a preview query from the cache without calculating anything. An Input built from
        /// the query finds the SkillResult, and the previews of both its valid and preview-only
        /// results are appended. The affinity trigger is passed on only when it is telegraphed. A
        /// query with no cached entry is left unchanged.
        /// </summary>
        private void HandleQuerySkillPreview(QuerySkillPreview skillPreviewQuery)
        {
            Input skillPreviewInput = new Input(skillPreviewQuery.m_PerformerActorGuid, skillPreviewQuery.m_SkillId, skillPreviewQuery.m_TargetActorGuid);
            SkillResult skillPreviewResult = DictionaryUtils.TryGetValue(m_PotentialResults, skillPreviewInput);
            if(skillPreviewResult != null)
            {
                foreach(ActorResult actorResult in skillPreviewResult.ActorResults)
                {
                    if(actorResult.m_SkillPreview != null)
                    {
                        skillPreviewQuery.m_SkillPreviews.Add(actorResult.m_SkillPreview);
                    }
                }
                foreach(ActorResult actorResult in skillPreviewResult.PreviewOnlyActorResults)
                {
                    if(actorResult.m_SkillPreview != null)
                    {
                        skillPreviewQuery.m_SkillPreviews.Add(actorResult.m_SkillPreview);
                    }
                }

                if(skillPreviewResult.AffinityTickTriggerInstance != null && skillPreviewResult.AffinityTickTriggerInstance.m_Definition.m_IsTelegraphed)
                {
                    skillPreviewQuery.m_AffinityTickTriggerInstance = skillPreviewResult.AffinityTickTriggerInstance;
                }
            }
        }

        /// <summary>
        /// Clears the cache even when a final input is set; FinalizeResults recalculates the final
        /// entry if it is then missing.
        /// </summary>
        private void HandleEventActOutApplied(EventActOutApplied actOutAppliedEvent)
        {
            if(actOutAppliedEvent.m_SourceActOut.Definition.m_Type.m_IsClearSkillPotentialResults)
            {
                ClearResults();
            }
        }


        
        /// <summary>
        /// Overload without a condition input; AddEffectsResult then builds a default one per
        /// member.
        /// </summary>
        private void CalculateTeamResults(ActorInstance performerActor, ActorInstance targetActor, string resultSkillId, bool resultSkillIsStallInvalidating, ActorResult.TurnInformation turnInformation, ActorDataEffectType teamEffectType, ActorDataEffectType teamRandomMemberEffectType, bool includeTargetActor, List<ActorResult> potentialValidActorResults, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            CalculateTeamResults(performerActor, targetActor, resultSkillId, resultSkillIsStallInvalidating, null, turnInformation, teamEffectType, teamRandomMemberEffectType, includeTargetActor, potentialValidActorResults, potentialPreviewOnlyActorResults);
        }

        /// <summary>
        /// Collects the actors GetFriendlyActors returns for targetActor, and removes targetActor
        /// itself when includeTargetActor is false.
        /// </summary>
        private void CalculateTeamResults(ActorInstance performerActor, ActorInstance targetActor, string resultSkillId, bool resultSkillIsStallInvalidating, ConditionCalculation.Input conditionCalculationInput, ActorResult.TurnInformation turnInformation, ActorDataEffectType teamEffectType, ActorDataEffectType teamRandomMemberEffectType, bool includeTargetActor, List<ActorResult> potentialValidActorResults, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            List<ActorInstance> teamMembers = new List<ActorInstance>();
            teamMembers.AddRange(m_BattleTeams.GetFriendlyActors(targetActor));
            if(includeTargetActor == false)
            {
                teamMembers.Remove(targetActor);
            }

            CalculateTeamResults(performerActor, teamMembers, resultSkillId, resultSkillIsStallInvalidating, conditionCalculationInput, turnInformation, teamEffectType, teamRandomMemberEffectType, potentialValidActorResults, potentialPreviewOnlyActorResults);
        }

        /// <summary>
        /// Returns early on an empty list or when both effect types are null. Every member gets the
        /// team effects, and one random member other than the performer gets the random-member
        /// effects. The null check covers the case where no member is left to pick.
        /// </summary>
        private void CalculateTeamResults(ActorInstance performerActor, List<ActorInstance> teamActors, string resultSkillId, bool resultSkillIsStallInvalidating, ConditionCalculation.Input conditionCalculationInput, ActorResult.TurnInformation turnInformation, ActorDataEffectType teamEffectType, ActorDataEffectType teamRandomMemberEffectType, List<ActorResult> potentialValidActorResults, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            if(teamActors.Count <= 0)
            {
                return;
            }
            if(teamEffectType == null && teamRandomMemberEffectType == null)
            {
                return;
            }

            ActorDataEffects performerActorDataEffects = new ActorDataEffects();
            performerActor.ActorData.GetDataContainerSum(ref performerActorDataEffects);
            if(teamEffectType != null && performerActorDataEffects.GetHasEffectsOfType(teamEffectType))
            {
                foreach(ActorInstance teamMember in teamActors)
                {
                    AddEffectsResult(ResultType.ADDITIONAL_EFFECTS, performerActor, teamMember, resultSkillId, resultSkillIsStallInvalidating, conditionCalculationInput, turnInformation, teamEffectType, potentialValidActorResults, potentialPreviewOnlyActorResults);
                }
            }
            if(teamRandomMemberEffectType != null && performerActorDataEffects.GetHasEffectsOfType(teamRandomMemberEffectType))
            {
                List<ActorInstance> teamMemmbersExceptPerformer = new List<ActorInstance>(teamActors);
                teamMemmbersExceptPerformer.Remove(performerActor);

                // The pick uses the SKILL_CALCULATION random identifier. The performer was removed
                // from the list, so it is never the random member.
                ActorInstance randomTeamActor = teamMemmbersExceptPerformer.GetRandomValue(RandomIdentifier.SKILL_CALCULATION);
                if(randomTeamActor != null)
                {
                    AddEffectsResult(ResultType.ADDITIONAL_EFFECTS, performerActor, randomTeamActor, resultSkillId, resultSkillIsStallInvalidating, conditionCalculationInput, turnInformation, teamRandomMemberEffectType, potentialValidActorResults, potentialPreviewOnlyActorResults);
                }
            }
        }

        /// <summary>
        /// The neighbor overloads wrap a single target in a list and default the condition input to
        /// null.
        /// </summary>
        private void CalculateNeighborResults(ActorInstance performerActor, ActorInstance targetActor, string resultSkillId, bool resultSkillIsStallInvalidating, ActorResult.TurnInformation turnInformation, ActorDataEffectType teamEffectType, ActorDataEffectType teamRandomMemberEffectType, List<ActorResult> potentialActorResults, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            CalculateNeighborResults(performerActor, targetActor, resultSkillId, resultSkillIsStallInvalidating, null, turnInformation, teamEffectType, teamRandomMemberEffectType, potentialActorResults, potentialPreviewOnlyActorResults);
        }

        private void CalculateNeighborResults(ActorInstance performerActor, ActorInstance targetActor, string resultSkillId, bool resultSkillIsStallInvalidating, ConditionCalculation.Input conditionCalculationInput, ActorResult.TurnInformation turnInformation, ActorDataEffectType teamEffectType, ActorDataEffectType teamRandomMemberEffectType, List<ActorResult> potentialActorResults, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            List<ActorInstance> targetActors = new List<ActorInstance>();
            targetActors.Add(targetActor);

            CalculateNeighborResults(performerActor, targetActors, resultSkillId, resultSkillIsStallInvalidating, conditionCalculationInput, turnInformation, teamEffectType, teamRandomMemberEffectType, potentialActorResults, potentialPreviewOnlyActorResults);
        }

        private void CalculateNeighborResults(ActorInstance performerActor, List<ActorInstance> targetActors, string resultSkillId, bool resultSkillIsStallInvalidating, ActorResult.TurnInformation turnInformation, ActorDataEffectType teamEffectType, ActorDataEffectType teamRandomMemberEffectType, List<ActorResult> potentialActorResults, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            CalculateNeighborResults(performerActor, targetActors, resultSkillId, resultSkillIsStallInvalidating, null, turnInformation, teamEffectType, teamRandomMemberEffectType, potentialActorResults, potentialPreviewOnlyActorResults);
        }

        /// <summary>
        /// Gathers the back and front neighbor of each target, skipping missing neighbors and any
        /// neighbor that is itself a target, then treats them as a team. Two adjacent targets
        /// therefore do not count each other.
        /// </summary>
        private void CalculateNeighborResults(ActorInstance performerActor, List<ActorInstance> targetActors, string resultSkillId, bool resultSkillIsStallInvalidating, ConditionCalculation.Input conditionCalculationInput, ActorResult.TurnInformation turnInformation, ActorDataEffectType teamEffectType, ActorDataEffectType teamRandomMemberEffectType, List<ActorResult> potentialValidActorResults, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            List<ActorInstance> neighborActors = new List<ActorInstance>();
            foreach(ActorInstance targetActor in targetActors)
            {
                bool IsNeighborValid(ActorInstance neighborActor)
                {
                    bool result = false;
                    if(neighborActor != null)
                    {
                        result = true;
                        foreach(ActorInstance targetActor in targetActors)
                        {
                            if(targetActor != null && neighborActor.ActorGuid == targetActor.ActorGuid)
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                    return result;
                }

                ActorInstance backNeighborActor = targetActor.GetNeighborActor(false);
                if(IsNeighborValid(backNeighborActor))
                {
                    neighborActors.Add(backNeighborActor);
                }
                ActorInstance frontNeighborActor = targetActor.GetNeighborActor(true);
                if(IsNeighborValid(frontNeighborActor))
                {
                    neighborActors.Add(frontNeighborActor);
                }
            }

            CalculateTeamResults(performerActor, neighborActors, resultSkillId, resultSkillIsStallInvalidating, conditionCalculationInput, turnInformation, teamEffectType, teamRandomMemberEffectType, potentialValidActorResults, potentialPreviewOnlyActorResults);
        }
        
        private void AddEffectsResult(ResultType resultType, ActorInstance performerActor, ActorInstance targetActor, string resultSkillId, bool resultSkillIsInvalidating, ActorResult.TurnInformation turnInformation, ActorDataEffectType actorDataEffectType, List<ActorResult> potentialValidActorResults, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            AddEffectsResult(resultType, performerActor, targetActor, resultSkillId, resultSkillIsInvalidating, null, turnInformation, actorDataEffectType, potentialValidActorResults, potentialPreviewOnlyActorResults);
        }

        /// <summary>
        /// Builds a default condition input with the SKILL source and the skill id when none is
        /// given. Effects are only calculated when the performer's summed effects include
        /// actorDataEffectType.
        /// </summary>
        private void AddEffectsResult(ResultType resultType, ActorInstance performerActor, ActorInstance targetActor, string resultSkillId, bool resultSkillIsInvalidating, ConditionCalculation.Input conditionCalculationInput, ActorResult.TurnInformation turnInformation, ActorDataEffectType actorDataEffectType, List<ActorResult> potentialValidActorResults, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            if(conditionCalculationInput == null)
            {
                conditionCalculationInput = new ConditionCalculation.Input(performerActor, targetActor, SourceType.SKILL, resultSkillId);
            }
            ActorDataEffects performerActorDataEffects = performerActor.ActorData.GetDataContainerSum<ActorDataEffects>();
            if(performerActorDataEffects.GetHasEffectsOfType(actorDataEffectType))
            {
                AppliedEffects.Input<SourceDefinition<EffectDefinition>> input = new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(performerActor, targetActor, conditionCalculationInput);
                OutputContainer<SourceDefinition<EffectDefinition>> outputContainer = AppliedEffects.GetAppliedEffects(input, performerActorDataEffects, actorDataEffectType);
                // The result has no hits, crit or damage, so IsHit is true. It stays only if its
                // outputs are non-empty or a heal was found, or else as preview-only.
                ActorResult potentialValidActorResult = new ActorResult(resultType, performerActor, targetActor, null, null, resultSkillId, resultSkillIsInvalidating, turnInformation, null, null, null, null, outputContainer, m_SkillPreviewPool);

                TryAddActorResult(potentialValidActorResult, potentialValidActorResults, potentialPreviewOnlyActorResults);
            }
        }

        /// <summary>
        /// The modifier's source actor becomes the target. Effects come from GetSourceEffects
        /// rather than the performer's data, and conditions use the modifier's source type and id.
        /// </summary>
        private void AddSkillModifierResult(ResultType resultType, ActorInstance performerActor, string resultSkillId, bool resultSkillIsInvalidating, ActorResult.TurnInformation turnInformation, SkillModifierInstance skillModifier, List<ActorResult> potentialValidActorResults, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            ActorInstance targetActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(skillModifier.m_SourceActorGuid);
            ConditionCalculation.Input conditionCalculationInput = new ConditionCalculation.Input(performerActor, targetActor, skillModifier.m_SourceType, skillModifier.m_SourceId);
            OutputContainer<SourceDefinition<EffectDefinition>> outputContainer = AppliedEffects.GetAppliedEffects(new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(skillModifier.GetSourceEffects(), performerActor, targetActor, conditionCalculationInput));
            ActorResult potentialValidActorResult = new ActorResult(resultType, performerActor, targetActor, null, null, resultSkillId, resultSkillIsInvalidating, turnInformation, null, null, null, null, outputContainer, m_SkillPreviewPool);

            TryAddActorResult(potentialValidActorResult, potentialValidActorResults, potentialPreviewOnlyActorResults);
        }

        /// <summary>
        /// Calculates one performer-target pair in a fixed order: token ignores, hit rolls, opening
        /// token and buff state, crit, damage, post-damage tokens and effect gathering. It then
        /// adds three results: the performer's effects on itself, the effects the target sends back
        /// to the performer, and the main result carrying hits, crit and damage. Each step reads
        /// tokens and buffs changed by the earlier ones, so reordering changes outcomes.
        /// </summary>
        private void CalculateResult(ActorInstance performerActor, ActorInstance targetActor, ActorInstance guardingActor, SourceType guardingSourceType, bool isPerformerResult, ActorDataSkill actorDataSkill, string resultSkillId, bool resultSkllIsStallInvalidating, ActorResult.TurnInformation turnInformation, bool isRiposte, bool isActOut, float minHealthDamage, ActorResult.Hit performerResultHit, bool isPreviewOnly, List<ActorResult> potentialValidActorResults, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_LOG_SKILL_CALCULATION))
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, string.Format("SkillCalculation: Performer: {0} - {1}, Target: {2} - {3}", performerActor.ActorDataId, performerActor.ActorGuid, targetActor.ActorDataId, targetActor.ActorGuid));
            }

            // isFriendly and isSelfTargeting drive almost every branch below; a self pair is also
            // friendly.
            bool isFriendly = performerActor.TeamIndex == targetActor.TeamIndex;
            bool isSelfTargeting = performerActor.m_ActorGuid == targetActor.m_ActorGuid;
            bool isOnlySelfTargetValid = actorDataSkill != null ? actorDataSkill.m_IsOnlySelfTargetValid : false;
            // False for multi-hit attacks: their performer-side tokens were consumed once in
            // CalculateSkillResults, so the per-target crit, damage and post-damage steps leave
            // the performer's containers alone.
            bool isTargetStressTokenValid = actorDataSkill != null ? !actorDataSkill.GetIsMultiHitAttack() : true;
            bool isCritStatValid = actorDataSkill != null ? actorDataSkill.GetIsCritStatValid() : false;
            bool ignoreDamageMultipliers = actorDataSkill != null ? actorDataSkill.m_IgnoreDamageMultipliers : false;

            // Riposte takes precedence over act-out when a skill is both.
            ResultType resultCategory = ResultType.TARGET;
            if(isRiposte)
            {
                resultCategory = ResultType.RIPOSTE_TARGET;
            }
            else if(isActOut)
            {
                resultCategory = ResultType.ACT_OUT_TARGET;
            }

            TokenIgnoreCalculation.AddIgnoredFromSkill(performerActor, targetActor, actorDataSkill);

            // Check Performer Result Hit
            if(performerResultHit == null && isFriendly == false && isSelfTargeting == false)
            {
                // Only hostile, non-self pairs roll a performer hit, and only when a multi-hit
                // attack did not already supply the shared roll.
                performerResultHit = CalculateResultHitPerformer(performerActor);
            }

            // A single condition input for the pair is shared by the token, buff, crit, damage and
            // effect calculations below.
            ConditionCalculation.Input conditionCalculationInput = new ConditionCalculation.Input(performerActor, targetActor, actorDataSkill);

            // Opens per-pair token state and refreshes buffs against this pair's conditions. The
            // performer hit above is rolled before this, and the target roll after. Both actors
            // close this state at the end of the method.
            performerActor.TokenContainer.OnStartSkillResultCalculation(conditionCalculationInput, isPreviewOnly);
            performerActor.BuffContainer.RefreshActiveBuffs(conditionCalculationInput);
            targetActor.TokenContainer.OnStartSkillResultCalculation(conditionCalculationInput, isPreviewOnly);
            targetActor.BuffContainer.RefreshActiveBuffs(conditionCalculationInput);

            ActorResult.Hit targetResultHit = null;
            if(isFriendly == false)
            {
                // Every hostile pair rolls a target hit from the target's EVADE tokens, including
                // each multi-hit target.
                targetResultHit = CalculateResultHitTarget(targetActor);
            }

            // isHit is the AND of both rolls. The above-zero and below-one flags decide whether
            // on-hit and on-miss effects are gathered at all. A 0.7 performer chance sets both, so
            // both sets are gathered, with willHappen taken from the outcome.
            bool isHit = true;
            bool toHitChanceAboveZero = false;
            bool toHitChanceBelowOne = false;
            if(performerResultHit != null)
            {
                isHit &= performerResultHit.m_IsHit;
                toHitChanceAboveZero |= performerResultHit.m_ToHitChance > 0.0f;
                toHitChanceBelowOne |= performerResultHit.m_ToHitChance < 1.0f;
            }
            if(targetResultHit != null)
            {
                isHit &= targetResultHit.m_IsHit;
                toHitChanceAboveZero |= targetResultHit.m_ToHitChance > 0.0f;
                toHitChanceBelowOne |= targetResultHit.m_ToHitChance < 1.0f;
            }
            bool isMiss = isHit == false;

            if(isFriendly == false)
            {
                // A hostile target consumes any FORCED_TARGET token by being attacked, hit or not.
                targetActor.TokenContainer.AttemptConsumeTokenAsTarget(TokenType.FORCED_TARGET);
            }

            // Unknown skills count as damaging against hostile targets; a known skill's
            // GetIsDamaging decides otherwise.
            bool isTargetDamagingResult = isFriendly == false;
            if(actorDataSkill != null)
            {
                isTargetDamagingResult = actorDataSkill.GetIsDamaging();
            }

            ActorResult.Crit resultCrit = null;
            bool isResultCrit = false;
            bool isResutCritAboveZero = false;
            // Crit is rolled for non-self pairs when the skill is damaging and does not ignore
            // multipliers, or when a non-damaging skill acts on a hostile target.
            if((isTargetDamagingResult ? ignoreDamageMultipliers == false : isFriendly == false) && isSelfTargeting == false)
            {
                resultCrit = CalculateResutCrit(conditionCalculationInput, isHit, isTargetStressTokenValid, isCritStatValid);
            }
            if(resultCrit != null)
            {
                isResultCrit = resultCrit.m_IsCrit;
                isResutCritAboveZero = resultCrit.m_CritChance > 0.0f;
            }

            // Friendly pairs only consume post-damage tokens for damaging skills.
            bool isConsumeContinue = isFriendly ? isTargetDamagingResult : true;

            ActorResult.Damage resultStressDamage = null;
            bool isDamageCalculated = false;
            bool isStressDamage = false;
            bool isKill = false;
            // Damage needs a damaging skill, a target with health enabled, and a non-self pair. It
            // is computed even on a miss, but the damaging and kill flags are only taken from
            // hits.
            if((isTargetDamagingResult && targetActor.GetIsHealthEnabled()) && isSelfTargeting == false)
            {
                resultStressDamage = CalculateResultDamage(resultCategory, conditionCalculationInput, isHit, isTargetStressTokenValid, minHealthDamage, ignoreDamageMultipliers, resultCrit);
                if(resultStressDamage != null)
                {
                    if(isHit)
                    {
                        isStressDamage = resultStressDamage.IsDamaging;
                        isKill = resultStressDamage.IsKill;
                    }
                    isDamageCalculated = true;
                }
            }

            if(isConsumeContinue && isSelfTargeting == false)
            {
                // The post-damage token types depend on hit, damage and kill. Normally both sides
                // consume matching tokens; for multi-hit attacks only the target consumes here.
                foreach(TokenType tokenType in TokenConsumeInSkill.GetPostDamageCalculationTokenTypes(isHit, isStressDamage, isKill, isTargetDamagingResult))
                {
                    if(isTargetStressTokenValid)
                    {
                        TokenConsumeInSkill.AttemptConsumeAllTokens(performerActor.TokenContainer, targetActor.TokenContainer, tokenType);
                    }
                    else
                    {
                        targetActor.TokenContainer.AttemptConsumeAllTokensAsTarget(tokenType);
                    }
                }
            }

            // Three output containers hold performer-on-performer effects, target-on-performer
            // effects, and effects on the target. They become the self result, the
            // target-to-performer result and the main result below.
            OutputContainer<SourceDefinition<EffectDefinition>> potentialPerformerAppliedEffectsOutputContainer = new OutputContainer<SourceDefinition<EffectDefinition>>();
            OutputContainer<SourceDefinition<EffectDefinition>> potentialPerformerFromTargetAppliedEffectsOutputContainer = new OutputContainer<SourceDefinition<EffectDefinition>>();
            OutputContainer<SourceDefinition<EffectDefinition>> potentialTargetAppliedEffectsOutputContainer = new OutputContainer<SourceDefinition<EffectDefinition>>();

            ActorDataEffects performerActorDataEffects = new ActorDataEffects();
            performerActor.ActorData.GetDataContainerSum(ref performerActorDataEffects);

            AppliedEffects.Input<SourceDefinition<EffectDefinition>> performerToPerformerInput = new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(isHit, false, performerActor, performerActor, conditionCalculationInput);
            // Performer-to-performer input never carries a kill; performer-to-target input carries
            // the kill and crit flags for kill- and crit-conditioned target effects.
            AppliedEffects.Input<SourceDefinition<EffectDefinition>> performerToTargetInput = new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(isHit, isKill, performerActor, targetActor, conditionCalculationInput, isResultCrit);

            // Self-targeting gathers PERFORMER effects, plus TARGET and TARGET_SELF unless this is
            // the performer-only result from CalculateSkillResults.
            if(isSelfTargeting)
            {
                potentialPerformerAppliedEffectsOutputContainer.Add(AppliedEffects.GetAppliedEffects(performerToPerformerInput, performerActorDataEffects, ActorDataEffectType.PERFORMER));

                if(isPerformerResult == false)
                {
                    potentialTargetAppliedEffectsOutputContainer.Add(AppliedEffects.GetAppliedEffects(performerToTargetInput, performerActorDataEffects, ActorDataEffectType.TARGET));
                    potentialTargetAppliedEffectsOutputContainer.Add(AppliedEffects.GetAppliedEffects(performerToTargetInput, performerActorDataEffects, ActorDataEffectType.TARGET_SELF));
                }
            }
            else
            {
                // Target-side skill tokens are consumed only for real pairs, matching the
                // performer's consumption in CalculateSkillResults.
                targetActor.TokenContainer.AttemptConsumeTokenAsTarget(TokenType.SKILL_TOKEN_IGNORE);
                targetActor.TokenContainer.AttemptConsumeTokenAsTarget(TokenType.SKILL_BUFF);
                targetActor.TokenContainer.AttemptConsumeTokenAsTarget(TokenType.SKILL_EFFECT);

                // The local AddAdditionalEffects captures this container, and it is filled just
                // below before any call.
                ActorDataEffects targetActorDataEffects = new ActorDataEffects();

                // Gathers up to four effect types for one trigger (attack, kill, crit, hit or
                // miss). willHappen marks whether the trigger occurred, and null types are
                // skipped. Performer-to-target effects carry isKill and the crit override.
                void AddAdditionalEffects(bool willHappen, bool isPerformerToTargetCritOverride, ActorDataEffectType performerToPerformerEffectType, ActorDataEffectType performerToTargetEffectType, ActorDataEffectType targetToPerformerEffectType, ActorDataEffectType targetToTargetEffectType)
                {
                    if(performerToPerformerEffectType != null)
                    {
                        AppliedEffects.Input<SourceDefinition<EffectDefinition>> performerToPerformerEffectInput = new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(willHappen, false, performerActor, performerActor, conditionCalculationInput);
                        potentialPerformerAppliedEffectsOutputContainer.Add(AppliedEffects.GetAppliedEffects(performerToPerformerEffectInput, performerActorDataEffects, performerToPerformerEffectType));
                    }
                    if(performerToTargetEffectType != null)
                    {
                        AppliedEffects.Input<SourceDefinition<EffectDefinition>> performerToTargetEffectInput = new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(willHappen, isKill, performerActor, targetActor, conditionCalculationInput, isPerformerToTargetCritOverride);
                        potentialTargetAppliedEffectsOutputContainer.Add(AppliedEffects.GetAppliedEffects(performerToTargetEffectInput, performerActorDataEffects, performerToTargetEffectType));
                    }
                    if(targetToPerformerEffectType != null)
                    {
                        AppliedEffects.Input<SourceDefinition<EffectDefinition>> targetToPerformerEffectInput = new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(willHappen, false, targetActor, performerActor, conditionCalculationInput);
                        potentialPerformerFromTargetAppliedEffectsOutputContainer.Add(AppliedEffects.GetAppliedEffects(targetToPerformerEffectInput, targetActorDataEffects, targetToPerformerEffectType));
                    }
                    if(targetToTargetEffectType != null)
                    {
                        AppliedEffects.Input<SourceDefinition<EffectDefinition>> targetToTargetEffectInput = new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(willHappen, isKill, targetActor, targetActor, conditionCalculationInput);
                        potentialTargetAppliedEffectsOutputContainer.Add(AppliedEffects.GetAppliedEffects(targetToTargetEffectInput, targetActorDataEffects, targetToTargetEffectType));
                    }
                }

                // The target's data is summed only here, after the target's skill tokens above are
                // consumed.
                targetActor.ActorData.GetDataContainerSum(ref targetActorDataEffects);
                // PERFORMER_PER_TARGET effects are gathered once for each non-self target.
                potentialPerformerAppliedEffectsOutputContainer.Add(AppliedEffects.GetAppliedEffects(performerToPerformerInput, performerActorDataEffects, ActorDataEffectType.PERFORMER_PER_TARGET));
                AppliedEffects.Input<SourceDefinition<EffectDefinition>> targetToPerformerInput = new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(isHit, false, targetActor, performerActor, conditionCalculationInput);
                // PERFORMER_FROM_TARGET effects are read from the performer's data but gathered
                // with the target as their performer.
                potentialPerformerFromTargetAppliedEffectsOutputContainer.Add(AppliedEffects.GetAppliedEffects(targetToPerformerInput, performerActorDataEffects, ActorDataEffectType.PERFORMER_FROM_TARGET));
                potentialTargetAppliedEffectsOutputContainer.Add(AppliedEffects.GetAppliedEffects(performerToTargetInput, performerActorDataEffects, ActorDataEffectType.TARGET));

                // Trigger effects for attack, kill, crit, hit and miss apply only to hostile pairs
                // and can be switched off per skill.
                if(isFriendly == false)
                {
                    bool isAdditionalEffectsValid = true;
                    if(actorDataSkill != null)
                    {
                        isAdditionalEffectsValid = actorDataSkill.m_IsAdditionalEffectsValid;
                    }

                    if(isAdditionalEffectsValid)
                    {
                        // On Attack Effects
                        AddAdditionalEffects(true, isResultCrit, ActorDataEffectType.ON_ATTACK_AS_PERFORMER_TO_PERFORMER, ActorDataEffectType.ON_ATTACK_AS_PERFORMER_TO_TARGET, ActorDataEffectType.ON_ATTACK_AS_TARGET_TO_PERFORMER, ActorDataEffectType.ON_ATTACK_AS_TARGET_TO_TARGET);

                        // On-kill effects need a damage calculation and only have performer-bound
                        // types.
                        if(isDamageCalculated)
                        {
                            // On Kill Effects
                            AddAdditionalEffects(isKill, false, ActorDataEffectType.ON_KILL_AS_PERFORMER_TO_PERFORMER, null, ActorDataEffectType.ON_KILL_AS_TARGET_TO_PERFORMER, null);

                        }

                        // On-crit effects are gathered whenever there was any crit chance, with
                        // willHappen marking whether a crit landed.
                        if(isResutCritAboveZero)
                        {
                            // On Crit Effects
                            AddAdditionalEffects(isResultCrit, false, ActorDataEffectType.ON_CRIT_AS_PERFORMER_TO_PERFORMER, ActorDataEffectType.ON_CRIT_AS_PERFORMER_TO_TARGET, ActorDataEffectType.ON_CRIT_AS_TARGET_TO_PERFORMER, ActorDataEffectType.ON_CRIT_AS_TARGET_TO_TARGET);
                        }
                        if(toHitChanceAboveZero)
                        {
                            // On Hit Effects
                            AddAdditionalEffects(isHit, isResultCrit, ActorDataEffectType.ON_HIT_AS_PERFORMER_TO_PERFORMER, ActorDataEffectType.ON_HIT_AS_PERFORMER_TO_TARGET, ActorDataEffectType.ON_HIT_AS_TARGET_TO_PERFORMER, ActorDataEffectType.ON_HIT_AS_TARGET_TO_TARGET);
                        }
                        // On-miss effects are gathered whenever a miss was possible, with
                        // willHappen marking whether it actually missed.
                        if(toHitChanceBelowOne)
                        {
                            // On Miss Effects
                            AddAdditionalEffects(isMiss, false, ActorDataEffectType.ON_MISS_AS_PERFORMER_TO_PERFORMER, ActorDataEffectType.ON_MISS_AS_PERFORMER_TO_TARGET, ActorDataEffectType.ON_MISS_AS_TARGET_TO_PERFORMER, ActorDataEffectType.ON_MISS_AS_TARGET_TO_TARGET);
                        }
                    }
                }
            }

            // Result
            bool isOnlySelfTargetResult = isSelfTargeting && isOnlySelfTargetValid;
            // Side results are TARGET only for skills valid just on the performer when the pair is
            // self; otherwise they are ADDITIONAL_EFFECTS.
            ResultType resultType = isOnlySelfTargetResult ? ResultType.TARGET : ResultType.ADDITIONAL_EFFECTS;
            ActorResult selfActorResult = new ActorResult(resultType, performerActor, performerActor, null, null, resultSkillId, resultSkllIsStallInvalidating, turnInformation, null, null, null, null, potentialPerformerAppliedEffectsOutputContainer, m_SkillPreviewPool);
            // The self and target-to-performer results go into the list before the main result of
            // each pair.
            TryAddActorResult(selfActorResult, potentialValidActorResults, potentialPreviewOnlyActorResults);
            // Built with the target as performer and the performer as target, so its GUIDs, team
            // indexes and heals read from the target's side.
            ActorResult targetActorResult = new ActorResult(resultType, targetActor, performerActor, null, null, resultSkillId, resultSkllIsStallInvalidating, turnInformation, null, null, null, null, potentialPerformerFromTargetAppliedEffectsOutputContainer, m_SkillPreviewPool);
            TryAddActorResult(targetActorResult, potentialValidActorResults, potentialPreviewOnlyActorResults);

            // Result
            ActorResult resultActorResult = new ActorResult(resultCategory, performerActor, targetActor, guardingActor, guardingSourceType, resultSkillId, resultSkllIsStallInvalidating, turnInformation, performerResultHit, targetResultHit, resultCrit, resultStressDamage, potentialTargetAppliedEffectsOutputContainer, m_SkillPreviewPool);
            TryAddActorResult(resultActorResult, potentialValidActorResults, potentialPreviewOnlyActorResults);

            // Closes the per-pair token state opened before the target roll.
            performerActor.TokenContainer.OnEndSkillResultCalcuation();
            targetActor.TokenContainer.OnEndSkillResultCalcuation();
        }

        /// <summary>
        /// Returns every preview to the pool before clearing. Results shared by multi-hit keys are
        /// recycled only once.
        /// </summary>
        public void ClearResults()
        {
            foreach(SkillResult potentialResult in m_PotentialResults.Values.Distinct())
            {
                foreach(ActorResult actorResult in potentialResult.ActorResults)
                {
                    if(actorResult.m_SkillPreview != null)
                    {
                        m_SkillPreviewPool.Recycle(actorResult.m_SkillPreview);
                    }
                }
                foreach(ActorResult actorResult in potentialResult.PreviewOnlyActorResults)
                {
                    if(actorResult.m_SkillPreview != null)
                    {
                        m_SkillPreviewPool.Recycle(actorResult.m_SkillPreview);
                    }
                }
            }
            m_PotentialResults.Clear();
        }
        
        /// <summary>
        /// A riposte skill can answer damaging results, non-damaging ones, or both, depending on
        /// its flags; a skill with neither flag never qualifies.
        /// </summary>
        private bool GetIsRiposteSkillValidForActorResult(ActorDataSkill riposteSkill, ActorResult actorResult)
        {
            bool result = false;

            if(riposteSkill.m_IsRiposteDamaging)
            {
                result |= actorResult.CanRiposteDamagingResult;
            }

            if(riposteSkill.m_IsRiposteNonDamaging)
            {
                result |= actorResult.CanRiposteNonDamagingResult;
            }

            return result;
        }
        /// <summary>
        /// Scans the results calculated so far; the count is fixed first, so riposte results
        /// appended later are not scanned. Only the first result whose target's riposte skill
        /// accepts it can trigger a riposte, and only if that target consumes a RIPOSTE token. The
        /// riposte skill is then calculated against the original performer. If the original attack
        /// kills the riposter, all of the riposte's results go to the preview-only list.
        /// </summary>
        public void CalculateRiposteResults(Input input, string resultSkillId, ActorResult.TurnInformation turnInformation, List<ActorResult> potentialActorResults, List<ActorResult> potentialPreviewOnlyActorResults)
        {
            bool skillIsRiposteable = true;
            ActorDataSkill selectedSkillActorData = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(input.m_SelectedSkillId);
            if(selectedSkillActorData != null)
            {
                // Skills missing from the library count as riposteable.
                skillIsRiposteable = selectedSkillActorData.m_CanBeRiposted;
            }

            if(skillIsRiposteable)
            {
                List<ActorResult> riposteActorResults = new List<ActorResult>();

                int actorResultCount = potentialActorResults.Count;
                for(int resultIndex = 0; resultIndex < actorResultCount; resultIndex++)
                {
                    ActorResult actorResult = potentialActorResults[resultIndex];
                    ActorInstance targetActor = m_BattleTeams.GetActorFromActorGuid(actorResult.m_TargetActorGuid);
                    if(targetActor.RiposteSkill != null)
                    {
                        if(GetIsRiposteSkillValidForActorResult(targetActor.RiposteSkill, actorResult))
                        {
                            riposteActorResults.Add(actorResult);
                        }
                    }
                    else if(targetActor.TokenContainer.GetHasTokenAsTarget(TokenType.RIPOSTE))
                    {
                        // A RIPOSTE token without a riposte skill only logs an error; no riposte
                        // is calculated for that target.
                        Debug.LogErrorFormat("Actor:{0} does not have riposte skill but is attempting a riposte", targetActor.ActorDataId);
                    }
                }

                if(riposteActorResults.Count > 0)
                {
                    // For multi-target skills get the first riposter
                    ActorResult firstRiposteActorResult = riposteActorResults.First();
                    // Whether the original attack kills the riposter; it is passed on as the
                    // preview-only flag.
                    bool isRiposteKill = firstRiposteActorResult.IsKill;
                    ActorInstance riposteActor = m_BattleTeams.GetActorFromActorGuid(firstRiposteActorResult.m_TargetActorGuid);
                    ActorInstance attackingActor = m_BattleTeams.GetActorFromActorGuid(firstRiposteActorResult.m_PerformerActorGuid);

                    // The condition input uses the original skill's data with the riposter as
                    // performer.
                    ConditionCalculation.Input conditionCalculationInput = new ConditionCalculation.Input(riposteActor, attackingActor, selectedSkillActorData);

                    riposteActor.TokenContainer.OnStartSkillResultCalculation(conditionCalculationInput, isRiposteKill);
                    attackingActor.TokenContainer.OnStartSkillResultCalculation(conditionCalculationInput, isRiposteKill);

                    // The riposte only happens if the riposter actually consumes a RIPOSTE token
                    // in this calculation.
                    TokenConsumedResult tokenConsumedResult = riposteActor.TokenContainer.AttemptConsumeTokenAsTarget(TokenType.RIPOSTE);
                    if(tokenConsumedResult != null)
                    {
                        // Recalculate the skill results for the riposte skill onto the initial attacker actor
                        List<ActorInstance> targetActors = new List<ActorInstance>();
                        targetActors.Add(attackingActor);

                        CalculateSkillResults(riposteActor, targetActors, null, riposteActor.RiposteSkill, riposteActor.RiposteSkill.Id, riposteActor.RiposteSkill.m_IsStallInvalidating, turnInformation, isRiposteKill, isRiposteKill ? potentialPreviewOnlyActorResults : potentialActorResults, potentialPreviewOnlyActorResults);
                    }

                    riposteActor.TokenContainer.OnEndSkillResultCalcuation();
                    attackingActor.TokenContainer.OnEndSkillResultCalcuation();
                }
            }
        }

        /// <summary>
        /// Pauses stat refresh on the performer and targets, and adds the skill's performer and
        /// target buffs with SKILL_BUFF source from the performer. RemoveSkillBuffsCalculate
        /// follows to expire them and unpause. A null skill adds nothing.
        /// </summary>
        private void AddSkillBuffsCalculate(ActorDataSkill actorDataSkill, ActorInstance performerActor, IReadOnlyList<ActorInstance> targetActors)
        {
            if(actorDataSkill != null)
            {
                performerActor.PauseRefreshStats();
                foreach(Buff.BuffDefinition buffDefinition in actorDataSkill.PerformerBuffs)
                {
                    performerActor.BuffContainer.Add(buffDefinition, false, SourceType.SKILL_BUFF, null, performerActor.m_ActorGuid);
                }
                foreach(ActorInstance targetActor in targetActors)
                {
                    targetActor.PauseRefreshStats();
                    foreach(Buff.BuffDefinition buffDefinition in actorDataSkill.TargetBuffs)
                    {
                        targetActor.BuffContainer.Add(buffDefinition, false, SourceType.SKILL_BUFF, null, performerActor.m_ActorGuid);
                    }
                }
            }
        }

        /// <summary>
        /// Expires buffs with SKILL_CALCULATE duration and unpauses stats with a refresh, for the
        /// performer and each target.
        /// </summary>
        private void RemoveSkillBuffsCalculate(ActorInstance performerActor, IReadOnlyList<ActorInstance> targetActors)
        {
            performerActor.BuffContainer.UpdateDuration(DurationType.SKILL_CALCULATE);
            performerActor.UnpauseRefreshStats(true);
            foreach(ActorInstance targetActor in targetActors)
            {
                targetActor.BuffContainer.UpdateDuration(DurationType.SKILL_CALCULATE);
                targetActor.UnpauseRefreshStats(true);
            }
        }

        /// <summary>
        /// Apply-time variant for one pair: adds the skill buffs, then refreshes both actors'
        /// active buffs against this pair's conditions before its effects apply. ApplyActorResults
        /// pairs it with RemoveSkillBuffsApply.
        /// </summary>
        private void AddSkillBuffsApply(ActorDataSkill actorDataSkill, ActorInstance performerActor, ActorInstance targetActor)
        {
            List<ActorInstance> targetActors = new List<ActorInstance>();
            targetActors.Add(targetActor);
            AddSkillBuffsCalculate(actorDataSkill, performerActor, targetActors);
            ConditionCalculation.Input input = new ConditionCalculation.Input(performerActor, targetActor, actorDataSkill);
            performerActor.BuffContainer.RefreshActiveBuffs(input);
            targetActor.BuffContainer.RefreshActiveBuffs(input);
        }

        private void RemoveSkillBuffsApply(ActorInstance performerActor, ActorInstance targetActor)
        {
            List<ActorInstance> targetActors = new List<ActorInstance>();
            targetActors.Add(targetActor);
            RemoveSkillBuffsCalculate(performerActor, targetActors);
        }

        /// <summary>
        /// Consumes the token type on the performer, when allowed, and on the target if it is a
        /// different actor. Each side's active buffs are refreshed right after, so the following
        /// stat reads use them.
        /// </summary>
        private void ConsumeDamageBuffToken(ConditionCalculation.Input conditionCalculateionInput, TokenType tokenType, bool isPerformerValid)
        {
            if(isPerformerValid)
            {
                conditionCalculateionInput.m_PerformerActor.TokenContainer.AttemptConsumeTokenAsPerformer(tokenType);
                conditionCalculateionInput.m_PerformerActor.BuffContainer.RefreshActiveBuffs(conditionCalculateionInput);
            }
            if(conditionCalculateionInput.m_PerformerActor != conditionCalculateionInput.m_TargetActor)
            {
                conditionCalculateionInput.m_TargetActor.TokenContainer.AttemptConsumeTokenAsTarget(tokenType);
                conditionCalculateionInput.m_TargetActor.BuffContainer.RefreshActiveBuffs(conditionCalculateionInput);
            }
        }

        /// <summary>
        /// Collects each participant's delayed-removal tokens under its GUID, skipping actors with
        /// none, and resets every participant's consumed-token state.
        /// </summary>
        private IReadOnlyDictionary<uint, IReadOnlyList<TokenInstance>> GetResultTokensToRemove(IReadOnlyList<ActorInstance> participatingActors)
        {
            Dictionary<uint, IReadOnlyList<TokenInstance>> result = new Dictionary<uint, IReadOnlyList<TokenInstance>>();
            foreach(ActorInstance participatingActor in participatingActors)
            {
                IReadOnlyList<TokenInstance> resultTokenInstances = participatingActor.TokenContainer.GetRemoveDelayedTokens();
                if(resultTokenInstances != null && Enumerable.Count(resultTokenInstances) > 0)
                {
                    result[participatingActor.m_ActorGuid] = resultTokenInstances;
                }
                participatingActor.TokenContainer.ResetConsumedTokens();
            }
            return result;
        }

        /// <summary>
        /// Marks the tokens the given result will remove from this actor. A null actor, or an actor
        /// with no entry, is left alone.
        /// </summary>
        private void SetPreviousResultTokenConsumes(ActorInstance actorInstance, SkillResult skillResult)
        {
            if(actorInstance != null)
            {
                IReadOnlyList<TokenInstance> tokensToRemove = skillResult.GetTokensToRemoveTokenInstances(actorInstance.ActorGuid);
                if(tokensToRemove != null)
                {
                    foreach(TokenInstance tokenInstance in tokensToRemove)
                    {
                        tokenInstance.SetAsPreviousResult();
                    }
                }
            }
        }

        /// <summary>
        /// Actors no longer in the battle teams are skipped; removal uses the SKILL source.
        /// </summary>
        private void RemoveTokens(uint actorGuid, IReadOnlyList<TokenInstance> tokenInstances)
        {
            ActorInstance actorInstance = m_BattleTeams.GetActorFromActorGuid(actorGuid);
            if(actorInstance != null)
            {
                actorInstance.TokenContainer.Remove(tokenInstances, SourceType.SKILL, null, 0u);
            }
        }

        /// <summary>
        /// Applies FinalResult in order: pays the cost when it is positive, removes tokens per
        /// actor, applies the performer team's precalculated order, applies every actor result,
        /// then selects the affinity trigger. Does nothing without a final result.
        /// </summary>
        public void ApplyResults()
        {
            if(FinalResult != null)
            {
                if(FinalResult.m_Cost.IsValid())
                {
                    FinalResult.m_Cost.PayCost();
                }

                foreach(uint tokensToRemoveActorGuid in FinalResult.GetTokensToRemoveActorGuids())
                {
                    RemoveTokens(tokensToRemoveActorGuid, FinalResult.GetTokensToRemoveTokenInstances(tokensToRemoveActorGuid));
                }
                // Passes the order from SkillResult.FinalizeResults, which is null when there was
                // no position offset.
                m_BattleTeams.GetTeam(FinalResult.m_PerformerTeamIndex).ProcessPreApplyChanges(FinalResult.PreCalculatedPostPerformerMoveActorGuids);
                ApplyActorResults(FinalResult.ActorResults);
                if(FinalResult.AffinityTickTriggerInstance != null)
                {
                    SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.SelectTickTrigger(FinalResult.AffinityTickTriggerInstance);
                }
            }
        }

        /// <summary>
        /// Kills are tracked from predicted result kills and from EventActorDeath raised while
        /// applying. Heals are skipped for killed targets, and kill-invalid effects are dropped for
        /// them. The local listener is removed at the end.
        /// </summary>
        private void ApplyActorResults(IReadOnlyList<ActorResult> actorResults)
        {
            List<uint> killedActorGuids = new List<uint>();
            foreach(ActorResult actorResult in actorResults)
            {
                if(actorResult.IsKill)
                {
                    killedActorGuids.Add(actorResult.m_TargetActorGuid);
                }
            }
            void HandleActorDeath(EventActorDeath actorDeathEvent)
            {
                killedActorGuids.Add(actorDeathEvent.m_DyingActorGuid);
            }
            EventManager.AddListener<EventActorDeath>(HandleActorDeath);

            foreach(ActorResult actorResult in actorResults)
            {
                ActorInstance performerActor = m_BattleTeams.GetActorFromActorGuid(actorResult.m_PerformerActorGuid);
                ActorInstance targetActor = m_BattleTeams.GetActorFromActorGuid(actorResult.m_TargetActorGuid);
                if(performerActor != null && targetActor != null)
                {
                    // Predicted kills were added up front, so this is true for any target that any
                    // result kills, whether that result comes before or after this one.
                    bool isTargetKilledAlready = killedActorGuids.Contains(targetActor.ActorGuid);
                    // Damage applies only on a hit. A predicted damage kill calls Kill with the
                    // result's damage; other damaging results apply HealthDamage with the crit and
                    // riposte flags.
                    if(actorResult.IsHit)
                    {
                        if(actorResult.IsDamageKill) 
                        {
                            targetActor.Kill(DeathType.SKILL, SourceType.SKILL, actorResult.m_SkillId, actorResult.HealthDamage, performerActor.m_ActorGuid);
                        }
                        else if(actorResult.IsDamaging)
                        {
                            targetActor.ApplyHealthDamage(actorResult.HealthDamage, actorResult.IsCrit, actorResult.IsRiposte, performerActor.m_ActorGuid, DeathType.SKILL, SourceType.SKILL, actorResult.m_SkillId, true, actorResult.HealthDamageCalculation);
                        }
                    }

                    if(isTargetKilledAlready == false && actorResult.IsHealthHeal)
                    {
                        // The last flag is true for every result type except ADDITIONAL_EFFECTS.
                        targetActor.ApplyHealthHeal(actorResult.HealthHeal, actorResult.IsHealthHealCrit, SourceType.SKILL, actorResult.m_Type != ResultType.ADDITIONAL_EFFECTS);
                    }

                    ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(actorResult.m_SkillId);
                    // Skill buffs are re-added for each result's pair while its effects apply,
                    // then removed again.
                    AddSkillBuffsApply(actorDataSkill, performerActor, targetActor);
                    if(actorResult.m_AppliedEffectsOutputContainer != null)
                    {
                        foreach(AppliedEffects.Output<SourceDefinition<EffectDefinition>> output in actorResult.m_AppliedEffectsOutputContainer.Outputs)
                        {
                            // Outputs aimed at killed actors drop instances invalid on kill before
                            // applying.
                            if(killedActorGuids.Contains(output.m_TargetActor.ActorGuid))
                            {
                                output.RemoveApplyInvalidOnKillEffectInstances();
                            }
                            // Effects are applied per output with that output's own performer and
                            // target, which may differ from the result's pair.
                            EffectApply.Apply(output.m_PerformerActor, output.m_TargetActor, output.EffectInstancesToApply);
                        }
                    }
                    RemoveSkillBuffsApply(performerActor, targetActor);
                }
            }
            EventManager.RemoveListener<EventActorDeath>(HandleActorDeath);
        }

        /// <summary>
        /// Valid results go to the valid list. Otherwise a result is kept as preview-only when a
        /// preview-only list is given and its preview has content.
        /// </summary>
        private void TryAddActorResult(ActorResult actorResult, List<ActorResult> destinationValidActorResults, List<ActorResult> destinationPreviewOnlyActorResults)
        {
            if(actorResult.IsValid)
            {
                destinationValidActorResults.Add(actorResult);
            }
            else if(destinationPreviewOnlyActorResults != null && actorResult.m_SkillPreview.IsValid)
            {
                destinationPreviewOnlyActorResults.Add(actorResult);
            }
        }

        /// <summary>
        /// critScore counts crit sources: a test-preference forced crit, performer CRIT tokens
        /// (consumed now, or for multi-hit attacks the count already consumed), and target CRIT
        /// tokens. Any score makes the chance 1. With no score and stat crit valid, the CRIT_CHANCE
        /// stat is both the chance and the probability of a roll that adds one. The crit only lands
        /// on a hit; one performer and one target token give score 2 and chance 1.
        /// </summary>
        private ActorResult.Crit CalculateResutCrit(ConditionCalculation.Input conditionCalculationInput, bool isHit, bool isPerformerTokenValid, bool isStatCritValid)
        {
            ActorInstance performerActor = conditionCalculationInput.m_PerformerActor;
            ActorInstance targetActor = conditionCalculationInput.m_TargetActor;

            int critScore = 0;
            float critChance = 0.0f;
            // Editor tests can force a crit through the crit test preference, or through the
            // coverage test when the performer's next automated turn is flagged as a crit.
            if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_CRIT) || (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS) && performerActor.IsNextAutomatedTurnCrit()))
            {
                critScore++;
                critChance += 1.0f;
            }

            if(isPerformerTokenValid)
            {
                critScore += performerActor.TokenContainer.AttemptConsumeAllTokensAsPerformer(TokenType.CRIT).Count;
            }
            else
            {
                critScore += performerActor.TokenContainer.GetNumberOfTokensConsumed(TokenType.CRIT);
            }
            critScore += targetActor.TokenContainer.AttemptConsumeAllTokensAsTarget(TokenType.CRIT).Count;

            if(critScore > 0)
            {
                critChance += 1.0f;
            }
            else if(isStatCritValid)
            {
                float statCritChance = performerActor.GetClampedStatValue(ActorStatType.CRIT_CHANCE, TextBasedEditorPrefsBaseType.BATTLE_LOG_SKILL_CALCULATION);
                critChance += statCritChance;
                if(RandomContainer.CheckValue(RandomIdentifier.SKILL_CALCULATION, statCritChance))
                {
                    critScore++;
                }
            }
            // The clamp matters on the test path, where both additions make the chance 2.
            critChance = Mathf.Clamp(critChance, 0.0f, 1.0f);

            bool isCrit = critScore > 0 && isHit;
            return new ActorResult.Crit(critScore, critChance, isCrit);
        }

        /// <summary>
        /// Rolls health damage and builds the multiplier lists for Damage. The roll is base plus
        /// floor((range + 1) × random value), capped at Round(base + range) and raised to
        /// minHealthDamage when that is positive. Base 4, range 3 and a random value of 0.5 give 4
        /// + 2 = 6. A crit replaces the roll with the maximum, 7 here, and adds a crit multiplier.
        /// Damage tokens are consumed during the roll, and TOKEN_CALCULATE_DAMAGE buffs are updated
        /// at the end.
        /// </summary>
        private ActorResult.Damage CalculateResultDamage(ResultType resultType, ConditionCalculation.Input conditionCalculationInput, bool isHit, bool isPerformerTokenValid, float minHealthDamage, bool ignoreMultipliers, ActorResult.Crit critResult)
        {
            if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_LOG_SKILL_CALCULATION))
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, "SkillCalculation: CalculateResultDamage");
            }

            ActorInstance performerActor = conditionCalculationInput.m_PerformerActor;
            ActorInstance targetActor = conditionCalculationInput.m_TargetActor;

            if(isPerformerTokenValid)
            {
                // The performer side is skipped for multi-hit attacks, whose performer hit
                // calculation CalculateSkillResults opened once.
                performerActor.TokenContainer.OnStartSkillHitCalculation(isHit);
            }
            targetActor.TokenContainer.OnStartSkillHitCalculation(isHit);

            float healthDamage = 0.0f;
            float healthDamageBase = 0.0f;
            float healthDamageRange = 0.0f;
            List<float> healthDamageMultipliers = new List<float>();
            List<float> healthDamagePreviewMultipliers = new List<float>();
            List<float> healthDamagePopTextBaseMultipliers = new List<float>();
            bool isBlocked = false;

            // Calculate-damage tokens are consumed before the stats are read, and their buffs
            // refreshed, so HEALTH_DAMAGE and HEALTH_DAMAGE_RANGE reflect them.
            ConsumeDamageBuffToken(conditionCalculationInput, TokenType.SKILL_CALCULATE_DAMAGE_TOKEN_IGNORE, isPerformerTokenValid);
            ConsumeDamageBuffToken(conditionCalculationInput, TokenType.SKILL_CALCULATE_DAMAGE_BUFF, isPerformerTokenValid);

            healthDamageBase = performerActor.GetClampedStatValue(ActorStatType.HEALTH_DAMAGE, TextBasedEditorPrefsBaseType.BATTLE_LOG_SKILL_CALCULATION);
            healthDamageRange = performerActor.GetClampedStatValue(ActorStatType.HEALTH_DAMAGE_RANGE, TextBasedEditorPrefsBaseType.BATTLE_LOG_SKILL_CALCULATION);
            if(conditionCalculationInput.ActorDataSkill != null)
            {
                // Additional damage from the skill is only added when it is positive.
                float additionalDamage = GetAdditionalDamage(performerActor, targetActor, conditionCalculationInput.ActorDataSkill);
                if(additionalDamage > 0.0f)
                {
                    healthDamageBase += additionalDamage;
                }
            }

            healthDamage = healthDamageBase;
            healthDamage += Mathf.Floor((healthDamageRange + 1.0f) * RandomContainer.GetValue(RandomIdentifier.SKILL_CALCULATION));
            // Caps the roll at the rounded maximum, so a random value of 1 could not push base 4
            // and range 3 past 7.
            healthDamage = MathUtils.Min(healthDamage, MathUtils.Round(healthDamageBase + healthDamageRange));
            if(minHealthDamage > 0.0f)
            {
                // Only a positive minimum raises the roll, so a roll of 0 becomes 1 for an unknown
                // skill.
                healthDamage = Mathf.Max(healthDamage, minHealthDamage);
            }

            // Multipliers and damage tokens only apply to a positive roll. A zero roll leaves the
            // multiplier lists empty, which GetMultiplier treats as 1.
            if(healthDamage > 0.0f)
            {
                ConsumeDamageBuffToken(conditionCalculationInput, TokenType.SKILL_DAMAGE_TOKEN_IGNORE, isPerformerTokenValid);
                ConsumeDamageBuffToken(conditionCalculationInput, TokenType.SKILL_DAMAGE_BUFF, isPerformerTokenValid);

                // Each multiplier starts at its stat's base value and adds every source's
                // contribution, unless the skill ignores multipliers. The pop-text copy adds only
                // sources flagged m_IsPopTextBaseDamage. From a base of 1 with +0.25 (flagged) and
                // -0.5, the main value is 0.75 and the pop-text value 1.25.
                float damageReceivedMultiplier = ActorStatType.HEALTH_DAMAGE_RECEIVED_PERCENT.m_BaseValue;
                float damageReceivedPopTextBaseMultiplier = ActorStatType.HEALTH_DAMAGE_RECEIVED_PERCENT.m_BaseValue;
                if(ignoreMultipliers == false)
                {
                    foreach(KeyValuePair<SourceType, float> sourceStatValue in targetActor.GetAddStatValuesBySource(ActorStatType.HEALTH_DAMAGE_RECEIVED_PERCENT, TextBasedEditorPrefsBaseType.BATTLE_LOG_SKILL_CALCULATION))
                    {
                        damageReceivedMultiplier += sourceStatValue.Value;
                        if(sourceStatValue.Key.m_IsPopTextBaseDamage)
                        {
                            damageReceivedPopTextBaseMultiplier += sourceStatValue.Value;
                        }
                    }
                }
                healthDamageMultipliers.Add(damageReceivedMultiplier);
                healthDamagePreviewMultipliers.Add(damageReceivedMultiplier);
                healthDamagePopTextBaseMultipliers.Add(damageReceivedPopTextBaseMultiplier);

                // A received multiplier that is not above zero, within 0.000001, blocks the hit:
                // damage becomes 0 and ON_DAMAGING_BLOCKED tokens are consumed below.
                isBlocked = MathUtils.IsAboveZero(damageReceivedMultiplier, 0.000001f) == false;

                float damageDealtMultiplier = ActorStatType.HEALTH_DAMAGE_DEALT_PERCENT.m_BaseValue;
                float damageDealtPopTextBaseMultiplier = ActorStatType.HEALTH_DAMAGE_DEALT_PERCENT.m_BaseValue;
                if(ignoreMultipliers == false)
                {
                    foreach(KeyValuePair<SourceType, float> sourceStatValue in performerActor.GetAddStatValuesBySource(ActorStatType.HEALTH_DAMAGE_DEALT_PERCENT, TextBasedEditorPrefsBaseType.BATTLE_LOG_SKILL_CALCULATION))
                    {
                        damageDealtMultiplier += sourceStatValue.Value;
                        if(sourceStatValue.Key.m_IsPopTextBaseDamage)
                        {
                            damageDealtPopTextBaseMultiplier += sourceStatValue.Value;
                        }
                    }
                }
                healthDamageMultipliers.Add(damageDealtMultiplier);
                healthDamagePreviewMultipliers.Add(damageDealtMultiplier);
                healthDamagePopTextBaseMultipliers.Add(damageDealtPopTextBaseMultiplier);

                if(isBlocked)
                {
                    TokenConsumeInSkill.AttemptConsumeAllTokens(performerActor.TokenContainer, targetActor.TokenContainer, TokenType.ON_DAMAGING_BLOCKED);
                    healthDamage = 0.0f;
                }
                else if(critResult != null && critResult.m_IsCrit)
                {
                    // Crit damage uses the maximum roll and the rules' multiplier at the crit
                    // score's index, clamped to the last entry; a score of 3 with three entries
                    // uses index 2. The crit multiplier is not added to the preview list.
                    healthDamage = healthDamageBase + healthDamageRange;
                    int maxCritScoreIndex = RulesManager.GetRules<CombatRules>().m_CritDamageMultiplications.Count - 1;
                    int critScoreIndex = MathUtils.Min(critResult.m_CritScore, maxCritScoreIndex);
                    float critDamageMultiplier = RulesManager.GetRules<CombatRules>().m_CritDamageMultiplications[critScoreIndex];
                    healthDamageMultipliers.Add(critDamageMultiplier);
                    healthDamagePopTextBaseMultipliers.Add(critDamageMultiplier);
                }
            }

            if(isPerformerTokenValid)
            {
                // Updates buffs with TOKEN_CALCULATE_DAMAGE duration and refreshes active buffs,
                // on the performer side only when its tokens were used here.
                performerActor.BuffContainer.UpdateDuration(DurationType.TOKEN_CALCULATE_DAMAGE);
                performerActor.BuffContainer.RefreshActiveBuffs(conditionCalculationInput);
            }
            targetActor.BuffContainer.UpdateDuration(DurationType.TOKEN_CALCULATE_DAMAGE);
            targetActor.BuffContainer.RefreshActiveBuffs(conditionCalculationInput);

            IReadOnlyList<string> deathClassTagIgnores = null;
            if(conditionCalculationInput.ActorDataSkill != null)
            {
                deathClassTagIgnores = conditionCalculationInput.ActorDataSkill.DeathClassTagIgnores;
            }

            // A riposte is possible when the target holds a RIPOSTE token, unless this skill is
            // itself a riposte or an act-out, so such hits cannot be riposted.
            bool isRipostePossible = targetActor.TokenContainer.GetHasTokenAsTarget(TokenType.RIPOSTE);
            if(conditionCalculationInput.ActorDataSkill != null)
            {
                isRipostePossible &= conditionCalculationInput.ActorDataSkill.GetIsRiposte() == false;
                isRipostePossible &= conditionCalculationInput.ActorDataSkill.m_IsActOut == false;
            }

            // Sums heals minus damage on this target from the final result's entries whose type is
            // not later than resultType in ResultType order. For a RIPOSTE_TARGET, earlier TARGET
            // and RIPOSTE_TARGET results count but ACT_OUT_TARGET ones do not. While previewing
            // there is no final result, so this stays 0.
            float previousResultHealthChange = 0.0f;
            if(FinalResult != null && FinalResult.ActorResults != null)
            {
                foreach(ActorResult actorResult in FinalResult.ActorResults)
                {
                    if(actorResult.m_Type <= resultType && actorResult.m_TargetActorGuid == targetActor.ActorGuid)
                    {
                        previousResultHealthChange += actorResult.HealthHeal;
                        previousResultHealthChange -= actorResult.HealthDamage;
                    }
                }
            }

            ActorResult.Damage result = new ActorResult.Damage(healthDamage, healthDamageBase, healthDamageRange, healthDamageMultipliers, healthDamagePreviewMultipliers, healthDamagePopTextBaseMultipliers, isBlocked, isRipostePossible, previousResultHealthChange, deathClassTagIgnores, performerActor, targetActor);

            if(isPerformerTokenValid)
            {
                // Closes the hit calculation opened at the start, for the same sides.
                performerActor.TokenContainer.OnEndSkillHitCalculation();
            }
            targetActor.TokenContainer.OnEndSkillHitCalculation();

            return result;
        }

        /// <summary>
        /// Reads a value from the actor chosen by m_AdditionalDamageActorType and scales it by the
        /// skill's multiplier. COUNT in either type means no additional damage, and a missing
        /// neighbor gives 0.
        /// </summary>
        private float GetAdditionalDamage(ActorInstance performerActor, ActorInstance targetActor, ActorDataSkill skill)
        {
            float result = 0.0f;
            if(skill.m_AdditionalDamageActorType != AdditionalDamageActorType.COUNT && skill.m_AdditionalDamageValueType != AdditionalDamageValueType.COUNT)
            {
                ActorInstance additionalDamageActor = null;
                switch(skill.m_AdditionalDamageActorType)
                {
                    case AdditionalDamageActorType.PERFORMER:
                        additionalDamageActor = performerActor;
                        break;
                    case AdditionalDamageActorType.PERFORMER_NEIGHBOR_FRONT:
                        additionalDamageActor = performerActor.GetNeighborActor(true);
                        break;
                    case AdditionalDamageActorType.PERFORMER_NEIGHBOR_BACK:
                        additionalDamageActor = performerActor.GetNeighborActor(false);
                        break;
                    case AdditionalDamageActorType.TARGET:
                        additionalDamageActor = targetActor;
                        break;
                    case AdditionalDamageActorType.TARGET_NEIGHBOR_FRONT:
                        additionalDamageActor = targetActor.GetNeighborActor(true);
                        break;
                    case AdditionalDamageActorType.TARGET_NEIGHBOR_BACK:
                        additionalDamageActor = targetActor.GetNeighborActor(false);
                        break;
                    default:
                        // Unhandled actor types log an error and add no damage.
                        Debug.LogErrorFormat("SkillCalculation: AdditionalDamageActorType: {0} is not handled", skill.m_AdditionalDamageActorType.ToString());
                        break;
                }

                if(additionalDamageActor != null)
                {
                    result = additionalDamageActor.GetAdditionalDamageValue(skill.m_AdditionalDamageValueType, skill.m_AdditionalDamageValueString);
                    result *= skill.m_AdditionalDamageValueMultiplier;
                }
            }
            return result;
        }

        /// <summary>
        /// Editor test preferences force a hit or a miss, and an automated turn flagged to miss
        /// also forces one; null means roll normally. Target rolls pass null, so the automated-miss
        /// check only affects performer rolls.
        /// </summary>
        private ActorResult.Hit CalculateTestResultHit(ActorInstance performerActor)
        {
            ActorResult.Hit result = null;
            if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_HIT))
            {
                result = new ActorResult.Hit(1.0f, true);
            }
            else if(TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_MISS) || (performerActor != null && performerActor.IsNextAutomatedTurnMiss()))
            {
                result = new ActorResult.Hit(0.0f, false);
            }
            return result;
        }

        /// <summary>
        /// toHitChance is 1 minus the chance of the first EVADE token the performer would consume,
        /// and the hit fails when one is actually consumed. A 0.25 evade chance gives 0.75.
        /// </summary>
        private ActorResult.Hit CalculateResultHitPerformer(ActorInstance performerActor)
        {
            ActorResult.Hit result = CalculateTestResultHit(performerActor);
            if(result == null)
            {
                float toHitChance = 1.0f - performerActor.TokenContainer.GetChanceOfFirstConsumeTokenAsPerformer(TokenType.EVADE);
                bool isHit = performerActor.TokenContainer.AttemptConsumeTokenAsPerformer(TokenType.EVADE) == null;
                result = new ActorResult.Hit(toHitChance, isHit);
            }
            return result;
        }

        private ActorResult.Hit CalculateResultHitTarget(ActorInstance targetActor)
        {
            ActorResult.Hit result = CalculateTestResultHit(null);
            if(result == null)
            {
                // Target rolls use the target's EVADE tokens in the same way.
                float toHitChance = 1.0f - targetActor.TokenContainer.GetChanceOfFirstConsumeTokenAsTarget(TokenType.EVADE);
                bool isHit = targetActor.TokenContainer.AttemptConsumeTokenAsTarget(TokenType.EVADE) == null;
                result = new ActorResult.Hit(toHitChance, isHit);
            }
            return result;
        }
        #endregion // Private Methods

        #region Properties
        /// <summary>
        /// Looked up on every read; null until a final input is set, and null when the cache lacks
        /// that input.
        /// </summary>
        public SkillResult FinalResult
        {
            get
            {
                SkillResult result = null;

                if(m_FinalInput != null && m_PotentialResults != null)
                {
                    m_PotentialResults.TryGetValue(m_FinalInput, out result);
                }
                return result;
            }
        }

        /// <summary>
        /// Equivalent to FinalResult being non-null.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return (m_FinalInput != null && DictionaryUtils.TryGetValue(m_PotentialResults, m_FinalInput) != null);
            }
        }
        #endregion // Properties

        #region Enums
        // do not reorder
        public enum ResultType
        {
            /// <summary>
            /// CalculateResultDamage compares these with &lt;=, treating later values as later
            /// stages of a skill's results.
            /// </summary>
            TARGET,
            RIPOSTE_TARGET,
            ACT_OUT_TARGET,
            ADDITIONAL_EFFECTS,
            COUNT,
        };
        #endregion
    
        #region Results
        /// <summary>
        /// Cache key whose equality and hash both come from one string built from the skill id, the
        /// performer GUID and the target GUID.
        /// </summary>
        public class Input : System.IEquatable<Input>
        {
            #region Public Member Data
            public readonly uint m_PerformerGuid;
            public readonly string m_SelectedSkillId;
            public readonly uint m_SelectedTargetActorGuid;
            public readonly int m_HashCode;
            private readonly string m_CompareString;
            #endregion // Public Member Data

            #region Constructors
            public Input(uint performerGuid, string selectedSkillId, uint selectedTargetActorGuid)
            {
                m_PerformerGuid = performerGuid;
                m_SelectedSkillId = selectedSkillId;
                m_SelectedTargetActorGuid = selectedTargetActorGuid;

                m_CompareString = selectedSkillId;
                m_CompareString += performerGuid.ToString();
                m_CompareString += selectedTargetActorGuid.ToString();
            }
            #endregion // Constructors

            #region Public Methods
            /// <summary>
            /// Dictionary's default comparer uses this IEquatable overload, so the compare string
            /// is what identifies a cache entry.
            /// </summary>
            public bool Equals(Input compareInput)
            {
                return m_CompareString == compareInput.m_CompareString;
            }

            public override int GetHashCode()
            {
                return m_CompareString.GetHashCode();
            }

            public bool GetIsFreeAction()
            {
                bool result = false;

                ActorDataSkill actorDataSkill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(m_SelectedSkillId);
                if(actorDataSkill != null)
                {
                    result = actorDataSkill.m_IsFreeAction;
                }

                return result;
            }

            public void DebugLog()
            {
                RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, $"SkillCalculation: Input {m_PerformerGuid} performing {m_SelectedSkillId} on {m_SelectedTargetActorGuid}");
            }
            #endregion // Public Methods
        } // end: Input

        /// <summary>
        /// Everything calculated for one Input: actor results, preview-only results, tokens to
        /// remove per actor, the cost, a precalculated team order after the performer moves, the
        /// chosen affinity trigger, and the kill lists filled by OnFinalize.
        /// </summary>
        public class SkillResult
        {
            #region Private Member Data
            private Dictionary<uint, List<TokenInstance>> m_TokensToRemove;
            private List<ActorResult> m_ActorResults;
            private List<ActorResult> m_PreviewOnlyActorResults;
            private List<uint> m_PreCalculatedPostPerformerMoveActorGuids;
            private AffinityTickTriggerInstance m_AffinityTickTriggerInstance;
            private List < uint> m_KilledActorGuids;
            private List<int> m_KilledCompleteTeamIndexes;
            #endregion // Private Member Data

            #region Public Member Data
            public readonly uint m_PerformerActorGuid;
            public readonly int m_PerformerTeamIndex;
            public readonly IReadOnlyList<uint> m_TargetActorGuids;
            public readonly string m_SkillId;
            public readonly Cost m_Cost;
            #endregion // Public Member Data

            #region Constructors
            /// <summary>
            /// Only allocates the collections; the other constructor chains to it.
            /// </summary>
            public SkillResult()
            {
                m_ActorResults = new List<ActorResult>();
                m_TokensToRemove = new Dictionary<uint, List<TokenInstance>>();
                m_PreviewOnlyActorResults = new List<ActorResult>();
                m_KilledActorGuids = new List<uint>();
                m_KilledCompleteTeamIndexes = new List<int>();
            }

            public SkillResult(uint performerActorGuid, int performerTeamIndex, IReadOnlyList<uint> targetActorGuids, string skillId, Cost cost)
                : this()
            {
                m_PerformerActorGuid = performerActorGuid;
                m_PerformerTeamIndex = performerTeamIndex;
                m_TargetActorGuids = targetActorGuids;
                m_SkillId = skillId;
                m_Cost = cost;
            }
            #endregion // Constructors

            #region Public Methods
            public void AddActorResults(IReadOnlyList<ActorResult> actorResults)
            {
                m_ActorResults.AddRange(actorResults);
            }

            public void AddPreviewOnlyActorResults(IReadOnlyList<ActorResult> previewOnlyActorResults)
            {
                m_PreviewOnlyActorResults.AddRange(previewOnlyActorResults);
            }

            /// <summary>
            /// Puts performer self results first and sorts the rest by team, hostile results before
            /// friendly ones.
            /// </summary>
            public void SortActorResults()
            {
                // When the performers of two results differ and one result's performer is the
                // other's target, that result sorts first. Otherwise hostile results come before
                // friendly ones: true.CompareTo(false) is positive, so a hostile b sorts before a
                // friendly a. List.Sort is not stable, so results that compare equal may change
                // order.
                int ActorResultSorter(ActorResult a, ActorResult b)
                {
                    // Self Targeting should always be at the beginning
                    if(a.m_PerformerActorGuid != b.m_PerformerActorGuid)
                    {
                        if(a.m_PerformerActorGuid == b.m_TargetActorGuid)
                        {
                            return -1;
                        }
                        if(a.m_TargetActorGuid == b.m_PerformerActorGuid)
                        {
                            return 1;
                        }
                    }

                    // Friendlies should be at the end
                    bool isAHostile = a.m_PerformerTeamIndex != a.m_TargetTeamIndex;
                    bool isBHostile = b.m_PerformerTeamIndex != b.m_TargetTeamIndex;
                    return isBHostile.CompareTo(isAHostile);
                }
                m_ActorResults.Sort(ActorResultSorter);
            }

            /// <summary>
            /// For move-to-target skills, takes the position difference to the first found target,
            /// reduced in size by locked team positions between them. The move effects from the
            /// performer's self results are added, and any non-zero total moves the performer at
            /// once. If that leaves a target position offset, the resulting team order is stored
            /// and the offsets cleared. Finally, affinity tick triggers are rolled in several
            /// passes and ProcessTickTriggers picks one.
            /// </summary>
            public void FinalizeResults(ActorDataSkill actorDataSkill, BattleTeams battleTeams, BattleTracking battleTracking)
            {
                ActorInstance performerActor = battleTeams.GetActorFromActorGuid(m_PerformerActorGuid);
                IReadOnlyList<ActorInstance> performerTeamMembers = battleTeams.GetFriendlyActors(performerActor);
                int preCalculateForwardMoveCount = 0;
                if(actorDataSkill != null && actorDataSkill.m_IsMoveToTarget)
                {
                    foreach(uint targetActorGuid in m_TargetActorGuids)
                    {
                        ActorInstance targetActor = battleTeams.GetActorFromActorGuid(targetActorGuid);
                        if(targetActor != null)
                        {
                            // Performer at position 0 and target at 3 with one locked position
                            // among 0 to 2 gives 3 - 1 = 2.
                            preCalculateForwardMoveCount = targetActor.TeamPosition - performerActor.TeamPosition;

                            int lowerTeamPositon = MathUtils.Min(performerActor.TeamPosition, targetActor.TeamPosition);
                            int upperTeamPosition = MathUtils.Max(performerActor.TeamPosition, targetActor.TeamPosition);

                            int lockedTeamPositionCount = 0;
                            // Indexes performerTeamMembers by team position, counting locked
                            // members from the lower position up to, but not including, the upper.
                            for(int i = lowerTeamPositon; i < upperTeamPosition; ++i)
                            {
                                if(performerTeamMembers[i].GetIsLockedTeamPosition())
                                {
                                    ++lockedTeamPositionCount;
                                }
                            }

                            // Locked positions shrink the move toward zero in either direction, so
                            // -3 with one locked becomes -2.
                            if(preCalculateForwardMoveCount > 0)
                            {
                                preCalculateForwardMoveCount -= lockedTeamPositionCount;
                            }
                            else
                            {
                                preCalculateForwardMoveCount += lockedTeamPositionCount;
                            }

                            // For now just calculate the first target for a multi-hit skill.
                            break;
                        }
                    }
                }

                foreach(ActorResult actorResult in m_ActorResults)
                {
                    if(actorResult.m_PerformerActorGuid == m_PerformerActorGuid && actorResult.m_TargetActorGuid == m_PerformerActorGuid)
                    {
                        // ConvertMoveEffectsToMoveAmount also calls RemoveAppliedEffectInstances
                        // on the matching outputs.
                        preCalculateForwardMoveCount += actorResult.ConvertMoveEffectsToMoveAmount();
                    }
                }
                if(preCalculateForwardMoveCount != 0)
                {
                    // Calculate target team positions for all actors. This needs to be set before active buffs are updated
                    performerActor.MoveTeamPosition(preCalculateForwardMoveCount, SourceType.SKILL, performerActor.ActorGuid);
                }
                
                if(performerActor.GetHasTargetTeamPositionOffset())
                {
                    // Team members are sorted by their target positions after the performer's
                    // move, and only the GUID order is kept.
                    List<ActorInstance> postPerformerMoveActorOrder = ActorTeamPositionCalculation.SortActorsByTargetTeamPositions(performerTeamMembers);
                    m_PreCalculatedPostPerformerMoveActorGuids = new List<uint>();
                    foreach(ActorInstance teamMember in postPerformerMoveActorOrder)
                    {
                        m_PreCalculatedPostPerformerMoveActorGuids.Add(teamMember.ActorGuid);
                    }

                    // Clear this data since it does not need to be applied to the performers team members, just the final order calculated
                    ActorTeamPositionCalculation.ClearActorTargetTeamPositions(performerTeamMembers);
                }

                // All roll passes add their candidate trigger instances to this one list.
                List<AffinityTickTriggerInstance> foundSkillTriggerInstances = new List<AffinityTickTriggerInstance>();
                IReadOnlyList<AffinityTickTriggerDefinition> skillBasedAffinityTickTriggerDefinitions = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetSkillAffinityTickTriggers(this);
                // Skill selection not based
                SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.RollTickTriggers(skillBasedAffinityTickTriggerDefinitions, m_PerformerActorGuid, m_TargetActorGuids, actorDataSkill, foundSkillTriggerInstances);
                // Selection based on any selected skill
                SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.RollTickTriggers(skillBasedAffinityTickTriggerDefinitions, m_PerformerActorGuid, m_PerformerTeamIndex, m_PreCalculatedPostPerformerMoveActorGuids, foundSkillTriggerInstances);
                // Damage based
                IReadOnlyList<ActorResult> affinityTriggerValidActorResults = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.GetAffinityTickTriggerValidActorResults(this);
                // The damage-based and combo-based passes run only when there are valid actor
                // results for them.
                if(affinityTriggerValidActorResults != null)
                {
                    SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.RollTickTriggers(skillBasedAffinityTickTriggerDefinitions, affinityTriggerValidActorResults, foundSkillTriggerInstances);
                    // Combo based
                    SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.RollTickTriggers(skillBasedAffinityTickTriggerDefinitions, affinityTriggerValidActorResults, battleTracking.LastSkillAffinitySkillHistories, foundSkillTriggerInstances);
                }

                SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.RemoveKilledActors(this, foundSkillTriggerInstances);
                // RemoveKilledActors runs on the collected candidates before ProcessTickTriggers
                // picks the single instance kept for previews and ApplyResults.
                m_AffinityTickTriggerInstance = SingletonMonoBehaviour<RunBhv>.Instance.AffinityManager.ProcessTickTriggers(foundSkillTriggerInstances);
            }

            public void DebugLog()
            {
                foreach(ActorResult actorResult in m_ActorResults)
                {
                    actorResult.DebugLog();
                }

                foreach(KeyValuePair<uint, List<TokenInstance>> tokenInstancesToRemove in m_TokensToRemove)
                {
                    foreach(TokenInstance tokenInstance in tokenInstancesToRemove.Value)
                    {
                        RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, $"SkillCalculation: Actor {tokenInstancesToRemove.Key} removed {tokenInstance.Definition.m_Id}");
                    }
                }
            }

            /// <summary>
            /// Sorts, then records every kill target and every team whose actors are all either
            /// killed or flagged m_IsBattleComplete; flagged actors need not die. A team of two
            /// where one actor is killed and the other is flagged counts as complete.
            /// </summary>
            public void OnFinalize(BattleTeams battleTeams)
            {
                SortActorResults();

                // Check for "BattleComplete" team
                foreach(ActorResult actorResult in m_ActorResults)
                {
                    if(actorResult.IsKill)
                    {
                        m_KilledActorGuids.Add(actorResult.m_TargetActorGuid);
                    }
                }

                if(m_KilledActorGuids.Count > 0)
                {
                    for(int i = 0; i < battleTeams.GetNumberOfTeams(); ++i)
                    {
                        bool isBattleCompleteTeam = true;

                        Team team = battleTeams.GetTeam(i);
                        for(int k = 0; k < team.GetNumberOfActors(); ++k)
                        {
                            ActorInstance actor = team.GetActorAtIndex(k);

                            bool isActorValid = true;
                            if(actor.ActorDataClass != null)
                            {
                                isActorValid = !actor.ActorDataClass.m_IsBattleComplete;
                            }

                            if(isActorValid && m_KilledActorGuids.Contains(actor.ActorGuid) == false)
                            {
                                isBattleCompleteTeam = false;
                            }
                        }

                        if(isBattleCompleteTeam)
                        {
                            m_KilledCompleteTeamIndexes.Add(i);
                        }
                    }
                }
            }

            /// <summary>
            /// True only for a known hostile, single-target, damaging skill whose results include
            /// no guard, riposte, kill, or target flagged as act-out-invalidating.
            /// </summary>
            public bool GetIsSkillAdditionalActOutValid()
            {
                bool result = false;

                ActorDataSkill skill = SingletonMonoBehaviour<Library<string, ActorDataSkill>>.Instance.GetLibraryElement(m_SkillId);
                if(skill != null && skill.m_IsFriendly == false && skill.m_IsMultiHit == false && skill.GetIsDamaging())
                {
                    result = true;
                    foreach(ActorResult actorResult in m_ActorResults)
                    {
                        if(actorResult.m_GuardingActorGuid != 0 || actorResult.IsRiposte || actorResult.IsKill || actorResult.m_IsActOutSkillAdditionalInvalidating)
                        {
                            result = false;
                            break;
                        }
                    }
                }

                return result;
            }

            public void AddTokensToRemove(IReadOnlyDictionary<uint, IReadOnlyList<TokenInstance>> tokensToRemove)
            {
                foreach(KeyValuePair<uint, IReadOnlyList<TokenInstance>> tokensToRemoveForActorGuid in tokensToRemove)
                {
                    AddTokensToRemove(tokensToRemoveForActorGuid.Key, tokensToRemoveForActorGuid.Value);
                }
            }

            public void AddTokensToRemove(uint actorGuid, IReadOnlyList<TokenInstance> tokenInstancesToRemove)
            {
                // Appends to the list held for this GUID, so act-out tokens add to those of the
                // main calculation.
                DictionaryUtils.GuaranteeValue(m_TokensToRemove, actorGuid).AddRange(tokenInstancesToRemove);
            }

            public IReadOnlyCollection<uint> GetTokensToRemoveActorGuids()
            {
                // ApplyResults walks these keys to remove tokens per actor.
                return m_TokensToRemove.Keys;
            }

            /// <summary>
            /// Null when nothing is recorded for the actor, which SetPreviousResultTokenConsumes
            /// checks for.
            /// </summary>
            public IReadOnlyList<TokenInstance> GetTokensToRemoveTokenInstances(uint actorGuid)
            {
                return DictionaryUtils.TryGetValue(m_TokensToRemove, actorGuid);
            }

            public IReadOnlyList<uint> GetKilledActorGuids()
            {
                return m_KilledActorGuids;
            }

            public IReadOnlyList<int> GetKilledCompleteTeamIndexes()
            {
                return m_KilledCompleteTeamIndexes;
            }
            #endregion // Public Methods

            #region Properties
            public IReadOnlyList<ActorResult> ActorResults
            {
                get
                {
                    return m_ActorResults;
                }
            }

            public IReadOnlyList<ActorResult> PreviewOnlyActorResults
            {
                get
                {
                    return m_PreviewOnlyActorResults;
                }
            }

            /// <summary>
            /// Null unless FinalizeResults found a target team position offset on the performer.
            /// </summary>
            public IReadOnlyList<uint> PreCalculatedPostPerformerMoveActorGuids
            {
                get
                {
                    return m_PreCalculatedPostPerformerMoveActorGuids;
                }
            }

            public AffinityTickTriggerInstance AffinityTickTriggerInstance
            {
                get
                {
                    return m_AffinityTickTriggerInstance;
                }
            }
            #endregion // Properties
        } // end: SkillResult
        #endregion // Results
    } // end: class SkillCalculation
} // end: namespace Assets.Code.Skill
