/*
 * Event reporting a consumed token for an actor and how it was consumed. The private constructor
 * leaves Trigger as the only way to build one, and Trigger dispatches it right away.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Events;

namespace Assets.Code.Token.Events
{
	public class EventTokenConsumed : EventBase
	{
		public readonly uint m_ActorGuid;
		public readonly string m_TokenId;
		/// <summary>
		/// The COUNT initializer is always replaced, because the only constructor assigns this
		/// field.
		/// </summary>
		public readonly TokenConsumeType m_TokenConsumeType = TokenConsumeType.COUNT;
		
		private EventTokenConsumed( TokenConsumeType tokenConsumeType, uint actorGuid, string tokenId)
		{
			m_TokenConsumeType	= tokenConsumeType;
			m_ActorGuid = actorGuid;
			m_TokenId   = tokenId;
		}

		public static void Trigger( TokenConsumeType tokenConsumeType, uint actorGuid, string tokenId)
		{
			EventManager.TriggerEvent( new EventTokenConsumed(tokenConsumeType, actorGuid, tokenId));
		}
	}	
}
