/*
 * Spawned effect that, on enable, stops every active particle system in its hierarchy and finds
 * the non-looping one with the longest duration. It then despawns once that system's time reaches
 * its duration, unless the root system loops. Play restarts the whole hierarchy.
 */
using UnityEngine;

namespace Assets.Code.Gfx
{
  [RequireComponent( typeof( ParticleSystem ) )]
  public class SpawnedParticleSystemBhv : SpawnedVfxBhv
  {
    private float m_LongestDuration;
    public ParticleSystem m_ParticleSystem;
    private ParticleSystem m_LongestDurationParticleSystem;

    private void OnEnable()
    {
      m_ParticleSystem = GetComponent<ParticleSystem>();
      m_LongestDurationParticleSystem = m_ParticleSystem;

      ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>( false );
      // The root's duration is the starting longest even if the root loops; a child replaces it
      // only with a longer, non-looping duration. Example: with a 2 s root and a 3 s non-looping
      // child, the effect waits for the child's 3 s.
      m_LongestDuration = m_ParticleSystem.main.duration;

      foreach ( ParticleSystem particleSystem in particleSystems )
      {
        if ( !particleSystem.main.loop && particleSystem.main.duration > m_LongestDuration )
        {
          m_LongestDurationParticleSystem = particleSystem;
          m_LongestDuration               = particleSystem.main.duration;
        }

        particleSystem.Stop( true );
      }
    }

    private void Update()
    {
      if ( m_ParticleSystem.main.loop )
        return;

      if ( m_LongestDurationParticleSystem.time >= m_LongestDuration )
      {
        Despawn( true );
      }
    }

    public override void Play()
    {
      m_ParticleSystem.Play( true );
    }
  }
}
