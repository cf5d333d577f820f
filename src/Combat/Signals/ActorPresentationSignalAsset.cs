/*
 * Abstract Timeline signal asset that records which actors a presentation signal applies to. It
 * holds flags for the performer and for the targets, plus an index choosing one presentation;
 * subclasses expose these read-only.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Timeline;

namespace Assets.Code.Combat.Signals {
   public abstract class ActorPresentationSignalAsset : SignalAsset {
      [SerializeField]
      [Tooltip("Should apply to performer")]
      private bool m_ApplyToPerformer = true;
      [SerializeField]
      [Tooltip("Should apply to targets")]
      private bool m_ApplyToTargets = false;
      /// <summary>
      /// FormerlySerializedAs lets assets saved under the old field name m_PerformerIndex still
      /// load this value.
      /// </summary>
      [SerializeField]
      [Tooltip("Which presentation does this signal affect?")]
      [FormerlySerializedAs("m_PerformerIndex")]
      private int m_PresentationIndex = 0;

      public bool ApplyToPerformer { get { return m_ApplyToPerformer; } }
      public bool ApplyToTarget { get { return m_ApplyToTargets; } }
      public int PresentationIndex { get { return m_PresentationIndex;} }
   }
}
