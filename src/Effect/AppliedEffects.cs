/*
 * Decides which effect definitions take hold between a performer and a target, and turns the
 * chosen ones into priority-sorted EffectInstance objects grouped by performer/target pair. Each
 * public GetAppliedEffects overload gathers effect lists from story effect groups, from an actor's
 * summed effect data, or from a caller-supplied Input. It feeds them one list at a time through
 * AddEffectsThatWillApplyToOutput, which sorts every definition into the apply or not-apply
 * buckets of an Output by conditions, hit/kill state, chance rolls and an optional apply limit.
 * GenerateEffectInstances then builds instances from the apply bucket, and actor effect triggers
 * add further Outputs for actors picked at random by team, party or neighbor rules. Input is
 * mutable and shared: callers set its effect list, run the selection, then clear it, and
 * OutputContainer merges Outputs that share a performer and target.
 */
using System.Collections.Generic;
using UnityEngine;

using RedExternal;

using Assets.Code.Actor.Queries;
using Assets.Code.Campaign;
using Assets.Code.Condition;
using Assets.Code.Game;
using Assets.Code.Library;
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;

using ActorManagedObject = Assets.Code.Actor.ActorInstance;
using ActorDataEffects = Assets.Code.Actor.ActorDataEffects;
using ActorDataEffectType = Assets.Code.Actor.ActorDataEffectType;
using ActorDataClass = Assets.Code.Actor.ActorDataClass;
using ActorDataSkill = Assets.Code.Actor.ActorDataSkill;
using ActorEffectTriggerDefinition = Assets.Code.Actor.ActorEffectTriggerDefinition;
using ActorEffectTriggerSourceType = Assets.Code.Actor.ActorEffectTriggerSourceType;
using ActorEffectTriggerTargetType = Assets.Code.Actor.ActorEffectTriggerTargetType;
using ActorLibrary = Assets.Code.Library.Library<uint, Assets.Code.Actor.ActorInstance>;
using ActorStatType = Assets.Code.Actor.ActorStatType;
using StoryDataEffects = Assets.Code.Story.StoryDataEffects;
using StoryDataEffectType = Assets.Code.Story.StoryDataEffectType;

using AppliedEffects = Assets.Code.Effect.AppliedEffects;

namespace Assets.Code.Effect
{
	/// <summary>
	/// Holds no state of its own; everything passes between methods through Input, Output and
	/// OutputContainer instances, and every random roll and draw uses RandomIdentifier.EFFECT.
	/// </summary>
	public static class AppliedEffects
	{
		// StoryDataEffects
		public static AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>> GetAppliedEffects(AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectInput, IReadOnlyList<EffectGroup<StoryDataEffectType>> storyEffectGroups, StoryDataEffectType storyEffectType)
		{
			// A single Output collects the selections from every matching group, so instances are
			// generated once, after the loop, rather than once per group.
			AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>> outputContainer = new AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>>();
			AppliedEffects.Output<SourceDefinition<EffectDefinition>> output = new AppliedEffects.Output<SourceDefinition<EffectDefinition>>(sourceEffectInput);

			foreach (EffectGroup<StoryDataEffectType> storyEffectGroup in storyEffectGroups)
			{
				bool isValid = true;

				// A null storyEffectType acts as a wildcard and accepts every group; otherwise
				// only groups of exactly that type are used.
				if (storyEffectType != null)
				{
					isValid = storyEffectGroup.m_EffectType == storyEffectType;
				}

				if (isValid)
				{
					// The caller's input is reused as scratch space: each group's list and
					// ApplyLimit are swapped in, rolled independently of other groups, and cleared
					// again so the input holds no group list once the loop ends.
					sourceEffectInput.SetEffects(storyEffectGroup.SourceEffects, storyEffectGroup.ApplyLimit);
					AppliedEffects.AddEffectsThatWillApplyToOutput(sourceEffectInput, output);
					sourceEffectInput.ClearEffects();
				}
			}

			// Instance generation reads only the Output's apply bucket, so clearing the input's
			// effect list beforehand does not lose anything.
			AppliedEffects.GenerateEffectInstances(sourceEffectInput, output);
			outputContainer.Add(output);

			return outputContainer;
		}

		public static AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>> GetAppliedEffects(AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectInput, StoryDataEffects storyDataEffects, StoryDataEffectType storyEffectType)
		{
			return AppliedEffects.GetAppliedEffects(sourceEffectInput, storyDataEffects.EffectGroups, storyEffectType);
		}

		// ActorDataEffects
		public static AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>> GetAppliedEffects(AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectInput, ActorManagedObject actorDataActor, ActorDataEffectType actorDataEffectType)
		{
			// Sums the actor's effect data and passes it with TARGET as the source side, so
			// triggers restricted to a PERFORMER source are skipped in this overload.
			ActorDataEffects actorDataEffects = actorDataActor.ActorData.GetDataContainerSum<ActorDataEffects>(null, null);
			return AppliedEffects.GetAppliedEffects(sourceEffectInput, actorDataEffects, actorDataEffectType, ActorEffectTriggerSourceType.TARGET);
		}

		public static AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>> GetAppliedEffects(AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectInput, ActorDataEffectType actorDataEffectType)
		{
			// Performer-side and target-side effects of the same type share one container; both
			// Outputs are built from the same input and so carry the same performer and target,
			// which makes the second merge into the first.
			AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>> outputContainer = new AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>>();

			ActorDataEffects performerActorDataEffects = sourceEffectInput.m_ApplyPerformer.ActorData.GetDataContainerSum<ActorDataEffects>(null, null);
			AppliedEffects.GetAppliedEffects(sourceEffectInput, performerActorDataEffects, actorDataEffectType, ActorEffectTriggerSourceType.PERFORMER, outputContainer);

			ActorDataEffects targetActorDataEffects = sourceEffectInput.m_ApplyTarget.ActorData.GetDataContainerSum<ActorDataEffects>(null, null);
			AppliedEffects.GetAppliedEffects(sourceEffectInput, targetActorDataEffects, actorDataEffectType, ActorEffectTriggerSourceType.TARGET, outputContainer);

			return outputContainer;
		}

		/// <summary>
		/// With the default null source type, the source check in CreateActorEffectTriggerOutputs
		/// passes for every trigger whose effect type matches.
		/// </summary>
		public static AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>> GetAppliedEffects(AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectInput, ActorDataEffects actorDataEffects, ActorDataEffectType actorDataEffectType, ActorEffectTriggerSourceType actorEffectTriggerSourceType = null)
		{
			AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>> outputContainer = new AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>>();
			AppliedEffects.GetAppliedEffects(sourceEffectInput, actorDataEffects, actorDataEffectType, actorEffectTriggerSourceType, outputContainer);
			return outputContainer;
		}

