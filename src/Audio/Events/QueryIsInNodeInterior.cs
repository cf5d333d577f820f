/*
 * Broadcast through EventManager and returned so the caller can read m_isInterior, which starts
 * false and changes only if a handler sets it.
 */
using Assets.Code.Events;

namespace Assets.Code.Audio.Events
{
    public class QueryIsInNodeInterior : QueryBase
    {
        public bool m_isInterior;

        private QueryIsInNodeInterior()
        {
            m_isInterior = false;
        }

        public static QueryIsInNodeInterior Trigger()
        {
            var evt = new QueryIsInNodeInterior();

            EventManager.TriggerEvent(evt);
            return (evt);
        }
    }
}
