/*
 * Presentation trigger that runs the base presentation step and then plays its FMOD event at this
 * trigger's transform through AudioMgr. It never blocks execution, and an unset event reference
 * plays nothing.
 */
using Assets.Code.Audio;
using Assets.Code.Game;
using Assets.Code.Utils;
using System;
using UnityEngine;

namespace Assets.Code.Map.Triggers
{
  [System.Serializable]
  public class TriggerAudioBhv : TriggerPresentationBhv
  {
    [SerializeField] private FMODUnity.EventReference m_eventRef;

    public override bool IsExecutionBlocking()
    {
      return false;
    }
    public override void Execute(Collider other)
    {
      base.Execute(other);
      if (!m_eventRef.IsNull)
      {
        SingletonMonoBehaviour<AudioMgr>.Instance.Play(m_eventRef, transform, 8);
      }
    }
  }
}