		private static void GetAppliedEffects(AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectInput, ActorDataEffects actorDataEffects, ActorDataEffectType actorDataEffectType, ActorEffectTriggerSourceType actorEffectTriggerSourceType, AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>> outputContainer)
		{
			// Writes the effect type's crit flag onto the caller's input; it stays set after this
			// call returns and is read by every instance built from that input.
			sourceEffectInput.SetCritCalculationIsValid(actorDataEffectType.m_IsCritCalculationValid);

			AppliedEffects.Output<SourceDefinition<EffectDefinition>> output = new AppliedEffects.Output<SourceDefinition<EffectDefinition>>(sourceEffectInput);

			// Groups are matched by plain equality with actorDataEffectType; each matching group
			// goes through the same set, select and clear cycle as in the story overload.
			foreach (EffectGroup<ActorDataEffectType> effectGroup in actorDataEffects.EffectGroups)
			{
				if (effectGroup.m_EffectType == actorDataEffectType)
				{
					sourceEffectInput.SetEffects(effectGroup.SourceEffects, effectGroup.ApplyLimit);
					AppliedEffects.AddEffectsThatWillApplyToOutput(sourceEffectInput, output);
					sourceEffectInput.ClearEffects();
				}
			}

			AppliedEffects.GenerateEffectInstances(sourceEffectInput, output);
			outputContainer.Add(output);

			// Actor Effect Trigger effects
			if (actorDataEffects.ActorEffectTriggers != null)
			{
				// Triggers are evaluated even when no effect group matched, and each one can add
				// its own Outputs to the container.
				foreach (ActorEffectTriggerDefinition actorEffectTrigger in actorDataEffects.ActorEffectTriggers)
				{
					AppliedEffects.CreateActorEffectTriggerOutputs(sourceEffectInput, actorDataEffectType, actorEffectTriggerSourceType, actorEffectTrigger, outputContainer);
				}
			}
		}

		/// <summary>
		/// Builds a fresh Input and Output for each actor a trigger selects, so trigger effects are
		/// rolled separately from the effects that fired them.
		/// </summary>
		private static void CreateActorEffectTriggerOutputs(AppliedEffects.Input<SourceDefinition<EffectDefinition>> actorDataEffectsInput, ActorDataEffectType actorDataEffectType, ActorEffectTriggerSourceType actorEffectSourceType, ActorEffectTriggerDefinition actorEffectTrigger, AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>> outputContainer)
		{
			// A trigger is considered only for the effect type currently being evaluated.
			if (actorEffectTrigger.m_ActorEffectType == actorDataEffectType)
			{
				// The source check passes when either side leaves it open; for example a trigger
				// with source PERFORMER runs when called with PERFORMER or with null, but not when
				// called with TARGET.
				if (actorEffectTrigger.m_ActorEffectTriggerSourceType == null || actorEffectSourceType == null || actorEffectTrigger.m_ActorEffectTriggerSourceType == actorEffectSourceType)
				{
					// Set Source Actor Instance based on ActorEffectTriggerSourceType (PERFORMER, TARGET, etc.)
					ActorManagedObject sourceActorInstance = null;
					// Only PERFORMER and TARGET source types resolve to an actor here; any other
					// value leaves the source null.
					if (actorEffectTrigger. m_ActorEffectTriggerSourceType == ActorEffectTriggerSourceType.PERFORMER)
					{
						sourceActorInstance = actorDataEffectsInput.m_ApplyPerformer;
					}
					else if (actorEffectTrigger.m_ActorEffectTriggerSourceType == ActorEffectTriggerSourceType.TARGET)
					{
						sourceActorInstance = actorDataEffectsInput.m_ApplyTarget;
					}

					// With no resolved source, each actor drawn below becomes its own source, so
					// performer and target end up as the same drawn actor.
					bool sourceActorIsTargeter = sourceActorInstance == null;
					// Candidate guids collected here are drawn from at random after the optional
					// removal of the source actor.
					List<uint> targetActorGuids = new List<uint>();

					// Get Target Actor Guids based on ActorEffectTriggerActorType (PERFORMER, TARGET, FRIENDLY_TEAM, etc.)
					if (actorEffectTrigger.m_ActorEffectTriggerTargetType == ActorEffectTriggerTargetType.PERFORMER)
					{
						// The performer and target cases always yield exactly one candidate.
						targetActorGuids.Add(actorDataEffectsInput.m_ApplyPerformer.ActorGuid);
					}
					else if (actorEffectTrigger.m_ActorEffectTriggerTargetType == ActorEffectTriggerTargetType.TARGET)
					{
						targetActorGuids.Add(actorDataEffectsInput.m_ApplyTarget.ActorGuid);
					}
					else if (actorEffectTrigger.m_ActorEffectTriggerTargetType == ActorEffectTriggerTargetType.FRIENDLY_TEAM)
					{
						// Team queries read the source actor's TeamIndex; the friendly case passes
						// true and the enemy case passes false.
						var queryTeamActors = QueryTeamActors.Trigger(sourceActorInstance.TeamIndex, true);
						targetActorGuids.AddRange(queryTeamActors.m_TeamActorGuids);
					}
					else if (actorEffectTrigger.m_ActorEffectTriggerTargetType == ActorEffectTriggerTargetType.ENEMY_TEAM)
					{
						var queryTeamActors = QueryTeamActors.Trigger(sourceActorInstance.TeamIndex, false);
						targetActorGuids.AddRange(queryTeamActors.m_TeamActorGuids);
					}
					else if (actorEffectTrigger.m_ActorEffectTriggerTargetType == ActorEffectTriggerTargetType.PARTY)
					{
						// Party candidates come from the campaign roster's PARTY entries,
						// independent of the source actor.
						targetActorGuids.AddRange(SingletonMonoBehaviour<CampaignBhv>.Instance.Roster.GetActorGuids(Campaign.RosterStatusType.PARTY));
					}
					else if (actorEffectTrigger.m_ActorEffectTriggerTargetType == ActorEffectTriggerTargetType.NEIGHBOR)
					{
						// Neighbors -- Back Row
						if (actorEffectTrigger.m_NeighborBackCount > 0)
						{
							ActorManagedObject instance = sourceActorInstance;
							// Walks away from the source one step at a time, each found neighbor
							// becoming the next starting point; with m_NeighborBackCount of 2 this
							// yields the actor behind the source and the one behind that.
							for (int i = 0; i < actorEffectTrigger.m_NeighborBackCount; i++)
							{
								ActorManagedObject neighborActor = instance.GetNeighborActor(false);
								// A missing neighbor leaves the walk where it is, so that step
								// adds no guid.
								if (neighborActor != null)
								{
									targetActorGuids.Add(neighborActor.ActorGuid);
									instance = neighborActor;
								}
							}
						}

						// Neighbors -- Front Row
						if (actorEffectTrigger.m_NeighborFrontCount > 0)
						{
							ActorManagedObject instance = sourceActorInstance;
							// The front walk restarts from the source actor, so back and front
							// neighbors are collected independently.
							for (int i = 0; i < actorEffectTrigger.m_NeighborFrontCount; i++)
							{
								ActorManagedObject neighborActor = instance.GetNeighborActor(true);
								if (neighborActor != null)
								{
									targetActorGuids.Add(neighborActor.ActorGuid);
									instance = neighborActor;
								}
							}
						}
					}
					else
					{
						// Unhandled target types only log; the guid list stays empty and the
						// trigger produces no output.
						Debug.LogError(string.Format("ActorEffectTrigger: m_ActorEffectTriggerActorType[{0}] not handled in AppliedEffects:CreateActorEffectTriggerInput", actorEffectTrigger.m_ActorEffectTriggerTargetType));
					}

					// Remove source actor from available target actors
					if (sourceActorInstance != null && !actorEffectTrigger.m_IncludeSourceActor)
					{
						// List.Remove drops only the first occurrence of the source guid.
						targetActorGuids.Remove(sourceActorInstance.ActorGuid);
					}

					// Select random number of actors from the valid target actors
					var actorGuidBag = new Bag<uint>(targetActorGuids);
					// Makes m_ActorCount draw attempts; each is guarded by CanGetRandomValue
					// before a guid is taken from the bag.
					for (var i = 0; i < actorEffectTrigger.m_ActorCount; i++)
					{
						if (actorGuidBag.CanGetRandomValue())
						{
							uint actorGuid = actorGuidBag.GetRandomValue(RandomIdentifier.EFFECT);
							// Resolves the drawn guid through the actor library; the null check
							// further down skips building anything when this lookup gives null.
							ActorManagedObject actorInstance = SingletonMonoBehaviour<ActorLibrary>.Instance.GetLibraryElement(actorGuid);

							if (sourceActorIsTargeter)
							{
								// Reassigned on every draw while sourceActorIsTargeter is true, so
								// each drawn actor is paired with itself rather than with an
								// earlier pick.
								sourceActorInstance = actorInstance;
							}
							
							// m_ApplyTargetToSource swaps roles, making the drawn actor the
							// performer and the source the target.
							ActorManagedObject performerActor = actorEffectTrigger.m_ApplyTargetToSource ? actorInstance : sourceActorInstance;
							ActorManagedObject targetActor = actorEffectTrigger.m_ApplyTargetToSource ? sourceActorInstance : actorInstance;
							if (actorInstance != null)
							{
								// The condition input keeps the original source type and id but
								// uses the new performer and target, so conditions are checked
								// against the trigger's actors.
								ConditionCalculation.Input conditionCalculationInput = new ConditionCalculation.Input(performerActor, targetActor, actorDataEffectsInput.m_ConditionCalculationInput.m_SourceType, actorDataEffectsInput.m_ConditionCalculationInput.m_SourceId);
								// Uses the trigger's own effects and apply limit while copying hit
								// and kill from the outer input; the chosen constructor sets value
								// change 0, multiplier 1, no crit override, and pop text and UI
								// enabled.
								AppliedEffects.Input<SourceDefinition<EffectDefinition>> effectInput = new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(actorEffectTrigger.SourceEffects, actorEffectTrigger.m_ApplyLimit, actorDataEffectsInput.m_IsHit, actorDataEffectsInput.m_IsKill, conditionCalculationInput);
								// The crit flag follows the triggering effect type, as it does for
								// the main effects.
								effectInput.SetCritCalculationIsValid(actorDataEffectType.m_IsCritCalculationValid);

								var effectOutput = new AppliedEffects.Output<SourceDefinition<EffectDefinition>>(effectInput);
								AppliedEffects.AddEffectsThatWillApplyToOutput(effectInput, effectOutput);
								AppliedEffects.GenerateEffectInstances(effectInput, effectOutput);
								// Outputs for a performer/target pair already in the container
								// merge into that existing Output.
								outputContainer.Add(effectOutput);
							}
						}
					}
				}
			}
		}

