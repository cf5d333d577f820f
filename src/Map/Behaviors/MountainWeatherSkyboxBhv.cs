/*
 * Applies a fixed scene change whenever a skybox signal arrives. Listed particle systems lose or
 * regain emission, listed objects are switched on or off, and each VisualFxInfo entry writes its
 * stored float. As an ISignalSkyboxChange, it is reached through SkyboxSignalUtil.SendSkyboxSignal
 * when its GameObject, or a parent of it, carries the sent tag.
 */
using Assets.Code.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Behaviors
{
    public class MountainWeatherSkyboxBhv : SingletonMonoBehaviour<MountainWeatherSkyboxBhv>, ISignalSkyboxChange
    {
        [SerializeField]
        private List<ParticleSystem> m_systemsToStopEmission;

        [SerializeField]
        private List<ParticleSystem> m_systemsToStartEmission;

        [SerializeField]
        private List<GameObject> m_objectsToActivate;

        [SerializeField]
        private List<GameObject> m_objectsToDeactivate;

        [SerializeField]
        private List<VisualFxInfo> m_vfxToApplyValue;

        #region ISignalSkyboxChange

        public void SignalSkyboxChange()
        {
            // The steps run in a fixed order, so an entry listed twice ends in the later state: a
            // system in both emission lists ends up emitting, and an object in both object lists
            // ends up inactive.
            foreach (var system in m_systemsToStopEmission)
            {
                // The emission module is a struct copy, but in Unity it writes through to the
                // owning particle system, so setting enabled on the local is enough.
                var emission = system.emission;
                emission.enabled = false;
            }

            foreach (var system in m_systemsToStartEmission)
            {
                var emission = system.emission;
                emission.enabled = true;
            }

            foreach (var gameObject in m_objectsToActivate)
            {
                gameObject.SetActive(true);
            }

            foreach (var gameObject in m_objectsToDeactivate)
            {
                gameObject.SetActive(false);
            }

            // The VFX values are written last, after all activation changes.
            foreach (var vfx in m_vfxToApplyValue)
            {
                vfx.Apply();
            }
        }

        #endregion ISignalSkyboxChange
    }
}
