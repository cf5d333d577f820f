/*
 * Pooled effect that adds rim colour and rim blend overrides to every material property block of
 * the parent actor when it is spawned. It then drives the blend from the asset's curve over the
 * time since spawn, and removes both overrides when recycled. Update writes each new blend value
 * into the same override object that was registered, rather than adding a new one.
 */
using Assets.Code.CommonLogic.Pooling;
using Assets.Code.Rendering.MaterialPropertyBlocks;
using UnityEngine;
using Assets.Code.Actor;

namespace Assets.Code.Gfx
{
  [AddComponentMenu( "Ember Forge/Particles/Apply Rim Light" )]
  public class ApplyRimLightBhv : MonoBehaviour, IPoolableEvents<GameObject>
  {
    [SerializeField]
    private RimLightAsset m_RimLightAsset;

    [SerializeField]
    private uint m_Priority = 30;

    private MaterialPropertyOverride m_MatPropOverride_Rim_Colour = new MaterialPropertyOverride( "_RimColour", Color.white, MaterialPropertyBlendType.Override );
    private MaterialPropertyOverride m_MatPropOverride_Rim_Blend  = new MaterialPropertyOverride( "_RimLight", 1f );
    private float                    m_StartTime;
    private ActorBhv                 m_ActorBhv;

    private void AddRim()
    {
      if ( m_RimLightAsset == null )
        return;

      m_ActorBhv = GetComponentInParent<ActorBhv>();
      if ( m_ActorBhv == null )
        return;
      
      m_MatPropOverride_Rim_Colour.Color = m_RimLightAsset.RimColour;
      // Evaluating the curve at zero seconds gives the starting blend before the first Update
      // runs.
      m_MatPropOverride_Rim_Blend.Float  = m_RimLightAsset.BlendCurve.Evaluate( 0f );


      foreach ( MaterialPropertyBhv mpb in m_ActorBhv.MaterialPropertyBlocks )
      {
        mpb.AddOverride( m_MatPropOverride_Rim_Colour, m_Priority, 1f, gameObject );
        mpb.AddOverride( m_MatPropOverride_Rim_Blend, m_Priority, 1f, gameObject);
      }

      m_StartTime = Time.time;
    }

    private void RemoveRim()
    {
      if ( m_RimLightAsset == null || m_ActorBhv == null)
        return;
      foreach(MaterialPropertyBhv mpb in m_ActorBhv.MaterialPropertyBlocks)
      {
        mpb.RemoveOverride( m_MatPropOverride_Rim_Colour, gameObject );
        mpb.RemoveOverride( m_MatPropOverride_Rim_Blend, gameObject );
      }
      // Clearing the actor makes any further RemoveRim call do nothing until the next spawn.
      m_ActorBhv = null;
    }

    private void Update()
    {
      if ( m_RimLightAsset == null )
        return;
      // Seconds since AddRim ran; for example, spawned at 10.0 with the time now 10.25 gives 0.25
      // as the curve input.
      float time = Time.time - m_StartTime;
      m_MatPropOverride_Rim_Blend.Float  = m_RimLightAsset.BlendCurve.Evaluate( time );
    }

    #region INTERFACES_IMPLS
    public void OnSpawned( IRecycler<GameObject> poolRecycler )
    {
      AddRim();
    }

    public void OnRecycle()
    {
      RemoveRim();
    }
    #endregion
  }
}
