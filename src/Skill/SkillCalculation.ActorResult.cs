/*
 * Calculates and stores the outcome of one skill use between a performer and a target: hit rolls,
 * crit, health damage, heal, and the effects that will be applied, plus a pooled SkillPreview that
 * preview queries read. SkillCalculation builds one ActorResult per performer-target pair. It
 * keeps the result as valid when IsValid holds, or as preview-only when only its SkillPreview has
 * content. The constructor records actor GUIDs, team indexes and death's door status, may force
 * effect crits through CRIT tokens, and builds a Heal from heal effects. Most properties derive
 * their values on each read, and damage, kill and crit readings are gated on IsHit. The nested
 * Damage turns a raw roll and lists of multipliers into final, base, preview and pop-text figures,
 * while Heal sums heal effects and strips them from their outputs.
 */
using Assets.Code.Actor;
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using Assets.Code.Game;
using Assets.Code.Math;
using Assets.Code.Rules;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Condition;
using Assets.Code.Combat;
using Assets.Code.Data;
using Assets.Code.Library;
using Assets.Code.Resist;
using Assets.Code.Token;

using UnityEngine;

using RedExternal;

using System.Linq;

using System.Collections.Generic;

namespace Assets.Code.Skill
{
    public partial class SkillCalculation
    {
        #region Results
        /// <summary>
        /// The fields are readonly and set once by the constructor, but the effect output container
        /// they reference keeps changing afterwards. The constructor may override crits on its
        /// instances. Heal and ConvertMoveEffectsToMoveAmount call RemoveAppliedEffectInstances on
        /// outputs, and ApplyActorResults later applies what remains. Most properties are computed
        /// on each read rather than cached.
        /// </summary>
        public class ActorResult
        {
            #region Public Member Data
            /// <summary>
            /// The COUNT and -1 initializers never survive construction: the only constructor
            /// overwrites the type and both team indexes from its arguments and the two actors.
            /// </summary>
            public readonly ResultType m_Type = ResultType.COUNT;
            public readonly uint m_PerformerActorGuid;
            public readonly int m_PerformerTeamIndex = -1;
            /// <summary>
            /// Death's door status is read once at construction. PerformerIsAtDeathsDoor and
            /// TargetIsAtDeathsDoor return this snapshot, not the actor's live status.
            /// </summary>
            public readonly bool m_PerformerIsAtDeathsDoor;
            public readonly uint m_TargetActorGuid;
            public readonly int m_TargetTeamIndex = -1;
            public readonly bool m_TargetIsAtDeathsDoor;
            /// <summary>
            /// Stays 0, with a null source type, when no guarding actor is passed. IsGuarding and
            /// SkillResult.GetIsSkillAdditionalActOutValid both read 0 as no guard.
            /// </summary>
            public readonly uint m_GuardingActorGuid;
            public readonly SourceType m_GuardingSourceType;
            /// <summary>
            /// For results built by SkillCalculation this is the skill's library id, or the raw
            /// input id when the library has no such skill.
            /// </summary>
            public readonly string m_SkillId;
            public readonly TurnInformation m_TurnInformation;
            /// <summary>
            /// A hit roll is null when no roll was made for that side; for example, friendly pairs
            /// roll neither side. IsHit counts a missing roll as a success, and IsMiss and IsDodge
            /// read null as neither a miss nor a dodge.
            /// </summary>
            private readonly Hit m_PerformerHit;
            private readonly Hit m_TargetHit;
            private readonly Crit m_Crit;
            private readonly Damage m_Damage;
            private readonly Heal m_Heal;
            /// <summary>
            /// The same container is passed to Heal and to the SkillPreview, so anything removed
            /// from it or overridden in it is seen by all three. It is null when the caller had no
            /// effects to gather.
            /// </summary>
            public readonly OutputContainer<SourceDefinition<EffectDefinition>> m_AppliedEffectsOutputContainer;
            public readonly SkillPreview m_SkillPreview;
            private readonly bool m_IsCancelCrit;
            /// <summary>
            /// Both invalidation flags come from the target's class data; the stall flag also needs
            /// the skill itself to be stall invalidating.
            /// </summary>
            public readonly bool m_IsStallInvalidating;
            public readonly bool m_IsActOutSkillAdditionalInvalidating;
            #endregion // Public Member Data

            #region Constructors
            /// <summary>
            /// Order matters here. The hit and team fields are assigned before the crit-token block
            /// because IsHit and IsFriendly read them. The Heal is built before the preview because
            /// the preview receives it. The constructor also changes state outside this object: it
            /// may consume CRIT tokens, override crits on effect instances, remove heal effect
            /// instances from outputs and spawn a preview from the pool.
            /// </summary>
            public ActorResult(ResultType type, ActorInstance performerActor, ActorInstance targetActor, ActorInstance guardingActor, SourceType guardingSourceType, string skillId, bool skillIsStallInvalidating, TurnInformation turnInformation, Hit performerHit, Hit targetHit, Crit crit, Damage damage, OutputContainer<SourceDefinition<EffectDefinition>> appliedEffectsOutputContainer, ObjectPool<SkillPreview> skillPreviewPool)
            {
                m_Type = type;
                // performerActor and targetActor are read without null checks, so both must be
                // non-null; only guardingActor may be null.
                m_PerformerActorGuid = performerActor.m_ActorGuid;
                m_PerformerTeamIndex = performerActor.TeamIndex;
                m_PerformerIsAtDeathsDoor = performerActor.GetIsStatusActive(ActorStatusType.DEATHS_DOOR);
                m_TargetActorGuid = targetActor.m_ActorGuid;
                m_TargetTeamIndex = targetActor.TeamIndex;
                m_TargetIsAtDeathsDoor = targetActor.GetIsStatusActive(ActorStatusType.DEATHS_DOOR);
                if(guardingActor != null)
                {
                    m_GuardingActorGuid = guardingActor.ActorGuid;
                    m_GuardingSourceType = guardingSourceType;
                }
                m_SkillId = skillId;
                m_TurnInformation = turnInformation;
                m_PerformerHit = performerHit;
                m_TargetHit = targetHit;
                m_Crit = crit;
                m_Damage = damage;
                m_AppliedEffectsOutputContainer = appliedEffectsOutputContainer;
                // Only matters during the all-skills coverage test. It is set when that preference
                // is on and the performer's next automated turn is not flagged as a crit, and
                // IsCrit then reports false for this result.
                m_IsCancelCrit = TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS) && performerActor.IsNextAutomatedTurnCrit() == false;
                // Targets without class data leave both invalidation flags false.
                if(targetActor.ActorDataClass != null)
                {
                    if(skillIsStallInvalidating)
                    {
                        m_IsStallInvalidating = targetActor.ActorDataClass.m_IsStallCounted;
                    }
                    m_IsActOutSkillAdditionalInvalidating = targetActor.ActorDataClass.m_IsActOutSkillAdditionalInvalidating;
                }

