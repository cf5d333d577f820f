/*
 * Turns combat presentation events into named parameters on a ParametersBhv, then picks a value of
 * type T from an ordered list of conditional mappings. SetSkillResults first resets every skill
 * parameter through ClearSkillResults. It then folds all skill presentations into totals, flags
 * and target counts, writes them, and switches the state to PLAY_SKILL. SetCombatPresentationState
 * writes the selection-camera and AI-turn parameters and the state itself, then calls Evaluate.
 * Evaluate returns the value of the first mapping whose conditions pass, so mapping order is
 * priority order. The per-team target sets persist between calls and are emptied, never removed,
 * by ClearSkillResults.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Queries;
using Assets.Code.CommonLogic;
using Assets.Code.Combat.Presentation;
using Assets.Code.Library;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Combat
{
    public class CombatConditional<T> : System.IDisposable
    {
        public delegate void ProcessSelectedValueCallback(T value);

        #region Members

        readonly ParametersBhv m_ParametersBhv;
        readonly IEnumerable<ConditionalMapping<T>> m_ConditionalMappings;
        /// <summary>
        /// Indexed by team index, each set holds the guids of actors already counted in the current
        /// skill results. An actor that appears in several presentations, or as both a target and
        /// an additional target, adds its slots only once.
        /// </summary>
        readonly List<HashSet<uint>> m_SkillTargetsPerTeam = new List<HashSet<uint>>();
        readonly Queue<SkillCalculation.ActorResult> m_ResultsQueue = new Queue<SkillCalculation.ActorResult>(
            capacity: 5);
        readonly int m_CoroutineRunOrder;

        #endregion  // Members

        #region Methods

        /// <summary>
        /// The mappings enumerable is kept as given and enumerated anew on every Evaluate, in its
        /// own order.
        /// </summary>
        public CombatConditional(
            ParametersBhv parameters,
            IEnumerable<ConditionalMapping<T>> conditionalMappings)
        {
            m_ParametersBhv = parameters;
            m_ConditionalMappings = conditionalMappings;
        }

        ~CombatConditional()
        {
            m_ResultsQueue.Clear();
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Outside play mode this returns at once, so no parameter is written and nothing is
        /// evaluated. NEW_ROUND, OUTRO and POST_OUTRO only reset the selection direction. Every
        /// other state reads the currently selected actor.
        /// </summary>
        public void SetCombatPresentationState(
            CombatPresentationState state)
        {
            if (!Application.isPlaying)
                return;
            switch (state)
            {
                case CombatPresentationState.NEW_ROUND:
                case CombatPresentationState.OUTRO:
                case CombatPresentationState.POST_OUTRO:
                    if (m_ParametersBhv != null)
                        m_ParametersBhv.SetParameter("camera_selection_direction", DirectionParameter.Directions.None);
                    break;
                default:
                    // With no selected actor, is_ai_turn and camera_selection_direction keep
                    // whatever values they already had.
                    var hero = (QuerySelectedActor.Trigger().SelectedActor);
                    if (hero != null)
                    {
                        // A hero counts as player-controlled only if it has a controller and that
                        // controller reports valid input. Otherwise is_ai_turn is set to true.
                        bool isPlayerControlling = hero.Controller != null && hero.Controller.GetIsInputValid();
                        m_ParametersBhv?.SetParameter("is_ai_turn", !isPlayerControlling);

                        var teamIndex = hero.TeamIndex;
                        var direction = DirectionParameter.Directions.None;
                        // Team 0 maps to Left and team 1 to Right. Any other team index leaves the
                        // direction at None.
                        switch (teamIndex)
                        {
                            case 0:
                                direction = DirectionParameter.Directions.Left;
                                break;
                            case 1:
                                direction = DirectionParameter.Directions.Right;
                                break;
                        }
                        m_ParametersBhv?.SetParameter("camera_selection_direction", direction);
                    }
                    break;
            }

            // The state is written after the direction parameters so that Evaluate sees the whole
            // set at once.
            m_ParametersBhv.SetParameter("combat_presentation_state", state);
            Evaluate();
        }

        /// <summary>
        /// An empty list logs an error and returns without changing any parameter. The first
        /// presentation fixes two things: the main performer, whose team decides friendly versus
        /// enemy target counts, and the skill id used to pick the targeting type.
        /// </summary>
        public void SetSkillResults(IList<SkillPresentationData> skillPresentations)
        {
            if (skillPresentations.Count == 0)
            {
                Debug.LogError("We tried to set skill results with no results");
                return;
            }

            // This reset is required because the flags below are only ever set to true. Without
            // it, a crit or dodge from the previous skill would carry over.
            ClearSkillResults();

            var numKilled = 0;
            var totalHealHealerAmount = 0f;
            var totalHealDamagerAmount = 0f;
            var totalStressHealerAmount = 0f;
            var totalStressDamageAmount = 0f;
            var totalTargetSlotsCount = 0;
            var friendlyTargetSlotsCount = 0;
            var enemyTargetSlotsCount = 0;

            // Target classification for every presentation is relative to this first performer's
            // team, even when a later presentation has a different performer.
            var mainPerformer = Library<uint, ActorInstance>.Instance.GetLibraryElement(skillPresentations[0].PerformerGuid);
            var mainPerformerTeamIndex = mainPerformer.TeamIndex;

            foreach (var skillPresentationData in skillPresentations)
            {
                var skillResource = Utils.Singleton<Actor.ResourceDatabaseSkills>.Instance.GetResource(
                    skillPresentationData.SkillId);
                if (skillResource != null)
                {
                    // When several presentations have skill resources, each one overwrites
                    // camera_zoom_in_direction, so the last one wins. A zoom-in skill turns each
                    // trigger name into a true "camera_zoom_in_" + name parameter.
                    var zoomInResource = skillResource as Actor.ResourceZoomInSkill;
                    if (zoomInResource != null && zoomInResource.ZoomIn)
                    {
                        var mainPerformerTeamInfo = QueryActorTeamInfo.Trigger(skillPresentationData.PerformerGuid);
                        // A performer on the hero team zooms Left and any other performer zooms
                        // Right.
                        var isAlly = mainPerformerTeamInfo.m_TeamIndex == BattleTeams.HERO_TEAM_INDEX;
                        m_ParametersBhv.SetParameter("camera_zoom_in_direction", isAlly ? DirectionParameter.Directions.Left : DirectionParameter.Directions.Right);
                        for (int i = 0, count = zoomInResource.m_CameraZoomInTriggers.Count; i < count; i++)
                            m_ParametersBhv.SetParameter("camera_zoom_in_" + zoomInResource.m_CameraZoomInTriggers[i], true);
                        if (zoomInResource.m_IsRiposte)
                            m_ParametersBhv.SetParameter("is_riposte", true);
                        if (zoomInResource.m_IsActOut)
                            m_ParametersBhv.SetParameter("is_act_out_skill", true);
                    }
                    else
                    {
                        m_ParametersBhv.SetParameter("camera_zoom_in_direction", DirectionParameter.Directions.None);
                    }
                }

                foreach (SkillCalculation.ActorResult skillResult in skillPresentationData.SkillResults)
                {
                    // Only results that share the skill id of the presentation's first result are
                    // counted. Any other result is skipped entirely, including its damage, flags
                    // and kills.
                    if (skillResult.m_SkillId != skillPresentationData.SkillResults[0].m_SkillId)
                    {
                        continue;
                    }

                    // Health damage, heals and stress are summed across all counted results of all
                    // presentations and floored only when written below.
                    totalHealDamagerAmount += skillResult.HealthDamage;

                    if (skillResult.m_AppliedEffectsOutputContainer != null)
                    {
                        foreach (var output in skillResult.m_AppliedEffectsOutputContainer.Outputs)
                        {
                            for (var i = output.EffectInstancesToApply.Count - 1; i > -1; i--)
                            {
                                var effect = output.EffectInstancesToApply[i];
                                totalHealHealerAmount += effect.HealthHealAmount;
                                totalStressDamageAmount += effect.StressDamage;
                                totalStressHealerAmount += effect.StressHeal;
                                
                                foreach (var buff in effect.EffectDefinition.Buffs)
                                {
                                    // A buff tagged both "buff" and "debuff" sets only is_buff,
                                    // because the checks are exclusive.
                                    if (System.Linq.Enumerable.Contains(buff.Tags, "buff"))
                                    {
                                        m_ParametersBhv.SetParameter("is_buff", true);
                                    }
                                    else if (System.Linq.Enumerable.Contains(buff.Tags, "debuff"))
                                    {
                                        m_ParametersBhv.SetParameter("is_debuff", true);
                                    }
                                }
                            }
                        }
                    }

                    // A miss and a dodge raise the same flag.
                    if (skillResult.IsDodge || skillResult.IsMiss)
                    {
                        m_ParametersBhv.SetParameter("is_dodge", true);
                    }
                    if (skillResult.IsCrit && skillResult.HealthDamage > 0f)
                    {
                        m_ParametersBhv.SetParameter("is_health_damage_crit", true);
                    }
                    // A backstab is an act-out result that deals health damage to a target on the
                    // performer's own team.
                    if (skillResult.IsActOut && skillResult.HealthDamage > 0f &&
                        skillResult.m_PerformerTeamIndex == skillResult.m_TargetTeamIndex)
                    {
                        m_ParametersBhv.SetParameter("is_backstab", true);
                    }
                    if (skillResult.IsGuarding)
                    {
                        // A guard from a relationship source sets has_relationship_guard. A guard
                        // from any other source type sets has_token_guard.
                        if (skillResult.m_GuardingSourceType == SourceType.RELATIONSHIP)
                        {
                            m_ParametersBhv.SetParameter("has_relationship_guard", true);
                        }
                        else
                        {
                            m_ParametersBhv.SetParameter("has_token_guard", true);
                        }
                    }

                    // Kills of self-targeted or friendly results are not counted.
                    if (skillResult.IsKill && !skillResult.IsSelfTargeting && !skillResult.IsFriendly)
                        ++numKilled;
                }

                // In play mode, a presentation with fewer than two target actors and no additional
                // targets counts each target as one slot. Otherwise each target counts its Size.
                // For example, targets of size 2 and size 1 together give 3 slots, while a lone
                // size-2 target gives 1. Outside play mode this is always false, so sizes are
                // always used there.
                bool isSingleTarget = Application.isPlaying && skillPresentationData.TargetActors.Count < 2 &&
                    skillPresentationData.AdditionalTargets.Count == 0;
                // The lambda captures the local counters and adds to them directly. It first grows
                // the per-team list until the target's team index is a valid position.
                var CountTarget = new System.Action<CombatActorBhv>((target) => {
                    var targetActor = target.ActorInstance;

                    while (targetActor.TeamIndex >= m_SkillTargetsPerTeam.Count)
                        m_SkillTargetsPerTeam.Add(new HashSet<uint>());

                    if (!m_SkillTargetsPerTeam[targetActor.TeamIndex].Contains(targetActor.m_ActorGuid))
                    {
                        totalTargetSlotsCount += isSingleTarget ? 1 : targetActor.Size;

                        m_SkillTargetsPerTeam[targetActor.TeamIndex].Add(targetActor.m_ActorGuid);

                        if (targetActor.TeamIndex == mainPerformerTeamIndex)
                            friendlyTargetSlotsCount += isSingleTarget ? 1 : targetActor.Size;
                        else
                            enemyTargetSlotsCount += isSingleTarget ? 1 : targetActor.Size;
                    }
                });

                foreach (var target in skillPresentationData.TargetActors)
                    CountTarget(target);

                foreach (var target in skillPresentationData.AdditionalTargets)
                    CountTarget(target);
            }

            // SingleEnemy stays the result when no ActorDataSkill exists for the first skill id.
            // For friendly skills, multi-hit takes precedence over self-only.
            var skillTargetingType = SkillTargetingParameter.SkillTargetingType.SingleEnemy;
            var actorDataSkill = Library<string, ActorDataSkill>.Instance.GetLibraryElement(
                skillPresentations[0].SkillId);
            if (actorDataSkill != null)
            {
                if (actorDataSkill.m_IsFriendly)
                {
                    if (actorDataSkill.m_IsMultiHit)
                        skillTargetingType = SkillTargetingParameter.SkillTargetingType.AOEFriendly;
                    else if (actorDataSkill.m_IsOnlySelfTargetValid)
                        skillTargetingType = SkillTargetingParameter.SkillTargetingType.Self;
                    else
                        skillTargetingType = SkillTargetingParameter.SkillTargetingType.SingleFriendly;
                }
                else
                {
                    skillTargetingType = actorDataSkill.m_IsMultiHit
                    ? SkillTargetingParameter.SkillTargetingType.AOEEnemy
                    : SkillTargetingParameter.SkillTargetingType.SingleEnemy;
                }
            }

            // Totals are floored, so 12.7 becomes 12 and -3.2 becomes -4.
            m_ParametersBhv.SetParameter("health_damage",
                Mathf.FloorToInt(totalHealDamagerAmount));
            m_ParametersBhv.SetParameter("health_heal",
                Mathf.FloorToInt(totalHealHealerAmount));
            m_ParametersBhv.SetParameter("num_enemy_targets",
                enemyTargetSlotsCount);
            m_ParametersBhv.SetParameter("num_friendly_targets",
                friendlyTargetSlotsCount);
            m_ParametersBhv.SetParameter("num_targets",
                totalTargetSlotsCount);
            m_ParametersBhv.SetParameter("num_targets_killed",
                numKilled);
            m_ParametersBhv.SetParameter("stress_damage",
                Mathf.FloorToInt(totalStressDamageAmount));
            m_ParametersBhv.SetParameter("stress_heal",
                Mathf.FloorToInt(totalStressHealerAmount));
            m_ParametersBhv.SetParameter("targeting_type",
                skillTargetingType);

            // Switching to PLAY_SKILL also refreshes the selection direction and AI-turn
            // parameters (in play mode) and runs Evaluate with the freshly written values.
            SetCombatPresentationState(CombatPresentationState.PLAY_SKILL);
        }

        /// <summary>
        /// Returns every skill parameter to its neutral value. The per-team sets are emptied but
        /// kept, so the list keeps its length for the next CountTarget calls.
        /// </summary>
        public void ClearSkillResults()
        {
            m_ParametersBhv.SetParameter("camera_selection_direction", DirectionParameter.Directions.None);
            m_ParametersBhv.SetParameter("camera_zoom_in_direction", DirectionParameter.Directions.None);
            m_ParametersBhv.SetParameter("health_damage", 0);
            m_ParametersBhv.SetParameter("health_heal", 0);
            m_ParametersBhv.SetParameter("has_relationship_guard", false);
            m_ParametersBhv.SetParameter("has_token_guard", false);
            m_ParametersBhv.SetParameter("is_act_out_skill", false);
            m_ParametersBhv.SetParameter("is_ai_turn", false);
            m_ParametersBhv.SetParameter("is_buff", false);
            m_ParametersBhv.SetParameter("is_debuff", false);
            m_ParametersBhv.SetParameter("is_dodge", false);
            m_ParametersBhv.SetParameter("is_health_damage_crit", false);
            m_ParametersBhv.SetParameter("is_riposte", false);
            m_ParametersBhv.SetParameter("is_backstab", false);
            m_ParametersBhv.SetParameter("num_enemy_targets", 0);
            m_ParametersBhv.SetParameter("num_friendly_targets", 0);
            m_ParametersBhv.SetParameter("num_targets", 0);
            m_ParametersBhv.SetParameter("num_targets_killed", 0);
            m_ParametersBhv.SetParameter("stress_damage", 0);
            m_ParametersBhv.SetParameter("stress_heal", 0);
            m_ParametersBhv.SetParameter("targeting_type", SkillTargetingParameter.SkillTargetingType.Unknown);

            foreach (var hashSet in m_SkillTargetsPerTeam)
                hashSet.Clear();
        }

        /// <summary>
        /// The first mapping whose conditions pass against the current parameters wins. If no
        /// mapping passes, or there are none, the result is default(T).
        /// </summary>
        public virtual T Evaluate()
        {
            foreach (var mapping in m_ConditionalMappings)
            {
                if (mapping.Conditions.CheckConditions(m_ParametersBhv))
                    return mapping.Value;
            }

            return default(T);
        }

        #endregion  // Methods
    }
}
