/*
 * An event raised when a buff is added. It carries the performer and target actor guids, the buff
 * definition and its source. Trigger builds one and dispatches it through EventManager, and the
 * private setters keep listeners from changing it.
 */
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Buff.Events
{
	public class EventBuffAdded : EventBase
	{
		public uint PerformerActorGuid { get; private set; }
		public uint TargetActorGuid { get; private set; }
		public BuffDefinition Buff { get; private set; }
		public SourceType SourceType { get; private set; }
		public string SourceId { get; private set; }

		public static void Trigger(uint performerActorGuid, uint targetActorGuid, BuffDefinition buff, SourceType sourceType, string sourceId)
		{
			EventManager.TriggerEvent(new EventBuffAdded { PerformerActorGuid = performerActorGuid, TargetActorGuid = targetActorGuid, Buff = buff, SourceType = sourceType, SourceId = sourceId });
		}
	}
}
