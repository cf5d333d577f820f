/*
 * Turns per-layer animator state changes into enter and exit calls on every IAnimatorStateChange
 * found under the art root. At start each subscriber is initialized and then gets an enter call
 * for every layer's current state. On each frame without timeline control, a transition start
 * fires exit for the current state and enter for the next one right away. A change that happens
 * outside a transition fires exit for the remembered state and enter for the new one. Timeline
 * control changes are passed on per layer without any enter or exit calls.
 */
using UnityEngine;

namespace Assets.Code.Gfx
{
  public class AnimatorStateSender : AnimatorStatusSender
  {
    IAnimatorStateChange[] m_Subscribers;
    AnimatorStateInfo[] m_LastStateInfo;
    /// <summary>
    /// True for a layer if it was in transition on the previous update, so each transition is
    /// reported only once, on its first frame.
    /// </summary>
    bool[] m_WasInTransition;

    protected override void OnStart( GameObject artRoot, Animator animator )
    {
      m_Subscribers = artRoot.GetComponentsInChildren<IAnimatorStateChange>(true);
      
      foreach( IAnimatorStateChange subscriber in m_Subscribers )
      {
        subscriber.Initialize( animator );
      }

      m_LastStateInfo   = new AnimatorStateInfo[animator.layerCount];
      m_WasInTransition = new bool[animator.layerCount];
      for ( int i = animator.layerCount - 1; i > -1; --i )
      {
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo( i );
        SendStateChange( stateInfo, i, true );
        m_LastStateInfo[i] = stateInfo;
      }
    }  

    protected override void OnUpdate( Animator animator )
    {
      for ( int i = animator.layerCount - 1; i > -1; --i )
      {
        bool isInTransition = animator.IsInTransition( i );
        AnimatorStateInfo fromState = animator.GetCurrentAnimatorStateInfo( i );
        if ( isInTransition )
        {
          if ( !m_WasInTransition[i] )
          {
            AnimatorStateInfo toState = animator.GetNextAnimatorStateInfo( i );
            SendStateChange( fromState, i, false );
            SendStateChange( toState, i, true );
            m_LastStateInfo[i] = toState;
          }
        }
        else if ( m_LastStateInfo[i].fullPathHash != fromState.fullPathHash )
        {
          SendStateChange( m_LastStateInfo[i], i, false );
          SendStateChange( fromState, i, true );
          m_LastStateInfo[i] = fromState;
        }

        m_WasInTransition[i] = isInTransition;
      }
    }

    protected override void OnTimelineControlChange( Animator animator, bool isTimelineControlled )
    {
      for ( int i = animator.layerCount - 1; i > -1; --i )
      {
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo( i );
        SendPlayableChange( stateInfo, i,  isTimelineControlled );
      }
    }

    void SendStateChange( AnimatorStateInfo stateInfo, int layerIndex, bool onEnter )
    {
      foreach ( IAnimatorStateChange receiver in m_Subscribers )
      {
        if ( onEnter )
          receiver.OnEnterState( stateInfo, layerIndex );
        else
          receiver.OnExitState( stateInfo, layerIndex );
      }
    }

    void SendPlayableChange( AnimatorStateInfo stateInfo, int layerIndex, bool controlled )
    {
      foreach ( IAnimatorStateChange receiver in m_Subscribers )
      {
        receiver.OnTimelineControlChanged( stateInfo, layerIndex, controlled );
      }
    }
  }
}
