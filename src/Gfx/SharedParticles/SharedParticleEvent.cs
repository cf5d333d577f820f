using Assets.Code.Events;
using UnityEngine;

namespace Assets.Code.Gfx.SharedParticles
{
    /// <summary>
    /// Event containing data on which transforms are attaching/detaching from what
    /// particle system
    /// </summary>
    public class SharedParticleEvent : EventBase
    {
        /// <summary>
        /// Only shared systems holding this same identifier asset react to the event.
        /// </summary>
        public readonly SharedParticleIdentifier SharedParticleIdentifier;

        /// <remarks>
        /// Joining if true, leaving if false
        /// </remarks>
        public readonly bool ShouldAdd;
        /// <summary>
        /// The transform whose movement drives emission; removal finds it by reference.
        /// </summary>
        public readonly Transform Target;

        public SharedParticleEvent(SharedParticleIdentifier sharedParticleIdentifier,
            Transform target, bool shouldAdd)
        {
            SharedParticleIdentifier = sharedParticleIdentifier;
            Target = target;
            ShouldAdd = shouldAdd;
        }
    }
}