		// EffectDefinition
		public static AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>> GetAppliedEffects(AppliedEffects.Input<SourceDefinition<EffectDefinition>> input)
		{
			// The input's own effect list is evaluated once into a single Output before instances
			// are built.
			AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>> outputContainer = new AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>>();
			AppliedEffects.CreateEffectsThatWillApplyOutput(input, outputContainer);
			AppliedEffects.GenerateEffectInstances(input, outputContainer);
			return outputContainer;
		}

		/// <summary>
		/// Same as the overload below with a null source id.
		/// </summary>
		public static AppliedEffects.OutputContainer<EffectDefinition> GetAppliedEffects(AppliedEffects.Input<EffectDefinition> input, SourceType sourceType)
		{
			return AppliedEffects.GetAppliedEffects(input, sourceType, null);
		}

		public static AppliedEffects.OutputContainer<EffectDefinition> GetAppliedEffects(AppliedEffects.Input<EffectDefinition> input, SourceType sourceType, string sourceId)
		{
			AppliedEffects.OutputContainer<EffectDefinition> outputContainer = new AppliedEffects.OutputContainer<EffectDefinition>();
			AppliedEffects.CreateEffectsThatWillApplyOutput(input, outputContainer);
			// The given source type and id are passed into every EffectInstance built from this
			// input.
			AppliedEffects.GenerateEffectInstances(input, outputContainer, sourceType, sourceId);
			return outputContainer;
		}

		// EffectFactory Collection
		private static void CreateEffectsThatWillApplyOutput<EffectDefinitionContainerType>(AppliedEffects.Input<EffectDefinitionContainerType> input, AppliedEffects.OutputContainer<EffectDefinitionContainerType> outputContainer) where EffectDefinitionContainerType : class, IContentContainer<EffectDefinition>
		{
			// The Output captures the input's performer and target, which later decide how it
			// merges in an OutputContainer.
			AppliedEffects.Output<EffectDefinitionContainerType> output = new AppliedEffects.Output<EffectDefinitionContainerType>(input);
			AppliedEffects.AddEffectsThatWillApplyToOutput(input, output);
			outputContainer.Add(output);
		}

