/*
 * Serialized settings for one physics force clip. PhysicsForceTrack injects the Rigidbody through
 * SetRigidbody, and CreatePlayable then passes all settings to PhysicsForcePlayable.Create.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Assets.Code.Gfx.Timeline
{
    [System.Serializable]
    public class PhysicsForcePlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        [SerializeField] private Vector3 m_force = Vector3.up;
        [SerializeField] private Vector3 m_forcePosition = Vector3.zero;
        [SerializeField] private ForceMode m_forceMode = ForceMode.Impulse;
        /// <summary>
        /// A flat curve at 1 from time 0 to 1, so by default the force is not scaled.
        /// </summary>
        [SerializeField] private AnimationCurve m_forceCurve = AnimationCurve.Linear(0, 1, 1, 1);

        private Rigidbody m_rigidbody;

        public ClipCaps clipCaps => ClipCaps.None;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // With no body set, the clip yields a null playable.
            if (m_rigidbody == null)
            {
                return Playable.Null;
            }

            return PhysicsForcePlayable.Create(graph, m_rigidbody, m_force, m_forcePosition, m_forceMode, m_forceCurve);
        }

        public void SetRigidbody(Rigidbody rb)
        {
            m_rigidbody = rb;
        }
    }
}
