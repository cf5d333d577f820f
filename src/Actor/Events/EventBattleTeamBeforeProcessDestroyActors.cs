/*
 * Event carrying a team index rather than an actor guid. It is raised solely through Trigger into
 * EventManager.TriggerEvent.
 */
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventBattleTeamBeforeProcessDestroyActors : EventBase
    {
        public readonly int m_TeamIndex;

        private EventBattleTeamBeforeProcessDestroyActors(int teamIndex)
        {
            m_TeamIndex = teamIndex;
        }
        
        public static void Trigger(int teamIndex)
        {
            EventManager.TriggerEvent(new EventBattleTeamBeforeProcessDestroyActors(teamIndex));
        }
    }
}
