/*
 * Event reporting a combat actor's spawn state, with its behaviour component and guid. The
 * properties have private setters assigned only in the constructor, and the event is raised
 * through Trigger into EventManager.TriggerEvent.
 */
using Assets.Code.Combat;
using Assets.Code.Events;

namespace Assets.Code.Actor.Events
{
    public class EventSpawnCombatActor : EventBase
    {
        /// <summary>
        /// Holds the component reference as passed in, alongside the guid, so listeners can reach
        /// the component without looking it up.
        /// </summary>
        public CombatActorBhv SpawnedActorBhv { get; private set; }
        public uint CombatActorGuid { get; private set; }
        public CombatActorBhv.SpawnStates SpawnState { get; private set; }

        private EventSpawnCombatActor(CombatActorBhv combatActorBhv, uint combatActorGuid, CombatActorBhv.SpawnStates spawnState)
        {
            SpawnedActorBhv = combatActorBhv;
            CombatActorGuid = combatActorGuid;
            SpawnState = spawnState;
        }

        public static void Trigger(CombatActorBhv combatActorBhv, uint combatActorGuid, CombatActorBhv.SpawnStates spawnState)
        {
            EventManager.TriggerEvent(new EventSpawnCombatActor(combatActorBhv, combatActorGuid, spawnState));
        }
    }
}
