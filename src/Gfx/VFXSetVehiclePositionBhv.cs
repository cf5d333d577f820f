/*
 * Keeps a VisualEffect's position property on the transform of the most recently spawned vehicle,
 * learned from EventSpawnedVehicle events heard while enabled. The VFX binder system checks
 * IsValid before UpdateBinding. The position is therefore only written once a vehicle has spawned
 * and the graph exposes a Vector3 under the bound name.
 */
using Assets.Code.Events;
using Assets.Code.Map.Events;
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

namespace Assets.Code.Gfx
{
    /// <summary>
    /// This Bhv must sit on the VisualEffect GameObject.
    ///
    /// Visual Effect Graph Setup:
    /// Writes the position of the spawned vehicle's visual effect transform to the bound property.
    /// </summary>
    [VFXBinder("Transform/Vehicle Position")]
    public class VFXSetVehiclePositionBhv : VFXBinderBase
    {
        /// <summary>
        /// Replaced by each spawn event and never cleared, so once that transform is destroyed
        /// IsValid turns false through Unity's null check.
        /// </summary>
        private Transform                    m_VehicleTransform;

        #pragma warning disable 0618
        [VFXPropertyBinding("UnityEditor.VFX.Position", "UnityEngine.Vector3")]
        protected ExposedProperty            m_Property = "stagecoach_position";
        #pragma warning restore 0618

        private void AddListeners()
        {
            // Only spawns raised while enabled are seen; a vehicle spawned before OnEnable is not
            // picked up.
            EventManager.AddListener<EventSpawnedVehicle>(HandleEventStageCoachSpawned);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventSpawnedVehicle>(HandleEventStageCoachSpawned);
        }

        private void HandleEventStageCoachSpawned(EventSpawnedVehicle evt)
        {
            m_VehicleTransform = evt.SpawnedVehicle.VisualEffectGraphTransform;
        }

        public override bool IsValid(VisualEffect component)
        {
            return m_VehicleTransform != null
                    && component.HasVector3(m_Property);
        }

        public override void UpdateBinding(VisualEffect component)
        {
            component.SetVector3(m_Property, m_VehicleTransform.position);
        }

        public override string ToString()
        {
            string targetString = m_VehicleTransform == null ? "(null)" : m_VehicleTransform.name;
            return $"(Position : '{m_Property}'-> {targetString})";
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            AddListeners();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            RemoveListeners();
        }
    }
}
