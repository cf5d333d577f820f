/*
 * Holds the numeric rules behind effects: whether an effect will apply or is blocked on a target,
 * and how much health damage, health heal, stress damage and stress heal it yields. Each amount is
 * a sum of separate parts: a flat part, a percent of the maximum, and parts that reach a threshold
 * relative to the target's current value. Parts other than the flat heal are added only when their
 * field is positive. Heal amounts then pass through the performer's and target's healing stats.
 * EffectApplyCombinedResult uses the instance-based amounts and EffectApply uses GetIsBlocked,
 * while the definition-based heal overload returns separate base and range values.
 */
using Assets.Code.Actor;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Utils;
using System.Linq;
using UnityEngine;

namespace Assets.Code.Effect
{
	public static class EffectCalculation
	{
		public static bool GetWillApply(
			ActorInstance performerActor,
			ActorInstance targetActor,
			EffectDefinition effect)
		{
			bool willApply = true;

			// An effect marked always-apply, or a null target, skips every check and returns true.
			if (!effect.m_IsAlwaysApply &&
				targetActor != null)
			{
				bool isIgnored = false;
				if (targetActor.ActorDataClass != null)
				{
					// The effect is ignored when the target's class lists any of its skill
					// attributes; a target without a class ignores nothing.
					isIgnored = targetActor.ActorDataClass.m_IgnoredSkillAttributeTypes.ContainsAny(effect.GetSkillAttributes());
				}

				if (isIgnored)
				{
					RedExternal.RedDebug.Log(
						TextBasedEditorPrefsBaseType.EFFECT_TAG,
						performerActor.LogString + " applying " + effect.m_Id + " is ignored by " + targetActor.LogString);

					willApply = false;
				}
				else
				{
					// Checks run attribute by attribute and stop at the first failure; for
					// DOT_REMOVE, at least one matching instance by id, tags or types must exist.
					foreach (SkillAttributeType skillAttribute in effect.GetSkillAttributes())
					{
						if (skillAttribute == SkillAttributeType.DOT_REMOVE)
						{
							willApply =
								targetActor.DotContainer.GetHasInstanceWithId(effect.m_DotRemoveId, effect.m_IsSourceOnly, performerActor.ActorGuid) ||
								targetActor.DotContainer.GetHasInstancesWithTags(effect.m_DotRemoveAllTags, effect.m_IsSourceOnly, performerActor.ActorGuid) ||
								targetActor.DotContainer.GetHasInstancesWithTypes(effect.m_DotRemoveAllTypes);
						}
						else if (skillAttribute == SkillAttributeType.BUFF_REMOVE)
						{
							willApply =
								targetActor.BuffContainer.GetHasInstancesWithTags(effect.m_BuffRemoveAllTags, effect.m_IsSourceOnly, performerActor.ActorGuid) ||
								targetActor.BuffContainer.GetHasInstanceWithTag(effect.m_BuffRemoveTag, effect.m_IsSourceOnly, performerActor.ActorGuid);
						}
						else if (skillAttribute == SkillAttributeType.TOKEN_REMOVE)
						{
							willApply =
								targetActor.TokenContainer.GetHasInstanceWithId(effect.m_TokenRemoveId, effect.m_IsSourceOnly, performerActor.ActorGuid) ||
								targetActor.TokenContainer.GetHasInstanceWithTag(effect.m_TokenRemoveTag, effect.m_IsSourceOnly, performerActor.ActorGuid);
						}
						else if (skillAttribute == SkillAttributeType.AFFINITY_NEGATIVE ||
								 skillAttribute == SkillAttributeType.AFFINITY_POSITIVE)
						{
							// Without an affinity connection, willApply keeps its value, which is
							// true here because any earlier failure would have broken out of the
							// loop.
							Affinity.AffinityConnection affinityConnection = RunBhv.Instance.AffinityManager.GetConnection(performerActor.ActorGuid, targetActor.ActorGuid);
							if (affinityConnection != null)
							{
								willApply = affinityConnection.GetCanChangeLeaning(effect.m_AffinityLeaningChange > 0);
							}
						}
						else if (skillAttribute == SkillAttributeType.STRESS_HEAL)
						{
							// A stress heal applies only to a target whose stress is above zero.
							willApply = targetActor.Stress > 0f;
						}

						if (!willApply)
						{
							break;
						}
					}
				}
			}

			return willApply;
		}

		public static bool GetIsBlocked(
			ActorInstance performerActor,
			ActorInstance targetActor,
			EffectDefinition effect)
		{
			bool isBlocked = false;

			if (targetActor != null)
			{
				// A null target is never blocked.
				isBlocked = targetActor.GetIsSkillAttributeContainerBlocked(effect);
			}

			return isBlocked;
		}

		public static float GetHealthDamage(
			ActorInstance performerActor,
			ActorInstance targetActor,
			EffectInstance effect)
		{
			float healthDamage = 0f;

			if (targetActor != null)
			{
				float healthMax = targetActor.HpMax;

				if (effect.HealthDamageAmount > 0f)
				{
					healthDamage += effect.HealthDamageAmount;
				}

				if (effect.HealthDamagePercent > 0f)
				{
					healthDamage += healthMax * effect.HealthDamagePercent;
				}

				if (effect.HealthDamageDownToPercent > 0f)
				{
					// Adds the damage that brings raw health down to a rounded fraction of the
					// maximum: with a maximum of 40, a fraction of 0.25 and raw health 30, the
					// threshold is 10 and the damage is 20; there is none if raw health is already
					// at or below the threshold.
					float healthMaxRounded = effect.HealthDamageDownToPercent * healthMax;
					healthMaxRounded = MathUtils.Round(healthMaxRounded);

					healthDamage += MathUtils.Max(targetActor.HpRaw - healthMaxRounded, 0f);
				}
			}

			return healthDamage;
		}

