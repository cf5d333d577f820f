/*
 * Event holding one actor guid, inherited from EventActorBase through the base constructor, and
 * raised only through Trigger.
 */
using Assets.Code.Combat.Summon;
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventSummonReplace : EventActorBase
    {
        private EventSummonReplace(uint actorGuid) : base(actorGuid)
        {
            
        }

        public static void Trigger(uint actorGuid)
        {
            EventManager.TriggerEvent(new EventSummonReplace(actorGuid));
        }
    }
}
