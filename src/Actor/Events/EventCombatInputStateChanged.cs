/*
 * Event carrying the new SkillSelectionBhv input state. The constructor is private, so Trigger is
 * the only way to build one, and Trigger passes it to EventManager.TriggerEvent.
 */
using Assets.Code.Events;
using Assets.Code.UI;

namespace Assets.Code.Actor.Events
{
    public class EventCombatInputStateChanged : EventBase
    {
        public readonly SkillSelectionBhv.InputState InputState;
        
        private EventCombatInputStateChanged(SkillSelectionBhv.InputState newInputState)
        {
            InputState = newInputState;
        }
        
        public static void Trigger(SkillSelectionBhv.InputState newInputState)
        {
            EventManager.TriggerEvent(new EventCombatInputStateChanged(newInputState));
        }
    }
}
