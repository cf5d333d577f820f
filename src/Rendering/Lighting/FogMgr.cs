/*
 * Scene singleton holding one FogVolume reference; it exposes that volume and toggles its
 * GameObject, and SetActive does nothing when no volume is assigned.
 */
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Rendering.Lighting
{
    public class FogMgr : SingletonMonoBehaviour<FogMgr>
    {
        [SerializeField] private FogVolume m_FogVolume;

        public FogVolume GetFogVolume()
        {
            return m_FogVolume;
        }

        public void SetActive(bool active)
        {
            if (m_FogVolume)
            {
                m_FogVolume.gameObject.SetActive(active);
            }
        }
    }
}
