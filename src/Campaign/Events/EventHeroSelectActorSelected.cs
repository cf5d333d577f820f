/*
 * Announces that the actor with the given guid was selected, with a flag for playing audio.
 * Trigger is the only way to build one, and it dispatches immediately through EventManager.
 */
using Assets.Code.Events;

namespace Assets.Code.Campaign.Events
{
    public class EventHeroSelectActorSelected : EventBase
    {
        public readonly uint m_actorGuid;
        public readonly bool m_playAudio;

        private EventHeroSelectActorSelected( uint actorGuid, bool playAudio )
        {
            m_actorGuid = actorGuid;
            m_playAudio = playAudio;
        }

        public static void Trigger( uint actorGuid, bool playAudio )
        {
            EventManager.TriggerEvent( new EventHeroSelectActorSelected( actorGuid, playAudio ) );
        }
    }
}
