/*
 * Abstract base for pop-graphic events. It holds an actor GUID and a bone path, which only its
 * constructor can set.
 */
using Assets.Code.Events;

namespace Assets.Code.UI.Events
{
    public abstract class EventPopGraphicBase : EventBase
    {
        public uint m_ActorGuid { get; private set; }
        public string m_BonePath { get; private set; }

        protected EventPopGraphicBase(uint actorGuid, string bonePath)
        {
            m_ActorGuid = actorGuid;
            m_BonePath = bonePath;
        }
    }
}
