/*
 * An event carrying an actor, a DoT definition and a source given as a type, an id and an actor
 * guid. It can only be raised through Trigger, which builds it and passes it to EventManager. The
 * properties have private setters, so they are fixed once it is constructed.
 */
using Assets.Code.Actor;
using Assets.Code.Events;
using Assets.Code.Source;

namespace Assets.Code.Dot.Events
{
    public class EventDotRemoved: EventBase
    {
        #region constructors

        private EventDotRemoved(ActorInstance actor, DotDefinition dot, SourceType sourceType, string sourceId, uint sourceActorGuid)
        {
            Actor = actor;
            Dot = dot;
            Source = sourceType;
            SourceId = sourceId;
            SourceActorGuid = sourceActorGuid;
        }

        #endregion

        #region static functions

        //-- Management Functions
        public static void Trigger(ActorInstance actor, DotDefinition dot, SourceType sourceType, string sourceId, uint sourceActorGuid)
        {
            EventManager.TriggerEvent(new EventDotRemoved(actor, dot, sourceType, sourceId, sourceActorGuid));
        }

        #endregion

        #region properties

        //-- GETTERS

        public ActorInstance Actor { get; private set; }
        public DotDefinition Dot { get; private set; }
        /// <summary>
        /// Together with SourceId and SourceActorGuid, this is passed through unchanged from
        /// Trigger.
        /// </summary>
        public SourceType Source { get; private set; }
        public string SourceId { get; private set; }
        public uint SourceActorGuid { get; private set; }

        #endregion
    }
}
