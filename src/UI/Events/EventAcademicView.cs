/*
 * Publishes an event through EventManager that carries one flag, stored in m_Active, taken from
 * the Trigger argument.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
	public class EventAcademicView : EventBase
	{
		public bool m_Active { get; private set; }

		private EventAcademicView(bool active)
		{
			m_Active = active;
		}

        public static void Trigger(bool active)
        {
			EventManager.TriggerEvent(new EventAcademicView(active));
		}
	}
}
