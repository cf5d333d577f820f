/*
 * Event-bus query for an actor instance by class string. Trigger builds the request, sends it
 * through EventManager so a listener can fill m_ActorInstance, and returns the same object.
 */
using Assets.Code.Actor;
using Assets.Code.Events;

namespace Assets.Code.Combat.Queries
{
    public class QueryActorInstanceWithClass : QueryBase
    {
        public readonly string m_ActorDataClassString;

        public ActorInstance m_ActorInstance;
        

        /// <summary>
        /// The constructor is private, so Trigger is the only way to create and send this query.
        /// </summary>
        private QueryActorInstanceWithClass(string actorClass)
        {
            m_ActorDataClassString = actorClass;
        }

        public static QueryActorInstanceWithClass Trigger(string actorClass)
        {
            QueryActorInstanceWithClass request = new QueryActorInstanceWithClass(actorClass);
            EventManager.TriggerEvent(request);

            return request;
        }
    }
}
