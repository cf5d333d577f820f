/*
 * Registers this transform with each SharedParticleSystem whose identifier matches when it starts,
 * and unregisters it on destroy, by raising a SharedParticleEvent. Systems subscribe in Awake, so
 * ones loaded with it are already listening when Start fires.
 */
using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Gfx.SharedParticles
{
    /// <summary>
    /// Tells the SharedParticleSystem to emit a particle based on the transform's
    /// movements.
    /// </summary>
    [AddComponentMenu("TalbeVik/Particles/Shared Particle Receiver")]
    public class SharedParticleReceiver : MonoBehaviour
    {
        [SerializeField]
        private SharedParticleIdentifier m_ParticleIdentifier;

        private void Start()
        {
            SendEvent(true);
        }

        private void OnDestroy()
        {
            SendEvent(false);
        }

        private void SendEvent(bool toAdd)
        {
            EventManager.TriggerEvent(
                new SharedParticleEvent(m_ParticleIdentifier, transform, toAdd)
                );
        }
    }
}
