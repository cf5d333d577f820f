/*
 * Base class for the project's state-machine behaviours, giving them static lookups of the
 * ActorBhv and PlayableDirector on the animator's object or its ancestors.
 */
using Assets.Code.Actor;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Animation
{
    public class AnimationBehavior : StateMachineBehaviour
    {
        #region Methods

        protected static ActorBhv GetActorBhv(Animator animator)
        {
            return animator.GetComponentInParent<ActorBhv>();
        }

        protected static PlayableDirector GetActorPlayableDirector(Animator animator)
        {
            return animator.GetComponentInParent<PlayableDirector>();
        }

        protected static Transform GetActorTransform(Animator animator)
        {
            // Logs a warning and returns null when no ActorBhv is found, so callers must check the
            // result.
            var actor = GetActorBhv(animator);

            if (actor == null)
            {
                Debug.LogWarning("Couldn't get ActorBhv from animator.");
                return null;
            }
            
            return actor.transform;
        }
    
        #endregion
    }
}
