/*
 * Hides an object's renderers while the state is active by disabling them on entry and enabling
 * them on exit.
 */
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Animation
{
    public class GameObjectHideAnimationBehavior : AnimationBehavior
    {
        #region Fields

        [SerializeField]
        private int m_HierarchyDepth;

        #endregion

        #region Methods
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            SetRenderer(animator, false);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Enables every renderer found, so one that was disabled before the state began
            // becomes visible on exit.
            SetRenderer(animator, true);
        }

        private void SetRenderer(Animator animator, bool enabled)
        {
            var hierarchyGameObj = GameObjectUtils.GetHierarchyParent(animator.gameObject, m_HierarchyDepth);
            if (hierarchyGameObj != null)
            {
                // By default GetComponentsInChildren includes the object itself but skips inactive
                // children, so renderers under inactive children are left alone.
                var renderers = hierarchyGameObj.GetComponentsInChildren<Renderer>();
                foreach (var renderer in renderers)
                {
                    renderer.enabled = enabled;
                }
            }
        }
        #endregion
    }
}
