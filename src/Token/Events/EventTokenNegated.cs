/*
 * Event reporting that one token on an actor negated another. It carries both token ids, the
 * source details and presentation flags. The private constructor makes Trigger the only way in,
 * and Trigger dispatches immediately.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Token.Events
{
	public class EventTokenNegated : EventActorBase
	{
		public readonly string m_CauseTokenId;
		public readonly string m_NegatedTokenId;
		public readonly SourceType m_SourceType;
		public readonly string m_SourceId;
		public readonly bool m_IsLockedTeamPosition;
		public readonly bool m_IsPopTextValid;
		public readonly bool m_IsUiValid;
		
		private EventTokenNegated(uint actorGuid, string causeTokenId, string negatedTokenId, SourceType sourceType, string sourceId, bool isLockedTeamPosition, bool isPopTextValid, bool isUiValid) : base(actorGuid)
		{
			m_CauseTokenId					= causeTokenId;
			m_NegatedTokenId				= negatedTokenId;
			m_SourceType					= sourceType;
			m_SourceId		 				= sourceId;
			m_IsLockedTeamPosition			= isLockedTeamPosition;
			// Pop text needs both the caller's flag and the source type's m_IsPopTextEligible. If
			// either is false, the stored value is false.
			m_IsPopTextValid				= isPopTextValid && m_SourceType.m_IsPopTextEligible;
			m_IsUiValid						= isUiValid;
		}

		public static void Trigger(uint actorGuid, string causeTokenId, string negatedTokenId, SourceType sourceType, string sourceId, bool isLockedTeamPosition, bool isPopTextValid, bool isUiValid)
		{
			EventManager.TriggerEvent( new EventTokenNegated(actorGuid, causeTokenId, negatedTokenId, sourceType, sourceId, isLockedTeamPosition, isPopTextValid, isUiValid));
		}
	}	
}
