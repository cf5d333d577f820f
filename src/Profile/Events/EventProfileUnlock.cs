/*
 * Event announcing an unlock by its unlock id and container id. Trigger is the only way to create
 * one, and it stores its shouldSave argument as m_ShouldSaveOrRefresh.
 */
using Assets.Code.Events;

namespace Assets.Code.Profile.Events
{
	public class EventProfileUnlock : EventBase
	{
		public readonly string m_UnlockId;
		public readonly string m_UnlockContainerId;
		public readonly bool m_ShouldSaveOrRefresh;

		EventProfileUnlock(string unlockId, string unlockContainerId, bool shouldSaveOrRefresh)
		{
			m_UnlockId = unlockId;
			m_UnlockContainerId = unlockContainerId;
			m_ShouldSaveOrRefresh = shouldSaveOrRefresh;
		}

		public static void Trigger(string unlockId, string unlockContainerId, bool shouldSave)
		{
			EventManager.TriggerEvent(new EventProfileUnlock(unlockId, unlockContainerId, shouldSave));
		}
	}
}