		/// <summary>
		/// Sorts each definition into exactly one bucket, or into none when it met its conditions
		/// and the hit check but failed the will-apply or blocked check without an apply limit.
		/// With an apply limit, the final selection is made by weighted draws after all definitions
		/// are seen.
		/// </summary>
		private static void AddEffectsThatWillApplyToOutput<EffectDefinitionContainerType>(AppliedEffects.Input<EffectDefinitionContainerType> input, AppliedEffects.Output<EffectDefinitionContainerType> output) where EffectDefinitionContainerType : class, IContentContainer<EffectDefinition>
		{
			// A null effect list leaves the Output unchanged.
			if (input.EffectDefinitionContainers != null)
			{
				// Copied locally because it is lowered later to the number of values the bag
				// holds.
				int applyLimit = input.ApplyLimit;
				var applyLimitEffectBag = new WeightedBag<EffectDefinitionContainerType>();

				// Create Lists of effects that will and will not be applied
				foreach (EffectDefinitionContainerType effectDefinitionContainer in input.EffectDefinitionContainers)
				{
					EffectDefinition effectDefinition = effectDefinitionContainer.GetContent();

					bool isCanApplyOnKill = true;
					if (input.m_IsKill)
					{
						// On a kill, the definition must allow the target's ActorDataClass;
						// otherwise it falls into the state bucket below.
						isCanApplyOnKill &= effectDefinition.GetCanApplyOnKill(input.m_ApplyTarget.ActorDataClass);
					}

					float chance = effectDefinition.m_Chance;
					float chanceMultiplier = 1.0f;
					// The multiplier starts at 1 and adds stat values per subtype; for example
					// m_Chance 0.5 with two subtypes, performer values 0.2 each and target values
					// 0.1 each gives 1 + 0.6 = 1.6 and a chance of 0.8.
					foreach (string chanceMultiplierStatSubType in effectDefinition.ChanceMultiplierStatSubTypes)
					{
						// Add performer chance multiplier
						if (input.m_ApplyPerformer != null)
						{
							// Both actor stats are clamped by GetClampedStatValue before being
							// added.
							chanceMultiplier += input.m_ApplyPerformer.GetClampedStatValue(ActorStatType.EFFECT_PERFORMER_CHANCE_MULTIPLIER, chanceMultiplierStatSubType);
						}

						// Add target chance multiplier if performer and target are different
						if (input.m_ApplyPerformer != null && input.m_ApplyTarget != null && input.m_ApplyPerformer.ActorGuid != input.m_ApplyTarget.ActorGuid)
						{
							// When performer and target share an ActorGuid, only the performer's
							// multiplier counts, so a self-targeted effect is not boosted twice.
							chanceMultiplier += input.m_ApplyTarget.GetClampedStatValue(ActorStatType.EFFECT_TARGET_CHANCE_MULTIPLIER, chanceMultiplierStatSubType);
						}
					}
					// A definition with no multiplier subtypes keeps its base m_Chance.
					chance *= chanceMultiplier;

					// These flags mark which effects could potentially apply, before the bag contents are reduced to just the ones we want.
					bool addedForLimit = false;
					bool metCondition = false;

					// Check Conditions
					if (ConditionCalculation.IsAnyConditionsMet(effectDefinition.AnyConditions, input.m_ConditionCalculationInput) && ConditionCalculation.IsAllConditionsMet(effectDefinition.AllConditions, input.m_ConditionCalculationInput))
					{
						// Both the any-conditions and all-conditions checks must pass; failing
						// either sends the definition to the conditions bucket.
						metCondition = true;

						// Add this Effect to the Will List if all checks passed
						if (input.m_IsHit && isCanApplyOnKill)
						{
							// Passing hit and kill checks is not enough; EffectCalculation must
							// also report that the effect will apply and is not blocked.
							if ((EffectCalculation.GetWillApply(input.m_ApplyPerformer, input.m_ApplyTarget, effectDefinition) && !EffectCalculation.GetIsBlocked(input.m_ApplyPerformer, input.m_ApplyTarget, effectDefinition)))
							{
								// With an apply limit the chance roll is skipped here; the
								// definition is instead entered into the weighted bag below with
								// its multiplied chance as weight.
								if (applyLimit > 0)
								{
									addedForLimit = true;
								}
								else
								{
									// Did we pass the chance roll?
									if (effectDefinition.m_Chance >= 1.0 || RandomContainer.CheckValue(RandomIdentifier.EFFECT, chance) || TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.EFFECT_ALWAYS_APPLY))
									{
										// The guard tests the unmultiplied m_Chance, so a base
										// chance of 1.0 or more applies whatever the multiplier;
										// otherwise the multiplied chance is rolled, and the
										// EFFECT_ALWAYS_APPLY editor pref forces success.
										output.AddEffectToApply(effectDefinitionContainer);
									}
									else
									{
										output.AddEffectToNotApplyBecauseOfChance(effectDefinitionContainer);
									}
								}
							}
						}
						else
						{
							// Reached on a miss or a kill the definition does not allow; these
							// still count in EffectsPossibleApply because their conditions were
							// met.
							output.AddEffectToNotApplyBecauseOfState(effectDefinitionContainer);
						}
					}

					// Did we fail the conditions check?
					else
					{
						output.AddEffectToNotApplyBecauseOfConditions(effectDefinitionContainer);
					}
					
					// Add this Effect to the ApplyLimit Bag List if this is on hit, and the effect wasn't otherwise prevented for condition reasons
					if (input.m_IsHit && applyLimit > 0)
					{
						// Bag entries are made only on a hit with a positive limit, so a miss
						// never reaches the weighted selection.
						if (addedForLimit)
						{
							// Definitions that passed every check enter the bag as themselves,
							// weighted by their multiplied chance.
							applyLimitEffectBag.AddValueWeight(effectDefinitionContainer, chance);
							RedDebug.Log(TextBasedEditorPrefsBaseType.EFFECT_TAG, string.Format("Apply Limit: Adding effect: [{0}] with chance: [{1}]", effectDefinitionContainer.GetContent().m_Id, chance));
						}
						else if (metCondition)
						{
							// Definitions that met conditions but failed the kill, will-apply or
							// blocked check enter as a null entry with the same weight, so their
							// share of the odds becomes a no-effect outcome instead of raising the
							// odds of the others.
							applyLimitEffectBag.AddValueWeight(default(EffectDefinitionContainerType), chance);
							RedDebug.Log(TextBasedEditorPrefsBaseType.EFFECT_TAG, string.Format("Apply Limit: Adding NULL effect: [{0}] with chance: [{1}]", effectDefinitionContainer.GetContent().m_Id, chance));
						}
					}
				}

				// Apply Limit: an "apply empty" chance fills the bag up to the full chance.
				if (input.m_IsHit)
				{
					// Only a positive limit pads the bag; with a zero limit the bag stays empty
					// and no draws are made.
					if (applyLimit > 0)
					{
						// Add "null effect" (or fail to have any/all limited effects) at a % equal to the remaining chance percentage
						var totalWeight = applyLimitEffectBag.GetTotalWeight();
						// Padding happens only when the weights sum below 1; with chances 0.7 and
						// 0.6 and a limit of 1, no null is added and one of the two is always
						// picked.
						if (totalWeight < 1)
						{
							// The missing weight is split evenly over applyLimit null entries; for
							// example a limit of 2 with total weight 0.4 adds two nulls at 0.3
							// each, bringing the total to 1.0.
							float chance = (1.0f - totalWeight) / applyLimit;
							for (var i = 0; i < applyLimit; i++)
							{
								applyLimitEffectBag.AddValueWeight(default(EffectDefinitionContainerType), chance);
							}
						}
					}

					// Select Random EffectDefinitions and add them to the apply list, and add the remainder to the can't apply list.
					if (applyLimitEffectBag.CanGetRandomValue())
					{
						// Select no more values than the bag holds.
						applyLimit = MathUtils.Min(applyLimit, applyLimitEffectBag.GetNumberOfValues());
	
						// Apply up to the ApplyLimit
						for (var i = 0; i < applyLimit; i++)
						{
							// Each draw is by weight; a null result means this slot applies
							// nothing, which still uses up one of the applyLimit draws.
							EffectDefinitionContainerType effectDefinitionContainer = applyLimitEffectBag.GetRandomValue(RandomIdentifier.EFFECT);
							if (effectDefinitionContainer != null)
							{
								// Effects picked here skip any further chance roll; their chance
								// has already acted as the draw weight.
								output.AddEffectToApply(effectDefinitionContainer);
								RedDebug.Log(TextBasedEditorPrefsBaseType.EFFECT_TAG, "Apply Limit: Selecting effect: [" + effectDefinitionContainer.GetContent().m_Id + "]");
							}
							else
							{
								RedDebug.Log(TextBasedEditorPrefsBaseType.EFFECT_TAG, "Apply Limit: Selecting NULL effect");
							}
						}

						// Add the remainder to the didn't apply lists
						int numberOfValues = applyLimitEffectBag.GetNumberOfValues();
						// Lists the non-null values the bag reports after the draws as not applied
						// because of chance.
						for (var index = 0; index < numberOfValues; index++)
						{
							ValueWeight<EffectDefinitionContainerType> value = applyLimitEffectBag.GetValueWeight(index);

							// Null entries stand for "no effect"; don't list them as "did not apply".
							if (value.m_value != null)
							{
								// Null entries, both padding and those from failed checks, are
								// left out.
								output.AddEffectToNotApplyBecauseOfChance(value.m_value);
							}
						}
					}
				}
			}
		}

