using System.Collections.Generic;

using Assets.Code.Actor;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Effect;
using Assets.Code.Library;
using Assets.Code.Source;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Dot
{
	//-------------------------------------------------------------------------------------------------
	public class DotInstance : ActorContainerInstance<DotDefinition>, IJsonSerializable
	{
		public readonly float m_EffectValueChange;

		/// <summary>
		/// Defaults to 1 so an instance built with the empty constructor, as used when loading
		/// saves, scales nothing.
		/// </summary>
		public readonly float m_EffectValueMultiplier = 1.0f;

		//-------------------------------------------------------------------------------------------------
		public DotInstance()
		{
		}

		//-------------------------------------------------------------------------------------------------
		public DotInstance(DotDefinition dotDefinition, ActorInstance actorInstance, SourceType sourceType, string sourceId, uint sourceActorGuid, int extraDuration, float effectValueChange, float effectValueMultiplier) :
			base(dotDefinition, actorInstance, sourceType, sourceId, sourceActorGuid, extraDuration, false)
		{
			m_EffectValueChange = effectValueChange;
			m_EffectValueMultiplier = effectValueMultiplier;
			// PostCreate runs only after both values are set.
			PostCreate();
		}

		//-------------------------------------------------------------------------------------------------
		public void Apply(ActorInstance targetActor, EffectApplyCombinedResult effectApplyCombinedResult)
		{
			// If the source actor no longer exists, the target counts as its own source, so
			// stat-based scaling still has an actor.
			ActorInstance sourceActorInstance = SingletonMonoBehaviour<Library<uint, ActorInstance>>.Instance.GetLibraryElement(SourceActorGuid);
			if (sourceActorInstance == null)
			{
				sourceActorInstance = targetActor;
			}
			AppliedEffects.OutputContainer<EffectDefinition> appliedEffects = AppliedEffects.GetAppliedEffects(new AppliedEffects.Input<EffectDefinition>(Definition.m_Effects, sourceActorInstance,
				targetActor, m_EffectValueChange, m_EffectValueMultiplier), SourceType.DOT, Definition.m_Type);
			EffectApply.Apply(appliedEffects.Outputs, effectApplyCombinedResult);
		}

		/// <summary>
		/// Gets whether a type exists in this dot with the source actor
		/// </summary>
		/// <param name="types">The list of valid types </param>
		/// <returns> Whether or not the list of valid types exists on this dot</returns>
		public bool GetHasAnySourceOnlyTypes(IReadOnlyList<string> types, bool isSourceOnly, uint sourceOnlyActorGuid)
		{
			bool isValid = false;
			foreach (string type in types)
			{
				if (GetHasSourceOnlyType(type, isSourceOnly, sourceOnlyActorGuid))
				{
					isValid = true;
					break;
				}
			}
			return isValid;
		}

		/// <summary>
		/// Gets whether a type exists in this dot with the source actor
		/// </summary>
		/// <param name="type">The valid type </param>
		/// <returns> Whether or not the valid type exists on this dot</returns>
		public bool GetHasSourceOnlyType(string type, bool isSourceOnly, uint sourceOnlyActorGuid)
		{
			bool isValid = true;
			// Matches only when the type is equal and the source-only rule passes.
			isValid = isValid && Definition.m_Type == type &&
								GetIsSourceOnly(isSourceOnly, sourceOnlyActorGuid);
			return isValid;
		}

		//---------------------------------------------------------------------------------------------
		public override JToken ToJson()
		{
			// Saved per field, so the effect value change and multiplier round-trip through the
			// JSON.
			return (JObject)this.PerFieldToJson();
		}

		//---------------------------------------------------------------------------------------------
		public static DotInstance FromJson(JToken data)
		{
			return data.PerFieldFromJson<DotInstance>();
		}
	}
}
