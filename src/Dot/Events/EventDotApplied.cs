/*
 * Event raised once per dot type after a duration pass. It carries the actor's guid, the type and
 * that type's accumulated result, and it is created only through Trigger.
 */
using Assets.Code.Effect;
using Assets.Code.Events;

namespace Assets.Code.Dot.Events
{
	//-------------------------------------------------------------------------------------------------
	public class EventDotApplied: EventBase
	{
		public readonly uint m_actorGuid;
		public readonly string m_dotType;
		public readonly EffectApplyCombinedResult m_effectApplyCombinedResult;

		//---------------------------------------------------------------------------------------------
		private EventDotApplied(uint actorGuid, string dotType, EffectApplyCombinedResult effectApplyCombinedResult)
		{
			m_actorGuid = actorGuid;
			m_dotType = dotType;
			// Stores the same result object that the container keeps for this type, not a copy of
			// it.
			m_effectApplyCombinedResult = effectApplyCombinedResult;
		}

		//-------------------------------------------------------------------------------------------------
		public static void Trigger(uint actorGuid, string dotType, EffectApplyCombinedResult effectApplyCombinedResult)
		{
			EventManager.TriggerEvent(new EventDotApplied(actorGuid, dotType, effectApplyCombinedResult));
		}
	}
}
