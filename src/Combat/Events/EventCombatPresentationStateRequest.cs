/*
 * Event requesting that combat presentation move to the given state. The request is created and
 * dispatched only through Trigger.
 */
using Assets.Code.Combat.Presentation;
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventCombatPresentationStateRequest : EventBase
	{
		public readonly CombatPresentationState m_CombatPresentationState;

		private EventCombatPresentationStateRequest(CombatPresentationState combatPresentationState)
		{
			m_CombatPresentationState = combatPresentationState;
		}

		public static void Trigger(CombatPresentationState combatPresentationState)
		{
			EventManager.TriggerEvent(new EventCombatPresentationStateRequest(combatPresentationState));
		}
	}
}
