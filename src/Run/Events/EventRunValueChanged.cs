/*
 * Immutable event reporting a change of one run value, with its previous and current values and a
 * reset flag.
 */
using Assets.Code.Events;

namespace Assets.Code.Run.Events
{
	public class EventRunValueChanged: EventBase
	{
		private EventRunValueChanged(RunValueType campaignValueType, float previousValue, float currentValue, bool isReset)
		{
			m_RunValueType = campaignValueType;
			m_PreviousValue = previousValue;
			m_CurrentValue = currentValue;
			m_IsReset = isReset;
		}

		/// <summary>
		/// Both values are passed as given; nothing here checks that they differ.
		/// </summary>
		public static void Trigger(RunValueType campaignValueType, float previousValue, float currentValue, bool isReset)
		{
			EventManager.TriggerEvent(new EventRunValueChanged(campaignValueType, previousValue, currentValue, isReset));
		}

		public readonly RunValueType m_RunValueType;
		public readonly float m_PreviousValue;
		public readonly float m_CurrentValue;
		public readonly bool m_IsReset;
	}
}
