/*
 * Announces that two actors swapped places, carrying the source actor's guid and the destination
 * actor's guid in that order. Trigger builds the event and dispatches it through EventManager; the
 * constructor is private, so Trigger is the only way to create one.
 */
using Assets.Code.Events;

namespace Assets.Code.Campaign.Events
{
    public class EventHeroSelectRosterActorsSwapped : EventBase
    {
        public readonly uint m_sourceActorGuid;
        public readonly uint m_destinationActorGuid;

        private EventHeroSelectRosterActorsSwapped( uint sourceActorGuid, uint destinationActorGuid )
        {
            m_sourceActorGuid = sourceActorGuid;
            m_destinationActorGuid = destinationActorGuid;
        }

        public static void Trigger( uint sourceActorGuid, uint destinationActorGuid )
        {
            EventManager.TriggerEvent( new EventHeroSelectRosterActorsSwapped( sourceActorGuid, destinationActorGuid ) );
        }
    }
}
