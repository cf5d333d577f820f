/*
 * Timeline signal asset holding the noise source and time envelope that are copied onto an impulse
 * source when the shake fires.
 */
using UnityEngine;
using UnityEngine.Timeline;
using Cinemachine;

namespace Assets.Code.Combat.Signals {
   [CreateAssetMenu(menuName = "Ashen Vale/Signals/Shake Signal")]
   public class ShakeSignalAsset : SignalAsset {
      [Tooltip("Noise Settings to use with shake")]
      [HideInInspector]
      public SignalSourceAsset noiseSettings;

      /// <summary>
      /// New assets start with a 0.5 attack time and a 0.2 sustain time.
      /// </summary>
      public CinemachineImpulseManager.EnvelopeDefinition timeEnvelope = new CinemachineImpulseManager.EnvelopeDefinition() { m_AttackTime = 0.5f, m_SustainTime = 0.2f };
   }
}
