/*
 * Dispatches an actor guid and a full-heal flag through EventManager. Unlike the disease and quirk
 * events, it derives from EventBase and stores the guid in its own field.
 */
using Assets.Code.Events;

namespace Assets.Code.Game.Events
{
	public class EventHospitalHealActor : EventBase
	{
		public readonly uint m_actorGuid;
		public readonly bool m_isFullHeal;
		private EventHospitalHealActor(uint actorGuid, bool isFullHeal)
		{
			m_actorGuid = actorGuid;
			m_isFullHeal = isFullHeal;	
		}

		public static void Trigger(uint actorGuid, bool isFullHeal)
		{
			EventManager.TriggerEvent(new EventHospitalHealActor(actorGuid, isFullHeal));
		}
	}
}
