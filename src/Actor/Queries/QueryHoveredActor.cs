/*
 * Asks which actor is hovered, passing the tooltip-block flag along with the query. m_actorGuid
 * starts at 0, which is what the caller sees if no handler reports an actor.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Queries
{
    public class QueryHoveredActor : QueryBase
    {
        public uint m_actorGuid;
        //blocks actor tooltips from appearing
        public bool m_blockActorInfo;
        private QueryHoveredActor(bool blockActorInfo)
        {
            m_actorGuid = 0;
            m_blockActorInfo = blockActorInfo;
        }

        public static QueryHoveredActor Trigger(bool blockActorInfo = false)
        {
            var instance = new QueryHoveredActor(blockActorInfo);
            EventManager.TriggerEvent(instance);
            return instance;
        }
    }
}
