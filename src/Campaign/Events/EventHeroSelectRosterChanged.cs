/*
 * Reports that an actor guid was added to the roster or removed from it, with a flag for playing
 * narration. Both Trigger overloads end in one dispatch through EventManager. The two-argument
 * form forwards with narration off.
 */
using Assets.Code.Events;

namespace Assets.Code.Campaign.Events
{
    public class EventHeroSelectRosterChanged : EventBase
    {
        public readonly uint m_actorGuid;
        public readonly bool m_addedToRoster;
        public readonly bool m_playNarration;

        private EventHeroSelectRosterChanged( uint actorGuid, bool addedToRoster, bool playNarration )
        {
            m_actorGuid = actorGuid;
            m_addedToRoster = addedToRoster;
            m_playNarration = playNarration;
        }

        public static void Trigger( uint actorGuid, bool addedToRoster, bool playNarration )
        {
            EventManager.TriggerEvent( new EventHeroSelectRosterChanged( actorGuid, addedToRoster, playNarration ) );
        }

        /// <summary>
        /// Convenience overload for callers that never want narration: it forwards with
        /// playNarration set to false.
        /// </summary>
        public static void Trigger( uint actorGuid, bool addedToRoster )
        {
            Trigger( actorGuid, addedToRoster, false );
        }
    }
}
