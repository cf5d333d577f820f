/*
 * Event carrying the new and previous profile GUIDs. Its private constructor means instances come
 * only from Trigger. IsPreviousProfileValid compares the previous GUID against ProfileBhv's
 * invalid-GUID constant.
 */
using Assets.Code.Events;

namespace Assets.Code.Profile.Events
{
	public class EventCurrentProfileChanged : EventBase
	{
		public readonly uint m_CurrentProfileGuid;
		public readonly uint m_PreviousProfileGuid;

		EventCurrentProfileChanged(uint currentProfileGuid, uint previousProfileGuid)
		{
			m_CurrentProfileGuid = currentProfileGuid;
			m_PreviousProfileGuid = previousProfileGuid;
		}

		public static void Trigger(uint currentProfileGuid, uint previousProfileGuid)
		{
			EventManager.TriggerEvent(new EventCurrentProfileChanged(currentProfileGuid, previousProfileGuid));
		}

		public bool IsPreviousProfileValid => m_PreviousProfileGuid != ProfileBhv.INVALID_PROFILE_GUID;
	}
}
