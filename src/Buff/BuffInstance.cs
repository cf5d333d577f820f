/*
 * A buff applied to an actor. It is saved to and loaded from JSON field by field and tracks
 * whether the player has viewed it. Buffs eligible for combat UI start out viewed. PostCreate
 * stamps the definition's actor data effects and stats with this instance's source type and id.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Source;
using Assets.Code.Utils.Serialization;
using Newtonsoft.Json.Linq;

namespace Assets.Code.Buff
{
	public class BuffInstance : ActorContainerInstance<BuffDefinition>, IJsonSerializable
	{
		private bool m_Viewed;
		/// <summary>
		/// True only when the source type allows character-sheet conditions, the definition is
		/// visible, and the definition is not shown as combat UI.
		/// </summary>
		public bool IsCharacterSheetCondition => 
			SourceType.m_IsCharacterSheetConditionValid && 
			!Definition.IsEligibleToShowAsCombatUi && 
			Definition.m_IsVisible;

		public BuffInstance()
		{
		}

		public BuffInstance(BuffDefinition buffDefinition, ActorInstance actorInstance, SourceType sourceType, string sourceId, uint sourceActorGuid) :
			base(buffDefinition, actorInstance, sourceType, sourceId, sourceActorGuid, 0, true)
		{
			m_Viewed = false;

			if (buffDefinition.IsEligibleToShowAsCombatUi)
			{
				m_Viewed = true;
			}

			// Runs after the base constructor has set SourceType and SourceId, which PostCreate
			// reads.
			PostCreate();
		}

		public override void PostCreate()
		{
			base.PostCreate();

			if (Definition.ActorDataEffects != null)
			{
				// Writes onto the definition's effects, not onto the instance itself.
				Definition.ActorDataEffects.SetSource(SourceType, SourceId);
			}

			if (Definition.ActorDataStats != null)
			{
				Definition.ActorDataStats.SetSource(SourceType, SourceId);
			}
		}

		public override JToken ToJson()
		{
			return JsonSerializationUtils.PerFieldToJson(this);
		}

		public static BuffInstance FromJson(JToken data)
		{
			return JsonSerializationUtils.PerFieldFromJson<BuffInstance>(data);
		}

		public void MarkViewed()
		{
			m_Viewed = true;
		}
		
		public bool IsViewed()
		{
			return m_Viewed;
		}
	}
}
