/*
 * Gathers the health and stress changes of many effect instances on one target and commits them as
 * a few calls. Combine with an effect computes that instance's health and stress change through
 * EffectCalculation. It adds them to a bucket keyed by source type and display flag, along with
 * the performer, the source id and crit signs. The other Combine merges another result's buckets
 * into this one. Apply then turns each bucket's net amounts into at most one health call and one
 * stress call, raises a zero-result event where a net is zero, and clears the state. The
 * properties sum all buckets when read.
 */
using Assets.Code.Actor;
using Assets.Code.Affinity;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Code.Effect
{
	public class EffectApplyCombinedResult
	{
		/// <summary>
		/// Bucket key: two keys are equal when both source type and display flag match, and the
		/// hash is built from the source type's name plus the flag so that equal keys hash alike.
		/// </summary>
		private class ChangeKey :
			IEquatable<ChangeKey>
		{
			public readonly SourceType m_SourceType;
			public readonly bool m_HasDisplayed;

			public ChangeKey(SourceType sourceType, bool hasDisplayed)
			{
				m_SourceType = sourceType;
				m_HasDisplayed = hasDisplayed;
			}

			public bool Equals(ChangeKey changeKey)
			{
				return
					m_SourceType == changeKey.m_SourceType &&
					m_HasDisplayed == changeKey.m_HasDisplayed;
			}

			public override int GetHashCode()
			{
				return (m_SourceType.GetName() + "_" + m_HasDisplayed).GetHashCode();
			}
		}

		/// <summary>
		/// Running totals for one bucket: health is a signed net where positive means healing, and
		/// stress is a signed net where positive means stress damage.
		/// </summary>
		private class ChangeAmount
		{
			public HashSet<uint> m_PerformerActorGuids;
			public HashSet<string> m_SourceIds;
			public float m_Health;
			public bool m_HealthIsPositiveCrit;
			public bool m_HealthIsNegativeCrit;
			public float m_Stress;

			public ChangeAmount()
			{
				m_PerformerActorGuids = new HashSet<uint>();
				m_SourceIds = new HashSet<string>();
			}

			/// <summary>
			/// Merging unions the id sets, adds the nets and ORs the crit flags, so a crit recorded
			/// on either side is kept.
			/// </summary>
			public void Add(ChangeAmount changeAmount)
			{
				m_PerformerActorGuids.AddRange(changeAmount.m_PerformerActorGuids);
				m_SourceIds.AddRange(changeAmount.m_SourceIds);
				m_Health += changeAmount.m_Health;
				m_HealthIsPositiveCrit |= changeAmount.m_HealthIsPositiveCrit;
				m_HealthIsNegativeCrit |= changeAmount.m_HealthIsNegativeCrit;
				m_Stress += changeAmount.m_Stress;
			}
		}

		private Dictionary<ChangeKey, ChangeAmount> m_ChangeAmounts;
		/// <summary>
		/// Every skill attribute of every combined effect, with duplicates kept; Apply uses it to
		/// decide what the zero-result event reports.
		/// </summary>
		private List<SkillAttributeType> m_SkillAttributeTypes;

		public EffectApplyCombinedResult()
		{
			m_ChangeAmounts = new Dictionary<ChangeKey, ChangeAmount>();
			m_SkillAttributeTypes = new List<SkillAttributeType>();
		}

		public void Combine(EffectApplyCombinedResult effectApplyCombinedResult)
		{
			foreach (KeyValuePair<ChangeKey, ChangeAmount> changeAmount in effectApplyCombinedResult.m_ChangeAmounts)
			{
				// The bucket with the same key is fetched through GuaranteeValue, and the other
				// result's totals are added to it.
				ChangeAmount changeAmountSum = m_ChangeAmounts.GuaranteeValue(changeAmount.Key);
				changeAmountSum.Add(changeAmount.Value);
			}

			m_SkillAttributeTypes.AddRange(effectApplyCombinedResult.m_SkillAttributeTypes);
		}

		public void Combine(
			ActorInstance performerActor,
			ActorInstance targetActor,
			EffectInstance effect)
		{
			// Attributes are recorded even when the effect yields no health or stress change, so
			// they can still feed the zero-result event.
			m_SkillAttributeTypes.AddRange(effect.EffectDefinition.GetSkillAttributes());

			float healthChange = GetHealthChange(performerActor, targetActor, effect);
			float stressChange = GetStressChange(performerActor, targetActor, effect);

			// Changes within 1e-06 of zero count as none; an effect with neither change creates no
			// bucket and records no performer or source id.
			bool hasHealthChange = !MathUtils.IsEpsilonZero(healthChange, 1e-06f);
			bool hasStressChange = !MathUtils.IsEpsilonZero(stressChange, 1e-06f);

			if (hasHealthChange || hasStressChange)
			{
				ChangeAmount changeAmount = m_ChangeAmounts.GuaranteeValue(new ChangeKey(effect.SourceType, effect.IsDisplayed));
				changeAmount.m_PerformerActorGuids.Add(performerActor.ActorGuid);
				changeAmount.m_SourceIds.Add(effect.SourceId);

				if (hasHealthChange)
				{
					// The crit sign follows this instance's own change: a crit heal of +5 sets the
					// positive flag, a crit hit of -8 sets the negative one, and one bucket can
					// end up with both.
					if (effect.IsCrit)
					{
						if (healthChange > 0f)
						{
							changeAmount.m_HealthIsPositiveCrit = true;
						}
						else
						{
							changeAmount.m_HealthIsNegativeCrit = true;
						}
					}

					changeAmount.m_Health += healthChange;
				}

				if (hasStressChange)
				{
					changeAmount.m_Stress += stressChange;
				}
			}
		}

		private float GetHealthChange(
			ActorInstance performerActor,
			ActorInstance targetActor,
			EffectInstance effect)
		{
			float healthChange = 0f;
			// Heal and damage are each passed through MathUtils.Round on their own before being
			// netted.
			healthChange += MathUtils.Round(EffectCalculation.GetHealthHeal(performerActor, targetActor, effect));
			healthChange -= MathUtils.Round(EffectCalculation.GetHealthDamage(performerActor, targetActor, effect));

			return healthChange;
		}

		private float GetStressChange(
			ActorInstance performerActor,
			ActorInstance targetActor,
			EffectInstance effect)
		{
			float stressChange = 0f;
			float stressDamage = EffectCalculation.GetStressDamage(performerActor, targetActor, effect);
			// A BLOCK_STRESS_DAMAGE token is consumed only when there is positive stress damage,
			// and this happens during Combine, not Apply; a null return means no token was
			// consumed and the damage counts, otherwise the damage is dropped.
			if (stressDamage > 0f &&
					targetActor.TokenContainer.AttemptConsumeToken(TokenType.BLOCK_STRESS_DAMAGE) == null)
			{
				stressChange += stressDamage;
			}

			// Stress heal is subtracted whether or not a token blocked the damage, so a blocked 10
			// damage with a 3 heal nets -3.
			stressChange -= EffectCalculation.GetStressHeal(performerActor, targetActor, effect);

			return stressChange;
		}

		public void Apply(
			ActorInstance targetActor)
		{
			if (targetActor != null)
			{
				foreach (KeyValuePair<ChangeKey, ChangeAmount> changeAmount in m_ChangeAmounts)
				{
					SourceType sourceType = changeAmount.Key.m_SourceType;
					bool hasDisplayed = changeAmount.Key.m_HasDisplayed;
					ChangeAmount changeAmountSum = changeAmount.Value;

					List<SkillAttributeType> zeroResultSkillAttributes = new List<SkillAttributeType>();

					// Health is rounded again only for source types that ask for it, whereas
					// stress is rounded for every bucket below.
					if (sourceType.m_RoundHealthChange)
					{
						changeAmountSum.m_Health = MathUtils.Round(changeAmountSum.m_Health);
					}

					// A net of zero, including a heal and a damage that cancel out, applies
					// nothing and marks both health attributes as zero results.
					if (MathUtils.IsEpsilonZero(changeAmountSum.m_Health, 1e-06f))
					{
						//NOTE: Zero healing is applied here as well as zero damage so that we trigger an effect zero result

						zeroResultSkillAttributes.Add(SkillAttributeType.HEALTH_DAMAGE);
						zeroResultSkillAttributes.Add(SkillAttributeType.HEALTH_HEAL);
					}
					else if (changeAmountSum.m_Health > 1e-06f)
					{
						targetActor.ApplyHealthHeal(changeAmountSum.m_Health, changeAmountSum.m_HealthIsPositiveCrit, sourceType, hasDisplayed);
					}
					else if (changeAmountSum.m_Health < -1e-06f)
					{
						// Damage is passed as a positive amount, together with a calculation the
						// target computes first, the bucket's performers and source ids, and
						// DeathType.EFFECT.
						ActorHealthDamageCalculation healthDamageCalculation = targetActor.HealthDamageCalculate(targetActor, sourceType, -changeAmountSum.m_Health);

						targetActor.ApplyHealthDamage(
							-changeAmountSum.m_Health,
							changeAmountSum.m_HealthIsNegativeCrit,
							false,
							changeAmountSum.m_PerformerActorGuids.ToList(),
							DeathType.EFFECT,
							sourceType,
							changeAmountSum.m_SourceIds.ToList(),
							hasDisplayed,
							healthDamageCalculation);
					}

					changeAmountSum.m_Stress = MathUtils.Round(changeAmountSum.m_Stress);

					if (MathUtils.IsEpsilonZero(changeAmountSum.m_Stress, 1e-06f))
					{
						//NOTE: Zero healing is applied here as well as zero damage so that we trigger an effect zero result

						zeroResultSkillAttributes.Add(SkillAttributeType.STRESS_DAMAGE);
						zeroResultSkillAttributes.Add(SkillAttributeType.STRESS_HEAL);
					}
					else if (changeAmountSum.m_Stress > 1e-06f)
					{
						targetActor.ApplyStressDamage(changeAmountSum.m_Stress, sourceType);
					}
					else if (changeAmountSum.m_Stress < -1e-06f)
					{
						targetActor.ApplyStressHeal(-changeAmountSum.m_Stress, sourceType);
					}

					// The recorded attributes are filtered with this bucket's zero-result
					// attributes, and the event fires with the recorded list only if it is still
					// non-empty afterwards.
					if (zeroResultSkillAttributes.Count > 0 &&
						m_SkillAttributeTypes.Count > 0)
					{
						m_SkillAttributeTypes.Filter(zeroResultSkillAttributes);

						if (m_SkillAttributeTypes.Count > 0)
						{
							Events.EventEffectZeroResults.Trigger(targetActor.m_ActorGuid, m_SkillAttributeTypes);
						}
					}
				}

				// Clearing after the commit lets the same instance collect a new batch; a null
				// target skips both the commit and the clear, so the totals stay.
				Clear();
			}
		}

		public void Clear()
		{
			m_ChangeAmounts.Clear();
			m_SkillAttributeTypes.Clear();
		}

		/// <summary>
		/// Sums every bucket into a new ChangeAmount and leaves the buckets unchanged; it is
		/// recomputed on each property read.
		/// </summary>
		private ChangeAmount GetCombinedChangeAmount()
		{
			ChangeAmount changeAmount = new ChangeAmount();
			foreach (KeyValuePair<ChangeKey, ChangeAmount> changeAmountKeyValue in m_ChangeAmounts)
			{
				changeAmount.Add(changeAmountKeyValue.Value);
			}

			return changeAmount;
		}

		public bool IsHeal
		{
			get
			{
				// True when net health rises or net stress falls, so health -5 with stress -2
				// counts as a heal.
				return GetCombinedChangeAmount().m_Health > 0 || GetCombinedChangeAmount().m_Stress < 0;
			}
		}

		public bool IsCrit
		{
			get
			{
				return GetCombinedChangeAmount().m_HealthIsPositiveCrit || GetCombinedChangeAmount().m_HealthIsNegativeCrit;
			}
		}

		public float HealthChange
		{
			get
			{
				return GetCombinedChangeAmount().m_Health;
			}
		}

		public float StressChange
		{
			get
			{
				return GetCombinedChangeAmount().m_Stress;
			}
		}
	}
}
