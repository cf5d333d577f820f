/*
 * Event reporting a hover change on an actor. Unlike most sibling events, it holds the ActorBhv
 * component reference itself rather than a guid, and it is raised only through Trigger into
 * EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventActorSelectionHoverChanged : EventBase
    {
        public readonly bool m_IsHovered;
        public readonly ActorBhv m_ActorBhv;
        
        private EventActorSelectionHoverChanged(bool isHovered, ActorBhv actorBhv)
        {
            m_IsHovered = isHovered;
            m_ActorBhv = actorBhv;
        }

        public static void Trigger(bool isHovered, ActorBhv actorBhv)
        {
            EventManager.TriggerEvent(new EventActorSelectionHoverChanged(isHovered, actorBhv));
        }
    }
}
