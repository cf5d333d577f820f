/*
 * Moves its own transform to the local position paired with the first listed resource actor that
 * is spawned. Evaluate scans the entries in order. The first placement snaps; later ones tween
 * from the current position over m_TweenTime seconds, using a TweenPosition component advanced by
 * the PlayTween coroutine. m_currentDataIndex records the last entry applied. Cleanup leaves the
 * position unchanged.
 */
using System;
using Assets.Code.Actor;
using Assets.Code.Animation.Tweens;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class SetPositionBySpawnedActorBhv : EvaluateSpawnedActorBhv
    {
        /// <summary>
        /// Pairs a resource actor with the local position this object takes while that actor is
        /// spawned.
        /// </summary>
        [Serializable]
        public class ActorPositionData
        {
            [SerializeField] private Vector3 m_localPosition; 
            [SerializeField] private ResourceActor m_resourceActor;
            
            public Vector3 LocalPosition => m_localPosition;
            public ResourceActor resourceActor => m_resourceActor;
        }
        
        [SerializeField] private ActorPositionData[] m_actorPositionDatas = Array.Empty<ActorPositionData>();
        [SerializeField] private float m_TweenTime = 1f;

        private Coroutine m_tweenCoroutine;
        private TweenPosition m_tweenPosition;
        
        /// <summary>
        /// -1 means no position has been applied yet, which makes the first placement snap instead
        /// of tween.
        /// </summary>
        private int m_currentDataIndex = -1;

        protected override bool IsActorRelevant(CombatActorBhv actor)
        {
            foreach (var actorPositionData in m_actorPositionDatas)
            {
                if (actorPositionData.resourceActor == actor.CurrentResource)
                {
                    return true;
                }
            }
            return false;
        }

        protected override void Evaluate()
        {
            for (var i = 0; i < m_actorPositionDatas.Length; i++)
            {
                var actorPositionData = m_actorPositionDatas[i];
                var isSpawned = IsActorResourceSpawned(actorPositionData.resourceActor, out var actor);
                
                // If no listed actor is spawned, the position stays where it was.
                if (!isSpawned)
                {
                    continue;
                }
                
                // While the matched actor is pending, nothing moves and the recorded index is
                // kept.
                if (this.TryWaitForActor(actor))
                {
                    return;
                }

                // A tween time of zero or less always snaps.
                if (m_TweenTime > 0f)
                {
                    if (m_tweenPosition == null)
                    {
                        // The TweenPosition component is obtained once and cached for later
                        // tweens.
                        m_tweenPosition = gameObject.AddOrGetComponent<TweenPosition>();
                    }

                    if (m_currentDataIndex == -1)
                    {
                        this.transform.localPosition = actorPositionData.LocalPosition;
                    }
                    else
                    {
                        m_tweenPosition.UseGlobal = false;
                        // Starting from the current local position lets a tween that interrupts
                        // another continue from wherever the object is.
                        m_tweenPosition.From = this.transform.localPosition;
                        m_tweenPosition.To = actorPositionData.LocalPosition;

                        // The running tween is stopped so two coroutines never write Progress at
                        // the same time.
                        if (m_tweenCoroutine != null)
                        {
                            StopCoroutine(m_tweenCoroutine);
                        }

                        m_tweenCoroutine = StartCoroutine(PlayTween());
                    }
                }
                else
                {
                    this.transform.localPosition = actorPositionData.LocalPosition;
                }

                m_currentDataIndex = i;
                
                // Only the first spawned entry in list order is applied.
                return;
            }
        }

        protected override void Cleanup()
        {
        }
        
        private System.Collections.IEnumerator PlayTween()
        {
            var tweenLife = 0f;
            // Example: with m_TweenTime 1 and frames of 0.25 seconds, Progress goes 0.25, 0.5,
            // 0.75, 1. The yield comes first, so the first step uses the first frame's delta.
            while (tweenLife < m_TweenTime)
            {
                yield return null;
                tweenLife += Time.deltaTime;
                m_tweenPosition.Progress = tweenLife / m_TweenTime;
            }
            // The handle is cleared so a later Evaluate does not stop a finished coroutine.
            m_tweenCoroutine = null;
        }
    }
}
