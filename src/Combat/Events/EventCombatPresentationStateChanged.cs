/*
 * Event reporting a combat presentation state transition, with both the state being left and the
 * state being entered. Trigger builds the event and dispatches it through the event manager.
 */
using Assets.Code.Combat.Presentation;
using Assets.Code.Events;

namespace Assets.Code.Combat.Events
{
	public class EventCombatPresentationStateChanged : EventBase
	{
		public readonly CombatPresentationState m_FromState;

		public readonly CombatPresentationState m_ToState;

		private EventCombatPresentationStateChanged(CombatPresentationState fromState, CombatPresentationState toState)
		{
			m_FromState = fromState;
			m_ToState = toState;
		}

		public static void Trigger(CombatPresentationState fromState, CombatPresentationState toState)
		{
			EventManager.TriggerEvent(new EventCombatPresentationStateChanged(fromState, toState));
		}
	}
}
