using UnityEngine;

namespace Assets.Code.Gfx
{
    /// <summary>
    /// This Bhv must sit on the ParticleSystem GameObject for Shape to work.
    /// The Shape module will be set the the transform of the Target at program run-time and
    /// visible effect at editor or design time.
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    [ExecuteAlways]
    [AddComponentMenu("Kestrel Games/Particles/Set Shape Position To Target")]
    public class VFXSetShapePositionToTargetBhv : MonoBehaviour
    {
        public Transform                     Target;
        private ParticleSystem               m_ParticleSystem;
        private ParticleSystem.ShapeModule   m_ShapeModule;

        private void OnEnable()
        {
            m_ParticleSystem = GetComponent<ParticleSystem>();
            m_ShapeModule = m_ParticleSystem.shape;
        }

        /// <summary>
        /// Runs in LateUpdate so it uses the target position after this frame's movement.
        /// ExecuteAlways makes it run in the editor as well.
        /// </summary>
        private void LateUpdate()
        {
            if (Target == null) { return; }
            // Converts the target into local space, then multiplies back by the parents' scale
            // only, as the default (Local) scaling mode applies just the system's own scale to the
            // shape. Example: own scale 2 and a target 3 units ahead gives a shape position of 1.5.
            var target = transform.InverseTransformPoint(Target.position);
            target = Vector3.Scale(target, transform.parent != null ? transform.parent.lossyScale : Vector3.one);
            m_ShapeModule.position = target;
        }
    }
}
