/*
 * Immutable event for the start of a run, recording how it started, the game mode, and whether a
 * campaign or run was being loaded.
 */
using Assets.Code.Events;
using Assets.Code.Game;

namespace Assets.Code.Run.Events
{
	public class EventRunStarted: EventBase
	{
		private EventRunStarted(RunStartType runStartType, GameModeType gameModeType, bool isCampaignLoad, bool isRunLoad)
		{
			m_RunStartType = runStartType;
			m_GameModeType = gameModeType;
			m_IsCampaignLoad = isCampaignLoad;
			m_IsRunLoad = isRunLoad;
		}

		/// <summary>
		/// Builds and dispatches in one step; the constructor is private.
		/// </summary>
		public static void Trigger(RunStartType runStartType, GameModeType gameModeType, bool isCampaignLoad, bool isRunLoad)
		{
			EventManager.TriggerEvent(new EventRunStarted(runStartType, gameModeType, isCampaignLoad, isRunLoad));
		}

		public readonly RunStartType m_RunStartType;
		public readonly GameModeType m_GameModeType;
		public readonly bool m_IsCampaignLoad;
		public readonly bool m_IsRunLoad;
	}
}
