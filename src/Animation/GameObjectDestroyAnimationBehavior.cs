/*
 * On entering the state, destroys the object that GameObjectUtils.GetHierarchyParent returns for
 * the animator's object at m_HierarchyDepth.
 */
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Animation
{
    public class GameObjectDestroyAnimationBehavior : AnimationBehavior
    {
        [SerializeField]
        private int m_HierarchyDepth;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            var hierarchyGameObj = GameObjectUtils.GetHierarchyParent(animator.gameObject, m_HierarchyDepth);
            // Unity's bool conversion is false both for null and for an already destroyed object,
            // so either case is skipped.
            if (hierarchyGameObj)
            {
                Destroy(hierarchyGameObj);
            }
        }
    }
}
