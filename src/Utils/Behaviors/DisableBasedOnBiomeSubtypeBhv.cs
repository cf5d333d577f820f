/*
 * Deactivates its object when the current biome's subtype equals the serialized subtype. The check
 * runs in Awake, Start and every Update, so it also catches the map becoming playable later.
 */
using Assets.Code.Map;
using UnityEngine;

namespace Assets.Code.Utils.Behaviors
{
    public class DisableBasedOnBiomeSubtypeBhv : MonoBehaviour
    {
        [SerializeField]
        private Map.Generation.Biome.BiomeSubType m_biomeSubtype;

        private void Awake()
        {
            DeactivateIfWrongBiomeSubtype();
        }

        private void Start()
        {
            DeactivateIfWrongBiomeSubtype();
        }

        private void Update()
        {
            DeactivateIfWrongBiomeSubtype();
        }

        private void DeactivateIfWrongBiomeSubtype()
        {
            // The checks run in order, so HasInstance(false) and IsPlayable are tested before
            // GetMap is reached. Once the object is deactivated, Unity stops calling Update, so
            // nothing here turns it back on.
            if (gameObject.activeSelf
                && MapMgrBhv.HasInstance(false)
                && MapMgrBhv.Instance.IsPlayable()
                && m_biomeSubtype == MapMgrBhv.Instance.GetMap().GetCurrentBiomeType().m_SubType
            )
            {
                gameObject.SetActive(false);
            }
        }
    }
}
