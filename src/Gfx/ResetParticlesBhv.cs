/*
 * Restarts a list of particle systems when the object is enabled and stops them when it is
 * disabled, and each of these can be switched off. On the first enable, the object's own particle
 * system is added to the list once, if it exists and is not already listed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Gfx
{
  [AddComponentMenu( "Ember Forge/Particles/Reset Particles" )]
  public class ResetParticlesBhv : MonoBehaviour
  {
    [SerializeField]
    private List<ParticleSystem> m_ParticleSystems = new List<ParticleSystem>();

    [SerializeField, Tooltip( "Play Particle Systems When Enabled" )]
    private bool m_PlayOnEnable = true;

    [SerializeField, Tooltip( "Clear Particle Systems When Disabled" )]
    private bool m_StopOnDisable = true;

    private bool m_Initialized = false;

    public void PlaySystems( )
    {
      foreach ( var sys in m_ParticleSystems )
      {
        // Clearing first discards particles left from an earlier run, so each play starts empty.
        sys.Clear();
        sys.Play();
      }
    }

    public void StoPSystems()
    {
      foreach ( var sys in m_ParticleSystems )
      {
        // Stopping without clearing lets particles already emitted finish; the next PlaySystems
        // call clears them.
        sys.Stop();
      }
    }

    void OnEnable()
    {
      // The own ParticleSystem is added only once, and only if one is present.
      if ( !m_Initialized )
      {
        var ownParticleSystem = GetComponent<ParticleSystem>();
        if ( ownParticleSystem != null && !m_ParticleSystems.Contains( ownParticleSystem ) )
        {
          m_ParticleSystems.Add( ownParticleSystem );
        }

        m_Initialized = true;
      }

      if ( m_PlayOnEnable )
      {
        PlaySystems();
      }
    }

    void OnDisable()
    {
      if ( m_StopOnDisable )
      {
        StoPSystems();
      }
    }
  }
}
