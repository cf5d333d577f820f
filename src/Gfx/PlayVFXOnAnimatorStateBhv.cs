/*
 * State subscriber that stops its particle system when initialized and plays it, children
 * included, when the animator enters a state whose name matches any listed entry. Exit and
 * timeline notices are ignored.
 */
using UnityEngine;

namespace Assets.Code.Gfx
{
  [RequireComponent( typeof(ParticleSystem) )]
  public class PlayVFXOnAnimatorStateBhv : MonoBehaviour, IAnimatorStateChange
  {
    ParticleSystem m_ParticleSystem;
    [SerializeField]
    private int m_ObservedAnimatorLayer = 0;
    [SerializeField]
    [AnimatorState]
    private string[] m_AnimatorStates;

    public void Initialize( Animator animator )
    {
      m_ParticleSystem = GetComponent<ParticleSystem>();
      m_ParticleSystem.Stop( true );
    }

    public void OnEnterState( AnimatorStateInfo stateInfo, int layerIndex )
    {
      foreach ( string animatorState in m_AnimatorStates )
      {
        // A state that matches several entries calls Play once for each match.
        if ( stateInfo.IsName( animatorState ) )
          m_ParticleSystem.Play( true );
      }
    }

    public void OnExitState( AnimatorStateInfo stateInfo, int layerIndex ) { }

    public void OnTimelineControlChanged( AnimatorStateInfo stateInfo, int layerIndex, bool controlled ) { }
  }
}
