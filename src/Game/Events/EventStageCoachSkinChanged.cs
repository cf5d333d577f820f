/*
 * Dispatches the id string of the new stage coach skin through EventManager. Instances can be made
 * only by Trigger.
 */
using Assets.Code.Events;

namespace Assets.Code.Game.Events
{
	public class EventStageCoachSkinChanged : EventBase
	{
		public readonly string m_NewStageCoachSkinId;

		private EventStageCoachSkinChanged(string newStageCoachSkinId)
		{
			m_NewStageCoachSkinId = newStageCoachSkinId;
		}
		public static void Trigger(string newStageCoachSkinId)
		{
			EventManager.TriggerEvent(new EventStageCoachSkinChanged(newStageCoachSkinId));
		}

	}
}
