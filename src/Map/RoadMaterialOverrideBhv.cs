/*
 * Attached to a trigger volume, it reports each collider entering or leaving as an override enter
 * or exit. Each report carries this component's instance id and configured material, which the
 * road material manager stacks.
 */
using Assets.Code.Map.Events;
using UnityEngine;

namespace Assets.Code.Map {
    public class RoadMaterialOverrideBhv : MonoBehaviour {
        [SerializeField]
        [Tooltip("The road material of the override area that is significantly different from the biome's default.")]
        private SelectionRoadMaterialType m_overrideMaterialType;

        private void Awake() {
            Collider collider = GetComponent<Collider>();
            // Only logs the problem; the component stays active.
            if (collider == null || !collider.isTrigger) {
                Debug.LogError("Missing/invalid trigger collider for " + nameof(RoadMaterialOverrideBhv) + " on \"" + gameObject.name + "\".", this.gameObject);
            }
        }

        /// <summary>
        /// Each entering collider sends its own enter event, whatever the collider belongs to.
        /// </summary>
        private void OnTriggerEnter(Collider other) {
            Trigger(true);
        }

        private void OnTriggerExit(Collider other) {
            Trigger(false);
        }

        private void Trigger(bool isEnter) {
            EventRoadMaterialOverrideChanged.Trigger(GetInstanceID(), m_overrideMaterialType.GetSelection(), isEnter);
        }
    }
}