                // A hit with no Damage object, such as an effect-only result or a non-damaging
                // skill, can still crit through tokens. The scan below looks for any pending
                // effect instance with CanCrit set; without one, no crit tokens are touched.
                if(IsHit && damage == null)
                {
                    bool skillHasPotentialCritEffects = false;
                    if(m_AppliedEffectsOutputContainer != null)
                    {
                        foreach(AppliedEffects.Output<SourceDefinition<EffectDefinition>> output in m_AppliedEffectsOutputContainer.Outputs)
                        {
                            foreach(EffectInstance effectInstance in output.EffectInstancesToApply)
                            {
                                if(effectInstance.CanCrit)
                                {
                                    skillHasPotentialCritEffects = true;
                                }
                            }
                        }
                    }

                    if(skillHasPotentialCritEffects)
                    {
                        bool isForcedCrit = false;
                        // A CRIT token already consumed earlier in this calculation counts without
                        // consuming another. Otherwise one is consumed now if the performer holds
                        // one, and a null consume result means none was available.
                        if(performerActor.TokenContainer.GetNumberOfTokensConsumed(TokenType.CRIT) > 0)
                        {
                            isForcedCrit = true;
                        }
                        else
                        {
                            isForcedCrit = performerActor.TokenContainer.AttemptConsumeTokenAsPerformer(TokenType.CRIT) != null;
                        }

                        // The target's CRIT tokens are only checked when the performer supplied
                        // none and the pair is hostile, so the target never forces a crit on
                        // friendly effects.
                        if(isForcedCrit == false && IsFriendly == false)
                        {
                            if(targetActor.TokenContainer.GetNumberOfTokensConsumed(TokenType.CRIT) > 0)
                            {
                                isForcedCrit = true;
                            }
                            else
                            {
                                isForcedCrit = targetActor.TokenContainer.AttemptConsumeTokenAsTarget(TokenType.CRIT) != null;
                            }
                        }

                        // Forcing uses a different flag from the scan above. OverrideCrit is
                        // called on every instance with CanDoCritCalculation, across all outputs
                        // in the container, including outputs for other pairs.
                        if(isForcedCrit && m_AppliedEffectsOutputContainer != null)
                        {
                            foreach(AppliedEffects.Output<SourceDefinition<EffectDefinition>> output in m_AppliedEffectsOutputContainer.Outputs)
                            {
                                foreach(EffectInstance effectInstance in output.EffectInstancesToApply)
                                {
                                    if(effectInstance.CanDoCritCalculation)
                                    {
                                        effectInstance.OverrideCrit();
                                    }
                                }
                            }
                        }
                    }
                }

                // Heal walks the same container for heal effects aimed at this target and
                // evaluates them, and it is stored in m_Heal only when it found one. The
                // unfiltered instance is still passed to the preview, because its preview figures
                // come from possible effects rather than pending ones.
                Heal potentialHeal = new Heal(performerActor, targetActor, m_AppliedEffectsOutputContainer);
                if(potentialHeal.m_IsValid)
                {
                    m_Heal = potentialHeal;
                }

                // The preview is taken from the calculation's pool. SkillCalculation.ClearResults
                // returns it and OnRecycle wipes it, so its contents are only meaningful until the
                // cached results are cleared.
                m_SkillPreview = skillPreviewPool.Spawn();
                m_SkillPreview.Init(m_Type, performerHit, targetHit, crit, damage, potentialHeal, performerActor, targetActor, guardingActor, m_AppliedEffectsOutputContainer);
            }
            #endregion // Constructors

            #region Public Methods
            /// <summary>
            /// Sums the Move of every pending effect in outputs aimed at this result's target,
            /// wrapping each read in OnApplyStart and OnApplyEnd; effects of +1 and +2 return 3.
            /// Every matching output then gets RemoveAppliedEffectInstances, even one with no move
            /// effect. SkillResult.FinalizeResults calls this only for the performer's results on
            /// itself and adds the total to the forward move it applies straight away.
            /// </summary>
            public int ConvertMoveEffectsToMoveAmount()
            {
                int moveAmount = 0;

                if(m_AppliedEffectsOutputContainer != null)
                {
                    foreach(AppliedEffects.Output<SourceDefinition<EffectDefinition>> output in m_AppliedEffectsOutputContainer.Outputs)
                    {
                        if(m_TargetActorGuid == output.m_TargetActor.ActorGuid)
                        {
                            foreach(EffectInstance effectInstance in output.EffectInstancesToApply)
                            {
                                if(effectInstance.Move != 0)
                                {
                                    effectInstance.OnApplyStart();

                                    moveAmount += effectInstance.Move;

                                    effectInstance.OnApplyEnd();
                                }
                            }
                            output.RemoveAppliedEffectInstances();
                        }
                    }
                }

                return moveAmount;
            }

