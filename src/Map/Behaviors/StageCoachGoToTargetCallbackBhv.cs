/*
 * StartForceMove sends the map's vehicle to a target position through its vehicle control, using
 * the configured stop-on-arrival flag and the speed and acceleration multipliers. The call does
 * nothing unless a map manager exists and the map is playable.
 */
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Map.Behaviors
{
    public class StageCoachGoToTargetCallbackBhv : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The Target to attempt to drive to. If blank will drive to this transform")]
        private Transform m_Target = null;
        [SerializeField]
        [Tooltip("Do we wait for the auto-driving to succeed or fail?")]
        private bool m_DoesBlockExecution = false;
        [SerializeField]
        [Tooltip("Do we stop upon arrival at target?")]
        private bool m_StopOnArrival = true;
        [SerializeField]
        [Tooltip("Multiplier to the SC's normal max spd. Default = 1")]
        private float m_MaxSpeedRatio = 1f;
        [SerializeField]
        [Tooltip("Multiplier to the SC's normal accel. Default = 1")]
        private float m_AccelRatio = 1f;

        public void StartForceMove()
        {
            if (MapMgrBhv.HasInstance(false) && MapMgrBhv.Instance.IsPlayable())
            {
                // An unset target falls back to this object's own transform.
                var target = m_Target != null ? m_Target : transform;
                // target.position is passed as a Vector3 value read at the moment of the call.
                MapMgrBhv.Instance.GetVehicleControl().GoToTarget(target.position, m_StopOnArrival, null, m_MaxSpeedRatio, m_AccelRatio);
            }
        }
    }
}
