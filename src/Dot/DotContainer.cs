/*
 * Keeps the dot instances attached to one actor, applies them on each duration pass and decides
 * whether a new dot is created. Before a pass the per-type result map is cleared. Each instance
 * that ticks applies its effects into one shared result object for its dot type. After the pass,
 * each type's result is announced with EventDotApplied, merged into one combined result and
 * applied to the actor. Add creates an instance only when no block token stops it and the adjusted
 * duration and effect amounts stay positive. Adding or removing an instance also adds or removes
 * its definition's persistent token ignores.
 */
using System.Collections.Generic;

using Assets.Code.Actor;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Dot.Events;
using Assets.Code.Effect;
using Assets.Code.Rules;
using Assets.Code.Source;
using Assets.Code.Token;
using Assets.Code.Utils;
using Assets.Code.Math;
using Assets.Code.Combat;

namespace Assets.Code.Dot
{
	//-------------------------------------------------------------------------------------------------
	public class DotContainer : ActorContainer<DotInstance, DotDefinition>
	{
		/// <summary>
		/// One accumulated result per dot type for the current decrement pass. It is emptied before
		/// the pass, filled while instances tick and read once after the pass.
		/// </summary>
		private Dictionary<string, EffectApplyCombinedResult> m_EffectApplyCombinedResultMap;

		//-------------------------------------------------------------------------------------------------
		public DotContainer()
		{
			m_EffectApplyCombinedResultMap = new Dictionary<string, EffectApplyCombinedResult>();
		}

		//-------------------------------------------------------------------------------------------------
		protected override void InitInternal()
		{
		}

		//-------------------------------------------------------------------------------------------------
		protected override void DestroyInternal()
		{
		}

		//-------------------------------------------------------------------------------------------------
		protected override void OnChangeNumberOfInstancesInternal()
		{
		}

		//-------------------------------------------------------------------------------------------------
		protected override void OnBeforeDecrementDurations()
		{
			// Clearing here stops results from an earlier pass from being announced or applied a
			// second time.
			m_EffectApplyCombinedResultMap.Clear();
		}

		//-------------------------------------------------------------------------------------------------
		protected override void OnDecrementDuration(DotInstance dotInstance)
		{
			// With no actor attached, nothing is applied and no map entry is made, so this
			// instance's type raises no event for the pass.
			if (ActorInstance != null)
			{
				// Instances of the same type share one result object, so two ticking instances of
				// one type add up into a single entry and a single event.
				EffectApplyCombinedResult effectApplyCombinedResult = m_EffectApplyCombinedResultMap.TryGetValue(dotInstance.Definition.m_Type);

				if (effectApplyCombinedResult == null)
				{
					effectApplyCombinedResult = new EffectApplyCombinedResult();
					m_EffectApplyCombinedResultMap[dotInstance.Definition.m_Type] = effectApplyCombinedResult;
				}

				// Results are added into the shared per-type object and not into a per-instance
				// one.
				dotInstance.Apply(ActorInstance, effectApplyCombinedResult);
			}
		}

		//-------------------------------------------------------------------------------------------------
		protected override void OnAfterDecrementDurations()
		{
			// A fresh object is used so that the total covers only the types gathered in this
			// pass.
			EffectApplyCombinedResult combinedDotResults = new EffectApplyCombinedResult();

			foreach (var kv in m_EffectApplyCombinedResultMap)
			{
				combinedDotResults.Combine(kv.Value);
				// The event for each type carries only that type's result and fires before the
				// combined result is applied below.
				EventDotApplied.Trigger(m_ActorGuid, kv.Key, kv.Value);
			}

			// When no instance ticked, the map is empty and an empty combined result is applied.
			combinedDotResults.Apply(ActorInstance);
		}
		
