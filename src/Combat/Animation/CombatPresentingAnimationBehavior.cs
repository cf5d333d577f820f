/*
 * Answers QueryIsCombatPresenting while its animator state is active. Entering the state
 * subscribes a handler and remembers the animator, and exiting or destruction unsubscribes and
 * forgets it. The handler ORs its answer into the query, so one active listener is enough to make
 * the result true.
 */
using Assets.Code.Animation;
using Assets.Code.Combat.Presentation.Queries;
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Combat.Animation
{
    public class CombatPresentingAnimationBehavior : AnimationBehavior
    {
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            AddEventListeners(animator);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            RemoveEventListeners();
        }

        private void OnDestroy()
        {
            RemoveEventListeners();
        }

        private void AddEventListeners(Animator animator)
        {
            // The guard keeps a repeated enter from adding the same handler twice.
            if (!m_IsListeningForQuery)
            {
                m_IsListeningForQuery = true;

                m_MyAnimator = animator;
                EventManager.AddListener<QueryIsCombatPresenting>(HandleQueryIsCombatPresenting);
            }
        }

        private void RemoveEventListeners()
        {
            if (m_IsListeningForQuery)
            {
                EventManager.RemoveListener<QueryIsCombatPresenting>(HandleQueryIsCombatPresenting);
                m_IsListeningForQuery = false;

                m_MyAnimator = null;
            }
        }

        private void HandleQueryIsCombatPresenting(QueryIsCombatPresenting isCombatPresentingQuery)
        {
            // Uses |= so it never clears a true value set by another listener. An animator whose
            // object is inactive in the hierarchy does not count.
            isCombatPresentingQuery.m_IsCombatPresenting |= (m_MyAnimator != null && m_MyAnimator.gameObject.activeInHierarchy);
        }

        private bool m_IsListeningForQuery = false;
        private Animator m_MyAnimator;
    }
}
