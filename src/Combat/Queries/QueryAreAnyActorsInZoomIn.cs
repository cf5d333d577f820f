/*
 * Asks listeners, through EventManager, whether any actor is in zoom-in, and returns the answer as
 * a plain bool.
 */
using Assets.Code.Events;

namespace Assets.Code.Combat.Queries
{
    public class QueryAreAnyActorsInZoomIn : QueryBase
    {
        public bool? Result { get; set; }

        public QueryAreAnyActorsInZoomIn()
        {
            
        }

        public static bool Trigger()
        {
            QueryAreAnyActorsInZoomIn request = new QueryAreAnyActorsInZoomIn();
            EventManager.TriggerEvent(request);

            // An unset Result counts as false, so when no listener answers, the result is no.
            return request.Result.HasValue && request.Result.Value;
        }
    }
}
