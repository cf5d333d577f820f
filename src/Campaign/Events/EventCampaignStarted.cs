/*
 * Carries the run start type chosen for the next run and whether the campaign start came from a
 * load. The private constructor means instances come only from Trigger, which passes the new event
 * straight to EventManager.TriggerEvent.
 */
using Assets.Code.Events;
using Assets.Code.Run;

namespace Assets.Code.Campaign.Events
{
    public class EventCampaignStarted : EventBase
    {
        public readonly RunStartType m_NextRunStartType;
        public readonly bool m_IsLoad;

        EventCampaignStarted( RunStartType nextRunStartType, bool isLoad )
        {
            m_NextRunStartType = nextRunStartType;

            m_IsLoad = isLoad;
        }

        public static void Trigger( RunStartType nextRunStartType, bool isLoad )
        {
            EventManager.TriggerEvent( new EventCampaignStarted( nextRunStartType, isLoad ) );
        }
    }
}
