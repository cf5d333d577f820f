/*
 * Event raised through EventManager when a dot is added to an actor. It carries the actor, the
 * definition and the source type and id, and its private constructor lets it be created only
 * through Trigger.
 */
using Assets.Code.Actor;
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Dot.Events
{
	//-------------------------------------------------------------------------------------------------
	public class EventDotAdded : EventBase
	{
		public readonly ActorInstance m_Actor;
		public readonly DotDefinition m_DotDefinition;
		public readonly SourceType m_SourceType;
		public readonly string m_SourceId;

		//---------------------------------------------------------------------------------------------
		private EventDotAdded(ActorInstance actor, DotDefinition dotDefinition, SourceType sourceType, string sourceId)
		{
			m_Actor = actor;
			m_DotDefinition = dotDefinition;
			m_SourceType = sourceType;
			m_SourceId = sourceId;
		}

		//---------------------------------------------------------------------------------------------
		public static void Trigger(ActorInstance actor, DotDefinition dotDefinition, SourceType sourceType, string sourceId)
		{
			// DotContainer raises this from OnAddedInstance only when sendEvent is true.
			EventManager.TriggerEvent(new EventDotAdded(actor, dotDefinition, sourceType, sourceId));
		}
	}
}
