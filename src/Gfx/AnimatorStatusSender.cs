/*
 * Base component that finds the child animator and any parent PlayableDirector at start, then
 * decides in each LateUpdate whether a timeline track drives the animator. Subclasses get OnStart
 * once with the art root, which is the parent BoneRemapping object if there is one and this object
 * otherwise. They get OnTimelineControlChange whenever control flips, and OnUpdate only on frames
 * when the timeline does not control the animator.
 */
using Assets.Code.Combat.Signals;
using Assets.Code.Utils;
using UnityEngine;
using UnityEngine.Playables;

namespace Assets.Code.Gfx
{
  public abstract class AnimatorStatusSender : MonoBehaviour
  {
    Animator m_Animator;
    bool     m_WasControlledByPlayable;

    PlayableDirector m_ParentPlayableDirector;

    private void Start()
    {
      m_ParentPlayableDirector = GetComponentInParent<PlayableDirector>();
      m_Animator          = AnimatorUtils.GetChildAnimator( gameObject, true );
      GameObject          artRoot       = gameObject;
      BoneRemapping       boneRemapping = GetComponentInParent<BoneRemapping>();
      if ( boneRemapping != null )
        artRoot = boneRemapping.gameObject;

      if ( m_Animator == null )
      {
        // With no animator, nothing else runs: disabling the component stops LateUpdate, and
        // OnStart is never called.
        enabled = false;
        return;
      }

      OnStart( artRoot, m_Animator );
    }

    private void LateUpdate()
    {
      Update_Internal();
    }

    void Update_Internal( bool? isControlledValue=null )
    {
      if ( m_Animator == null )
        return;
      if ( !m_Animator.isActiveAndEnabled )
        return;
      bool isControlled = false;
      if ( m_ParentPlayableDirector != null )
      {
        float weight = m_ParentPlayableDirector.GetWeightFromAnimatorTrack( m_Animator );
        // ForceUpdate passes the value in directly, and that value overrides the track weight.
        if ( isControlledValue.HasValue )
        {
          isControlled = isControlledValue.Value;
        }
        else
        {
          // A track weight above one half counts as timeline control; for example, 0.6 counts as
          // controlled and 0.5 does not.
          isControlled = weight > 0.5f;
        }
        
        if ( m_WasControlledByPlayable != isControlled )
        {
          OnTimelineControlChange( m_Animator, isControlled );
        }
        m_WasControlledByPlayable = isControlled;
      }
      if ( !isControlled )
        OnUpdate( m_Animator );
    }

    protected virtual void OnStart( GameObject artRoot, Animator animator )
    {

    }

    protected virtual void OnUpdate( Animator animator )
    {
    }

    protected virtual void OnTimelineControlChange( Animator animator, bool isTimelineControlled )
    {
    }

    public void ForceUpdate( bool isTimelineStart )
    {
      Update_Internal( isTimelineStart );
    }
  }
}
