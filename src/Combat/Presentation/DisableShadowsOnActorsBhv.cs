/*
 * Turns shadows off for combat actors: on every actor already present when the combat presentation
 * starts, and on each actor spawned afterwards until a game mode exit begins.
 */
using Assets.Code.Actor.Events;
using Assets.Code.Game;
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class DisableShadowsOnActorsBhv : MonoBehaviour, IOnCombatPresentationStart, IGameModeExitStart
    {
        private void AddListeners()
        {
            EventManager.AddListener<EventSpawnCombatActor>( Handle_EventSpawnCombatActor );
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventSpawnCombatActor>( Handle_EventSpawnCombatActor );
        }

        private void Handle_EventSpawnCombatActor(EventSpawnCombatActor evt)
        {
            evt.SpawnedActorBhv.CachedActorBhv.SetShadowEnable( false );
        }

        public void OnCombatPresentationStart(CombatPresentationBhv combatPresentationBhv)
        {
            // The listener is added before the loop so that actors spawned later are covered too.
            AddListeners();
            foreach ( var actor in combatPresentationBhv.AllActors )
            {
                actor.CachedActorBhv.SetShadowEnable( false );
            }
        }

        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            // Stops listening on any game mode exit, without checking which mode is exiting.
            RemoveListeners();
        }
    }
}