		public static float GetHealthHeal(
			ActorInstance performerActor,
			ActorInstance targetActor,
			float healthHeal,
			SourceType sourceType)
		{
			float healingModifier = 1f;

			// Stats are read only for a positive heal; the factor is clamped to zero or more, so
			// stats can cut healing to nothing but never turn it into damage.
			if (healthHeal > 0)
			{
				healingModifier *= performerActor.GetClampedStatValue(ActorStatType.HEALTH_HEAL_DEALT_PERCENT, sourceType.GetName());
				healingModifier *= targetActor.GetClampedStatValue(ActorStatType.HEALTH_HEAL_RECEIVED_PERCENT, sourceType.GetName());
			}

			healingModifier = MathUtils.Max(healingModifier, 0f);
			healthHeal *= healingModifier;

			return healthHeal;
		}

		public static void GetHealthHeal(
			ActorInstance performerActor,
			ActorInstance targetActor,
			EffectDefinition effectDefinition,
			SourceType sourceType,
			out float healthHealBase,
			out float healthHealRange)
		{
			healthHealBase = 0f;
			healthHealRange = 0f;

			if (targetActor != null)
			{
				// Flat amounts are added without the positivity check used for the percent parts;
				// base and range build up separately and pass through the same modifier.
				healthHealBase += effectDefinition.m_HealthHealAmount;
				healthHealRange += effectDefinition.m_HealthHealAmountRange;

				float healthMax = targetActor.GetClampedStatValue(ActorStatType.HEALTH_MAX);

				if (effectDefinition.m_HealthHealPercent > 0f)
				{
					healthHealBase += healthMax * effectDefinition.m_HealthHealPercent;
				}

				if (effectDefinition.m_HealthHealPercentRange > 0f)
				{
					healthHealRange += healthMax * effectDefinition.m_HealthHealPercentRange;
				}

				if (effectDefinition.m_HealthHealUpToPercent > 0f)
				{
					float healthMaxRounded = effectDefinition.m_HealthHealUpToPercent * healthMax;

					// Heals the gap up to a fraction of the maximum, unrounded, unlike the damage
					// threshold: a maximum of 40, a fraction of 0.5 and raw health 12 give a heal
					// of 8.
					healthHealBase += Mathf.Max(healthMaxRounded - targetActor.HpRaw, 0f);
				}

				if (effectDefinition.m_HealthHealUpToPercentRange > 0f)
				{
					// The range part here adds a plain percent of the maximum rather than a gap.
					healthHealRange += healthMax * effectDefinition.m_HealthHealUpToPercentRange;
				}
			}

			healthHealBase = GetHealthHeal(performerActor, targetActor, healthHealBase, sourceType);
			healthHealRange = GetHealthHeal(performerActor, targetActor, healthHealRange, sourceType);
		}

		public static float GetHealthHeal(
			ActorInstance performerActor,
			ActorInstance targetActor,
			EffectInstance effectInstance)
		{
			float healthHeal = 0f;

			if (targetActor != null)
			{
				healthHeal += effectInstance.HealthHealAmount;

				float healthMax = targetActor.HpMax;

				if (effectInstance.HealthHealPercent > 0f)
				{
					healthHeal += healthMax * effectInstance.HealthHealPercent;
				}

				if (effectInstance.HealthHealUpToPercent > 0f)
				{
					float healthMaxRounded = effectInstance.HealthHealUpToPercent * healthMax;

					healthHeal += Mathf.Max(healthMaxRounded - targetActor.HpRaw, 0f);
				}
			}

			return GetHealthHeal(performerActor, targetActor, healthHeal, effectInstance.SourceType);
		}

		public static float GetStressDamage(
			ActorInstance performerActor,
			ActorInstance targetActor,
			EffectInstance effect)
		{
			float stressDamage = 0f;

			if (effect.StressDamage > 0f)
			{
				stressDamage += effect.StressDamage;
			}

			if (effect.StressDamageUpTo > 0f)
			{
				// Raises stress up to a level: an up-to value of 50 at stress 30 adds 20, and
				// nothing if stress is already at or above it.
				stressDamage += Mathf.Max(effect.StressDamageUpTo - targetActor.Stress, 0f);
			}

			if (effect.StressDamageDownFromMax > 0f)
			{
				// The threshold sits below the maximum: with a maximum of 100, a value of 20 and
				// stress 60, the threshold is 80 and the damage is 20.
				float stressMaxAsInt = targetActor.StressMax - effect.StressDamageDownFromMax;

				stressDamage += Mathf.Max(stressMaxAsInt - targetActor.Stress, 0f);
			}

			return stressDamage;
		}

		public static float GetStressHeal(
			ActorInstance performerActor,
			ActorInstance targetActor,
			EffectInstance effect)
		{
			float stressHeal = 0f;

			if (effect.StressHeal > 0f)
			{
				stressHeal += effect.StressHeal;
			}

			if (effect.StressHealDownTo > 0f)
			{
				// Lowers stress down to a level: a down-to value of 40 at stress 70 heals 30.
				stressHeal += Mathf.Max(targetActor.Stress - effect.StressHealDownTo, 0);
			}

			if (effect.StressHealDownFromMax > 0f)
			{
				float stressMaxAsInt = targetActor.StressMax - effect.StressHealDownFromMax;

				// With a maximum of 100, a value of 30 and stress 90, the threshold is 70 and the
				// heal is 20; there is none if stress is at or below the threshold.
				stressHeal += Mathf.Max(targetActor.Stress - stressMaxAsInt, 0f);
			}

			return stressHeal;
		}
	}
}
