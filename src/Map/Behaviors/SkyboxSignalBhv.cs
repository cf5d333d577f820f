/*
 * Handles the activate list before the deactivate list, so an object named in both ends up
 * inactive. It is reached through SkyboxSignalUtil when its GameObject, or a parent of it, carries
 * the sent tag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Behaviors
{
    /// <summary>
    /// Activates and deactivates game objects when it receives ISignalSkyboxChange
    /// </summary>
    public class SkyboxSignalBhv : MonoBehaviour, ISignalSkyboxChange
    {
        [SerializeField]
        private List<GameObject> m_objectsToActivate;

        [SerializeField]
        private List<GameObject> m_objectsToDeactivate;

        public void SignalSkyboxChange()
        {
            foreach (var gameObject in m_objectsToActivate)
            {
                gameObject.SetActive(true);
            }

            foreach (var gameObject in m_objectsToDeactivate)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