		// EffectInstance Generation -- SourceEffects
		private static void GenerateEffectInstances(AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectInput, AppliedEffects.Output<SourceDefinition<EffectDefinition>> sourceEffectOutput)
		{
			// Builds one instance per definition in this Output's apply bucket, using the input's
			// performer, target, value change, multiplier and crit and display flags.
			foreach (SourceDefinition<EffectDefinition> sourceEffect in sourceEffectOutput.EffectsToApply)
			{
				EffectInstance effectInstance = new EffectInstance(sourceEffect, sourceEffectInput.m_ApplyPerformer, sourceEffectInput.m_ApplyTarget, sourceEffectInput.m_ValueChange, sourceEffectInput.m_ValueMultiplier, sourceEffectInput.m_IsCritOverride, sourceEffectInput.IsCritCalculationValid, sourceEffectInput.m_IsPopTextValid , sourceEffectInput.m_IsUiValid);
				sourceEffectOutput.AddEffectInstance(effectInstance);
			}

			// Sorting happens after all instances are added, so higher-priority effects come first
			// in EffectInstancesToApply.
			sourceEffectOutput.SortEffectInstancesToApply();
		}

		private static void GenerateEffectInstances(AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectInput, AppliedEffects.OutputContainer<SourceDefinition<EffectDefinition>> sourceEffectOutputContainer)
		{
			// Every Output in the container gets instances built with the same input's actors, not
			// each Output's own performer and target.
			foreach (AppliedEffects.Output<SourceDefinition<EffectDefinition>> sourceEffectOutput in sourceEffectOutputContainer.Outputs)
			{
				AppliedEffects.GenerateEffectInstances(sourceEffectInput, sourceEffectOutput);
			}
		}

		// EffectInstance Generation
		private static void GenerateEffectInstances(AppliedEffects.Input<EffectDefinition> effectInput, AppliedEffects.Output<EffectDefinition> effectOutput, SourceType sourceType, string sourceId)
		{
			// Same as the SourceDefinition version, but every instance is also given the explicit
			// source type and id.
			foreach (EffectDefinition effect in effectOutput.EffectsToApply)
			{
				EffectInstance effectInstance = new EffectInstance(effect, sourceType, sourceId, effectInput.m_ApplyPerformer, effectInput.m_ApplyTarget, effectInput.m_ValueChange, effectInput.m_ValueMultiplier, effectInput.m_IsCritOverride, effectInput.IsCritCalculationValid, effectInput.m_IsPopTextValid, effectInput.m_IsUiValid);
				effectOutput.AddEffectInstance(effectInstance);
			}

			effectOutput.SortEffectInstancesToApply();
		}

		private static void GenerateEffectInstances(AppliedEffects.Input<EffectDefinition> effectInput, AppliedEffects.OutputContainer<EffectDefinition> effectOutputContainer, SourceType sourceType, string sourceId)
		{
			foreach (AppliedEffects.Output<EffectDefinition> effectOutput in effectOutputContainer.Outputs)
			{
				AppliedEffects.GenerateEffectInstances(effectInput, effectOutput, sourceType, sourceId);
			}
		}

		/// <summary>
		/// Groups Outputs by performer/target pair; since m_Outputs only grows through Add, which
		/// merges into a matching Output, each pair appears in at most one entry.
		/// </summary>
		public class OutputContainer<EffectDefinitionContainerType> where EffectDefinitionContainerType : class, IContentContainer<EffectDefinition>
		{
			private List<AppliedEffects.Output<EffectDefinitionContainerType>> m_Outputs = null;

			public IReadOnlyList<AppliedEffects.Output<EffectDefinitionContainerType>> Outputs
			{
				// Exposes the live list under a read-only interface; later Add calls change what
				// callers see.
				get { return this.m_Outputs; }
			}

			public OutputContainer()
			{
				this.m_Outputs = new List<AppliedEffects.Output<EffectDefinitionContainerType>>();
			}

			/// <summary>
			/// A null container is ignored; its Outputs go one by one through the merging Add.
			/// </summary>
			public void Add(AppliedEffects.OutputContainer<EffectDefinitionContainerType> outputContainerToAdd)
			{
				if (outputContainerToAdd != null)
				{
					this.Add(outputContainerToAdd.Outputs);
				}
			}

