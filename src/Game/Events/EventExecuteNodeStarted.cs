/*
 * Sends a NodeType to EventManager listeners. Instances come only from Trigger, which creates and
 * dispatches them in one step.
 */
using Assets.Code.Events;
using Assets.Code.Map.Generation;

namespace Assets.Code.Game.Events
{
	public class EventExecuteNodeStarted : EventBase
	{
		public readonly NodeType m_NodeType;

		private EventExecuteNodeStarted(NodeType nodeType)
		{
			m_NodeType = nodeType;
		}

		public static void Trigger(NodeType nodeType)
		{
			EventManager.TriggerEvent(new EventExecuteNodeStarted(nodeType));
		}
	}
}
