/*
 * An event raised when a buff is removed from an actor. It carries the actor guid, the buff, its
 * source type and id, and the source actor's guid. Only Trigger sets these values, then dispatches
 * the event through EventManager.
 */
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Buff.Events
{
	public class EventBuffRemoved : EventBase
	{
		public static void Trigger(uint actorGuid, BuffDefinition buff, SourceType sourceType, string sourceId, uint sourceActorGuid)
		{
			EventManager.TriggerEvent(new EventBuffRemoved { ActorGuid = actorGuid, Buff = buff, Source = sourceType, SourceId = sourceId, SourceActorGuid = sourceActorGuid});
		}

		public uint ActorGuid { get; private set; }
		public BuffDefinition Buff { get; private set; }
		public SourceType Source { get; private set; }
		public string SourceId { get; private set; }
		public uint SourceActorGuid { get; private set; }
	}
}