			/// <summary>
			/// A null list is ignored; each element is merged or appended individually.
			/// </summary>
			public void Add(IReadOnlyList<AppliedEffects.Output<EffectDefinitionContainerType>> outputsToAdd)
			{
				if (outputsToAdd != null)
				{
					foreach (AppliedEffects.Output<EffectDefinitionContainerType> outputToAdd in outputsToAdd)
					{
						this.Add(outputToAdd);
					}
				}
			}

			public void Add(AppliedEffects.Output<EffectDefinitionContainerType> outputToAdd)
			{
				if (outputToAdd != null)
				{
					AppliedEffects.Output<EffectDefinitionContainerType> currentOutput = null;

					// The loop does not stop at a match and keeps the last one, which by the
					// one-entry-per-pair rule is the only one.
					foreach (AppliedEffects.Output<EffectDefinitionContainerType> output in this.m_Outputs)
					{
						if (output.CanAdd(outputToAdd))
						{
							currentOutput = output;
						}
					}

					if (currentOutput != null)
					{
						// The incoming Output's lists are appended into the existing entry; the
						// incoming object itself is not stored.
						currentOutput.AddOutput(outputToAdd);
					}
					else
					{
						this.m_Outputs.Add(outputToAdd);
					}
				}
			}

			public void Apply()
			{
				// Hands every grouped Output to EffectApply in one call.
				EffectApply.Apply(this.m_Outputs);
			}

			public void Clear()
			{
				this.m_Outputs.Clear();
			}
		}

		/// <summary>
		/// Carries the actors, flags and values for one evaluation; the effect list, apply limit
		/// and crit flag are mutable through setters, everything else is fixed at construction.
		/// </summary>
		public class Input<EffectDefinitionContainerType> where EffectDefinitionContainerType : class, IContentContainer<EffectDefinition>
		{
			private IReadOnlyList<EffectDefinitionContainerType> m_EffectDefinitionContainers;
			private int m_ApplyLimit;
			/// <summary>
			/// Defaults to true, so crit calculation is allowed unless SetCritCalculationIsValid
			/// turns it off.
			/// </summary>
			private bool m_IsCritCalculationValid = true;

			public bool IsCritCalculationValid
			{
				get { return this.m_IsCritCalculationValid; }
			}

			/// <summary>
			/// Read by the selection logic: a miss sends met-condition effects to the state bucket,
			/// and a kill adds the on-kill class check.
			/// </summary>
			public readonly bool m_IsHit;
			public readonly bool m_IsKill;

			public readonly ActorManagedObject m_ApplyPerformer;
			public readonly ActorManagedObject m_ApplyTarget;
			/// <summary>
			/// Used for condition checks and, by triggers, as the source of the SourceType and
			/// SourceId for the new inputs they build.
			/// </summary>
			public readonly ConditionCalculation.Input m_ConditionCalculationInput;

			/// <summary>
			/// Passed unchanged into every EffectInstance built from this input.
			/// </summary>
			public readonly float m_ValueChange;
			public readonly float m_ValueMultiplier;
			public readonly bool m_IsCritOverride;

			public readonly bool m_IsPopTextValid;
			public readonly bool m_IsUiValid;

			public IReadOnlyList<EffectDefinitionContainerType> EffectDefinitionContainers
			{
				get { return this.m_EffectDefinitionContainers; }
			}

			public int ApplyLimit
			{
				get { return this.m_ApplyLimit; }
			}

