using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Actor;
using Assets.Code.Combat;
using Assets.Code.Library;
using Assets.Code.Quirk;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Utils;
using RedExternal;

namespace Assets.Code.Audio
{
    /// <summary>
    ///     Simple data structure that is returned from query methods that find
    ///     (SFX or Narration) relevant actors from a list of skill results.
    /// </summary>
    public class SkillResultSfxActors
    {
        /// <summary>
        /// Only the last guarding result is kept, and it stays 0 when no result guards.
        /// </summary>
        public uint m_guardedActorGuid;
        public SourceType m_guardSourceType;

        public List<uint> m_opposingTeamHitActorGuids = new List<uint>();
        public List<uint> m_opposingTeamMissActorGuids = new List<uint>();
        public List<uint> m_sameTeamHitActorGuids = new List<uint>();

        public List<uint> m_crittedActorGuids = new List<uint>();
        public List<uint> m_actingOutActorGuids = new List<uint>();
    }

    /// <summary> See <see cref="SkillResultSfxActors"/>. </summary>
    public class SkillResultNarrationActors
    {
        /// <summary>
        /// Narration entries are built by GetSkillResultNarrationActors. Results that are kills
        /// never produce entries.
        /// </summary>
        public class HealthDamaged
        {
            public readonly uint m_actorGuid;
            /// <summary>
            ///     Health damage as compared to target actor's original total HP pool
            ///     (i.e. /before/ incoming damage) expressed as a percentage from 0f-1f.
            /// </summary>
            public readonly float m_healthDamagePercent;

            public HealthDamaged(uint actorGuid, float healthDamagePercent)
            {
                m_actorGuid = actorGuid;
                m_healthDamagePercent = healthDamagePercent;
            }
        }

        public class HealthHealed
        {
            public readonly uint m_actorGuid;
            public readonly bool m_isSelf;
            public readonly bool m_wasAtDeathsDoor;

            public HealthHealed(uint actorGuid, bool isSelf, bool wasAtDeathsDoor)
            {
                m_actorGuid = actorGuid;
                m_isSelf = isSelf;
                m_wasAtDeathsDoor = wasAtDeathsDoor;
            }
        }

        public class StressHealed
        {
            public readonly uint m_actorGuid;
            public readonly bool m_isSelf;

            public StressHealed(uint actorGuid, bool isSelf)
            {
                m_actorGuid = actorGuid;
                m_isSelf = isSelf;
            }
        }

        public class Crit
        {
            public readonly uint m_performerActorGuid;
            public readonly uint m_targetActorGuid;

            public Crit(uint performerActorGuid, uint targetActorGuid)
            {
                m_performerActorGuid = performerActorGuid;
                m_targetActorGuid = targetActorGuid;
            }
        }

        public class DeathsDoor
        {
            public readonly uint m_actorGuid;
            /// <summary>
            /// True when the battle has no prior Death's Door status count recorded for the actor,
            /// at the time of the query.
            /// </summary>
            public readonly bool m_isFirstTime;

            public DeathsDoor(uint actorGuid, bool isFirstTime)
            {
                m_actorGuid = actorGuid;
                m_isFirstTime = isFirstTime;
            }
        }

        public List<HealthDamaged> m_healthDamagedActors = new List<HealthDamaged>();
        public List<HealthHealed> m_healthHealedActors = new List<HealthHealed>();
        public List<uint> m_stressDamagedActorGuids = new List<uint>();
        public List<StressHealed> m_stressHealedActors = new List<StressHealed>();
        public List<Crit> m_crittedActors = new List<Crit>();
        public List<uint> m_missedActorGuids = new List<uint>();
        public List<DeathsDoor> m_enteringDeathsDoorActors = new List<DeathsDoor>();
        public List<uint> m_survivedDeathsDoorActorGuids = new List<uint>();
    }

    /// <summary> Important note on percentage conversions: </summary>
    /// <remarks>
    ///     When converting RPG game percentage values into Audio DSP parameters
    ///     the RPG percentage should always be divided by 100 to get the "ratio" value.
    ///     To put this another way, the RPG game always represents percentages as
    ///     _percent values_ (i.e. 10.78%, 5%, etc.) whereas in Audio DSP land the
    ///     _ratio_  is the more conventional representation (i.e. 0.1078, 0.05, etc.).
    ///     This is _very_ subtle, but it's an important gotcha from a communication standpoint.
    ///     The DSP population algorithm here is a perfect example:
    ///         if (healthDamagePercent >= HEALTH_DAMAGE_STRONG_HIT_PERCENT) { ... }
    ///     In this case, `healthDamagePercent` signifies a ratio (0f-1f) on purpose,
    ///     but the constant `HEALTH_DAMAGE_STRONG_HIT_PERCENT` may seem ambiguous.
    ///     I strongly recommend casting `healthDamagePercent` to a percent value (0*-100*)
    ///     debug logs, but here in these comments suffix the value with the * character.
    /// </remarks>
    public static class AudioSkillUtils
    {
        /// <summary>
        /// This is a ratio: 0.4 means 40* of the target's HP before the hit.
        /// </summary>
        public const float HEALTH_DAMAGE_STRONG_HIT_PERCENT = 0.4f;

        /// <summary>
        /// Stress damage is compared in raw points, not as a ratio. Only hits of 2 or more are
        /// narrated.
        /// </summary>
        public const float STRESS_DAMAGE_STRONG_HIT = 2f;

