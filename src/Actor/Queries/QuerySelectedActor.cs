/*
 * Dispatches a query for the selected actor; SelectedActor is null on return unless a handler set
 * it.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Queries
{
    public class QuerySelectedActor : QueryBase
    {
        public ActorInstance SelectedActor { get; set; }

        private QuerySelectedActor()
        {
        }

        public static QuerySelectedActor Trigger()
        {
            var instance = new QuerySelectedActor();
            EventManager.TriggerEvent(instance);
            return instance;
        }
    }
}