			// Designed Constructors
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, int applyLimit, bool isHit, bool isKill, ActorManagedObject applyPerformer, ActorManagedObject applyTarget, ConditionCalculation.Input conditionCalculationInput, float valueChange, float valueMultiplier, bool isCritOverride, bool isPopTextValid, bool isUiValid)
			{
				// Every other constructor chains here; the shorter overloads fill in limit 0, hit
				// true, kill false, change 0, multiplier 1, no crit override, and pop text and UI
				// enabled unless they take those values.
				this.m_EffectDefinitionContainers = effectDeffinitionContainers;
				this.m_ApplyLimit = applyLimit;
				this.m_IsHit = isHit;
				this.m_IsKill = isKill;
				this.m_ApplyPerformer = applyPerformer;
				this.m_ApplyTarget = applyTarget;
				this.m_ConditionCalculationInput = conditionCalculationInput;
				this.m_ValueChange = valueChange;
				this.m_ValueMultiplier = valueMultiplier;
				this.m_IsCritOverride = isCritOverride;
                this.m_IsPopTextValid = isPopTextValid;
                this.m_IsUiValid = isUiValid;
			}

			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, ActorManagedObject performerActor, ActorManagedObject targetActor, ConditionCalculation.Input conditionCalculationInput) : this(effectDeffinitionContainers, 0, true, false, performerActor, targetActor, conditionCalculationInput, 0.0f, 1.0f, false, true, true) { }
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, int applyLimit, ActorManagedObject performerActor, ActorManagedObject targetActor, ConditionCalculation.Input conditionCalculationInput) : this(effectDeffinitionContainers, applyLimit, true, false, performerActor, targetActor, conditionCalculationInput, 0.0f, 1.0f, false, true, true) { }
			/// <summary>
			/// Performer and target are taken from the condition input, so the actors used for
			/// conditions and for stats always agree.
			/// </summary>
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, int applyLimit, bool isHit, bool isKill, ConditionCalculation.Input conditionCalculationInput) : this(effectDeffinitionContainers, applyLimit, isHit, isKill, conditionCalculationInput.m_PerformerActor, conditionCalculationInput.m_TargetActor, conditionCalculationInput, 0.0f, 1.0f, false, true, true) { }
			/// <summary>
			/// Builds the condition input from the skill and lets the caller set the multiplier and
			/// crit override.
			/// </summary>
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, int applyLimit, ActorManagedObject performerActor, ActorManagedObject targetActor, ActorDataSkill actorDataSkill, float multiplier, bool isCritOverride) : this(effectDeffinitionContainers, applyLimit, true, false, performerActor, targetActor, new ConditionCalculation.Input(performerActor, targetActor, actorDataSkill), 0.0f, multiplier, isCritOverride, true, true) { }
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, int applyLimit, ActorManagedObject performerActor, ActorManagedObject targetActor) : this(effectDeffinitionContainers, applyLimit, true, false, performerActor, targetActor, new ConditionCalculation.Input(performerActor, targetActor), 0.0f, 1.0f, false, true, true) { }
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, int applyLimit, ConditionCalculation.Input conditionCalculationInput) : this(effectDeffinitionContainers, applyLimit, true, false, conditionCalculationInput.m_PerformerActor, conditionCalculationInput.m_TargetActor, conditionCalculationInput, 0.0f, 1.0f, false, true, true) { }
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, ActorManagedObject performerActor, ActorManagedObject targetActor) : this(effectDeffinitionContainers, 0, true, false, performerActor, targetActor, new ConditionCalculation.Input(performerActor, targetActor), 0.0f, 1.0f, false, true, true) { }
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, ConditionCalculation.Input conditionCalculationInput) : this(effectDeffinitionContainers, 0, true, false, conditionCalculationInput.m_PerformerActor, conditionCalculationInput.m_TargetActor, conditionCalculationInput, 0.0f, 1.0f, false, true, true) { }
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, ActorManagedObject performerActor, ActorManagedObject targetActor, bool isPopTextValid, bool isUiValid) : this(effectDeffinitionContainers, 0, true, false, performerActor, targetActor, new ConditionCalculation.Input(performerActor, targetActor), 0f, 1f, false, isPopTextValid, isUiValid) { }
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, int applyLimit, ActorManagedObject performerActor, ActorManagedObject targetActor, bool isPopTextValid, bool isUiValid) : this(effectDeffinitionContainers, applyLimit, true, false, performerActor, targetActor, new ConditionCalculation.Input(performerActor, targetActor), 0f, 1f, false, isPopTextValid, isUiValid) { }
			/// <summary>
			/// Uses the same actor as performer and target.
			/// </summary>
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, int applyLimit, ActorManagedObject actor) : this(effectDeffinitionContainers, applyLimit, actor, actor) { }
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, ActorManagedObject performerActor, ActorManagedObject targetActor, float change, float multiplier) : this(effectDeffinitionContainers, 0, true, false, performerActor, targetActor, new ConditionCalculation.Input(performerActor, targetActor), change, multiplier, false, true, true) { }
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers, ActorManagedObject actor) : this(effectDeffinitionContainers, 0, actor) { }
			/// <summary>
			/// Leaves both actors null; the chance-multiplier stat lookups are then skipped because
			/// of their null checks.
			/// </summary>
			public Input(IReadOnlyList<EffectDefinitionContainerType> effectDeffinitionContainers) : this(effectDeffinitionContainers, 0, null, null) { }

			// Constructors without effect definitions
			public Input(bool isHit, bool isKill, ActorManagedObject applyPerformer, ActorManagedObject applyTarget, ConditionCalculation.Input conditionCalculationInput, float multiplier, bool isCritOverride) : this(null, 0, isHit, isKill, applyPerformer, applyTarget, conditionCalculationInput, 0.0f, multiplier, isCritOverride, true, true) { }
			/// <summary>
			/// These overloads start with no effect list, so SetEffects must be called before
			/// selection; otherwise the null list leaves the Output empty.
			/// </summary>
			public Input(bool isHit, bool isKill, ActorManagedObject applyPerformer, ActorManagedObject applyTarget, ConditionCalculation.Input conditionCalculationInput) : this(null, 0, isHit, isKill, applyPerformer, applyTarget, conditionCalculationInput, 0.0f, 1.0f, false, true, true) { }
			public Input(bool isHit, bool isKill, ActorManagedObject applyPerformer, ActorManagedObject applyTarget, ConditionCalculation.Input conditionCalculationInput, bool isCritOverride) : this(null, 0, isHit, isKill, applyPerformer, applyTarget, conditionCalculationInput, 0.0f, 1.0f, isCritOverride, true, true) { }
			public Input(ActorManagedObject performerActor, ActorManagedObject targetActor, ConditionCalculation.Input conditionCalculationInput) : this(null, 0, true, false, performerActor, targetActor, conditionCalculationInput, 0.0f, 1.0f, false, true, true) { }
			public Input(ActorManagedObject actor, ConditionCalculation.Input conditionCalculationInput) : this(null, 0, true, false, actor, actor, conditionCalculationInput, 0.0f, 1.0f, false, true, true) { }
			public Input(ActorManagedObject performerActor, ActorManagedObject targetActor, float effectMultiplier) : this(null, 0, true, false, performerActor, targetActor, new ConditionCalculation.Input(performerActor, targetActor), 0f, effectMultiplier, false, true, true) { }
			public Input(ActorManagedObject actor, bool isPopTextValid, bool isUiValid) : this(null, 0, actor, actor, isPopTextValid, isUiValid) { }
			public Input(ActorManagedObject actor) : this(null, actor) { }
			public Input(ConditionCalculation.Input conditionCalculationInput) : this(null, null, conditionCalculationInput) { }
			/// <summary>
			/// Passes null for every argument, giving no effects and no actors.
			/// </summary>
			public Input() : this(null, null, null, null) { }

			/// <summary>
			/// Replaces the list and limit in place; callers reusing one input run selection
			/// between SetEffects and ClearEffects so one group's list never leaks into the next.
			/// </summary>
			public void SetEffects(IReadOnlyList<EffectDefinitionContainerType> effectDefinitionContainers, int applyLimit)
			{
				this.m_EffectDefinitionContainers = effectDefinitionContainers;
				this.m_ApplyLimit = applyLimit;
			}

			/// <summary>
			/// Resets the limit to 0 along with the list, so a later selection without SetEffects
			/// does nothing.
			/// </summary>
			public void ClearEffects()
			{
				this.m_EffectDefinitionContainers = null;
				this.m_ApplyLimit = 0;
			}

			/// <summary>
			/// The flag is not reset by ClearEffects and persists on the input until set again.
			/// </summary>
			public void SetCritCalculationIsValid(bool critCalculationIsValid)
			{
				this.m_IsCritCalculationValid = critCalculationIsValid;
			}
		}

		/// <summary>
		/// Records one evaluation's results for a performer/target pair: definitions split by
		/// reason into apply and not-apply buckets, and the EffectInstances built from the apply
		/// bucket.
		/// </summary>
		public class Output<EffectDefinitionContainerType> where EffectDefinitionContainerType : class, IContentContainer<EffectDefinition>
		{
			/// <summary>
			/// These two references are the identity used by CanAdd when merging Outputs in a
			/// container.
			/// </summary>
			public readonly ActorManagedObject m_PerformerActor;
			public readonly ActorManagedObject m_TargetActor;

			/// <summary>
			/// Instances move from the to-apply list into the applied or not-applied lists through
			/// the Remove methods below.
			/// </summary>
			private List<EffectInstance> m_EffectInstancesToApply;
			private List<EffectInstance> m_EffectInstancesApplied;
			private List<EffectInstance> m_EffectInstancesNotApplied;

			/// <summary>
			/// Definition buckets filled by AddEffectsThatWillApplyToOutput; each definition lands
			/// in at most one per evaluation.
			/// </summary>
			private List<EffectDefinitionContainerType> m_EffectsToApply;
			private List<EffectDefinitionContainerType> m_EffectsToNotApplyBecauseOfState;
			private List<EffectDefinitionContainerType> m_EffectsToNotApplyBecauseOfChance;
			private List<EffectDefinitionContainerType> m_EffectsToNotApplyBecauseOfConditions;

			public bool IsEmpty
			{
				// Checks the to-apply instances and the apply, chance and conditions buckets.
				get { return ListUtils.IsEmpty(m_EffectInstancesToApply) && ListUtils.IsEmpty(m_EffectsToApply) && ListUtils.IsEmpty(m_EffectsToNotApplyBecauseOfChance) && ListUtils.IsEmpty(m_EffectsToNotApplyBecauseOfConditions); }
			}

			public IReadOnlyList<EffectInstance> EffectInstancesToApply
			{
				get { return m_EffectInstancesToApply; }
			}

			public IReadOnlyList<EffectDefinitionContainerType> EffectsToApply
			{
				get
				{
					return this.m_EffectsToApply;
				}
			}

			/// <summary>
			/// Builds a new list on every read, combining the apply, state and chance buckets;
			/// definitions that failed their conditions are left out.
			/// </summary>
			public IReadOnlyList<EffectDefinitionContainerType> EffectsPossibleApply
			{
				get 
				{ 
					// This should output all datatypes that specifically apply (considering conditions, but not chance)
					List<EffectDefinitionContainerType> possibleEffectsToApply = new List<EffectDefinitionContainerType>();
					possibleEffectsToApply.AddRange( m_EffectsToApply );
					possibleEffectsToApply.AddRange( m_EffectsToNotApplyBecauseOfState );
					possibleEffectsToApply.AddRange( m_EffectsToNotApplyBecauseOfChance );

					return possibleEffectsToApply;
				}
			}

			/// <summary>
			/// Allocates every list up front, so none of them is ever null and the AddRange calls
			/// in AddOutput need no checks.
			/// </summary>
			public Output(AppliedEffects.Input<EffectDefinitionContainerType> input)
			{
				this.m_PerformerActor = input.m_ApplyPerformer;
				this.m_TargetActor = input.m_ApplyTarget;

				this.m_EffectInstancesToApply = new List<EffectInstance>();
				this.m_EffectInstancesApplied = new List<EffectInstance>();
				this.m_EffectInstancesNotApplied = new List<EffectInstance>();

				this.m_EffectsToApply = new List<EffectDefinitionContainerType>();
				this.m_EffectsToNotApplyBecauseOfState = new List<EffectDefinitionContainerType>();
				this.m_EffectsToNotApplyBecauseOfChance = new List<EffectDefinitionContainerType>();
				this.m_EffectsToNotApplyBecauseOfConditions = new List<EffectDefinitionContainerType>();
			}

			public void AddEffectToApply(EffectDefinitionContainerType effect)
			{
				this.m_EffectsToApply.Add(effect);
			}

			public void AddEffectToNotApplyBecauseOfState(EffectDefinitionContainerType effect)
			{
				this.m_EffectsToNotApplyBecauseOfState.Add(effect);
			}

			public void AddEffectToNotApplyBecauseOfConditions(EffectDefinitionContainerType effect)
			{
				this.m_EffectsToNotApplyBecauseOfConditions.Add(effect);
			}

			public void AddEffectToNotApplyBecauseOfChance(EffectDefinitionContainerType effect)
			{
				this.m_EffectsToNotApplyBecauseOfChance.Add(effect);
			}

			public void AddEffectInstance(EffectInstance effectInstance)
			{
				this.m_EffectInstancesToApply.Add(effectInstance);
			}

			/// <summary>
			/// Two Outputs merge only when both their performer and their target compare equal with
			/// ==.
			/// </summary>
			public bool CanAdd(AppliedEffects.Output<EffectDefinitionContainerType> output)
			{
				return (this.m_PerformerActor == output.m_PerformerActor &&
						this.m_TargetActor == output.m_TargetActor);
			}

			/// <summary>
			/// Appends the other Output's lists onto this one; the other Output is left as it was.
			/// </summary>
			public void AddOutput(AppliedEffects.Output<EffectDefinitionContainerType> output)
			{
				this.m_EffectInstancesToApply.AddRange(output.m_EffectInstancesToApply);
				this.m_EffectInstancesApplied.AddRange(output.m_EffectInstancesApplied);

				this.m_EffectsToApply.AddRange(output.m_EffectsToApply);
				this.m_EffectsToNotApplyBecauseOfState.AddRange(output.m_EffectsToNotApplyBecauseOfState);
				this.m_EffectsToNotApplyBecauseOfChance.AddRange(output.m_EffectsToNotApplyBecauseOfChance);
				this.m_EffectsToNotApplyBecauseOfConditions.AddRange(output.m_EffectsToNotApplyBecauseOfConditions);
			}

			/// <summary>
			/// Copies applied instances into the applied list first, then removes them from the
			/// to-apply list, so nothing is lost between the two passes.
			/// </summary>
			public void RemoveAppliedEffectInstances()
			{
				foreach (EffectInstance effectInstanceToApply in this.m_EffectInstancesToApply)
				{
					if (effectInstanceToApply.IsApplied)
					{
						this.m_EffectInstancesApplied.Add(effectInstanceToApply);
					}
				}

				this.m_EffectInstancesToApply.RemoveAll((EffectInstance effectInstanceToApply) => { return effectInstanceToApply.IsApplied; });
			}

			/// <summary>
			/// Judges each instance against the target's PreviousActorDataClass and moves those not
			/// allowed on kill into the not-applied list before removing them.
			/// </summary>
			public void RemoveApplyInvalidOnKillEffectInstances()
			{
				// Reads m_TargetActor directly, so this is only usable on an Output that has a
				// target.
				ActorDataClass preKillActorDataClass = this.m_TargetActor.PreviousActorDataClass;
				foreach (EffectInstance effectInstanceToApply in this.m_EffectInstancesToApply)
				{
					if (!effectInstanceToApply.EffectDefinition.GetCanApplyOnKill(preKillActorDataClass))
					{
						this.m_EffectInstancesNotApplied.Add(effectInstanceToApply);
					}
				}

				this.m_EffectInstancesToApply.RemoveAll((EffectInstance effectInstanceToApply) => { return !effectInstanceToApply.EffectDefinition.GetCanApplyOnKill(preKillActorDataClass); });
			}

			int EffectInstancePrioritySortPredicate(EffectInstance effectInstanceA, EffectInstance effectInstanceB)
			{
				// Subtracting A from B sorts in descending priority; for priorities 2 and 5 the
				// result is 3, placing the priority-5 instance first.
				return effectInstanceB.EffectDefinition.m_Priority - effectInstanceA.EffectDefinition.m_Priority;
			}

			public void SortEffectInstancesToApply()
			{
				// Lists of zero or one instance are left as they are.
				if (this.m_EffectInstancesToApply.Count > 1)
				{
					this.m_EffectInstancesToApply.Sort(EffectInstancePrioritySortPredicate);
				}
			}
		}
	}
}
