/*
 * Event carrying an ActorController.ActorControllerType value and no actor guid. The constructor
 * is private, so it is raised only through Trigger, which passes it to EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventDebugUpdateEnemyTeamControllers : EventBase
    {
        public readonly ActorController.ActorControllerType m_actorControllerType;
        
        private EventDebugUpdateEnemyTeamControllers(ActorController.ActorControllerType actorControllerType)
        {
            m_actorControllerType = actorControllerType;
        }

        public static void Trigger(ActorController.ActorControllerType actorControllerType)
        {
            EventManager.TriggerEvent(new EventDebugUpdateEnemyTeamControllers(actorControllerType));
        }
    }
}
