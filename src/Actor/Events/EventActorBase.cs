/*
 * Base for events about one actor; it holds that actor's guid, which only this constructor sets.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public abstract class EventActorBase : EventBase
    {
        protected EventActorBase(uint actorGuid)
        {
            m_ActorGuid = actorGuid;
        }
        
        public uint m_ActorGuid { get; private set; }
    }
}
