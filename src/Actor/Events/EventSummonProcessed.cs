/*
 * Event carrying only a flag saying whether a processed summon was a wave. It is raised solely
 * through Trigger.
 */
using Assets.Code.Combat.Summon;
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventSummonProcessed : EventBase
    {
        public readonly bool m_IsWave;
        
        private EventSummonProcessed(bool isWave)
        {
            m_IsWave = isWave;
        }

        public static void Trigger(bool isWave)
        {
            EventManager.TriggerEvent(new EventSummonProcessed(isWave));
        }
    }
}
