/*
 * Pushes animator float values to every curve receiver found under the art root each frame, and
 * again when timeline control switches. Values are read through the parent actor when there is one
 * and straight from the animator otherwise. Receivers are gathered once at start.
 */
using Assets.Code.Actor;
using UnityEngine;

namespace Assets.Code.Gfx
{
  public class AnimatorCurveSender : AnimatorStatusSender
  {
    ActorBhv                   m_ActorBhv;
    IAnimationCurveReceiver[] m_Receivers;

    protected override void OnStart( GameObject artRoot, Animator animator )
    {
      // Looked up once at start; when it is null, values come from Animator.GetFloat instead.
      m_ActorBhv = GetComponentInParent<ActorBhv>();
      // The true flag includes inactive children, but the array is never refreshed, so receivers
      // added after start are not reached.
      m_Receivers    = artRoot.GetComponentsInChildren<IAnimationCurveReceiver>(true);
    }

    protected override void OnUpdate( Animator animator )
    {
      foreach ( IAnimationCurveReceiver curveReceiver in m_Receivers )
      {
        // Receivers with a zero id are skipped and get no value.
        if ( curveReceiver.CurveId == 0 )
          continue;
        float curveValue = m_ActorBhv != null? m_ActorBhv.GetAnimatorCurveValue( curveReceiver.CurveId ) : animator.GetFloat( curveReceiver.CurveId );
        curveReceiver.UpdateCurveValue( curveValue );
      }
    }

    protected override void OnTimelineControlChange( Animator animator, bool isTimelineControlled )
    {
      foreach ( IAnimationCurveReceiver curveReceiver in m_Receivers )
      {
        if ( curveReceiver.CurveId == 0 )
          continue;
        float curveValue = m_ActorBhv != null ? m_ActorBhv.GetAnimatorCurveValue( curveReceiver.CurveId )  : animator.GetFloat( curveReceiver.CurveId );
        curveReceiver.OnTimelineControlChanged( curveValue, isTimelineControlled );
      }
    }
  }
}
