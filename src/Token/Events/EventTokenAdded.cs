/*
 * Event reporting a token amount added to an actor, with source details and display flags. The
 * constructor is private, so Trigger is the only way to create it. Trigger dispatches it through
 * EventManager at once, and listeners can only read its readonly fields.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.ActorContainer;
using Assets.Code.Actor.Events;
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Token.Events
{
	public class EventTokenAdded : EventActorBase
	{
		public readonly string m_TokenId;
		public readonly SourceType m_SourceType;
		public readonly string m_SourceId;
		public readonly int m_AddAmount;
		public readonly bool m_IsLockedTeamPosition;
		public readonly bool m_IsPopTextValid;
		public readonly bool m_IsUiValid;

		private EventTokenAdded(uint actorguid, string tokenId, SourceType sourceType, string sourceId, int addAmount, bool isLockedTeamPosition, bool isPopTextValid, bool isUiValid) : base(actorguid)
		{
			m_TokenId = tokenId;
			m_SourceType = sourceType;
			m_SourceId = sourceId;
			m_AddAmount = addAmount;
			m_IsLockedTeamPosition = isLockedTeamPosition;
			// Pop text stays valid only when the caller asks for it and the source type is
			// eligible. For example, isPopTextValid true with an ineligible source type stores
			// false.
			m_IsPopTextValid = isPopTextValid && m_SourceType.m_IsPopTextEligible;
			m_IsUiValid = isUiValid;
		}

		public static void Trigger(uint actorguid, string tokenId, SourceType sourceType, string sourceId, int addAmount, bool isLockedTeamPosition, bool isPopTextValid, bool isUiValid)
		{
			EventManager.TriggerEvent( new EventTokenAdded(actorguid, tokenId, sourceType, sourceId, addAmount, isLockedTeamPosition, isPopTextValid, isUiValid));
		}
	}	
}