		//-------------------------------------------------------------------------------------------------
		protected override void OnAddedInstance(DotInstance dotContainerInstance, bool sendEvent)
		{
			// Ignores are added once per added instance and removed once per removed instance, so
			// two instances of one definition add them twice.
			AddPersistentTokenIgnores(dotContainerInstance.Definition.TokenIgnores);
			
			if (sendEvent)
			{
				// When sendEvent is false, the instance is still added and its token ignores still
				// apply, but no EventDotAdded is raised.
				EventDotAdded.Trigger(ActorInstance, dotContainerInstance.Definition, dotContainerInstance.SourceType, dotContainerInstance.SourceId);
			}
		}

		//-------------------------------------------------------------------------------------------------
		protected override void OnRemovedInstance(DotInstance dotContainerInstance, SourceType sourceType, string sourceId, uint sourceActorGuid, bool sendEvent)
		{
			RemovePersistentTokenIgnores(dotContainerInstance.Definition.TokenIgnores);

			if (sendEvent)
			{
				EventDotRemoved.Trigger(ActorInstance, dotContainerInstance.Definition, sourceType, sourceId, sourceActorGuid);
			}
		}

		//-------------------------------------------------------------------------------------------------
		protected override bool GetIsCombatSpecificInternal()
		{
			// Dot containers always report themselves as combat specific.
			return true;
		}
		//-------------------------------------------------------------------------------------------------
		protected override bool GetIsBlockingValid(DotDefinition dotDefinition)
		{
			// No dot definition is excluded from blocking checks.
			return true;
		}

		//-------------------------------------------------------------------------------------------------
		protected override void OnLoadFromJson()
		{
		}

		//-------------------------------------------------------------------------------------------------
		public string GetDotType(IActorContainerInstance actorContainerInstance)
		{
			// Any container instance that is not a DotInstance yields null, so it matches no type
			// list unless that list holds null.
			string type = null;

			DotInstance dotInstance = actorContainerInstance as DotInstance;
			if (dotInstance != null)
			{
				type = dotInstance.Definition.m_Type;
			}
			return type;
		}

		public bool GetHasInstancesWithTypes(IReadOnlyList<string> types)
		{
			// True when at least one instance's type appears in the list. An empty list never
			// matches.
			return GetInstances(dotInstance => types.Contains(GetDotType(dotInstance))).Count > 0;
		}

		//-------------------------------------------------------------------------------------------------
		public void RemoveAllInstancesWithTypes(IReadOnlyList<string> types, bool isSourceOnly, SourceType sourceType, string sourceId, uint sourceActorGuid)
		{
			// An instance is removed only when its type is listed and it also passes the source
			// check for isSourceOnly and sourceActorGuid. The source values are passed on so the
			// removal can report them.
			RemoveAllInstances(dotInstance => types.Contains(GetDotType(dotInstance)) && dotInstance.GetIsSourceOnly(isSourceOnly, sourceActorGuid),
				sourceType, sourceId, sourceActorGuid);
		}

