/*
 * Tracks an actor's combat state: stat refresh with HP rescaling, health damage and healing
 * through a deaths-door check, stress, rank slots, statuses, counters that feed run goals, and
 * skill cooldown and use-limit queries. Damage is a two-step flow: a caller first builds an
 * ActorHealthDamageCalculation with HealthDamageCalculate from the HP before the hit, then hands
 * it to ApplyHealthDamage, which subtracts HP, kills, or moves the actor into deaths door based on
 * its flags. Entering or leaving deaths door goes through UpdateStatus and SetStatusIsActive,
 * which add or remove the status buffs, apply enter and exit effects, and set HP to zero on entry.
 * Batched buff changes should sit between PauseRefreshStats and UnpauseRefreshStats so HP is
 * rescaled at most once.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Affinity;
using Assets.Code.Buff;
using Assets.Code.Combat;
using Assets.Code.Combat.Events;
using Assets.Code.Condition;
using Assets.Code.Data;
using Assets.Code.Effect;
using static Assets.Code.Effect.AppliedEffects;
using Assets.Code.Game;
using Assets.Code.Item;
using Assets.Code.Library;
using Assets.Code.Loot;
using Assets.Code.Management;
using Assets.Code.Math;
using Assets.Code.Resist;
using Assets.Code.Run;
using Assets.Code.Run.Events;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Stress;
using Assets.Code.Token;
using Assets.Code.UI.Events;
using Assets.Code.Utils;
using FMODUnity;
using RedExternal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Code.Actor
{
	public partial class ActorInstance : ILibraryElement<uint>, IReadOnlyActorInstance
	{
		#region Calculation Cache
		/// <summary>
		/// Same query with logging turned off.
		/// </summary>
		public IReadOnlyDictionary<SourceType, float> GetMultiplyStatValuesBySource(ActorStatType actorStatType)
		{
			return GetMultiplyStatValuesBySource(actorStatType, false);
		}

		/// <summary>
		/// The log flag is read from a text-based editor pref instead of being passed in.
		/// </summary>
		public IReadOnlyDictionary<SourceType, float> GetMultiplyStatValuesBySource(ActorStatType actorStatType, TextBasedEditorPrefsBoolType logEditorPrefBoolType)
		{
			return GetMultiplyStatValuesBySource(actorStatType, TextBasedEditorPrefs.GetBool(logEditorPrefBoolType));
		}

		/// <summary>
		/// While paused, RefreshStats returns at once, so several buff changes can be made without
		/// rescaling HP after each one.
		/// </summary>
		public void PauseRefreshStats()
		{
			m_IsRefreshStatsPaused = true;
		}

		/// <summary>
		/// Does nothing unless a pause is active. With refreshStats false, buffs are refreshed and
		/// the stored previous max is moved to the current HpMax without rescaling, so HP keeps its
		/// absolute value and is only clamped. With true, RefreshStats keeps the HP percentage
		/// instead.
		/// </summary>
		public void UnpauseRefreshStats(bool refreshStats)
		{
			if (m_IsRefreshStatsPaused)
			{
				m_IsRefreshStatsPaused = false;

				if (refreshStats)
				{
					RefreshStats();
				}
				else
				{
					m_BuffContainer.RefreshActiveBuffs();
					// Recording the new max here means the next RefreshStats sees no change and
					// will not rescale HP against the max from before the pause.
					UpdatePreviousHpMax();
					ClampHealthToMax();
				}
			}
		}

		/// <summary>
		/// Visits each data container of the actor and keeps only multiply values that are not zero
		/// within epsilon, keyed by the source type the callback reports. The result is empty when
		/// no source contributes.
		/// </summary>
		public IReadOnlyDictionary<SourceType, float> GetMultiplyStatValuesBySource(ActorStatType actorStatType, bool log)
		{
			Dictionary<SourceType, float> returnStatValuesBySourceDictionary = new();

			m_ActorData.CallPerDataContainer<ActorDataStats>(
				(actorDataStats, lastSourceType) =>
				{
					float multiplyStatValue = actorDataStats.StatContainer.GetStatMultiplyValue(actorStatType);

					if (!multiplyStatValue.IsEpsilonZero())
					{
						returnStatValuesBySourceDictionary.AddValue(lastSourceType, multiplyStatValue);
						if (log)
						{
							LogAddStatFromSource(actorStatType, multiplyStatValue, lastSourceType);
						}
                    }
				});

			return returnStatValuesBySourceDictionary;
		}

		private void LogAddStatFromSource(ActorStatType actorStatType, float addStatValue, SourceType fromSourceType)
		{
			RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, string.Format("ActorStat: Add Stat: {0} - {1} from: {2}", actorStatType.GetName(), addStatValue, fromSourceType.GetName()));
		}

		private void LogMultiplyStatFromSource(SourceType sourceType, ActorStatType actorStatType, float multiplyStatValue, SourceType fromSourceType)
		{
			RedDebug.Log(TextBasedEditorPrefsBaseType.BATTLE_TAG, string.Format("ActorStat: Multiply Stat: {0} - {1} from: {2}", actorStatType.GetName(), multiplyStatValue, fromSourceType.GetName()));
		}

		/// <summary>
		/// Keeps the HP percentage fixed when HpMax changes. Example: HpRaw 15 with a previous max
		/// of 20 gives 0.75. If buffs raise HpMax to 30, HP becomes 22.5, or HpRounded when
		/// IsHpScalingRounded holds. Before any previous max has been stored, there is no rescaling
		/// and HP is only clamped. The refreshed event fires whenever the refresh is not paused.
		/// </summary>
		public void RefreshStats()
		{
			if (!m_IsRefreshStatsPaused)
			{
				bool isBloodied = m_PreviousHpMax > 0;
				bool hpMaxChanged = false;

				//If max hp has been set
				if (isBloodied)
				{
					//Need to save off percent hp because we will update hp max and then revert to that percent
					float currentHpPercent = HpRaw / m_PreviousHpMax;

					m_BuffContainer.RefreshActiveBuffs();

					// HP is rescaled only when the max actually moved. If it did not, HP is left
					// untouched.
					hpMaxChanged = !MathUtils.IsEqual(HpMax, m_PreviousHpMax);

					if (hpMaxChanged)
					{
						m_Hp = HpMax * currentHpPercent;

						//On full hp maintain hp integrity (e.g. Temp hp buff is applied)
						if (IsHpScalingRounded)
						{
							m_Hp = HpRounded;
						}

						// Storing the new max makes it the baseline for the next refresh.
						m_PreviousHpMax = HpMax;
					}
				}

				// Runs even when no rescaling happened, so a lowered max still pulls HP down.
				ClampHealthToMax();

				if (hpMaxChanged)
				{
					// Rescaling can move rounded HP across zero, so deaths-door status is checked
					// again only in that case.
					UpdateStatus(ActorStatusType.DEATHS_DOOR, SourceType.STATUS, false);
				}

				EventActorStatsRefreshed.Trigger(m_ActorGuid);
			}
		}

		public void UpdatePreviousHpMax()
		{
			m_PreviousHpMax = HpMax;
		}

		public void ClampHealthToMax()
		{
			// Only the upper bound is enforced. Negative HP is left as it is.
			m_Hp = UnityEngine.Mathf.Min(m_Hp, HpMax);
		}

		#endregion Calculation Cache

		#region Calculations
		/// <summary>
		/// Forwards with no source type, a base value of zero, and both trailing flags false, so
		/// nothing is logged.
		/// </summary>
		public float GetUnclampedStatValue(ActorStatType actorStatType, string subStatKey)
		{
			return GetStatValue(actorStatType, subStatKey, null, 0, false, false);
		}

		public float GetUnclampedStatValue(ActorStatType actorStatType, string subStatKey, TextBasedEditorPrefsBoolType logEditorPrefBoolType)
		{
			return GetStatValue(actorStatType, subStatKey, null, 0, false, TextBasedEditorPrefs.GetBool(logEditorPrefBoolType));
		}

		public float GetUnclampedStatValue(ActorStatType actorStatType, string subStatKey, SourceType sourceType, float baseValue, TextBasedEditorPrefsBoolType logEditorPrefBoolType)
		{
			return GetStatValue(actorStatType, subStatKey, sourceType, baseValue, false, TextBasedEditorPrefs.GetBool(logEditorPrefBoolType));
		}

		#endregion Calculations

		#region Health

		/// <summary>
		/// Health is on unless the class data marks the actor healthless. Missing class data counts
		/// as enabled.
		/// </summary>
		public bool GetIsHealthEnabled()
		{
			bool isHealthEnabled = true;

			if(m_ActorDataClass != null && m_ActorDataClass.m_IsHealthless)
			{
				isHealthEnabled = false;
            }

			return isHealthEnabled;
        }

        /// <summary>
        /// Visible only when health is enabled and the class data does not hide it.
        /// </summary>
        public bool GetIsHealthVisible()
        {
            bool isHealthVisible = GetIsHealthEnabled();

            if (m_ActorDataClass != null)
            {
                isHealthVisible &= !m_ActorDataClass.m_IsHealthHidden;
            }

			return isHealthVisible;
        }

		/// <summary>
		/// Wraps the single attacker and source id into lists and builds the calculation from
		/// current HP right away. damagingActor is dereferenced, so it must not be null. A null
		/// sourceId still ends up as a list entry here.
		/// </summary>
		public void ApplyHealthDamage(float damage, bool isCrit, bool isRiposte, ActorInstance damagingActor, DeathType deathType, SourceType sourceType, string sourceId = null, bool hasDisplayed = false)
		{
			List<uint> damagingActorList = new()
			{
				damagingActor.ActorGuid
			};

			List<string> sourceIds = new()
			{
				sourceId
			};

			ApplyHealthDamage(damage, isCrit, isRiposte, damagingActorList, deathType, sourceType, sourceIds, hasDisplayed, HealthDamageCalculate(damagingActor, sourceType, damage));
		}

		/// <summary>
		/// Takes a precomputed calculation, for hits whose outcome was decided earlier.
		/// </summary>
		public void ApplyHealthDamage(float damage, bool isCrit, bool isRiposte, uint damagingActorGuid, DeathType deathType, SourceType sourceType, string sourceId, bool hasDisplayed, ActorHealthDamageCalculation healthDamageCalculation)
		{
			List<uint> damagingActorGuids = new()
			{
				damagingActorGuid
			};

			List<string> sourceIds = new()
			{
				sourceId
			};

			ApplyHealthDamage(damage, isCrit, isRiposte, damagingActorGuids, deathType, sourceType, sourceIds, hasDisplayed, healthDamageCalculation);
		}

		/// <summary>
		/// Damage of zero or less, and healthless actors, are ignored. If the actor was already at
		/// deaths door, HP is not reduced: the hit only counts a deathblow check and then either
		/// survives or kills. Otherwise HP drops, and the calculation's flags decide between
		/// killing and entering deaths door.
		/// </summary>
		public void ApplyHealthDamage(float damage, bool isCrit, bool isRiposte, IReadOnlyList<uint> damagingActorGuids, DeathType deathType, SourceType sourceType, IReadOnlyList<string> sourceIds, bool hasDisplayed, ActorHealthDamageCalculation healthDamageCalculation)
		{
			if (damage > 0 && GetIsHealthEnabled())
			{
				// Stored even when the result is null, so the last result always reflects the
				// latest damaging hit.
				SetLastDeathsDoorCalculationResult(healthDamageCalculation.m_DeathsDoorCalculationResult);

				if (healthDamageCalculation.m_IsAtDeathsDoor)
				{
					m_CurrentBattleDeathblowCheckCount += 1;
					EventActorHealthDamage.Trigger(m_ActorGuid, TeamIndex, damage, isCrit, isRiposte, healthDamageCalculation, sourceType, hasDisplayed);

					if (healthDamageCalculation.m_IsDeathsDoorSurvival)
					{
						EventActorSurviveDeathsDoor.Trigger(m_ActorGuid, sourceType, damage);
					}
					else
					{
						Kill(deathType, sourceType, sourceIds, damage, damagingActorGuids);
					}
				}
				else
				{
					// HP can go below zero here. Example: HP 5 and damage 8 gives -3. If the
					// calculation says the actor is entering deaths door, OnEnterStatus later sets
					// HP to exactly 0.
					float currentHp = m_Hp;
					m_Hp -= damage;
					float healthChange = currentHp - m_Hp;

					// The damage event fires only when HP actually fell.
					if (healthChange > 0)
					{
						EventActorHealthDamage.Trigger(m_ActorGuid, TeamIndex, damage, isCrit, isRiposte, healthDamageCalculation, sourceType, hasDisplayed);
					}

					// Death comes from the precomputed flag, not from the new HP, so the
					// calculation must reflect the HP before this hit.
					if (healthDamageCalculation.m_IsKill)
					{
						Kill(deathType, sourceType, sourceIds, damage, damagingActorGuids);
					}
					else if (healthDamageCalculation.m_IsEnteringDeathsDoor)
					{
						UpdateStatus(ActorStatusType.DEATHS_DOOR, sourceType, false);
						m_CurrentBattleDeathblowCheckCount += 1;
					}
				}
			}
		}

		/// <summary>
		/// Negative HP is lifted to zero before healing, and the result is capped at HpMax.
		/// Example: HP -3, heal 10, max 8 gives 0, then 10, then 8, so the true heal is 8. The
		/// event reports both the requested and the true heal. The status check afterwards takes
		/// the actor out of deaths door once rounded HP is above zero.
		/// </summary>
		public void ApplyHealthHeal(float heal, bool isCrit, SourceType sourceType, bool hasDisplayed = false)
		{
			if (heal > 0 && GetIsHealthEnabled())
			{
				m_Hp = MathUtils.Max(m_Hp, 0);
				float previousHp = m_Hp;

				m_Hp += heal;

				m_Hp = MathUtils.Min(m_Hp, HpMax);
				float trueHeal = m_Hp - previousHp;

				EventActorHealthHeal.Trigger(m_ActorGuid, TeamIndex, heal, trueHeal, isCrit, sourceType, hasDisplayed);

				UpdateStatus(ActorStatusType.DEATHS_DOOR, sourceType, false);
			}
		}

		/// <summary>
		/// An empty or null sourceId yields an empty source list rather than a null entry.
		/// </summary>
		public void Kill(DeathType deathType, SourceType sourceType, string sourceId, float killDamage, uint killingActorGuid)
		{
			List<uint> killingActorGuids = new()
			{
				killingActorGuid
			};

			List<string> sourceIds = new();
			if(!string.IsNullOrEmpty(sourceId))
			{
				sourceIds.Add(sourceId);
			}

			Kill(deathType, sourceType, sourceIds, killDamage, killingActorGuids);
		}

		/// <summary>
		/// Runs at most once per life, because m_IsLiving is cleared before death effects run, so a
		/// Kill triggered from those effects returns early. Destruction on death is turned off in
		/// automated tests or when the death class check fails.
		/// </summary>
		public void Kill(DeathType deathType, SourceType sourceType, IReadOnlyList<string> sourceIds, float killDamage, IReadOnlyList<uint> killingActorGuids)
		{
			if (!m_IsLiving)
			{
				return;
			}

			m_IsLiving = false;

			bool destroyOnDeath = true;

			destroyOnDeath &= !m_DestroyInAutomatedTest;
			destroyOnDeath &= GetIsDeathClassValid(deathType);

			if (deathType.m_IsEffectsValid)
			{
				EffectApply.Apply(this, ActorDataEffectType.DEATH);
			}

			EventActorDeath.Trigger(killingActorGuids, m_ActorGuid, ActorDataId, deathType, sourceType, sourceIds, killDamage, destroyOnDeath, TeamIndex);
		}

		/// <summary>
		/// Returns null when the hit should kill. The test-death pref always forces null. The
		/// coverage test forces survival until the controller is ready to finish its automated
		/// turn. Otherwise ResistCalculation decides.
		/// </summary>
		private DeathsDoorCalculationResult CalculateDeathsDoorSurvival(ActorInstance damagingActor, SourceType damagingSource)
		{
			DeathsDoorCalculationResult deathsDoorSurvival = null;

			if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_TEST_DEATH))
			{
				//Keep default deathsDoorSurvival = null;
			}
			else if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS))
			{
				//Display kill for coverage test to clear kill skip
				//Once kill has been displayed the death will occur normally
				if (!m_ActorController.IsReadyToCompleteAutomatedTurn())
				{
					deathsDoorSurvival = DeathsDoorCalculationResult.AUTOMATED_TEST;
				}
			}
			else
			{
				deathsDoorSurvival = ResistCalculation.CalculateDeath(damagingActor, this, damagingSource);
			}

			return deathsDoorSurvival;
		}

		/// <summary>
		/// Deaths door is possible through a positive chance stat or through deaths-door armor.
		/// </summary>
		public bool GetCanHaveDeathsDoor()
		{
			return GetClampedStatValue(ActorStatType.DEATHS_DOOR_CHANCE) > 0 || GetHasDeathsDoorArmor();
		}

		/// <summary>
		/// Order of precedence: the coverage-test override, then armor, then a random roll against
		/// the clamped chance stat. Token consumption is attempted inside this calculation, so
		/// building a damage calculation can itself change the actor's tokens.
		/// </summary>
		private DeathsDoorCalculationResult CalculateWillHaveDeathsDoor()
		{
			DeathsDoorCalculationResult willHaveDeathsDoor = null;

			float deathsDoorChanceValue = GetClampedStatValue(ActorStatType.DEATHS_DOOR_CHANCE);

			if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.BATTLE_COVERAGE_TEST_ALL_SKILLS))
			{
				//Display kill for coverage test to clear kill skip
				//Once kill has been displayed the death will occur normally
				if (!m_ActorController.IsReadyToCompleteAutomatedTurn())
				{
					willHaveDeathsDoor = DeathsDoorCalculationResult.AUTOMATED_TEST;
				}
			}
			else if (GetHasDeathsDoorArmor())
			{
				TokenContainer.AttemptConsumeTokenAsTarget(TokenType.DEATHS_DOOR_ARMOR);
				willHaveDeathsDoor = DeathsDoorCalculationResult.TOKEN;
			}
			else if (RandomContainer.CheckValue(RandomIdentifier.DEATHS_DOOR, deathsDoorChanceValue))
			{
				willHaveDeathsDoor = DeathsDoorCalculationResult.STAT;
			}

			return willHaveDeathsDoor;
		}

		private static float RoundHp(float hp)
		{
			return MathUtils.Round(hp);
		}

		private static float RoundHpUp(float hp)
		{
			// CeilToInt returns an int that is widened back to float. For example, 0.2 becomes 1.
			return UnityEngine.Mathf.CeilToInt(hp);
        }

		#endregion Health

		#region Stress
		/// <summary>
		/// Stress only exists for actors whose clamped maximum stress is above zero.
		/// </summary>
		public bool GetIsStressEnabled()
		{
			return GetClampedStatValue(ActorStatType.STRESS_MAX) > 0;
		}

		public float GetStress()
		{
			return m_Stress;
		}

		/// <summary>
		/// Returns 0 when there is no positive max, which avoids dividing by zero. Example: 30
		/// stress out of 200 gives 0.15.
		/// </summary>
		public float GetStressPercent()
		{
			float stressPercent = 0;

			float stressMax = GetClampedStatValue(ActorStatType.STRESS_MAX);
			if (stressMax > 0)
			{
				stressPercent = m_Stress / stressMax;
			}

			return stressPercent;
		}

		/// <summary>
		/// A successful resist discards the whole amount. Otherwise the damage is capped at the
		/// room left under max. Example: max 200, stress 190, damage 25 adds 10, and the event
		/// reports 10.
		/// </summary>
		public void ApplyStressDamage(float damage, SourceType sourceType)
		{
			if (damage > 0 && GetIsStressEnabled())
			{
				if (ResistCalculation.CalculateStress(this, sourceType))
				{
					RedDebug.Log(TextBasedEditorPrefsBaseType.EFFECT_TAG, string.Format("{0} resisted {1} stress from {2}", LogString, damage, sourceType.GetName()));

					return;
				}

				float stressMax = GetClampedStatValue(ActorStatType.STRESS_MAX);

				//If max stress has been set (i.e. greater than zero)
				if (stressMax.IsAboveZero())
				{
					float maxClampedDamage = UnityEngine.Mathf.Min(damage, stressMax - m_Stress);

					m_Stress += maxClampedDamage;

					EventStressDamage.Trigger(m_ActorGuid, TeamIndex, maxClampedDamage, sourceType);
				}
			}
		}

		/// <summary>
		/// Healing is capped at current stress. Example: stress 5 with a heal of 20 removes 5 and
		/// reports 5.
		/// </summary>
		public void ApplyStressHeal(float heal, SourceType sourceType)
		{
			if (heal > 0 && GetIsStressEnabled())
			{
				if (GetClampedStatValue(ActorStatType.STRESS_MAX).IsAboveZero())
				{
					float maxClampedHeal = UnityEngine.Mathf.Min(heal, m_Stress);

					m_Stress -= maxClampedHeal;

					EventStressHeal.Trigger(m_ActorGuid, TeamIndex, maxClampedHeal, sourceType);
				}
			}
		}

		/// <summary>
		/// Overstressed means stress is above zero and equal to the clamped maximum.
		/// </summary>
		public bool GetIsOverstressed()
		{
			bool isOverstressed = false;

			if (m_Stress > 0)
			{
				isOverstressed = m_Stress.IsEqual(GetClampedStatValue(ActorStatType.STRESS_MAX));
			}

			return isOverstressed;
		}

		public void SetPendingOverstress(OverstressDefinition pendingOverstress)
		{
			m_PendingOverstress = pendingOverstress;
		}

		public OverstressDefinition GetPendingOverstress()
		{
			return m_PendingOverstress;
		}

		public bool GetHasPendingOverstress()
		{
			return m_PendingOverstress != null;
		}

		/// <summary>
		/// Applies the overstress definition's own effects first, then the actor's ON_OVERSTRESS
		/// effects with a condition input that names this overstress, then fires the event. The
		/// pending value is not reset here, so it stays pending until SetPendingOverstress replaces
		/// it.
		/// </summary>
		public void ApplyPendingOverstress()
		{
			if (m_PendingOverstress != null)
			{
				EffectApply.Apply(new AppliedEffects.Input<EffectDefinition>(m_PendingOverstress.Effects, this), SourceType.OVERSTRESS, m_PendingOverstress.m_Id);

				//Trigger Event Actors ON_OVERSTRESS event
				ConditionCalculation.Input input = new(this, SourceType.OVERSTRESS, m_PendingOverstress.m_Id);
				EffectApply.Apply(new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(this, input), ActorDataEffectType.ON_OVERSTRESS);

				RedDebug.Log(TextBasedEditorPrefsBaseType.AFFINITY_TAG, "Affinity Overstress: Applying overstress: " + m_PendingOverstress.m_Id + " for " + LogString);

				EventActorOverstress.Trigger(ActorGuid, m_PendingOverstress);
			}
			else
			{
				UnityEngine.Debug.LogError("Actor: " + LogString + " trying to set pending relationship when its null");
			}
		}
		#endregion Stress

		#region Rank
		/// <summary>
		/// -1 is the sentinel for "no rank assigned".
		/// </summary>
		public bool GetIsRankSet()
		{
			return m_FrontRank != -1;
		}

		public void SetFrontRank(int frontRank)
		{
			m_FrontRank = frontRank;
		}

		/// <summary>
		/// Logs an error when the rank is unset but still returns -1.
		/// </summary>
		public int GetFrontRank()
		{
			if (m_FrontRank == -1)
			{
				UnityEngine.Debug.LogErrorFormat("ActorInstance: Trying to get rank before rank is set");
			}

			return m_FrontRank;
		}

		/// <summary>
		/// The actor occupies Size consecutive ranks. Example: front rank 1 with size 2 gives back
		/// rank 2.
		/// </summary>
		public int GetBackRank()
		{
			if (!GetIsRankSet())
			{
				UnityEngine.Debug.LogErrorFormat("ActorInstance: Trying to get rank before rank is set");
			}

			return m_FrontRank + Size - 1;
		}

		/// <summary>
		/// Inclusive range check, and always false while the rank is unset.
		/// </summary>
		public bool GetContainsRank(int rank)
		{
			return GetIsRankSet() && rank >= GetFrontRank() && rank <= GetBackRank();
		}

		public void ClearFrontRank()
		{
			m_FrontRank = -1;
		}

		#endregion Rank

		#region Status

		/// <summary>
		/// Clears the flags directly, with no events and no buff removal.
		/// </summary>
		private void ResetStatus()
		{
			for (int enumIndex = 0; enumIndex < ActorStatusType.COUNT; enumIndex++)
			{
				m_Statuses[enumIndex] = false;
			}
		}

		/// <summary>
		/// Recomputes the status and returns whether it changed.
		/// </summary>
		private bool UpdateStatus(ActorStatusType actorStatusType, SourceType sourceType, bool isLoad)
		{
			bool isStatusActive = CheckIsStatusActive(actorStatusType);

			return SetStatusIsActive(actorStatusType, isStatusActive, sourceType, isLoad);
		}

		/// <summary>
		/// Only DEATHS_DOOR has a rule. Every other status type computes as inactive.
		/// </summary>
		private bool CheckIsStatusActive(ActorStatusType actorStatusType)
		{
			bool isStatusActive = false;

			if(actorStatusType == ActorStatusType.DEATHS_DOOR)
			{
				isStatusActive = GetIsHealthEnabled() && IsHpInDeathsDoor(m_Hp) && IsLiving;
			}

			return isStatusActive;
		}

		/// <summary>
		/// HP that rounds to zero or below counts, so a small positive fraction can already be at
		/// deaths door.
		/// </summary>
		private static bool IsHpInDeathsDoor(float hp)
		{
			return RoundHp(hp) <= 0;
		}

		public bool GetIsStatusActive(ActorStatusType actorStatusType)
		{
			return m_Statuses[actorStatusType.EnumValue];
		}

		/// <summary>
		/// Acts only on a real change. It toggles the flag, adds or removes the status's buff
		/// container, and then, outside of loading, applies enter or exit effects, runs the enter
		/// or exit hook, and fires the change event. Loading restores the buffs without replaying
		/// effects.
		/// </summary>
		private bool SetStatusIsActive(ActorStatusType actorStatusType, bool isActive, SourceType sourceType, bool isLoad)
		{
			bool changed = false;

			int enumIndex = actorStatusType.EnumValue;

			if(m_Statuses[enumIndex] != isActive)
			{
				m_Statuses[enumIndex] = isActive;

                ActorStatusDefinition actorStatusDefinition = SingletonMonoBehaviour<Library<string, ActorStatusDefinition>>.Instance.GetLibraryElement(actorStatusType.GetName());

				if (actorStatusDefinition != null)
				{
					if (isActive)
					{
						m_StatusDataContainer.AddChild(actorStatusDefinition.ActorDataExternalBuffs);
					}
					else
					{
						m_StatusDataContainer.RemoveChild(actorStatusDefinition.ActorDataExternalBuffs);
					}
				}

				if (!isLoad)
				{
					EffectApply.Apply(new AppliedEffects.Input<EffectDefinition>(isActive ? actorStatusDefinition.EnterEffects : actorStatusDefinition.ExitEffects, this), SourceType.STATUS, actorStatusType.GetName());

					if (isActive)
					{
						OnEnterStatus(actorStatusType);
					}
					else
					{
						OnExitStatus(actorStatusType);
					}

					EventActorStatusChanged.Trigger(m_ActorGuid, actorStatusType, isActive, sourceType);
				}

				changed = true;
			}

			return changed;
		}

		/// <summary>
		/// HP is set to exactly 0 on entering deaths door, which removes any negative overshoot,
		/// and then the actor's DEATHS_DOOR_ENTER effects are applied.
		/// </summary>
		private void OnEnterStatus(ActorStatusType actorStatusType)
		{
			ActorDataEffectType actorDataEffectType = null;

			if (actorStatusType == ActorStatusType.DEATHS_DOOR)
			{
				//Force 0 health on enter Deaths Door
				m_Hp = 0;

				actorDataEffectType = ActorDataEffectType.DEATHS_DOOR_ENTER;
			}

			if(actorDataEffectType != null)
			{
				EffectApply.Apply(this, actorDataEffectType);
			}
		}

		private void OnExitStatus(ActorStatusType actorStatusType)
		{
			ActorDataEffectType actorDataEffectType = null;

			if (actorStatusType == ActorStatusType.DEATHS_DOOR)
			{
				actorDataEffectType = ActorDataEffectType.DEATHS_DOOR_EXIT;
			}

			if (actorDataEffectType != null)
			{
				EffectApply.Apply(this, actorDataEffectType);
			}
		}

        #endregion Status

        #region Actor Count

        public bool GetHasActorCount(ActorCountType actorCountType, string actorCountSubType = null)
        {
            return GetActorCount(actorCountType, actorCountSubType) > 0;
        }

        /// <summary>
        /// Sums every matching counter. Matching passes true as the third argument of
        /// GetIsMatchingTypes, while IncrementActorCount passes false, so lookup and increment can
        /// select different counters.
        /// </summary>
        public int GetActorCount(ActorCountType actorCountType, string actorCountSubType = null)
        {
            int actorCount = 0;

            foreach (ActorCountInstance actorCountInstance in m_ActorCountInstances)
            {
                if (actorCountInstance.GetIsMatchingTypes(actorCountType, actorCountSubType, true))
                {
                    actorCount += actorCountInstance.Count;
                }
            }

            return actorCount;
        }

        /// <summary>
        /// Matches by counter id alone, ignoring type and subtype.
        /// </summary>
        public int GetActorCount(string actorCountId)
        {
            int actorCount = 0;

            foreach (ActorCountInstance actorCountInstance in m_ActorCountInstances)
            {
                if (actorCountInstance.m_Id == actorCountId)
                {
                    actorCount += actorCountInstance.Count;
                }
            }

            return actorCount;
        }

        /// <summary>
        /// Increments once per subtype. An empty list changes nothing and skips the run-goal
        /// refresh.
        /// </summary>
        public void IncrementActorCounts(ActorCountType actorCountType, IReadOnlyList<string> actorCountSubTypes, int incrementValue = 1)
        {
			foreach(string actorCountSubType in actorCountSubTypes)
			{
                IncrementActorCount(actorCountType, actorCountSubType, incrementValue);
            }
        }

        public void IncrementActorCount(ActorCountType actorCountType, int incrementValue)
        {
            IncrementActorCount(actorCountType, null, incrementValue);
        }

        /// <summary>
        /// Increments the first matching counter, or creates one when none matches, and then
        /// rechecks run goals after each increment.
        /// </summary>
        public void IncrementActorCount(ActorCountType actorCountType, string actorCountSubType = null, int incrementValue = 1)
        {
            ActorCountInstance actorCountInstance = null;

            foreach (ActorCountInstance it in m_ActorCountInstances)
            {
                if (it.GetIsMatchingTypes(actorCountType, actorCountSubType, false))
                {
                    actorCountInstance = it;
                    break;
                }
            }

            if (actorCountInstance == null)
            {
                actorCountInstance = new(actorCountType, actorCountSubType);
                m_ActorCountInstances.Add(actorCountInstance);
            }

            if(actorCountInstance != null)
            {
                actorCountInstance.Increment(incrementValue);
            }

            RefreshRunGoals();
        }

        /// <summary>
        /// Resets every counter of the type without rechecking run goals.
        /// </summary>
        public void ResetActorCount(ActorCountType actorCountType)
        {
            foreach (ActorCountInstance actorCountInstance in m_ActorCountInstances)
            {
                if(actorCountInstance.m_ActorCountType == actorCountType)
                {
                    actorCountInstance.Reset();
                }
            }
        }

        /// <summary>
        /// Expects one RUN_SURVIVE count per filled memory slot beyond the first. Example: 4 filled
        /// slots give 3 expected; a count of 1 is raised by 2. It only ever raises the count and
        /// never lowers it.
        /// </summary>
        public void ValidateActorCounts()
        {
            int totalMemories = m_MemoryInventory.GetNumberOfFilledSlots() - 1;
            int revivedCount = GetActorCount(ActorCountType.RUN_SURVIVE);

            if (revivedCount < totalMemories)
            {
                int missingCount = totalMemories - revivedCount;

                IncrementActorCount(ActorCountType.RUN_SURVIVE, missingCount);

                UnityEngine.Debug.LogError($"Actor Count: Incrementing run_survive actor count by {missingCount} to match number of memories on actor:{m_ActorGuid}");
            }
        }
        #endregion Actor Count

        #region Run Goals
        /// <summary>
        /// Checks the class run goal under the CLASS source with the actor data id, then each run
        /// goal summed from the actor's data containers.
        /// </summary>
        private void RefreshRunGoals()
        {
            if (m_RunGoalDefinition != null)
            {
                CheckIsRunGoalComplete(m_RunGoalDefinition, SourceType.CLASS, ActorDataId);
            }

            IEnumerable<SourceDefinition<RunGoalDefinition>> sourceRunGoals = m_ActorData.GetDataContainerSum<ActorDataRunGoals>().SourceRunGoals;

            foreach(SourceDefinition<RunGoalDefinition> runGoalDefinition in sourceRunGoals)
            {
                CheckIsRunGoalComplete(runGoalDefinition);
            }
        }

        public bool GetIsRunGoalComplete(RunGoalDefinition runGoalDefinition)
        {
            return m_CompletedRunGoalIds.Contains(runGoalDefinition.m_Id);
        }

        public bool CheckIsRunGoalComplete(SourceDefinition<RunGoalDefinition> sourceRunGoal)
        {
            return CheckIsRunGoalComplete(sourceRunGoal.Definition, sourceRunGoal.SourceType, sourceRunGoal.SourceId);
        }

        /// <summary>
        /// Returns false for goals that are already complete, so true marks only a fresh
        /// completion. Both the any-conditions and all-conditions sets must pass. Completions from
        /// the PATH source do not set the unviewed flag.
        /// </summary>
        public bool CheckIsRunGoalComplete(RunGoalDefinition runGoal, SourceType sourceType, string sourceId)
        {
            bool isRunGoalComplete = false;

            if (!GetIsRunGoalComplete(runGoal))
            {
                isRunGoalComplete = true;

                ConditionCalculation.Input input = new(this);

                isRunGoalComplete &= ConditionCalculation.IsAnyConditionsMet(runGoal.AnyConditions, input);
                isRunGoalComplete &= ConditionCalculation.IsAllConditionsMet(runGoal.AllConditions, input);

                if (isRunGoalComplete)
                {
                    m_CompletedRunGoalIds.Add(runGoal.m_Id);

                    EventRunGoalCompleted.Trigger(m_ActorGuid, runGoal.m_Id, runGoal.m_Score, sourceType, sourceId);

                    if (sourceType != SourceType.PATH)
                    {
                        m_hasUnviewedCompletedRunGoals = true;
                    }    
                }
            }

            return isRunGoalComplete;
        }

        public void OnRunGoalsViewed()
		{
			m_hasUnviewedCompletedRunGoals = false;
		}

		public bool GetHasUnviewedCompletedRunGoals()
		{
			return m_hasUnviewedCompletedRunGoals;
		}

        #endregion Run Goals

        #region Modifiers

        /// <summary>
        /// Evaluates against the actor's current HP and status.
        /// </summary>
        public ActorHealthDamageCalculation HealthDamageCalculate(ActorInstance damagingActor, SourceType damagingSource, float damage)
		{
			return HealthDamageCalculate(damagingActor, damagingSource, 0, damage);
		}

		/// <summary>
		/// previousHealthChange lets a later hit be judged against projected HP and is added to HP.
		/// Zero means the current deaths-door status is used. Example: HP 10 with a change of -12
		/// gives -2, which counts as deaths door if the actor can have it.
		/// </summary>
		public ActorHealthDamageCalculation HealthDamageCalculate(ActorInstance damagingActor, SourceType damagingSource, float previousHealthChange, float currentDamage)
		{
			bool isInDeathsDoor = false;

			float hp = m_Hp;

			if (previousHealthChange.IsEpsilonZero())
			{
				isInDeathsDoor = GetIsStatusActive(ActorStatusType.DEATHS_DOOR);
			}
			else
			{
				hp += previousHealthChange;

				isInDeathsDoor = IsHpInDeathsDoor(hp) && GetCanHaveDeathsDoor();
			}

			return HealthDamageCalculate(damagingActor, damagingSource, isInDeathsDoor, hp, currentDamage);
		}

		/// <summary>
		/// Damage of zero or less yields all flags false. At deaths door, a null survival result
		/// means a killing blow. Otherwise, if HP after the damage rounds to zero or below, a null
		/// deaths-door result means a kill. Example: HP 6 and damage 6 leaves 0, which triggers the
		/// check.
		/// </summary>
		private ActorHealthDamageCalculation HealthDamageCalculate(ActorInstance damagingActor, SourceType damagingSource, bool isInDeathsDoor, float calculateHp, float calculateDamage)
		{
			bool deathsDoorSurvival = false;
			bool willHaveDeathsDoor = false;
			DeathsDoorCalculationResult deathsDoorCalculationResult = null;

			bool killShot = false;

			if (calculateDamage > 0)
			{
				if (isInDeathsDoor)
				{
					deathsDoorCalculationResult = CalculateDeathsDoorSurvival(damagingActor, damagingSource);

					if (deathsDoorCalculationResult != null)
					{
						deathsDoorSurvival = true;
					}
					else
					{
						killShot = true;
					}
				}
				else if (IsHpInDeathsDoor(calculateHp - calculateDamage))
				{
					deathsDoorCalculationResult = CalculateWillHaveDeathsDoor();

					if(deathsDoorCalculationResult != null)
					{
						willHaveDeathsDoor = true;
					}
					else
					{
						killShot = true;
					}
				}
			}

			return new ActorHealthDamageCalculation(isInDeathsDoor, deathsDoorSurvival, willHaveDeathsDoor, deathsDoorCalculationResult, killShot);
		}
        #endregion Modifiers

        #region Skills

        /// <summary>
        /// Returns the longest remaining duration among cooldowns that share the skill's cooldown
        /// id, or 0 for a null skill.
        /// </summary>
        public int GetRemainingSkillCooldown(ActorDataSkill checkSkill)
		{
			int maxCooldown = 0;
			if (checkSkill != null)
			{
				foreach (SkillCooldownInstance skillCooldown in m_SkillCooldowns)
				{
					if (skillCooldown.m_SkillCooldownId == checkSkill.SkillCooldownId)
					{
						maxCooldown = MathUtils.Max(skillCooldown.GetCooldownDurationAmountRemaining(), maxCooldown);
					}
				}
			}

			return maxCooldown;
		}

		public bool GetIsSkillCooledDown(ActorDataSkill skill)
		{
			return GetRemainingSkillCooldown(skill) == 0;
		}

		public void ClearSkillCooldowns()
		{
			m_SkillCooldowns.Clear();
		}

		/// <summary>
		/// Item skills start from the total quantity held. A positive limit caps that total, or
		/// replaces it when nothing is held, and each matching history entry then subtracts one,
		/// stopping at zero. Example: 3 items, limit 2, and one past use leave 1. Without a limit,
		/// the item count is returned unchanged.
		/// </summary>
		public int GetRemainingSkillLimitUses(ActorDataSkill skill)
		{
			int numUsesRemaining = 0;

			//Must check item uses remaining separately before skill uses remaining
			if (skill.IsItemSkill)
			{
				foreach (IReadOnlyItemInstance itemInstance in m_CombatSkillInventory.GetItems())
				{
					if (itemInstance != null && itemInstance.GetItemDefinition().GetActorDataSkill() == skill)
					{
						numUsesRemaining += itemInstance.GetQty();
					}
				}
			}

			if (skill.m_Limit > 0)
			{
				if (numUsesRemaining > 0)
				{
					//Item uses remaining are capped at the skill limit
					numUsesRemaining = MathUtils.Min(numUsesRemaining, skill.m_Limit);
				}
				else
				{
					//Not a skill tied to an item, i.e. innate, memory or quest item, use skill limit for uses remaining
					numUsesRemaining = skill.m_Limit;
				}

				foreach (string skillHistoryId in m_SkillUseHistory)
				{
					if (skillHistoryId == skill.SkillHistoryId)
					{
						numUsesRemaining--;
					}

					if (numUsesRemaining == 0)
					{
						break;
					}
				}
			}

			return numUsesRemaining;
		}

		/// <summary>
		/// Skills without a positive limit are never blocked here.
		/// </summary>
		public bool GetIsUnderSkillLimit(ActorDataSkill skill)
		{
			bool canPlaySkill = true;

			if (skill.m_Limit > 0)
			{
				canPlaySkill = GetRemainingSkillLimitUses(skill) > 0;
			}

			return canPlaySkill;
		}
		#endregion

		#region Loot
		/// <summary>
		/// A null item, or one with no conditions, always passes.
		/// </summary>
		public bool GetIsItemConditionsMet(ItemDefinition itemDefinition)
		{
			bool isMetGiftConditions = true;

			if (itemDefinition != null && itemDefinition.HasCondition())
            {
				isMetGiftConditions = ConditionCalculation.IsAllConditionsMet(itemDefinition.GetConditions(), new ConditionCalculation.Input(this));
			}

			return isMetGiftConditions;
        }
		#endregion
	}
}
