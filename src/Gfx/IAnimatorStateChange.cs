/*
 * Hooks for a listener bound to an Animator through Initialize. It is then told when animator
 * states are entered and left, and when timeline control of a layer changes.
 */
using UnityEngine;

namespace Assets.Code.Gfx
{
    public interface IAnimatorStateChange
    {
        void Initialize(Animator animator);

        void OnEnterState(AnimatorStateInfo stateInfo, int layerIndex);
        void OnExitState(AnimatorStateInfo stateInfo, int layerIndex);
        void OnTimelineControlChanged(AnimatorStateInfo stateInfo, int layerIndex, bool controlled);
    }
}
