using UnityEngine;

namespace Assets.Code.Combat.Signals {
   [AddComponentMenu("Ashen Vale/Particles/Common Effect Bhv")]
   public class CommonEffectBhv : MonoBehaviour {
      [SerializeField]
      private CommonEffectAsset m_MappedVFXAsset;

      [SerializeField]
      private bool m_ResetParticleSystemOnTrigger = true;

      private bool m_IsInitialized = false;
      private ParticleSystem m_ParticleSystem;

      public CommonEffectAsset GetMappedAsset() {
         return m_MappedVFXAsset;
      }

      public void Trigger() {
         // ParticleSystem is looked up on first trigger, not in Awake.
         if(!m_IsInitialized) {
            Initialize();
         }
         // Stop then Play restarts the effect from the beginning; with reset off, Play alone
         // leaves an effect that is still playing running on.
         if(m_ParticleSystem != null) {
            if(m_ResetParticleSystemOnTrigger) {
               m_ParticleSystem.Stop();
            }
            m_ParticleSystem.Play();
         }
      }

      private void Initialize() {
         m_ParticleSystem = GetComponent<ParticleSystem>();
         m_IsInitialized = true;
      }
   }
}
