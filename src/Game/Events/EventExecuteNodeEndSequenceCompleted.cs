/*
 * Dispatches an event carrying a NodeType through EventManager. Because the constructor is
 * private, Trigger is the only way to create and send one.
 */
using Assets.Code.Events;
using Assets.Code.Map.Generation;

namespace Assets.Code.Game.Events
{
	public class EventExecuteNodeEndSequenceCompleted : EventBase
	{
		public readonly NodeType m_NodeType;

		private EventExecuteNodeEndSequenceCompleted(NodeType nodeType)
		{
			m_NodeType = nodeType;
		}

		public static void Trigger(NodeType nodeType)
		{
			EventManager.TriggerEvent(new EventExecuteNodeEndSequenceCompleted(nodeType));
		}
	}
}
