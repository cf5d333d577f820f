/*
 * Spawns a pooled effect prefab when an animator state is entered and can return it to the pool
 * when the state exits. The effect is parented to a bone of the owning actor, or to the animator's
 * own transform when there is no actor. The spawned instance is kept in a field between the enter
 * and exit callbacks.
 */
using Assets.Code.Actor;
using Assets.Code.CommonLogic.Pooling;
using UnityEngine;

namespace Assets.Code.Animation
{
    public class SpawnVFXAnimatorBehaviour :
        AnimationBehavior
    {       
        [SerializeField] GameObject m_VfxPrefab;
        [SerializeField] string m_BonePath;
        [SerializeField] bool m_ShouldDespawnOnExit;

        /// <summary>
        /// Holds only the most recent spawned instance, which is the one DespawnVFX recycles.
        /// </summary>
        GameObject m_CurrentVFX;       

        public override void
        OnStateEnter(
            Animator animator, 
            AnimatorStateInfo stateInfo, int layerIndex
        )
        {
            base.OnStateEnter(animator, stateInfo, layerIndex);

            SpawnVFX(animator.transform);
        }       

        public override void
        OnStateExit(
            Animator animator, 
            AnimatorStateInfo stateInfo, int layerIndex
        )
        {
            base.OnStateExit(animator, stateInfo, layerIndex);            

            // When this is false, the effect stays alive after exit and the field still refers to
            // it.
            if (m_ShouldDespawnOnExit)
                DespawnVFX();
        }       

        void
        SpawnVFX(Transform animatorTransform)
        {
            if (m_VfxPrefab != null)
            {
                // Searches this object and its ancestors for an ActorBhv. When one is found, the
                // bone it returns for m_BonePath becomes the parent instead of the animator
                // transform.
                ActorBhv actorBhv = animatorTransform.GetComponentInParent<ActorBhv>();
                Transform parent = animatorTransform;

                if (actorBhv != null)                
                    parent = actorBhv.GetAnimationBone(m_BonePath);
                

                m_CurrentVFX = GlobalObjectPool.Spawn(m_VfxPrefab, parent);
            }
        }

        void 
        DespawnVFX()
        {
            if (m_CurrentVFX != null)            
                GlobalObjectPool.Recycle(m_CurrentVFX);            

            // Cleared even when nothing was spawned, so a repeated exit does nothing.
            m_CurrentVFX = null;
        }
    }
}
