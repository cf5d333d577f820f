/*
 * Sets animator parameters according to which actor resource the parent actor currently has. On
 * Start it finds the ActorBhv in its parents and disables itself if there is none. Otherwise it
 * evaluates the current resource and evaluates again each time the actor's class state loads. Each
 * evaluation first unsets every parameter it set before, then sets the parameters of every trigger
 * entry whose resource matches. When a kill starts, it evaluates the death actor, either at once
 * or after a configurable delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Code.Actor;
using Assets.Code.Animation;
using Assets.Code.Animation.Data;
using UnityEngine;

namespace Assets.Code.Combat.Animation
{
    [RequireComponent(typeof(Animator))]
    public class SetAnimatorParameterByActorBhv : MonoBehaviour, IOnKill
    {
        /// <summary>
        /// Holds the indexes into m_ActorAnimatorTriggers whose parameter is currently set, so the
        /// next evaluation can unset exactly those.
        /// </summary>
        private HashSet<int> m_SetIndexesHashSet = new HashSet<int>();
        private ActorBhv  m_ActorBhv;
        private Animator m_Animator;

        /// <summary>
        /// Pairs one actor resource with the animator parameter to apply while that resource is
        /// current.
        /// </summary>
        [Serializable]
        public class ActorAnimatorTrigger
        {
            [SerializeField]
            private ResourceActor m_ResourceActor;
            
            [SerializeField]
            private AnimatorParameterData m_AnimatorParameter;

            public ResourceActor resourceActor => m_ResourceActor;

            public void SetAnimatorParameter(Animator animator)
            {
                m_AnimatorParameter.SetParameter(animator);
            }

            public void UnsetAnimatorParameter(Animator animator)
            {
                m_AnimatorParameter.UnsetParameter(animator);
            }
        }

        [SerializeField]
        private ActorAnimatorTrigger[] m_ActorAnimatorTriggers = Array.Empty<ActorAnimatorTrigger>();
        
        [SerializeField, Tooltip("How many seconds to wait after the Death Timeline starts to update the parameters")]
        private float m_ChangeOnDeathTimelineDelay;

        void Start()
        {
            m_ActorBhv = GetComponentInParent<ActorBhv>();
            if (m_ActorBhv == null)
            {
                // Without an actor there is nothing to evaluate, so the component turns itself off
                // and never subscribes.
                enabled = false;
                return;
            }
            m_Animator = GetComponent<Animator>();
            m_ActorBhv.OnClassStateLoaded.AddListener(Handle_ClassStateLoaded);
            EvaluateActor(m_ActorBhv.CurrentResource);
        }

        void OnDestroy()
        {
            if (m_ActorBhv != null)
            {
                m_ActorBhv.OnClassStateLoaded.RemoveListener(Handle_ClassStateLoaded);
            }
            m_ActorBhv = null;
        }

        private void Handle_ClassStateLoaded(ActorBhv actorBhv)
        {
            EvaluateActor(actorBhv.CurrentResource);
        }

        private void EvaluateActor(ResourceActor actor)
        {
            // Example: if entries 0 and 2 matched the old actor and entry 1 matches the new one,
            // entries 0 and 2 are unset, then entry 1 is set and becomes the only recorded index.
            foreach (int i in m_SetIndexesHashSet)
            {
                m_ActorAnimatorTriggers[i].UnsetAnimatorParameter(m_Animator);
            }
            m_SetIndexesHashSet.Clear();
            for (int i = 0; i < m_ActorAnimatorTriggers.Length; i++)
            {
                if (m_ActorAnimatorTriggers[i].resourceActor == actor)
                {
                    m_ActorAnimatorTriggers[i].SetAnimatorParameter(m_Animator);
                    m_SetIndexesHashSet.Add(i);
                }
            }
        }

        public void StartKill(ResourceActor dyingActor, ResourceActor deathActor)
        {
            
            // A zero or negative delay evaluates at once instead of starting a coroutine.
            if (m_ChangeOnDeathTimelineDelay <= 0.0f)
            {
                EvaluateActor(deathActor);
                return;
            }
            StartCoroutine(DelayThenEvaluate(m_ChangeOnDeathTimelineDelay, deathActor));
            
        }

        public void EndKill(ResourceActor dyingActor, ResourceActor deathActor)
        {
        }
        
        private IEnumerator DelayThenEvaluate(float delaySeconds, ResourceActor actor)
        {
            yield return new WaitForSeconds(delaySeconds);
            EvaluateActor(actor);
        }
    }
}
