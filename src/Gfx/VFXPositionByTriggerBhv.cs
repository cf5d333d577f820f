using Assets.Code.Utils.Behaviors;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;

namespace Assets.Code.Gfx
{
    /// <summary>
    /// This Bhv must sit on the VisualEffect GameObject and have a TriggerEventListenerBhv attached.
    ///
    /// Visual Effect Graph Setup:
    /// This Bhv will, if a TriggerEventListenerBhv is attached to the same GameObject, find the "target" transform
    /// that collided with it. It will then write the position of the target transform
    /// to the property on the VisualEffect that matches the bound property name.
    ///
    /// So, if you want a visual effect to follow a target in space, add this Bhv to the GameObject holding
    /// the visual effect and trigger collided.
    ///
    /// Create a new binder for the GameObject holding the visual effect and drill down to
    /// "Transform/Position By Trigger". Then update the property value of your position-based effect graph
    /// to match the value (default is "Position").
    /// </summary>
    [AddComponentMenu("Kestrel Games/Particles/VFX Position By Trigger")]
    [RequireComponent(typeof(TriggerEventListenerBhv))]
    [VFXBinder("Transform/Position By Trigger")]
    public class VFXPositionByTriggerBhv : VFXBinderBase
    {
        /// <summary>
        /// Set when a collider enters the trigger and cleared on exit. While it is null, IsValid
        /// returns false, so the effect property is left untouched.
        /// </summary>
        private Transform                    m_TargetTransform;
        private TriggerEventListenerBhv      m_CachedTriggerEventListenerBhv;

        [VFXPropertyBinding("UnityEditor.VFX.Position", "UnityEngine.Vector3")]
        [SerializeField, FormerlySerializedAs("m_Parameter")]
        protected ExposedProperty m_Property = "Position";

        /// <summary>
        /// Looks up the listener once and caches it. If no listener is found, it logs an error,
        /// disables this component and returns null.
        /// </summary>
        private TriggerEventListenerBhv CachedTriggerEventListener
        {
            get
            {
                if (m_CachedTriggerEventListenerBhv == null)
                {
                    m_CachedTriggerEventListenerBhv = GetComponent<TriggerEventListenerBhv>();
                    if (m_CachedTriggerEventListenerBhv == null)
                    {
                        Debug.LogError("Missing TriggerEventListenerBhv", gameObject);
                        enabled = false;
                    }
                }

                return m_CachedTriggerEventListenerBhv;
            }
        }

        private void AddListeners()
        {
            CachedTriggerEventListener.OnTriggerEnterEvent.AddListener(Handle_ColliderEnter);
            CachedTriggerEventListener.OnTriggerExitEvent.AddListener(Handle_ColliderExit);
        }

        private void RemoveListeners()
        {
            CachedTriggerEventListener.OnTriggerEnterEvent.RemoveListener(Handle_ColliderEnter);
            CachedTriggerEventListener.OnTriggerExitEvent.RemoveListener(Handle_ColliderExit);
        }

        private void Handle_ColliderEnter(Collider other)
        {
            // Follows the transform of the attached rigidbody rather than the collider's own
            // transform. Colliders without a rigidbody fall back to their own transform.
            m_TargetTransform = other.attachedRigidbody != null ? other.attachedRigidbody.transform : other.transform;
        }

        private void Handle_ColliderExit(Collider other)
        {
            // Any exit clears the target, even when the collider leaving is not the one currently
            // being followed.
            m_TargetTransform = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Listeners exist only between OnEnable and OnDisable, so trigger events while the
            // component is disabled are not seen.
            AddListeners();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            RemoveListeners();
        }

        public override bool IsValid(VisualEffect component)
        {
            // UpdateBinding reads the target with no null check, so it depends on this returning
            // false while no target is set.
            return m_TargetTransform != null
                    && component.HasVector3(m_Property);
        }

        public override void UpdateBinding(VisualEffect component)
        {
            component.SetVector3(m_Property, m_TargetTransform.transform.position);
        }

        public override string ToString()
        {
            string targetTransformString = m_TargetTransform == null ? "(null)" : m_TargetTransform.name;
            return $"(Position : '{m_Property}'-> {targetTransformString})";
        }

    }
}
