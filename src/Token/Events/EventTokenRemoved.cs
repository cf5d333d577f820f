/*
 * Event reporting a token removed from an actor. Unlike the other token events, it carries the
 * actor instance and token definition objects instead of ids. It also carries the source, source
 * actor guid and locked-position flag, all as properties with private setters. Trigger is the only
 * way to create and dispatch it.
 */
using Assets.Code.Actor;
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Token.Events
{
	public class EventTokenRemoved : EventBase
	{
		public ActorInstance Actor		{ get; private set; }
		public TokenDefinition Token	{ get; private set; }
		public SourceType Source 		{ get; private set; }
		public string SourceId			{ get; private set; }
		public uint SourceActorGuid		{ get; private set; }
		public bool IsLockedTeamPosition{ get; private set; }


		private EventTokenRemoved(ActorInstance actor, TokenDefinition token, SourceType source, string sourceId, uint sourceActorGuid, bool isLockedTeamPosition)
		{
			Actor					= actor;
			Token 					= token;
			Source					= source;
			SourceId    			= sourceId;
			SourceActorGuid			= sourceActorGuid;
			IsLockedTeamPosition	= isLockedTeamPosition;
		}

		public static void Trigger(ActorInstance actor, TokenDefinition token, SourceType source, string sourceId, uint sourceActorGuid, bool isLockedTeamPosition)
		{
			EventManager.TriggerEvent( new EventTokenRemoved(actor, token, source, sourceId, sourceActorGuid, isLockedTeamPosition));
		}
	}	
}
