/*
 * Dispatches the NodeType of a node through EventManager. Only Trigger can create the event,
 * because its constructor is private.
 */
using Assets.Code.Events;
using Assets.Code.Map.Generation;

namespace Assets.Code.Game.Events
{
	public class EventReachedNode : EventBase
	{
		public readonly NodeType m_NodeType;

		private EventReachedNode(NodeType nodeType)
		{
			m_NodeType = nodeType;
		}

		public static void Trigger(NodeType nodeType)
		{
			EventManager.TriggerEvent(new EventReachedNode(nodeType));
		}
	}
}
