/*
 * Reports whether the confirm state is visible, together with a list of actor guids. Trigger
 * builds the event and dispatches it through EventManager. The field keeps the caller's list
 * instance, so later changes the caller makes to that list show through to anyone still holding
 * the event.
 */
using System.Collections.Generic;
using Assets.Code.Events;

namespace Assets.Code.Campaign.Events
{
    public class EventHeroSelectConfirmStateChanged : EventBase
    {
        public readonly bool m_visible;
        public readonly IReadOnlyList<uint> m_actorGuids;
        
        private EventHeroSelectConfirmStateChanged( bool visible, IReadOnlyList<uint> actorGuids )
        {
            m_visible = visible;
            m_actorGuids = actorGuids;
        }

        public static void Trigger( bool visible, IReadOnlyList<uint> actorGuids )
        {
            EventManager.TriggerEvent( new EventHeroSelectConfirmStateChanged( visible, actorGuids ) );
        }
    }
}
