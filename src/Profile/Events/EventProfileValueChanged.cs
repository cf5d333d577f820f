/*
 * Immutable event recording which ProfileValues id changed which value type, from what value to
 * what. ProfileValues.SetValue raises it only when the old and new values differ, so listeners can
 * take the current value minus the previous one as the delta.
 */
using Assets.Code.Events;

namespace Assets.Code.Profile.Events
{
	public class EventProfileValueChanged : EventBase
	{
		public readonly string m_ProfileValuesId;
		public readonly ProfileValueType m_ProfileValueType;
		public readonly float m_PreviousValue;
		public readonly float m_CurrentValue;

		EventProfileValueChanged(string profileValuesId, ProfileValueType profileValueType, float previousValue, float currentValue)
		{
			m_ProfileValuesId = profileValuesId;
			m_ProfileValueType = profileValueType;
			m_PreviousValue = previousValue;
			m_CurrentValue = currentValue;
		}

		public static void Trigger(string profileValuesId, ProfileValueType profileValueType, float previousValue, float currentValue)
		{
			EventManager.TriggerEvent(new EventProfileValueChanged(profileValuesId, profileValueType, previousValue, currentValue));
		}
	}
}