            /// <summary>
            /// Writes the hit rolls, the damage figures and each pending effect id and source to
            /// the battle log channel. The damage line reads HealthDamage and IsKill from Damage
            /// directly, not through the IsHit-gated properties of this class.
            /// </summary>
            public void DebugLog()
            {
                if(m_PerformerHit != null)
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, $"SkillCalculation: PerformerHit: {m_PerformerHit.m_ToHitChance}% {m_PerformerHit.m_IsHit}");
                }
                if(m_TargetHit != null)
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, $"SkillCalculation: TargetHit: {m_TargetHit.m_ToHitChance}% {m_TargetHit.m_IsHit}");
                }
                if(m_Damage != null)
                {
                    RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, $"SkillCalculation: Damage: m_HealthDamage {m_Damage.HealthDamage} m_IsKill {m_Damage.IsKill} m_IsBlocked {m_Damage.m_IsBlocked}");
                }
                if(m_AppliedEffectsOutputContainer != null)
                {
                    foreach(AppliedEffects.Output<SourceDefinition<EffectDefinition>> output in m_AppliedEffectsOutputContainer.Outputs)
                    {
                        foreach(EffectInstance effectInstance in output.EffectInstancesToApply)
                        {
                            RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, $"SkillCalculation: Effect: {effectInstance.EffectDefinition.m_Id} from: ${effectInstance.SourceType}");
                        }
                    }
                }
            }
            #endregion // Public Methods

            #region Properties
            /// <summary>
            /// Decides whether TryAddActorResult keeps the result in the valid list. It is valid if
            /// it carries valid damage (positive, a kill or a block), a heal, any non-empty effect
            /// output, or either hit roll. A plain miss with nothing else is therefore still valid,
            /// because its roll is present. A result with none of these may still be kept as
            /// preview-only.
            /// </summary>
            public bool IsValid
            {
                get
                {
                    bool result = false;
                    result |= m_Damage != null && m_Damage.IsValid;
                    result |= m_Heal != null;
                    if(m_AppliedEffectsOutputContainer != null)
                    {
                        foreach(AppliedEffects.Output<SourceDefinition<EffectDefinition>> output in m_AppliedEffectsOutputContainer.Outputs)
                        {
                            result |= output.IsEmpty == false;
                        }
                    }
                    result |= m_PerformerHit != null;
                    result |= m_TargetHit != null;
                    return result;
                }
            }

            /// <summary>
            /// Compares the team indexes captured at construction, so a self-targeting result is
            /// always friendly. Friendly results skip target crit tokens in the constructor and
            /// never qualify for ripostes, stress triggers or IsCalculatedHit.
            /// </summary>
            public bool IsFriendly
            {
                get
                {
                    return m_PerformerTeamIndex == m_TargetTeamIndex;
                }
            }

            public bool IsSelfTargeting
            {
                get
                {
                    return m_PerformerActorGuid == m_TargetActorGuid;
                }
            }

            /// <summary>
            /// True when the performer's team index is lower than the target's, for example team 0
            /// acting on team 1. Equal indexes, which includes every friendly result, give false.
            /// </summary>
            public bool IsFacingRight
            {
                get
                {
                    return m_PerformerTeamIndex < m_TargetTeamIndex;
                }
            }

            /// <summary>
            /// Starts true and ANDs in each roll that exists, so a result with no rolls at all
            /// (friendly or effect-only) reads as a hit. Most damage, kill and crit readings below
            /// are gated on this.
            /// </summary>
            public bool IsHit
            {
                get
                {
                    bool result = true;
                    if(m_PerformerHit != null)
                    {
                        result &= m_PerformerHit.m_IsHit;
                    }
                    if(m_TargetHit != null)
                    {
                        result &= m_TargetHit.m_IsHit;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Stricter than IsHit: true only for a hostile result that actually rolled at least
            /// once and was neither missed nor dodged. CalculateSkillResults uses it to decide
            /// whether the HIT team effect types are gathered.
            /// </summary>
            public bool IsCalculatedHit
            {
                get
                {
                    bool result = false;
                    if(IsFriendly == false)
                    {
                        if(m_PerformerHit != null || m_TargetHit != null)
                        {
                            result = IsMiss == false && IsDodge == false;
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Only the performer's roll can produce a miss. Without a performer roll this is
            /// false, even if the target roll failed.
            /// </summary>
            public bool IsMiss
            {
                get
                {
                    bool result = false;

                    if(m_PerformerHit != null)
                    {
                        result = m_PerformerHit.m_IsHit == false;
                    }
                    return result;
                }
            }

            /// <summary>
            /// A dodge needs the performer roll to exist and hit and the target roll to fail, so a
            /// result is never both a miss and a dodge.
            /// </summary>
            public bool IsDodge
            {
                get
                {
                    bool result = false;
                    if(m_PerformerHit != null && m_PerformerHit.m_IsHit && m_TargetHit != null)
                    {
                        result = m_TargetHit.m_IsHit == false;
                    }
                    return result;
                }
            }

            public bool IsRiposte
            {
                get
                {
                    return m_Type == ResultType.RIPOSTE_TARGET;
                }
            }

            public bool IsActOut
            {
                get
                {
                    return m_Type == ResultType.ACT_OUT_TARGET;
                }
            }

            /// <summary>
            /// True whenever damage was calculated, even on a miss or a block. IsDamaging and the
            /// damage amounts below add the IsHit gate on top.
            /// </summary>
            public bool IsDamageCalculated
            {
                get
                {
                    return m_Damage != null;
                }
            }

            /// <summary>
            /// A Damage object computed for a missed result does not count. On a hit this defers to
            /// Damage.IsDamaging, which needs positive damage or a kill.
            /// </summary>
            public bool IsDamaging
            {
                get
                {
                    return IsHit && m_Damage != null && m_Damage.IsDamaging;
                }
            }

            /// <summary>
            /// Returns 0 on a miss even when Damage holds a value. BaseHealthDamage,
            /// HealthDamagePercent and PopTextBaseHealthDamage apply the same gate to the other
            /// Damage figures.
            /// </summary>
            public float HealthDamage
            {
                get
                {
                    if(IsHit == false || m_Damage == null)
                    {
                        return 0.0f;
                    }
                    return m_Damage.HealthDamage;
                }
            }

            public float BaseHealthDamage
            {
                get
                {
                    if(IsHit == false || m_Damage == null)
                    {
                        return 0.0f;
                    }
                    return m_Damage.BaseHealthDamage;
                }
            }

            public float HealthDamagePercent
            {
                get
                {
                    if(IsHit == false || m_Damage == null)
                    {
                        return 0.0f;
                    }
                    return m_Damage.HealthDamagePercent;
                }
            }

            /// <summary>
            /// m_Heal is only assigned when Heal found a pending heal effect for the target, so
            /// this reports whether one exists. It is not gated on IsHit.
            /// </summary>
            public bool IsHealthHeal
            {
                get
                {
                    bool result = false;

                    if(m_Heal != null)
                    {
                        result = true;
                    }
                    return result;
                }
            }

            public float PopTextBaseHealthDamage
            {
                get
                {
                    if(IsHit == false || m_Damage == null)
                    {
                        return 0.0f;
                    }
                    return m_Damage.PopTextBaseHealthDamage;
                }
            }

            public bool IsHealthHealCrit
            {
                get
                {
                    bool result = false;

                    if(m_Heal != null)
                    {
                        result = m_Heal.m_IsCrit;
                    }

                    return result;
                }
            }

            /// <summary>
            /// Sum of the rounded heal values evaluated in Heal, or 0 when no heal effect was
            /// pending. It is not gated on IsHit. SkillCalculation.CalculateResultDamage adds it to
            /// the health change that later results on the same target start from.
            /// </summary>
            public float HealthHeal
            {
                get
                {
                    float result = 0.0f;

                    if(m_Heal != null)
                    {
                        result = m_Heal.m_HealthHeal;
                    }

                    return result;
                }
            }

            public bool PerformerIsAtDeathsDoor
            {
                get
                {
                    return m_PerformerIsAtDeathsDoor;
                }
            }

            /// <summary>
            /// Recomputed on each read. For outputs whose performer and target GUIDs match this
            /// result, it asks EffectCalculation for the stress damage of every instance whose
            /// definition has stress damage and adds them up. Outputs for other pairs in the shared
            /// container are skipped, and the sum is not gated on IsHit.
            /// </summary>
            public float StressDamage
            {
                get
                {
                    float result = 0.0f;

                    if(m_AppliedEffectsOutputContainer != null)
                    {
                        foreach(AppliedEffects.Output<SourceDefinition<EffectDefinition>> output in m_AppliedEffectsOutputContainer.Outputs)
                        {
                            if(output.m_PerformerActor.ActorGuid == m_PerformerActorGuid && output.m_TargetActor.ActorGuid == m_TargetActorGuid)
                            {
                                foreach(EffectInstance effectInstance in output.EffectInstancesToApply)
                                {
                                    if(effectInstance.EffectDefinition.HasStressDamage)
                                    {
                                        result += EffectCalculation.GetStressDamage(output.m_PerformerActor, output.m_TargetActor, effectInstance);
                                    }
                                }
                            }
                        }
                    }

                    return result;
                }
            }

            /// <summary>
            /// Each read reruns the full StressDamage sum.
            /// </summary>
            public bool IsDamagingStress
            {
                get
                {
                    return StressDamage > 0.0f;
                }
            }

            /// <summary>
            /// Uses the same pair filtering and recomputation as StressDamage, summing each
            /// effect's stress heal instead.
            /// </summary>
            public float StressHeal
            {
                get
                {
                    float result = 0.0f;

                    if(m_AppliedEffectsOutputContainer != null)
                    {
                        foreach(AppliedEffects.Output<SourceDefinition<EffectDefinition>> output in m_AppliedEffectsOutputContainer.Outputs)
                        {
                            if(output.m_PerformerActor.ActorGuid == m_PerformerActorGuid && output.m_TargetActor.ActorGuid == m_TargetActorGuid)
                            {
                                foreach(EffectInstance effectInstance in output.EffectInstancesToApply)
                                {
                                    if(effectInstance.EffectDefinition.HasStressHeal)
                                    {
                                        result += EffectCalculation.GetStressHeal(output.m_PerformerActor, output.m_TargetActor, effectInstance);
                                    }
                                }
                            }
                        }
                    }

                    return result;
                }
            }

            public bool IsStressHeal
            {
                get
                {
                    return StressHeal > 0.0f;
                }
            }

            public bool TargetIsAtDeathsDoor
            {
                get
                {
                    return m_TargetIsAtDeathsDoor;
                }
            }

            /// <summary>
            /// A kill comes from either damage or a kill-flagged effect, and both halves need
            /// IsHit, so a miss never kills. ApplyActorResults and SkillResult.OnFinalize collect
            /// kill targets through this.
            /// </summary>
            public bool IsKill
            {
                get
                {
                    return IsDamageKill || IsEffectKill;
                }
            }

            public bool IsDamageKill
            {
                get
                {
                    bool result = false;
                    if(IsHit && m_Damage != null)
                    {
                        result = m_Damage.IsKill;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Unlike StressDamage, this scans every output in the container, not only those for
            /// this performer-target pair. On a hit, any pending effect whose definition has
            /// m_IsKill makes it true.
            /// </summary>
            public bool IsEffectKill
            {
                get
                {
                    bool isKilled = false;
                    if(IsHit && m_AppliedEffectsOutputContainer != null)
                    {
                        foreach(AppliedEffects.Output<SourceDefinition<EffectDefinition>> output in m_AppliedEffectsOutputContainer.Outputs)
                        {
                            foreach(EffectInstance effectInstance in output.EffectInstancesToApply)
                            {
                                isKilled |= effectInstance.EffectDefinition.m_IsKill;
                            }
                        }
                    }
                    return isKilled;
                }
            }

            /// <summary>
            /// Returns the death class tag ignores held by Damage, without the IsHit gate; null
            /// when no damage was calculated.
            /// </summary>
            public IReadOnlyList<string> DeathClassTagIngores
            {
                get
                {
                    IReadOnlyList<string> deathClassTagIngores = null;
                    if(m_Damage != null)
                    {
                        deathClassTagIngores = m_Damage.m_DeathClassTagIgnores;
                    }
                    return deathClassTagIngores;
                }
            }

            /// <summary>
            /// The target's HealthDamageCalculation from Damage, returned only on a hit. It is also
            /// null when Damage was blocked, because Damage skips the calculation then.
            /// </summary>
            public ActorHealthDamageCalculation HealthDamageCalculation
            {
                get
                {
                    ActorHealthDamageCalculation healthDamageCalculation = null;
                    if(IsHit && m_Damage != null)
                    {
                        healthDamageCalculation = m_Damage.m_HealthDamageCalculation;
                    }
                    return healthDamageCalculation;
                }
            }

            /// <summary>
            /// Same condition as IsDamageKill: a hit whose Damage predicts a kill. Effect kills do
            /// not make the death class valid.
            /// </summary>
            public bool IsDeathClassValid
            {
                get
                {
                    bool result = false;

                    if(IsHit && m_Damage != null && m_Damage.IsKill)
                    {
                        result = true;
                    }

                    return result;
                }
            }

            /// <summary>
            /// A result crits if its Crit roll did, or if any pending effect instance reports
            /// IsCrit, including instances forced by OverrideCrit in the constructor. A miss, or
            /// the coverage-test cancel flag, returns false. CalculateOnCritResults reads this to
            /// add the performer's on-crit effects.
            /// </summary>
            public bool IsCrit
            {
                get
                {
                    bool isCrit = false;
                    if(IsHit && m_IsCancelCrit == false)
                    {
                        if(m_Crit != null)
                        {
                            isCrit |= m_Crit.m_IsCrit;
                        }
                        if(m_AppliedEffectsOutputContainer != null)
                        {
                            foreach(AppliedEffects.Output<SourceDefinition<EffectDefinition>> appliedEffectOutput in m_AppliedEffectsOutputContainer.Outputs)
                            {
                                foreach(EffectInstance effectInstance in appliedEffectOutput.EffectInstancesToApply)
                                {
                                    isCrit |= effectInstance.IsCrit;
                                }
                            }
                        }
                    }
                    return isCrit;
                }
            }

            /// <summary>
            /// True if any pending effect definition is flagged m_IsCombo; not gated on IsHit.
            /// </summary>
            public bool IsCombo
            {
                get
                {
                    bool result = false;
                    if(m_AppliedEffectsOutputContainer != null)
                    {
                        foreach(AppliedEffects.Output<SourceDefinition<EffectDefinition>> appliedEffectOutput in m_AppliedEffectsOutputContainer.Outputs)
                        {
                            foreach(EffectInstance effectInstance in appliedEffectOutput.EffectInstancesToApply)
                            {
                                if(effectInstance.EffectDefinition.m_IsCombo)
                                {
                                    result = true;
                                    break;
                                }
                            }
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Blocked comes from Damage: the damage-received multiplier was not above zero, so the
            /// damage became 0. It is only reported on a hit.
            /// </summary>
            public bool IsBlocked
            {
                get
                {
                    bool result = false;
                    if(IsHit && m_Damage != null)
                    {
                        result = m_Damage.m_IsBlocked;
                    }
                    return result;
                }
            }

            /// <summary>
            /// The three death's door readings below come from the target's
            /// HealthDamageCalculation. They need a hit and an unblocked Damage, since a blocked
            /// Damage has no calculation; otherwise they return false or null.
            /// </summary>
            public bool IsEnteringDeathsDoor
            {
                get
                {
                    bool result = false;
                    if(IsHit && m_Damage != null && m_Damage.m_HealthDamageCalculation != null)
                    {
                        result = m_Damage.m_HealthDamageCalculation.m_IsEnteringDeathsDoor;
                    }
                    return result;
                }
            }

            public bool IsDeathsDoorSurvival
            {
                get
                {
                    bool result = false;
                    if(IsHit && m_Damage != null && m_Damage.m_HealthDamageCalculation != null)
                    {
                        result = m_Damage.m_HealthDamageCalculation.m_IsDeathsDoorSurvival;
                    }
                    return result;
                }
            }

            public DeathsDoorCalculationResult DeathsDoorCalculationResult
            {
                get
                {
                    DeathsDoorCalculationResult result = null;
                    if(IsHit && m_Damage != null && m_Damage.m_HealthDamageCalculation != null)
                    {
                        result = m_Damage.m_HealthDamageCalculation.m_DeathsDoorCalculationResult;
                    }
                    return result;
                }
            }

            /// <summary>
            /// Reads 0 as no guard, which is the value left in place when the constructor received
            /// a null guardingActor.
            /// </summary>
            public bool IsGuarding
            {
                get
                {
                    return m_GuardingActorGuid != 0;
                }
            }

            /// <summary>
            /// Requires a TARGET result on a hostile pair whose Damage allows a riposte, and is
            /// false when there is no Damage. Damage.m_IsRipostePossible already requires the
            /// target to hold a RIPOSTE token and the skill to be neither a riposte nor an act-out.
            /// Used for riposte skills flagged m_IsRiposteDamaging.
            /// </summary>
            public bool CanRiposteDamagingResult
            {
                get
                {
                    bool result = true;

                    result &= m_Type == ResultType.TARGET;
                    result &= IsFriendly == false;
                    if(m_Damage != null)
                    {
                        result &= m_Damage.m_IsRipostePossible;
                    }
                    else
                    {
                        result = false;
                    }
                    return result;
                }
            }

            /// <summary>
            /// The integer &amp; acts as a logical AND. The result is true only for a TARGET result
            /// against a hostile target, with no damage requirement. Used for riposte skills
            /// flagged m_IsRiposteNonDamaging.
            /// </summary>
            public bool CanRiposteNonDamagingResult
            {
                get
                {
                    return ((m_Type == ResultType.TARGET ? 1 : 0) & (IsFriendly == false ? 1 : 0)) != 0;
                }
            }

            /// <summary>
            /// Needs a hostile TARGET result, then looks both actors up again from the actor
            /// library by GUID, so their current class data is read. An actor missing from the
            /// library or lacking class data does not veto the result. Either actor with
            /// m_IsStressTriggerValid set to false does.
            /// </summary>
            public bool IsStressTriggerValid
            {
                get
                {
                    bool result = true;

                    result &= IsFriendly == false;
                    result &= m_Type == ResultType.TARGET;

                    if(result)
                    {
                        ActorInstance performerActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_PerformerActorGuid);
                        if(performerActor != null && performerActor.ActorDataClass != null)
                        {
                            result &= performerActor.ActorDataClass.m_IsStressTriggerValid;
                        }
                    }

                    if(result)
                    {
                        ActorInstance targetActor = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(m_TargetActorGuid);
                        if(targetActor != null && targetActor.ActorDataClass != null)
                        {
                            result &= targetActor.ActorDataClass.m_IsStressTriggerValid;
                        }
                    }
                    return result;
                }
            }

            /// <summary>
            /// Self-targeting results qualify only as ADDITIONAL_EFFECTS, and every other pair only
            /// as TARGET, so riposte and act-out results never qualify.
            /// </summary>
            public bool IsActOutValid
            {
                get
                {
                    bool isValid = true;
                    if(IsSelfTargeting)
                    {
                        isValid = m_Type == ResultType.ADDITIONAL_EFFECTS;
                    }
                    else
                    {
                        isValid = m_Type == ResultType.TARGET;
                    }
                    return isValid;
                }
            }
            #endregion // Properties

            #region Results
            // Crit Result
            public class Crit
            {
                #region Public Member Data
                /// <summary>
                /// m_CritScore counts the crit sources found by CalculateResutCrit (test
                /// preferences, CRIT tokens, a successful stat roll) and selects the crit damage
                /// multiplier. m_CritChance is clamped to 0..1 for the preview. m_IsCrit means a
                /// score above zero on a hit.
                /// </summary>
                public readonly int m_CritScore;
                public readonly float m_CritChance;
                public readonly bool m_IsCrit;
                #endregion // Public Member Data

                #region Constructors
                public Crit(int critScore, float critChance, bool isCrit)
                {
                    m_CritScore = critScore;
                    m_CritChance = critChance;
                    m_IsCrit = isCrit;
                }
                #endregion // Constructors
            }

            // Health Damage Result
            public class Damage
            {
                #region Private Member Data
                /// <summary>
                /// m_HealthDamage is the rolled damage, or the crit maximum, before multipliers.
                /// Base and range are the performer's stat values, kept for the preview's low and
                /// high figures.
                /// </summary>
                private readonly float m_HealthDamage;
                private readonly float m_HealthDamageBase;
                private readonly float m_HealthDamageRange;
                /// <summary>
                /// CalculateResultDamage builds three multiplier lists. The main list gets the
                /// received and dealt multipliers and any crit multiplier. The preview list lacks
                /// the crit multiplier. The pop-text list only counts sources flagged
                /// m_IsPopTextBaseDamage.
                /// </summary>
                private readonly IReadOnlyList<float> m_HealthDamageMultipliers;
                private readonly IReadOnlyList<float> m_HealthDamagePreviewMultipliers;
                private readonly IReadOnlyList<float> m_HealthDamagePopTextBaseMultipliers;
                /// <summary>
                /// The target's maximum health when the Damage was built; it is the divisor of
                /// HealthDamagePercent.
                /// </summary>
                private readonly float m_HealthMax;
                #endregion // Private Member Data

                #region Public Member Data
                public readonly ActorHealthDamageCalculation m_HealthDamageCalculation;
                public readonly string m_DeathClassId;
                public readonly bool m_IsBlocked;
                public readonly IReadOnlyList<string> m_DeathClassTagIgnores;
                public readonly bool m_IsRipostePossible;
                #endregion // Public Member Data

                #region Constructors
                /// <summary>
                /// Unblocked damage runs the target's HealthDamageCalculate with the final
                /// multiplied HealthDamage and the health change from earlier results on the same
                /// target; that call decides kills and death's door. A blocked Damage skips it,
                /// leaving the calculation and death class id null, so IsKill is false.
                /// </summary>
                public Damage(float healthDamage, float healthDamageBase, float healthDamageRange, IReadOnlyList<float> healthDamageMultipliers, IReadOnlyList<float> healthDamagePreviewMultipliers, IReadOnlyList<float> healthDamagePopTextBaseDamageMultipliers, bool isBlocked, bool isRipostePosible, float previousResultHealthChange, IReadOnlyList<string> deathClassTagIngores, ActorInstance performerActor, ActorInstance targetActor)
                {
                    m_HealthDamage = healthDamage;
                    m_HealthDamageBase = healthDamageBase;
                    m_HealthDamageRange = healthDamageRange;
                    m_HealthDamageMultipliers = healthDamageMultipliers;
                    m_HealthDamagePreviewMultipliers = healthDamagePreviewMultipliers;
                    m_HealthDamagePopTextBaseMultipliers = healthDamagePopTextBaseDamageMultipliers;
                    m_HealthMax = targetActor.HpMax;
                    m_IsBlocked = isBlocked;
                    m_DeathClassTagIgnores = deathClassTagIngores;
                    if(m_IsBlocked == false)
                    {
                        m_HealthDamageCalculation = targetActor.HealthDamageCalculate(performerActor, SourceType.SKILL, previousResultHealthChange, HealthDamage);
                        if(m_HealthDamageCalculation.m_IsKill)
                        {
                            // The death class id is the target's DeathActorDataId, recorded only
                            // when a kill is predicted.
                            m_DeathClassId = targetActor.DeathActorDataId;
                        }
                    }
                    m_IsRipostePossible = isRipostePosible;
                }
                #endregion // Constructors

                #region Properties
                /// <summary>
                /// A block counts as valid even though its damage is 0; otherwise positive damage
                /// or a predicted kill is needed.
                /// </summary>
                public bool IsValid
                {
                    get
                    {
                        return HealthDamage > 0.0f || IsKill || m_IsBlocked;
                    }
                }

                public bool IsKill
                {
                    get
                    {
                        bool result = false;

                        if(m_HealthDamageCalculation != null)
                        {
                            result = m_HealthDamageCalculation.m_IsKill;
                        }

                        return result;
                    }
                }

                /// <summary>
                /// Unlike IsValid, a block alone is not damaging.
                /// </summary>
                public bool IsDamaging
                {
                    get
                    {
                        return HealthDamage > 0.0f || IsKill;
                    }
                }

                /// <summary>
                /// Multiplies the roll by every multiplier and rounds: a roll of 10 with
                /// multipliers 0.5 and 1.2 gives Round(6) = 6.
                /// </summary>
                public float HealthDamage
                {
                    get
                    {
                        return GetDamage(m_HealthDamage, GetMultiplier(m_HealthDamageMultipliers, true, true));
                    }
                }

                /// <summary>
                /// Keeps only multipliers above 1, so reductions are left out: the same roll of 10
                /// with 0.5 and 1.2 gives 12.
                /// </summary>
                public float BaseHealthDamage
                {
                    get
                    {
                        return GetDamage(m_HealthDamage, GetMultiplier(m_HealthDamageMultipliers, true, false));
                    }
                }

                /// <summary>
                /// Final damage divided by the captured maximum health; 6 damage against a maximum
                /// of 24 gives 0.25.
                /// </summary>
                public float HealthDamagePercent
                {
                    get
                    {
                        return (HealthDamage / m_HealthMax);
                    }
                }

                /// <summary>
                /// Low end of the preview, the base stat through the preview multipliers: base 4
                /// with a multiplier of 2 gives 8.
                /// </summary>
                public float PreviewHealthDamageLow
                {
                    get
                    {
                        return GetDamage(m_HealthDamageBase, GetMultiplier(m_HealthDamagePreviewMultipliers, true, true));
                    }
                }

                /// <summary>
                /// High end adds the range: base 4, range 3 and a multiplier of 2 give 14.
                /// </summary>
                public float PreviewHealthDamageHigh
                {
                    get
                    {
                        return GetDamage((m_HealthDamageBase + m_HealthDamageRange), GetMultiplier(m_HealthDamagePreviewMultipliers, true, true));
                    }
                }

                /// <summary>
                /// Same value as HealthDamage. On a crit that is already the maximum roll times the
                /// crit multiplier.
                /// </summary>
                public float PreviewCritDamage
                {
                    get
                    {
                        return HealthDamage;
                    }
                }

                /// <summary>
                /// Uses the pop-text multipliers, which leave out sources not flagged
                /// m_IsPopTextBaseDamage.
                /// </summary>
                public float PopTextBaseHealthDamage
                {
                    get
                    {
                        return GetDamage(m_HealthDamage, GetMultiplier(m_HealthDamagePopTextBaseMultipliers, true, true));
                    }
                }
                #endregion // Properties

                #region Private Methods
                private float GetDamage(float damageValue, float damageMultiplier)
                {
                    return MathUtils.Round(damageValue * damageMultiplier);
                }

                /// <summary>
                /// Multiplies the list together. Values above 1 are taken only when includePositive
                /// is set, and values of 1 or below only when includeNegative is set. The product
                /// is floored at 0, and an empty list gives 1. For example, [0.5, 1.2, 1.5] gives
                /// 0.9 with both flags and 1.8 with positives only.
                /// </summary>
                private float GetMultiplier(IReadOnlyList<float> multipliers, bool includePositive, bool includeNegative)
                {
                    float returnMultplier = 1.0f;
                    foreach(float multiplier in multipliers)
                    {
                        bool includeMultiplier = false;
                        if(multiplier > 1.0f)
                        {
                            includeMultiplier = includePositive;
                        }
                        else
                        {
                            includeMultiplier = includeNegative;
                        }

                        if(includeMultiplier)
                        {
                            returnMultplier *= multiplier;
                        }
                    }
                    returnMultplier = Mathf.Max(returnMultplier, 0.0f);
                    return returnMultplier;
                }
                #endregion // Private Methods
            }

            // Hit Result
            public class Hit
            {
                #region Public Member Data
                /// <summary>
                /// m_ToHitChance is 1 minus the chance of the first EVADE token, or exactly 1 or 0
                /// under the test preferences. m_IsHit is whether no EVADE token was actually
                /// consumed.
                /// </summary>
                public readonly float m_ToHitChance;
                public readonly bool m_IsHit;
                #endregion // Public Member Data

                #region Constructors
                public Hit(float toHitChance, bool isHit)
                {
                    m_ToHitChance = toHitChance;
                    m_IsHit = isHit;
                }
                #endregion // Constructors
            }

            // Skill Preview for a {Performer - Calculation Category - Target} combo that has a potential valid result
            public class SkillPreview : IPoolableEvents<SkillPreview>
            {
                #region Private Member Data                
                /// <summary>
                /// Init fills these collections and the read-only properties below expose them.
                /// They are allocated once in the constructor and emptied by OnRecycle, so pooled
                /// instances reuse them. Only m_TargetResists can be replaced, by its deduplicated
                /// copy.
                /// </summary>
                private List<string> m_PerformerAttemptedTokenConsumeIds;
                private List<string> m_TargetAttemptedTokenConsumeIds;
                private List<string> m_TargetConditionValidEffectIds;
                private List<ResistDefinition> m_TargetResists;
                private Dictionary<string, float> m_PerformerResistanceIgnoreStatValues;
                private Dictionary<string, float> m_TargetResistanceStatValues;
                private List<string> m_TargetTokenRemoveIds;
                private List<string> m_TargetTokenRemoveTags;
                private List<string> m_GuardAttemptedTokenConsumeIds;
                #endregion // Private Member Data
                #region Properties
                /// <summary>
                /// Set only by Init and OnRecycle.
                /// </summary>
                public ResultType m_ResultType { get; private set; }
                public uint m_PerformerActorGuid { get; private set; }
                public uint m_TargetActorGuid { get; private set; }
                public float m_TargetHealthHealBase { get; private set; }
                public float m_TargetHealthHealRange { get; private set; }
                public uint m_GuardingActorGuid { get; private set; }
                public bool m_IsToHitValid { get; private set; }
                public bool m_IsDamageValid { get; private set; }
                public bool m_IsHealValid { get; private set; }
                public bool m_IsCritValid { get; private set; }
                public float m_ToHitChance { get; private set; }
                public float m_DamageLow { get; private set; }
                public float m_DamageHigh { get; private set; }
                public float m_CritChance { get; private set; }
                public float m_CritDamage { get; private set; }
                #endregion // Properties
                #region Constructors
                /// <summary>
                /// Runs once per pooled instance; after that the pool reuses it through OnRecycle
                /// and Init.
                /// </summary>
                public SkillPreview()
                {
                    m_PerformerAttemptedTokenConsumeIds = new List<string>();
                    m_TargetAttemptedTokenConsumeIds = new List<string>();
                    m_TargetConditionValidEffectIds = new List<string>();
                    m_TargetResists = new List<ResistDefinition>();
                    m_PerformerResistanceIgnoreStatValues = new Dictionary<string, float>();
                    m_TargetResistanceStatValues = new Dictionary<string, float>();
                    m_TargetTokenRemoveIds = new List<string>();
                    m_TargetTokenRemoveTags = new List<string>();
                    m_GuardAttemptedTokenConsumeIds = new List<string>();
                }
                #endregion // Constructors
                #region Public Methods
                /// <summary>
                /// Expects a fresh or recycled instance. The heal base and range are added with +=
                /// and every list is appended to, so a second Init without OnRecycle in between
                /// would add to the first. performerActor and targetActor must be non-null because
                /// their GUIDs are read first.
                /// </summary>
                public void Init(ResultType resultType, Hit performerHit, Hit targetHit, Crit crit, Damage damage, Heal heal, ActorInstance performerActor, ActorInstance targetActor, ActorInstance guardingActor, OutputContainer<SourceDefinition<EffectDefinition>> appliedEffectsOutputContainer)
                {
                    m_ResultType = resultType;
                    m_PerformerActorGuid = performerActor.ActorGuid;
                    m_TargetActorGuid = targetActor.ActorGuid;
                    // The preview hit chance is the product of both rolls, so 0.75 and 0.8 give
                    // 0.6. With neither roll it stays 1 and m_IsToHitValid stays false.
                    m_ToHitChance = 1.0f;
                    if(performerHit != null)
                    {
                        m_ToHitChance *= performerHit.m_ToHitChance;
                        m_IsToHitValid = true;
                    }
                    if(targetHit != null)
                    {
                        m_ToHitChance *= targetHit.m_ToHitChance;
                        m_IsToHitValid = true;
                    }
                    // Only the crit chance is copied. m_IsCritValid is not part of IsValid.
                    if(crit != null)
                    {
                        m_CritChance = crit.m_CritChance;
                        m_IsCritValid = true;
                    }
                    if(damage != null)
                    {
                        // The damage preview spans PreviewHealthDamageLow to
                        // PreviewHealthDamageHigh; m_CritDamage is the actual damage of this
                        // result.
                        m_DamageLow = damage.PreviewHealthDamageLow;
                        m_DamageHigh = damage.PreviewHealthDamageHigh;
                        m_CritDamage = damage.PreviewCritDamage;
                        m_IsDamageValid = true;
                    }
                    if(heal != null)
                    {
                        // ActorResult always passes a Heal here, so validity comes from the
                        // rounded preview figures: m_IsHealValid is set only when the base or the
                        // range is positive.
                        m_TargetHealthHealBase += MathUtils.Round(heal.m_PreviewBase);
                        m_TargetHealthHealRange += MathUtils.Round(heal.m_PreviewRange);
                        if(m_TargetHealthHealBase > 0.0f || m_TargetHealthHealRange > 0.0f)
                        {
                            m_IsHealValid = true;
                        }
                    }
                    if(performerActor != null)
                    {
                        // Each actor's consume-attempted tokens go into its own list, filtered by
                        // the actor's statuses in AddConsumeAttemptedTokenIds.
                        AddConsumeAttemptedTokenIds(performerActor, ref m_PerformerAttemptedTokenConsumeIds);
                    }
                    if(targetActor != null)
                    {
                        AddConsumeAttemptedTokenIds(targetActor, ref m_TargetAttemptedTokenConsumeIds);
                        if(appliedEffectsOutputContainer != null)
                        {
                            foreach(AppliedEffects.Output<SourceDefinition<EffectDefinition>> output in appliedEffectsOutputContainer.Outputs)
                            {
                                // Covers every effect that could apply, not only those that will.
                                // Each effect's id, its resists against the target, and any token
                                // removal id or tag feed the preview.
                                foreach(SourceDefinition<EffectDefinition> effectDefinition in output.EffectsPossibleApply)
                                {
                                    m_TargetConditionValidEffectIds.Add(effectDefinition.Definition.m_Id);
                                    m_TargetResists.AddRange(ResistCalculation.GetResistsForEffectDefinition(effectDefinition.Definition, targetActor, SourceType.SKILL));

                                    if(StringUtils.IsNullOrEmpty(effectDefinition.Definition.m_TokenRemoveId) == false)
                                    {
                                        m_TargetTokenRemoveIds.Add(effectDefinition.Definition.m_TokenRemoveId);
                                    }

                                    if(StringUtils.IsNullOrEmpty(effectDefinition.Definition.m_TokenRemoveTag) == false)
                                    {
                                        m_TargetTokenRemoveTags.Add(effectDefinition.Definition.m_TokenRemoveTag);
                                    }
                                }
                            }
                            // Several effects can share a resist. Distinct removes the repeats and
                            // is skipped when there are zero or one entries.
                            if(m_TargetResists.Count > 1)
                            {
                                m_TargetResists = m_TargetResists.Distinct().ToList();
                            }
                        }
                        // The performer's resistance-ignore values and the target's resistance
                        // values are only gathered for primary TARGET results, and only when the
                        // target's team index is not 0.
                        if(resultType == ResultType.TARGET && targetActor.TeamIndex != 0)
                        {
                            performerActor.GetUnclampedSubstatValues(ActorStatType.RESISTANCE_IGNORE, ref m_PerformerResistanceIgnoreStatValues);
                            targetActor.GetUnclampedSubstatValues(ActorStatType.RESISTANCE, ref m_TargetResistanceStatValues);
                        }
                    }
                    if(guardingActor != null)
                    {
                        // The guard's GUID and its consume-attempted tokens are kept apart from
                        // the target's.
                        m_GuardingActorGuid = guardingActor.m_ActorGuid;
                        AddConsumeAttemptedTokenIds(guardingActor, ref m_GuardAttemptedTokenConsumeIds);
                    }
                }
                #endregion // Public Methods

                public IReadOnlyList<string> PerformerAttemptedTokenConsumeIds
                {
                    get
                    {
                        return m_PerformerAttemptedTokenConsumeIds;
                    }
                }

                public IReadOnlyList<string> TargetAttemptedTokenConsumeIds
                {
                    get
                    {
                        return m_TargetAttemptedTokenConsumeIds;
                    }
                }

                public IReadOnlyList<string> TargetConditionValidEffectIds
                {
                    get
                    {
                        return m_TargetConditionValidEffectIds;
                    }
                }

                public IReadOnlyList<ResistDefinition> TargetResists
                {
                    get
                    {
                        return m_TargetResists;
                    }
                }

                public IReadOnlyDictionary<string, float> PerformerResistanceIgnoreStatValues
                {
                    get
                    {
                        return m_PerformerResistanceIgnoreStatValues;
                    }
                }

                public IReadOnlyDictionary<string, float> TargetResistanceStatValues
                {
                    get
                    {
                        return m_TargetResistanceStatValues;
                    }
                }

                public IReadOnlyList<string> TargetTokenRemoveIds
                {
                    get
                    {
                        return m_TargetTokenRemoveIds;
                    }
                }

                public IReadOnlyList<string> TargetTokenRemoveTags
                {
                    get
                    {
                        return m_TargetTokenRemoveTags;
                    }
                }

                public IReadOnlyList<string> GuardAttemptedTokenConsumeIds
                {
                    get
                    {
                        return m_GuardAttemptedTokenConsumeIds;
                    }
                }

                #region Helper Methods
                /// <summary>
                /// A token is listed by definition id only when every status in its
                /// PreviewValidStatuses is active on the actor, so a token with no such statuses is
                /// always listed.
                /// </summary>
                private void AddConsumeAttemptedTokenIds(ActorInstance actorInstance, ref List<string> consumeAttemptedTokenIds)
                {
                    foreach(TokenInstance tokenInstance in actorInstance.TokenContainer.GetConsumeAttemptedTokens())
                    {
                        bool isTokenValid = true;
                        TokenDefinition tokenDefinition = tokenInstance.Definition;
                        foreach(ActorStatusType previewStatus in tokenDefinition.PreviewValidStatuses)
                        {
                            isTokenValid &= actorInstance.GetIsStatusActive(previewStatus);
                        }

                        if(isTokenValid)
                        {
                            consumeAttemptedTokenIds.Add(tokenDefinition.Id);
                        }
                    }
                }

                /// <summary>
                /// Nothing happens on spawn; Init fills the instance afterwards.
                /// </summary>
                public void OnSpawned(IRecycler<SkillPreview> poolRecycler)
                {
                }

                /// <summary>
                /// Resets everything Init can write, so the next Init starts from zeros, COUNT and
                /// empty collections. m_ToHitChance goes to 0 here, but Init sets it back to 1.
                /// </summary>
                public void OnRecycle()
                {
                    m_ResultType = ResultType.COUNT;
                    m_PerformerActorGuid = 0;
                    m_PerformerAttemptedTokenConsumeIds.Clear();
                    m_TargetActorGuid = 0;
                    m_TargetAttemptedTokenConsumeIds.Clear();
                    m_TargetConditionValidEffectIds.Clear();
                    m_TargetResists.Clear();
                    m_PerformerResistanceIgnoreStatValues.Clear();
                    m_TargetResistanceStatValues.Clear();
                    m_TargetTokenRemoveIds.Clear();
                    m_TargetTokenRemoveTags.Clear();
                    m_TargetHealthHealBase = 0.0f;
                    m_TargetHealthHealRange = 0.0f;
                    m_GuardingActorGuid = 0;
                    m_GuardAttemptedTokenConsumeIds.Clear();
                    m_IsToHitValid = false;
                    m_IsDamageValid = false;
                    m_IsHealValid = false;
                    m_IsCritValid = false;
                    m_ToHitChance = 0.0f;
                    m_DamageLow = 0.0f;
                    m_DamageHigh = 0.0f;
                    m_CritChance = 0.0f;
                    m_CritDamage = 0.0f;
                }
                #endregion

                #region Properties
                /// <summary>
                /// TryAddActorResult checks this only for results that failed ActorResult.IsValid.
                /// Any collected token id, condition-valid effect, resist or stat value, or a valid
                /// hit, damage or heal, keeps the result as preview-only. A crit chance alone does
                /// not.
                /// </summary>
                public bool IsValid
                {
                    get
                    {
                        bool result = false;

                        result |= m_PerformerAttemptedTokenConsumeIds.Count > 0;
                        result |= m_TargetAttemptedTokenConsumeIds.Count > 0;
                        result |= m_TargetConditionValidEffectIds.Count > 0;
                        result |= m_TargetResists.Count > 0;
                        result |= m_PerformerResistanceIgnoreStatValues.Count > 0;
                        result |= m_TargetResistanceStatValues.Count > 0;
                        result |= m_TargetTokenRemoveIds.Count > 0;
                        result |= m_TargetTokenRemoveTags.Count > 0;
                        result |= m_GuardAttemptedTokenConsumeIds.Count > 0;
                        result |= m_IsToHitValid;
                        result |= m_IsDamageValid;
                        result |= m_IsHealValid;

                        return result;
                    }
                }

                /// <summary>
                /// Both dictionaries are only filled for TARGET results against a target whose team
                /// index is not 0, so other previews report false.
                /// </summary>
                public bool HasResistanceStatValues
                {
                    get
                    {
                        return ListUtils.IsEmpty(m_PerformerResistanceIgnoreStatValues) == false || ListUtils.IsEmpty(m_TargetResistanceStatValues) == false;
                    }
                }
                #endregion // Properties
            }

            // Turn Info for an actor result 
            public class TurnInformation
            {
                #region Public Member Data
                /// <summary>
                /// Round and turn from BattleTurnOrder when the result was calculated.
                /// SkillCalculation passes null instead when there is no turn order.
                /// </summary>
                public readonly int m_Round;
                public readonly int m_Turn;
                #endregion // Public Member Data

                #region Constructors
                public TurnInformation(int round, int turn)
                {
                    m_Round = round;
                    m_Turn = turn;
                }
                #endregion // Constructors
            }

            // Health Heal Result
            public class Heal
            {
                #region Public Member Data
                /// <summary>
                /// m_IsValid becomes true at the first pending heal effect for the target, and
                /// m_IsCrit if any of them crit. m_HealthHeal sums their rounded heals.
                /// m_PreviewBase and m_PreviewRange sum the rounded low end and spread of every
                /// possible heal effect.
                /// </summary>
                public readonly bool m_IsValid;
                public readonly bool m_IsCrit;
                public readonly float m_HealthHeal;
                public readonly float m_PreviewBase;
                public readonly float m_PreviewRange;
                #endregion // Public Member Data

                #region Constructors
                /// <summary>
                /// Only outputs whose target is this target actor are read. Pending heal instances
                /// are evaluated between OnApplyStart and OnApplyEnd and their rounded heals
                /// summed. The preview figures then come from every possible heal effect, scaled by
                /// 1 + m_CritMultiplier when that definition can crit for this pair. For example,
                /// normal 4, range 2 and multiplier 0.5 add 6 and 3.
                /// </summary>
                public Heal(ActorInstance performerActor, ActorInstance targetActor, OutputContainer<SourceDefinition<EffectDefinition>> appliedEffectsOutputContainer)
                {
                    if(appliedEffectsOutputContainer != null)
                    {
                        foreach(AppliedEffects.Output<SourceDefinition<EffectDefinition>> effectOutput in appliedEffectsOutputContainer.Outputs)
                        {
                            if(effectOutput.m_TargetActor == targetActor)
                            {
                                foreach(EffectInstance effectInstance in effectOutput.EffectInstancesToApply)
                                {
                                    if(effectInstance.EffectDefinition.HasHealthHeal)
                                    {
                                        effectInstance.OnApplyStart();

                                        m_IsValid = true;
                                        m_IsCrit |= effectInstance.IsCrit;
                                        float healthHeal = EffectCalculation.GetHealthHeal(performerActor, targetActor, effectInstance);
                                        m_HealthHeal += MathUtils.Round(healthHeal);
                                        
                                        effectInstance.OnApplyEnd();
                                    }
                                }

                                foreach(SourceDefinition<EffectDefinition> testEffectInstance in effectOutput.EffectsPossibleApply)
                                {
                                    if(testEffectInstance.Definition.HasHealthHeal)
                                    {
                                        float normalValue = 0.0f;
                                        float rangeValue = 0.0f;

                                        EffectCalculation.GetHealthHeal(performerActor, targetActor, testEffectInstance.Definition, testEffectInstance.SourceType, out normalValue, out rangeValue);
                                        // GetCanCritFromSkillAttributes is told whether performer
                                        // and target share a team.
                                        if(testEffectInstance.Definition.GetCanCritFromSkillAttributes(performerActor.TeamIndex == targetActor.TeamIndex))
                                        {
                                            float normalBaseCrit = normalValue * (1.0f + testEffectInstance.Definition.m_CritMultiplier);
                                            float normalRangeCrit = rangeValue * (1.0f + testEffectInstance.Definition.m_CritMultiplier);

                                            m_PreviewBase += MathUtils.Round(normalBaseCrit);
                                            m_PreviewRange += MathUtils.Round(normalRangeCrit);
                                        }
                                        else
                                        {
                                            m_PreviewBase += MathUtils.Round(normalValue);
                                            m_PreviewRange += MathUtils.Round(rangeValue);
                                        }
                                    }
                                }

                                // Once a heal has been found, RemoveAppliedEffectInstances is
                                // called on the output. m_IsValid carries over between iterations,
                                // so later matching outputs in the loop get the call as well.
                                if(m_IsValid)
                                {
                                    effectOutput.RemoveAppliedEffectInstances();
                                }
                            }
                        }
                    }
                }
                #endregion // Constructors
            }
            #endregion // Results
        }
        #endregion // Results
    }
}
