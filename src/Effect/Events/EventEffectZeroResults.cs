/*
 * Event carrying a target actor's guid and a list of skill attribute types. It is created only
 * through Trigger and sent through EventManager.
 */
using System.Collections.Generic;

using Assets.Code.Events;
using Assets.Code.Skill;

namespace Assets.Code.Effect.Events
{
	//---------------------------------------------------------------------------------------------
	public class EventEffectZeroResults : EventBase
	{
		public readonly uint m_TargetActorGuid;

		public readonly IReadOnlyList<SkillAttributeType> m_SkillAttributeTypes;

		//---------------------------------------------------------------------------------------------
		private EventEffectZeroResults(uint targetActorGuid, IReadOnlyList<SkillAttributeType> skillAttributeTypes)
		{
			m_TargetActorGuid = targetActorGuid;
			// The list is stored as given, so later changes to it by the caller show through to
			// listeners.
			m_SkillAttributeTypes = skillAttributeTypes;
		}

		//-------------------------------------------------------------------------------------------------
		public static void Trigger(uint targetActorGuid, IReadOnlyList<SkillAttributeType> skillAttributeTypes)
		{
			EventManager.TriggerEvent(new EventEffectZeroResults(targetActorGuid, skillAttributeTypes));
		}
	}
}
