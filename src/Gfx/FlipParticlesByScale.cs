/*
 * Mirrors the particle renderers under this object when its world x scale is flipped relative to
 * the reference taken at start, and undoes this on disable, on reparenting or after inspector
 * edits. Events only mark the component dirty, and LateUpdate runs Refresh at most once per frame.
 * Refresh gathers the renderers this component owns and flips each eligible one at most once,
 * tracked by instance id, by inverting flip.x, length scale and pivot. It also sets rotation
 * flipping on local-space systems. RevertFlip applies the same inversion to the tracked renderers.
 * The component runs in edit mode too, but does nothing in prefab editing scenes.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Gfx
{
  [DisallowMultipleComponent]
  [AddComponentMenu( "Ember Forge/Particles/Flip Particles By Scale" )]
  [ExecuteAlways]
  public class FlipParticlesByScale : MonoBehaviour
  {
    [SerializeField, Tooltip( "Determines if Particle Renderers without the NoFlip tag should be flipped" )] 
    private bool m_FlipStretchedRenderers = false;
    /// <summary>
    /// Stores whether the x scale was mirrored, written at Start; the value it held before is kept
    /// as the starting reference.
    /// </summary>
    [SerializeField, ReadOnly] 
    private bool m_SavedValuesMirrored = false;
    /// <summary>
    /// Instance ids of the renderers that are currently flipped, so Refresh never flips one twice
    /// and RevertFlip undoes only these.
    /// </summary>
    HashSet<int> m_HasBeenFlipped = new HashSet<int>();

    bool                               m_IsDirty      = false;
    /// <summary>
    /// Set by Reset so that OnValidate skips reverting and dirtying until the next LateUpdate
    /// clears the flag.
    /// </summary>
    bool                               m_WasReset     = false;
    bool                               m_StartingValuesMirrored = false;
    List<ParticleSystemRenderer>       m_ParticleSystemRenderers;
    ParticleSystem[]                   m_ParticleSystems;

    private void Reset()
    {
      m_WasReset = true;
      m_IsDirty = false;
    }

    void Start()
    {
      if ( GameObjectUtils.IsGameObjectInPrefabEditingScene( gameObject ) )
        return;
      
      m_StartingValuesMirrored = m_SavedValuesMirrored;
      // Example: if the saved flag was true, the starting flag becomes true, and ShouldApplyFlip
      // is then true only while the x scale is positive.
      m_SavedValuesMirrored = transform.lossyScale.x < 0;
    }

    void OnEnable()
    {
      m_IsDirty = true;
    }

    void OnDisable()
    {
      RevertFlip();
    }

    void RevertFlip()
    {
      if ( m_ParticleSystemRenderers == null )
        return;
      for ( int i = m_ParticleSystemRenderers.Count - 1; i > -1; --i )
      {
        if ( m_ParticleSystemRenderers[i] == null )
          continue;

        bool skipFlip = ShouldSkipFlip( m_ParticleSystemRenderers[i] );
        int renderInstId = m_ParticleSystemRenderers[i].GetInstanceID();
        if ( m_HasBeenFlipped.Contains( renderInstId ) )
        {
          m_ParticleSystemRenderers[i].flip =
            new Vector3( skipFlip
                ? m_ParticleSystemRenderers[i].flip.x
                : 1 - m_ParticleSystemRenderers[i].flip.x,
              m_ParticleSystemRenderers[i].flip.y,
              m_ParticleSystemRenderers[i].flip.z );
          m_ParticleSystemRenderers[i].lengthScale *= -1;
          m_ParticleSystemRenderers[i].pivot *= -1;
          m_HasBeenFlipped.Remove( renderInstId );
        }
      }
    }

    void OnTransformParentChanged()
    {
      RevertFlip();
      m_IsDirty = true;
    }

    void OnValidate()
    {
      if ( m_WasReset == false )
      {
        RevertFlip();
        m_IsDirty = true;
      }
    }

    void LateUpdate()
    {
      if ( m_IsDirty == true )
      {
        Refresh();
        m_IsDirty = false;
      }
      m_WasReset = false;
    }

    void Refresh()
    {
      if ( GameObjectUtils.IsGameObjectInPrefabEditingScene( gameObject ) )
        return;

      if ( m_ParticleSystemRenderers == null )
      {
        m_ParticleSystemRenderers = new List<ParticleSystemRenderer>( GetComponentsInChildren<ParticleSystemRenderer>( true ) );

        for ( var psr = m_ParticleSystemRenderers.Count - 1; psr >= 0; psr-- )
        {
          // Keeps only renderers whose nearest FlipParticlesByScale is this one, so nested
          // components each handle their own subtree.
          if ( m_ParticleSystemRenderers[psr].GetComponentInParent<FlipParticlesByScale>() != this )
            m_ParticleSystemRenderers.RemoveAt( psr );
        }
      }

      if ( ShouldApplyFlip() )
      {
        for ( int i = m_ParticleSystemRenderers.Count - 1; i > -1; --i )
        {
          if ( m_ParticleSystemRenderers[i] == null )
          {
            // A destroyed renderer makes the cached list stale, so it is cleared and Refresh runs
            // again to rebuild it from the current children.
            m_ParticleSystemRenderers = null;
            Refresh();
            return;
          }

          bool skipFlip = ShouldSkipFlip( m_ParticleSystemRenderers[i] );
          
          var renderInstId = m_ParticleSystemRenderers[i].GetInstanceID();
          if ( !skipFlip && !m_HasBeenFlipped.Contains( renderInstId ) )
          {
            m_HasBeenFlipped.Add( renderInstId );
            // 1 - x switches the flip value between 0 and 1, so applying it twice restores the
            // original.
            m_ParticleSystemRenderers[i].flip =
              new Vector3( 1 - m_ParticleSystemRenderers[i].flip.x, m_ParticleSystemRenderers[i].flip.y,
                m_ParticleSystemRenderers[i].flip.z );
            m_ParticleSystemRenderers[i].lengthScale *= -1;
            m_ParticleSystemRenderers[i].pivot *= -1;
          }
        }
      }

      if ( m_ParticleSystems == null )
      {
        m_ParticleSystems = GetComponentsInChildren<ParticleSystem>( true );
      }

      foreach ( ParticleSystem system in m_ParticleSystems )
      {
        if ( system == null )
          continue;

        ParticleSystem.MainModule main = system.main;
        // Only local-space systems get rotation flipping, and only while the flip applies; all
        // other systems are set back to 0.
        main.flipRotation = main.simulationSpace == ParticleSystemSimulationSpace.Local && ShouldApplyFlip() ? 1 : 0;
      }
    }

    /// <summary>
    /// Renderers tagged NoFlip are always skipped; stretched renderers are skipped unless stretched
    /// flipping is turned on.
    /// </summary>
    bool ShouldSkipFlip( ParticleSystemRenderer renderer ) =>
      renderer.CompareTag( "NoFlip" ) || !m_FlipStretchedRenderers &&
      renderer.renderMode == ParticleSystemRenderMode.Stretch;

    bool ShouldApplyFlip()
    {
      Vector3 lossyScale = transform.lossyScale;
      
      if ( m_StartingValuesMirrored )
        return lossyScale.x > 0f;
      else
        return lossyScale.x < 0f;
    }
  }
}
