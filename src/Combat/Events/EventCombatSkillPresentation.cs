/*
 * Event carrying the skill presentation data to play. The private constructor leaves the static
 * Trigger as its only creator and dispatcher.
 */
using Assets.Code.Combat.Presentation;
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventCombatSkillPresentation : EventBase
	{
		public readonly SkillPresentationData m_SkillPresentationData;

		private EventCombatSkillPresentation(SkillPresentationData skillPresentationData)
		{
			m_SkillPresentationData = skillPresentationData;
		}

		public static void Trigger(SkillPresentationData skillPresentationData)
		{
			EventManager.TriggerEvent(new EventCombatSkillPresentation(skillPresentationData));
		}
	}
}
