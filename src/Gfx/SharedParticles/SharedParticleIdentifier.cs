using UnityEngine;

namespace Assets.Code.Gfx.SharedParticles
{
    /// <summary>
    /// Identifier used to allow <see cref="SharedParticleReceiver"/> use a
    /// <see cref="SharedParticleSystem"/>
    /// </summary>
    [CreateAssetMenu(menuName = "TalbeVik/Particles/Shared Particle Identifier",
        fileName = "SharedParticleIdentifier")]
    public class SharedParticleIdentifier : ScriptableObject
    {

    }
}
