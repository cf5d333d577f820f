using Assets.Code.Actor.Events;
using Assets.Code.Events;

namespace Assets.Code.ActOut.Events
{
    // Used when an act out is selected and should be put into the Act Out Presentation Managers queue
    // DO NOT LISTEN TO THIS EVT!  
    public class EventActOutSelected : EventActorBase
    {
        /// <summary>
        /// Carries the full queue element so the presentation can route it by act out type.
        /// </summary>
        public readonly ActOutQueueElement m_ActOutQueueElement;

        public static void Trigger(ActOutQueueElement actOutQueueElement)
        {
            EventManager.TriggerEvent(new EventActOutSelected(actOutQueueElement));
        }

        /// <summary>
        /// The base actor is the bark performer, not the effect performer.
        /// </summary>
        private EventActOutSelected(ActOutQueueElement actOutElement) : base(actOutElement.m_BarkActorguids.m_PerformerActorGuid)
        {
            this.m_ActOutQueueElement = actOutElement;
        }
    }
}
