using System.Collections;
using Assets.Code.Rendering;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Combat.Presentation
{
    public class SetLUTForCombatActorBhv : MonoBehaviour
    {
        [SerializeField] 
        private LUTAsset m_LutAsset;
        
        [SerializeField] private bool m_WaitForActorSpawn = true;
        
        private void OnEnable()
        {
            // Avoid adding and removing null
            if (m_LutAsset == null) return;
            
            // Find the combat actor bhv in the parent
            var combatActorBhv = GetComponentInParent<CombatActorBhv>();
            
            // If the actor exists we will delay until the actor spawn timeline finished
            if (combatActorBhv != null && m_WaitForActorSpawn)
            {
                // The LUT is applied only after the actor's spawn timeline stops playing, so the
                // grade does not show during the spawn.
                if (m_WaitForActorSpawn && combatActorBhv.GetIsSpawnTimelinePlaying())
                {
                    StartCoroutine(WaitForSpawn(combatActorBhv));
                    return;
                }
            }
            
            // Set change lut
            LUTManager.Instance.SetOverrideLUT(m_LutAsset);
        }
        
        private void OnDisable()
        {
            // Avoid adding and removing null
            if (m_LutAsset == null) return;
            
            if (LUTManager.HasInstance())
            {
                // LUTManager may already be gone during shutdown, so removal is skipped instead of
                // creating or touching a missing instance.
                LUTManager.Instance.RemoveOverrideLUT(m_LutAsset);
            }
        }
        
        /// <summary>
        /// Polls once per frame; if the object is disabled first the coroutine stops and the LUT is
        /// never set.
        /// </summary>
        private IEnumerator WaitForSpawn(CombatActorBhv combatActorBhv)
        {
            while (combatActorBhv.GetIsSpawnTimelinePlaying())
            { 
                yield return null;
            }
            LUTManager.Instance.SetOverrideLUT(m_LutAsset);
        }
    }
}
