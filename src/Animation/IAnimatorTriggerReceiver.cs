/*
 * Receives actor animation triggers, such as death, from an animator.
 */
using UnityEngine;

namespace Assets.Code.Animation
{
    public interface IAnimatorTriggerReceiver
    {
        void OnAnimationTrigger(ActorAnimationTriggerType animationTriggerType);
    }
}
