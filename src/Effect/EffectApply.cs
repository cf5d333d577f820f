/*
 * Turns effect requests into changes on actors. Most overloads that take an AppliedEffects.Input
 * first have AppliedEffects.GetAppliedEffects resolve it into outputs. Each output names a
 * performer, a target and the effect instances to apply, and the overloads pass those outputs to
 * the generic list overload. Within an output, an instance that EffectCalculation.GetIsBlocked
 * reports as blocked is skipped with a warning, and the rest call EffectInstance.Apply with a
 * shared EffectApplyCombinedResult. Overloads that create their own combined result call its Apply
 * on the target after every instance has run, so health and stress land in one batch; overloads
 * given a result leave that call to the caller.
 */
using Assets.Code.Actor;
using Assets.Code.Run;
using Assets.Code.Skill;
using Assets.Code.Source;
using Assets.Code.Story;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Effect
{
	public static class EffectApply
	{
		//PUBLIC: Apply skill

		public static void Apply(
			AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectsInput)
		{
			// Resolving the input is left entirely to AppliedEffects; this overload only forwards
			// the outputs, and each output is then committed with its own combined result.
			IReadOnlyList<AppliedEffects.Output<SourceDefinition<EffectDefinition>>> sourceEffectsOutputs =
				AppliedEffects.GetAppliedEffects(sourceEffectsInput).Outputs;

			Apply(sourceEffectsOutputs);
		}

		public static void Apply(
			AppliedEffects.Input<EffectDefinition> effectsInput,
			SourceType sourceType)
		{
			// Passes a null source id, which the next overload forwards unchanged to
			// GetAppliedEffects.
			Apply(effectsInput, sourceType, null);
		}

		public static void Apply(
			AppliedEffects.Input<EffectDefinition> effectsInput,
			SourceType sourceType,
			string sourceId)
		{
			IReadOnlyList<AppliedEffects.Output<EffectDefinition>> sourceEffectsOutputs =
				AppliedEffects.GetAppliedEffects(effectsInput, sourceType, sourceId).Outputs;

			Apply(sourceEffectsOutputs);
		}

		public static void Apply(
			AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectsInput,
			IReadOnlyList<EffectGroup<StoryDataEffectType>> storyEffectGroups)
		{
			IReadOnlyList<AppliedEffects.Output<SourceDefinition<EffectDefinition>>> sourceEffectsOutputs =
				AppliedEffects.GetAppliedEffects(sourceEffectsInput, storyEffectGroups, null).Outputs;

			Apply(sourceEffectsOutputs);
		}

		public static void Apply(
			AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectsInput,
			StoryDataEffects storyDataEffects,
			StoryDataEffectType storyEffectType)
		{
			IReadOnlyList<AppliedEffects.Output<SourceDefinition<EffectDefinition>>> sourceEffectsOutputs =
				AppliedEffects.GetAppliedEffects(sourceEffectsInput, storyDataEffects, storyEffectType).Outputs;

			Apply(sourceEffectsOutputs);
		}

		public static void Apply(
			AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectsInput,
			ActorInstance actorDataActor,
			ActorDataEffectType actorDataEffectType)
		{
			IReadOnlyList<AppliedEffects.Output<SourceDefinition<EffectDefinition>>> sourceEffectsOutputs =
				AppliedEffects.GetAppliedEffects(sourceEffectsInput, actorDataActor, actorDataEffectType).Outputs;

			Apply(sourceEffectsOutputs);
		}

		public static void Apply(
			AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectsInput,
			ActorDataEffectType actorDataEffectType)
		{
			IReadOnlyList<AppliedEffects.Output<SourceDefinition<EffectDefinition>>> sourceEffectsOutputs =
				AppliedEffects.GetAppliedEffects(sourceEffectsInput, actorDataEffectType).Outputs;

			Apply(sourceEffectsOutputs);
		}

		public static void Apply(
			ActorInstance actorInstance,
			bool isPopTextValid,
			bool isUiValid,
			ActorDataEffectType actorDataEffectType)
		{
			// Builds the input from the actor and its pop-text and UI flags, and passes the same
			// actor as the one whose data effects of the given type are resolved.
			Apply(
				new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(
					actorInstance,
					isPopTextValid,
					isUiValid),
				actorInstance,
				actorDataEffectType);
		}

		public static void Apply(
			ActorInstance actorInstance,
			ActorDataEffectType actorDataEffectType)
		{
			// Same as the overload above, but the input is built from the actor alone, without the
			// two display flags.
			Apply(new AppliedEffects.Input<SourceDefinition<EffectDefinition>>(actorInstance), actorInstance, actorDataEffectType);
		}

		public static void Apply(
			AppliedEffects.Input<SourceDefinition<EffectDefinition>> sourceEffectsInput,
			ActorDataEffects actorDataEffects,
			ActorDataEffectType actorDataEffectType)
		{
			IReadOnlyList<AppliedEffects.Output<SourceDefinition<EffectDefinition>>> sourceEffectsOutputs =
				AppliedEffects.GetAppliedEffects(sourceEffectsInput, actorDataEffects, actorDataEffectType, null).Outputs;

			Apply(sourceEffectsOutputs);
		}

		//PUBLIC: Apply source effects

		public static void Apply<EffectDataContainerType>(
			IReadOnlyList<AppliedEffects.Output<EffectDataContainerType>> sourceEffectsOutputs)
			where EffectDataContainerType : class, IContentContainer<EffectDefinition>
		{
			// Each output goes through the three-argument overload, which makes a fresh combined
			// result per output, so changes from different outputs are never summed together; an
			// empty list applies nothing.
			foreach (AppliedEffects.Output<EffectDataContainerType> sourceEffectsOutput in sourceEffectsOutputs)
			{
				Apply(sourceEffectsOutput.m_PerformerActor, sourceEffectsOutput.m_TargetActor, sourceEffectsOutput.EffectInstancesToApply);
			}
		}

		public static void Apply<EffectDataContainerType>(
			IReadOnlyList<AppliedEffects.Output<EffectDataContainerType>> sourceEffectsOutputs,
			EffectApplyCombinedResult effectApplyCombinedResult)
			where EffectDataContainerType : class, IContentContainer<EffectDefinition>
		{
			// Unlike the overload above, every output writes into the caller's result and nothing
			// is committed here, even when outputs have different targets; the caller must later
			// call Apply on the result with a target.
			foreach (AppliedEffects.Output<EffectDataContainerType> sourceEffectsOutput in sourceEffectsOutputs)
			{
				Apply(
					sourceEffectsOutput.m_PerformerActor,
					sourceEffectsOutput.m_TargetActor,
					sourceEffectsOutput.EffectInstancesToApply,
					effectApplyCombinedResult);
			}
		}

		//PUBLIC: Apply specific effects

		public static void Apply(IReadOnlyList<EffectInstance> effectInstances)
		{
			// With a null actor, performer and target are both null: GetIsBlocked returns false
			// for a null target and the combined result's Apply skips a null target, so only what
			// EffectInstance.Apply does itself takes effect.
			Apply(null, effectInstances);
		}

		public static void Apply(EffectInstance effectInstance)
		{
			Apply(null, effectInstance);
		}

		public static void Apply(
			ActorInstance actor,
			IReadOnlyList<EffectInstance> effectInstances)
		{
			// The one actor is passed as both performer and target.
			Apply(actor, actor, effectInstances);
		}

		public static void Apply(
			ActorInstance actor,
			IReadOnlyList<EffectInstance> effectInstances,
			EffectApplyCombinedResult effectApplyCombinedResult)
		{
			Apply(actor, actor, effectInstances, effectApplyCombinedResult);
		}

		public static void Apply(
			ActorInstance performerActor,
			ActorInstance targetActor,
			EffectInstance effectInstance,
			EffectApplyCombinedResult effectApplyCombinedResult)
		{
			// This overload does no GetIsBlocked check; the list overloads make that check before
			// calling it.
			effectInstance.Apply(performerActor, targetActor, effectApplyCombinedResult);
		}

		public static void Apply(
			ActorInstance actor,
			EffectInstance effectInstance)
		{
			Apply(actor, actor, effectInstance);
		}

		public static void Apply(
			ActorInstance performerActor,
			ActorInstance targetActor,
			IReadOnlyList<EffectInstance> effectInstances)
		{
			EffectApplyCombinedResult effectApplyCombinedResult = new EffectApplyCombinedResult();

			Apply(performerActor, targetActor, effectInstances, effectApplyCombinedResult);

			// Commits the summed changes once all instances have run, so a 10 damage and a 4 heal
			// with the same source type and display flag reach the target as one 6 damage.
			effectApplyCombinedResult.Apply(targetActor);
		}

		public static void Apply(
			ActorInstance performerActor,
			ActorInstance targetActor,
			IReadOnlyList<EffectInstance> effectInstances,
			EffectApplyCombinedResult effectApplyCombinedResult)
		{
			foreach (EffectInstance effectInstance in effectInstances)
			{
				// The check runs for each instance just before it is applied, so applying an
				// earlier instance in the list can block a later one.
				bool isBlocked = EffectCalculation.GetIsBlocked(performerActor, targetActor, effectInstance.EffectDefinition);
				if (!isBlocked)
				{
					Apply(performerActor, targetActor, effectInstance, effectApplyCombinedResult);
				}
				else
				{
					Debug.LogWarning("Effect: Can't apply " + effectInstance.EffectDefinition.m_Id + " because it has been blocked by previous effect apply");
				}
			}
		}

		public static void Apply(
			ActorInstance performerActor,
			ActorInstance targetActor,
			EffectInstance effectInstance)
		{
			// Same commit pattern as the list overload, scoped to a single instance.
			EffectApplyCombinedResult effectApplyCombinedResult = new EffectApplyCombinedResult();

			Apply(performerActor, targetActor, effectInstance, effectApplyCombinedResult);

			effectApplyCombinedResult.Apply(targetActor);
		}
	}
}
