/*
 * Event reporting that a cause token swapped one token on an actor for another. It carries source
 * details and presentation flags. Trigger creates and dispatches it, since the constructor is
 * private.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Token.Events
{
	public class EventTokenReplaced : EventActorBase
	{
		public readonly string m_CauseTokenId;
		public readonly string m_ReplaceRemoveTokenId;
		public readonly string m_ReplaceAddTokenId;
		public readonly SourceType m_SourceType;
		public readonly string m_SourceId;
		public readonly bool m_IsLockedTeamPosition;
		public readonly bool m_IsPopTextValid;
		public readonly bool m_IsUiValid;
		
		private EventTokenReplaced(uint actorGuid, string causeTokenId, string replaceRemoveTokenId, string replaceAddTokenId, SourceType sourceType, string sourceId, bool isLockedTeamPosition, bool isPopTextValid, bool isUiValid) : base(actorGuid)
		{
			m_CauseTokenId					= causeTokenId;
			m_ReplaceRemoveTokenId			= replaceRemoveTokenId;
			m_ReplaceAddTokenId				= replaceAddTokenId;
			m_SourceType					= sourceType;
			m_SourceId		   				= sourceId;
			m_IsLockedTeamPosition			= isLockedTeamPosition;
			// Pop text is kept only when both the caller's flag and the source type's eligibility
			// are true.
			m_IsPopTextValid				= isPopTextValid && m_SourceType.m_IsPopTextEligible;
			m_IsUiValid						= isUiValid;
		}

		public static void Trigger(uint actorGuid, string causeTokenId, string replaceeTokenId, string replacementTokenId, SourceType sourceType, string sourceId, bool isLockedTeamPosition, bool isPopTextValid, bool isUiValid)
		{
			// replaceeTokenId maps to m_ReplaceRemoveTokenId and replacementTokenId maps to
			// m_ReplaceAddTokenId. Swapping them would reverse which token listeners see as
			// removed and which as added.
			EventManager.TriggerEvent( new EventTokenReplaced(actorGuid, causeTokenId, replaceeTokenId, replacementTokenId, sourceType, sourceId, isLockedTeamPosition, isPopTextValid, isUiValid));
		}
	}	
}
