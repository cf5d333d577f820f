using Assets.Code.Map;
using Assets.Code.Map.Generation.Biome;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    // This behavior deactivates its gameobject based on the current biome type and the serialized
    // list of types to disable
    public class DisableBasedOnBiomeTypeBhv : MonoBehaviour
    {
        [SerializeField]
        private List<SelectionBiomeType> m_biomeTypesToDisable;

        private void Awake()
        {
            DeactivateIfWrongBiome();
        }

        private void Start()
        {
            DeactivateIfWrongBiome();
        }

        private void Update()
        {
            DeactivateIfWrongBiome();
        }

        /// <summary>
        /// Any object whose checks fail is forced active, so this overrides other scripts that
        /// deactivate it.
        /// </summary>
        private void DeactivateIfWrongBiome()
        {
            bool activateGO = true;

            // Passing false to HasInstance lets this run before the map manager exists.
            if (gameObject.activeSelf && MapMgrBhv.HasInstance(false) && MapMgrBhv.Instance.IsPlayable())
            {

                var currentBiomeType = MapMgrBhv.Instance.GetMap().GetCurrentBiomeType();

                // A null or empty list means the object is never deactivated.
                foreach (var biomeType in m_biomeTypesToDisable)
                {
                    // Check if the current biome pattern coincides with one of the list of banned
                    // patterns, if so, then deactivate the GameObject
                    if (biomeType.GetSelection() == currentBiomeType)
                    {
                        activateGO = false;
                        break;
                    }
                }
            }

            // Once set inactive, Update no longer runs, so the object stays off until something
            // else enables it.
            gameObject.SetActive(activateGO);
        }
    }
}
