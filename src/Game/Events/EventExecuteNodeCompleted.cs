/*
 * Carries a node type and two flags to EventManager listeners: whether road events may be
 * deactivated and whether the game mode changed. The constructor is private, so every instance
 * comes from Trigger, which builds and dispatches it in one call, and listeners read the readonly
 * values exactly as passed.
 */
using Assets.Code.Events;
using Assets.Code.Map;
using Assets.Code.Map.Generation;
using UnityEngine;

namespace Assets.Code.Game.Events
{
	public class EventExecuteNodeCompleted : EventBase
	{
		public readonly NodeType m_NodeType;
		public readonly bool m_CanDeactivateRoadEvents;
		public readonly bool m_DidChangeGameMode;

		private EventExecuteNodeCompleted(NodeType nodeType, bool canDeactivateRoadEvents, bool didChangeGameMode)
		{
			m_NodeType = nodeType;
			m_CanDeactivateRoadEvents = canDeactivateRoadEvents;
			m_DidChangeGameMode = didChangeGameMode;
		}

		public static void Trigger(NodeType nodeType, bool canDeactivateRoadEvents, bool didChangeGameMode)
		{
			EventManager.TriggerEvent(new EventExecuteNodeCompleted(nodeType, canDeactivateRoadEvents, didChangeGameMode));
		}
	}
}