		//-------------------------------------------------------------------------------------------------
		public void Add(DotDefinition dotDefinition, bool isLockedTeamPosition, bool isCrit, SourceType sourceType, string sourceId, ActorInstance sourceActor)
		{
			// Starts true. It is cleared by a consumed block token, a non-positive total duration
			// or the lack of any positive effect amount.
			bool didlApply = true;

			// Check for block dot apply token
			if (!dotDefinition.m_IgnoreBlockDotApply && ActorInstance.TokenContainer.AttemptConsumeToken(TokenType.BLOCK_DOT_APPLY) != null)
			{
				// The && short-circuits, so a definition with m_IgnoreBlockDotApply set never
				// consumes a BLOCK_DOT_APPLY token.
				didlApply = false;
			}

			if (didlApply)
			{
				// A crit adds the extra duration from the combat rules; otherwise the duration
				// bonus starts at 0.
				float extraDuration = isCrit ? RulesManager.GetRules<CombatRules>().m_CritDotExtraDuration : 0;
				float extraEffectValue = 0;
				// Stat totals are added to a base of 1. For example, +0.25 dealt and -0.5 received
				// give 0.75.
				float multiplier = 1;
				// A dot whose source is on the target's team, including a self-applied dot, counts
				// as friendly and uses the friendly ignore flags.
				bool isFriendlyDot = ActorInstance.TeamIndex == sourceActor.TeamIndex;

				// source actor data
				bool sourceIgnoreMod = isFriendlyDot ? dotDefinition.m_IgnoreFriendlyDealtModifications : dotDefinition.m_IgnoreEnemyDealtModifications;
				bool targetIgnoreMod = isFriendlyDot ? dotDefinition.m_IgnoreFriendlyReceivedModifications : dotDefinition.m_IgnoreEnemyReceivedModifications;
				ActorDataStats actorDataSource = sourceActor.ActorData.GetDataContainerSum<ActorDataStats>();

				// target actor data
				ActorDataStats actorDataTarget = null;
				// For a self-applied dot, the source's summed stats are reused instead of being
				// summed a second time.
				if (ActorInstance.ActorGuid == sourceActor.ActorGuid)
				{
					actorDataTarget = actorDataSource;
				}
				else
				{
					actorDataTarget = ActorInstance.ActorData.GetDataContainerSum<ActorDataStats>();
				}

				// source mods
				if (!sourceIgnoreMod)
				{
					// Each stat total is looked up for this dot type, so modifiers can apply to
					// one kind of dot only.
					extraDuration += actorDataSource.StatContainer.GetStatTotal(ActorStatType.DOT_EXTRA_DURATION_DEALT, dotDefinition.m_Type);
					extraEffectValue += actorDataSource.StatContainer.GetStatTotal(ActorStatType.DOT_EFFECT_VALUE_DEALT_CHANGE, dotDefinition.m_Type);
					multiplier += actorDataSource.StatContainer.GetStatTotal(ActorStatType.DOT_EFFECT_VALUE_DEALT_MULTIPLIER, dotDefinition.m_Type);
				}
				if (!targetIgnoreMod)
				{
					extraDuration += actorDataTarget.StatContainer.GetStatTotal(ActorStatType.DOT_EXTRA_DURATION_RECEIVED, dotDefinition.m_Type);
					extraEffectValue += actorDataTarget.StatContainer.GetStatTotal(ActorStatType.DOT_EFFECT_VALUE_RECEIVED_CHANGE, dotDefinition.m_Type);
					multiplier += actorDataTarget.StatContainer.GetStatTotal(ActorStatType.DOT_EFFECT_VALUE_RECEIVED_MULTIPLIER, dotDefinition.m_Type);
				}

				// Check if the dot has no valid duration or effect amount
				if (dotDefinition.DurationAmount + extraDuration <= 0)
				{
					// For example, a base duration of 2 with a crit bonus of 1 and a received
					// change of -3 totals 0, so the dot is not added.
					didlApply = false;
				}
				bool hasValidEffect = false;
				// A multiplier at or below 0 leaves hasValidEffect false, so the dot is rejected
				// whatever its effect amounts are.
				if (multiplier > 0)
				{
					foreach (EffectDefinition effect in dotDefinition.m_Effects)
					{
						// One effect whose maximum amount plus the change is positive is enough.
						// For example, a max of 3 with a change of -3 gives 0, which does not
						// count.
						if (effect.GetMaxAmount() + extraEffectValue > 0)
						{
							hasValidEffect = true;
						}
					}
				}
				// A definition with no effects always fails here.
				didlApply &= hasValidEffect;

				if (didlApply)
				{
					// The extra duration is rounded to an int, while the effect value change and
					// the multiplier stay fractional.
					Add(new DotInstance(dotDefinition, ActorInstance, sourceType, sourceId, sourceActor.ActorGuid, MathUtils.RoundToInt(extraDuration), extraEffectValue, multiplier), isLockedTeamPosition, true);
				}
			}
		}
	}
}
