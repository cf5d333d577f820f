/*
 * Carries the confirmed party as a list of actor guids and dispatches it through Trigger. The list
 * is stored by reference, not copied.
 */
using System.Collections.Generic;
using Assets.Code.Events;

namespace Assets.Code.Campaign.Events
{
    public class EventRosterConfirmParty : EventBase
    {
        public readonly IReadOnlyList<uint> m_PartyActorGuids;

        EventRosterConfirmParty( IReadOnlyList<uint> partyActorGuids )
        {
            m_PartyActorGuids = partyActorGuids;
        }

        public static void Trigger( IReadOnlyList<uint> partyActorGuids )
        {
            EventManager.TriggerEvent( new EventRosterConfirmParty( partyActorGuids ) );
        }
    }
}
