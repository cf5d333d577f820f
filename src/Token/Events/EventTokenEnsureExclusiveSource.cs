/*
 * Event naming a token, the actor whose container holds it, and a source actor. Trigger builds it
 * and hands it to EventManager. Unlike the actor-based token events, it derives from EventBase and
 * stores both guids in its own fields.
 */
using Assets.Code.Actor;
using Assets.Code.Actor.Events;
using Assets.Code.Events;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Token.Events
{
	public class EventTokenEnsureExclusiveSource : EventBase
	{
	    public readonly string m_TokenId;
		public readonly uint m_ContainerActorGuid;
		public readonly uint m_SourceActorGuid;


		private EventTokenEnsureExclusiveSource(string tokenId, uint containerActorGuid, uint sourceActorGuid)
		{
		    m_TokenId				= tokenId;
			m_ContainerActorGuid	= containerActorGuid;
			m_SourceActorGuid		= sourceActorGuid;
		}

		public static void Trigger(string tokenId, uint containerActorGuid, uint sourceActorGuid)
		{
			var eventTokenEnsureExclusiveSource = new EventTokenEnsureExclusiveSource(tokenId, containerActorGuid, sourceActorGuid);
			
			EventManager.TriggerEvent(eventTokenEnsureExclusiveSource);
		}
		
	}	
}
