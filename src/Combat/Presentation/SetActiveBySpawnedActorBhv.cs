/*
 * Shows or hides its own GameObject according to whether a configured set of resource actors is
 * currently spawned. IsActorRelevant matches an actor by whether its current resource is in the
 * list. Evaluate checks each listed resource in order, and it can stop early while a spawned actor
 * is still pending. It then combines the results in "any" or "all" mode and applies the optional
 * inversion. Cleanup hides the object.
 */
using System;
using Assets.Code.Actor;
using Assets.Code.Utils;

namespace Assets.Code.Combat.Presentation
{
    public class SetActiveBySpawnedActorBhv : EvaluateSpawnedActorBhv
    {
        [UnityEngine.SerializeField, UnityEngine.Tooltip("Check if these Resource Actors are spawned")]
        private ResourceActor[] m_resourceActors = Array.Empty<ResourceActor>();
        [UnityEngine.SerializeField, UnityEngine.Tooltip("If true then any of the listed resource actors will change the active state, else it requires all to be spawned")]
        private bool m_TrueIfAny;
        [UnityEngine.SerializeField, UnityEngine.Tooltip("By default we will enable this object when these actors are spawned but if true we invert this relationship")]
        private bool m_InactiveIfSpawned;
        
        protected override bool IsActorRelevant(CombatActorBhv actor)
        {
            return m_resourceActors.Contains(actor.CurrentResource);
        }
        
        protected override void Evaluate()
        {
            // Outside play mode the object's active state is never touched.
            if (!UnityEngine.Application.IsPlaying(this)) return;
            // In all-mode the result starts true and any missing actor makes it false, while in
            // any-mode it starts false and any spawned actor makes it true. An empty list
            // therefore gives true in all-mode and false in any-mode, before inversion.
            var setActive = !m_TrueIfAny;
            foreach (var resourceActor in m_resourceActors)
            {
                var isSpawned = IsActorResourceSpawned(resourceActor, out var actor);
                // When TryWaitForActor reports that a spawned actor is not ready, this pass
                // returns and leaves the active state as it was.
                if (isSpawned && this.TryWaitForActor(actor))
                {
                    return;
                }

                if (m_TrueIfAny)
                {
                    if (!isSpawned) continue;
                    
                    setActive = true;
                    break;
                }
                
                if (!isSpawned)
                {
                    setActive = false;
                    break;
                }
            }
            
            // Example: all-mode with A spawned and B missing gives false, and with
            // m_InactiveIfSpawned set the object ends up active.
            if (m_InactiveIfSpawned) setActive = !setActive;
            gameObject.SetActive(setActive);
        }

        protected override void Cleanup()
        {
            if (!UnityEngine.Application.IsPlaying(this)) return;
            gameObject.SetActive(false);
        }
    }
}