        public static SkillResultSfxActors GetSkillResultSfxActors(
            uint performerGuid,
            string performerSkillId,
            IReadOnlyList<SkillCalculation.ActorResult> skillResults)
        {
            var sfxActors = new SkillResultSfxActors();

            // An empty list still yields one same-team entry, the performer, so a sound always
            // plays.
            if (skillResults.IsEmpty())
            {
                // If no results are present, just play a SFX for the performer with a default parameter.
                sfxActors.m_sameTeamHitActorGuids.Add(performerGuid);
            }
            else
            {
                foreach (var skillResult in skillResults)
                {
                    // We can't rule out any of the actor lists because it's possible
                    // to be an actor in all various member lists at the same time.
                    // E.g. Heroes may apply, receive damage, take crit, and perform act out in quick succession.

                    if (skillResult.m_SkillId == performerSkillId)
                    {
                        if (skillResult.IsFriendly)
                        {
                            sfxActors.m_sameTeamHitActorGuids.Add(skillResult.m_TargetActorGuid);
                        }
                        else if (skillResult.IsCalculatedHit)
                        {
                            sfxActors.m_opposingTeamHitActorGuids.Add(skillResult.m_TargetActorGuid);
                        }
                        else // CalculatedMiss
                        {
                            sfxActors.m_opposingTeamMissActorGuids.Add(skillResult.m_TargetActorGuid);
                        }
                    }

                    if (skillResult.IsCrit)
                    {
                        sfxActors.m_crittedActorGuids.Add(skillResult.m_TargetActorGuid);
                    }

                    if (skillResult.IsActOut)
                    {
                        // Act-out records the result's performer, not its target.
                        sfxActors.m_actingOutActorGuids.Add(skillResult.m_PerformerActorGuid);
                    }

                    if (skillResult.IsGuarding)
                    {
                        sfxActors.m_guardedActorGuid = skillResult.m_GuardingActorGuid;
                        sfxActors.m_guardSourceType = skillResult.m_GuardingSourceType;
                    }
                }
            }

            return sfxActors;
        }

        public static SkillResultNarrationActors GetSkillResultNarrationActors(
            IReadOnlyList<SkillCalculation.ActorResult> skillResults)
        {
            var narrationActors = new SkillResultNarrationActors();

            foreach (SkillCalculation.ActorResult actorResult in skillResults)
            {
                // Actor kills are not relevant to skill DSP logic.
                if (actorResult.IsKill)
                {
                    continue;
                }

                // A value of exactly 0 is excluded, so a zero-damage hit does not narrate.
                if (actorResult.IsDamaging && (actorResult.HealthDamagePercent > 0f))
                {
                    narrationActors.m_healthDamagedActors.Add(new SkillResultNarrationActors.HealthDamaged(
                        actorResult.m_TargetActorGuid,
                        actorResult.HealthDamagePercent));
                }

                if (actorResult.IsHealthHeal && (actorResult.HealthHeal > 0f))
                {
                    uint targetActorGuid = actorResult.m_TargetActorGuid;
                    bool isSelf = actorResult.m_PerformerActorGuid == targetActorGuid;
                    bool targetIsAtDeathsDoor = actorResult.TargetIsAtDeathsDoor;
                    narrationActors.m_healthHealedActors.Add(new SkillResultNarrationActors.HealthHealed(
                        targetActorGuid,
                        isSelf,
                        targetIsAtDeathsDoor));
                }

                if (actorResult.IsDamagingStress && (actorResult.StressDamage >= STRESS_DAMAGE_STRONG_HIT))
                {
                    narrationActors.m_stressDamagedActorGuids.Add(actorResult.m_TargetActorGuid);
                }

                if (actorResult.IsStressHeal && (actorResult.StressHeal > 0f))
                {
                    uint performerActorGuid = actorResult.m_PerformerActorGuid;
                    // Stress heals narrate only when a hero performs them, and others are logged
                    // and dropped.
                    bool heroPerformer = AudioConditionUtils.IsHero(performerActorGuid);
                    if (heroPerformer)
                    {
                        uint targetActorGuid = actorResult.m_TargetActorGuid;
                        bool isSelf = performerActorGuid == targetActorGuid;
                        narrationActors.m_stressHealedActors.Add(new SkillResultNarrationActors.StressHealed(
                            targetActorGuid,
                            isSelf));
                    }
                    else
                    {
                        RedDebug.Log(TextBasedEditorPrefsBaseType.NARRATION_TAG,
                            $"Ignoring stress heal narration because performer actor {performerActorGuid} is not a hero.");
                    }
                }

                if (actorResult.IsCrit)
                {
                    narrationActors.m_crittedActors.Add(new SkillResultNarrationActors.Crit(
                        actorResult.m_PerformerActorGuid,
                        actorResult.m_TargetActorGuid));
                }

                if (actorResult.IsMiss || actorResult.IsDodge)
                {
                    narrationActors.m_missedActorGuids.Add(actorResult.m_TargetActorGuid);
                }

                if (actorResult.IsEnteringDeathsDoor)
                {
                    uint targetActorGuid = actorResult.m_TargetActorGuid;
                    // This runs before the new status is counted, so 0 prior occurrences means
                    // this is the first entry this battle.
                    int deathsDoorOccurrences = SingletonMonoBehaviour<CombatBhv>.Instance.GetActorStatusCountForBattle(
                        targetActorGuid, ActorStatusType.DEATHS_DOOR);
                    bool isFirstTime = deathsDoorOccurrences == 0;
                    narrationActors.m_enteringDeathsDoorActors.Add(new SkillResultNarrationActors.DeathsDoor(
                        targetActorGuid,
                        isFirstTime));
                }

                if (actorResult.IsDeathsDoorSurvival)
                {
                    narrationActors.m_survivedDeathsDoorActorGuids.Add(actorResult.m_TargetActorGuid);
                }
            }

            return narrationActors;
        }
    }
}
