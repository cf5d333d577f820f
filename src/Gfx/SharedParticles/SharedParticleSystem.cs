/*
 * Emits particles from one particle system at the positions of many registered transforms.
 * Receivers join and leave through SharedParticleEvent, and the handler keeps two index-aligned
 * lists: the targets and where each target last emitted. Each LateUpdate derives a spacing from
 * the system's rate-over-distance. It then emits one particle at every active target that has
 * moved at least that far since its last emission.
 */
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Math;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Gfx.SharedParticles
{
    /// <summary>
    /// Handles logic for spawning particles at a particle system based off
    /// spawn data from <see cref="SharedParticleReceiver"/>'s
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    [AddComponentMenu("TalbeVik/Particles/Shared Particle System")]
    public class SharedParticleSystem : MonoBehaviour
    {
        #region FIELDS
        [SerializeField]
        private SharedParticleIdentifier m_SharedIdentifier;

        private List<Transform> m_Targets = new List<Transform>();
        /// <summary>
        /// Must keep the same length and order as m_Targets; the handler adds to and removes from
        /// both at one index.
        /// </summary>
        private List<Vector3> m_LastSpawnPositions = new List<Vector3>();
        private ParticleSystem m_CachedParticleSystem;

        private float m_Lifetime;
        private ParticleSystem.EmitParams m_EmitParams;
        #endregion

        #region UNITY METHODS
        private void Awake()
        {
            m_CachedParticleSystem = GetComponent<ParticleSystem>();
            ParticleSystem.MainModule main = m_CachedParticleSystem.main;
            // Particles come only from the Emit calls below, so the system does not start its own
            // playback on awake.
            main.playOnAwake = false;

            m_EmitParams = new ParticleSystem.EmitParams();

            EventManager.AddListener<SharedParticleEvent>(Handle_SharedParticleEvent);
        }

        private void OnDestroy()
        {
            EventManager.RemoveListener<SharedParticleEvent>(Handle_SharedParticleEvent);
        }

        private void LateUpdate()
        {
            m_Lifetime += Time.deltaTime;
            // Elapsed time is wrapped into the system's duration before the rate curve is sampled.
            float spawnRate =
                GetMinMaxCurveRate(m_Lifetime % m_CachedParticleSystem.main.duration,
                m_CachedParticleSystem.emission.rateOverDistance) *
                m_CachedParticleSystem.emission.rateOverDistanceMultiplier;
            float interpPerParticle = 1f / spawnRate;
            // Rate is particles per unit distance, so its inverse is the spacing, squared to
            // compare with SqrMagnitude. A rate of 4 gives a threshold of 0.0625, so a move of 0.3
            // (0.09) emits one particle. A rate of 0 gives infinity, and nothing emits.
            interpPerParticle *= interpPerParticle;

            for (int i = m_Targets.Count - 1; i > -1; i--)
            {
                if (m_Targets[i] != null &&
                    m_Targets[i].gameObject.activeInHierarchy
                    && Vector3.SqrMagnitude(m_Targets[i].position - m_LastSpawnPositions[i]) >= interpPerParticle)
                {
                    m_EmitParams.position = m_Targets[i].position;
                    m_CachedParticleSystem.Emit(m_EmitParams, 1);
                    m_LastSpawnPositions[i] = m_Targets[i].position;
                }
            }
        }
        #endregion

        private float GetMinMaxCurveRate(float time, ParticleSystem.MinMaxCurve mixMaxCurve)
        {
            switch (mixMaxCurve.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    return mixMaxCurve.constant;
                case ParticleSystemCurveMode.Curve:
                    return mixMaxCurve.curve.Evaluate(time);
                case ParticleSystemCurveMode.TwoConstants:
                    // The two-value modes draw a random rate between min and max from
                    // RandomContainer, so the spacing can change from frame to frame.
                    return RandomContainer.Range(Game.RandomIdentifier.SHARED_PARTICLE,
                        mixMaxCurve.constantMin, mixMaxCurve.constantMax);
                case ParticleSystemCurveMode.TwoCurves:
                    return RandomContainer.Range(Game.RandomIdentifier.SHARED_PARTICLE,
                        mixMaxCurve.curveMin.Evaluate(time), mixMaxCurve.curveMax.Evaluate(time));
                default:
                    Debug.LogWarningFormat("SharedParticleSystem does not support {0} mode",
                        mixMaxCurve.mode);
                    // Unsupported modes fall back to a rate of 1, one particle per unit moved.
                    return 1;
            }
        }

        private void Handle_SharedParticleEvent(SharedParticleEvent data)
        {
            if (data.SharedParticleIdentifier != m_SharedIdentifier)
            {
                return;
            }

            if (data.ShouldAdd)
            {
                m_Targets.Add(data.Target);
                // Seeding with the current position makes the first emission wait until the target
                // has moved one spacing.
                m_LastSpawnPositions.Add(data.Target.position);
            }
            else
            {
                // Only the first match is removed, so a transform added twice needs two leave
                // events.
                int index = m_Targets.IndexOf(data.Target);
                if (index < 0)
                {
                    return;
                }
                m_Targets.RemoveAt(index);
                m_LastSpawnPositions.RemoveAt(index);
            }
        }
    }
}
