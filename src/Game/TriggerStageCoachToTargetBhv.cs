/*
 * Makes the player vehicle drive itself to a target when a collider enters. Execute passes
 * GoToTarget the target position, the stop flag, the speed and acceleration ratios and
 * OnReachedTarget. m_ControlledStageCoach stays set until that callback or EndExecution clears it.
 * IsExecutionBlocking reports true only during that window, and only when blocking is enabled.
 */
using Assets.Code.Map;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Game
{
    public class TriggerStageCoachToTargetBhv : TriggerPresentationBhv
    {
        [SerializeField, Tooltip("Do we stop upon arrival at target?")]
        private bool m_StopOnArrival = true;
        [SerializeField, Tooltip("The Target to attempt to drive to. If blank will drive to this transform")]
        private Transform m_Target;
        [SerializeField, Tooltip("Do we wait for the auto-driving to succeed or fail?")]
        private bool m_DoesBlockExecution;
        [SerializeField, Tooltip("Multiplier to the SC's normal max spd. Default = 1")]
        private float m_MaxSpeedRatio = 1;
        [SerializeField, Tooltip("Multiplier to the SC's normal accel. Default = 1")]
        private float m_AccelRatio = 1;

        private IVehicleControl m_ControlledStageCoach;

        protected override void Awake()
        {
            base.Awake();

            // An empty target means driving to this trigger's own position.
            if (m_Target == null)
            {
                m_Target = transform;
            }
        }

        public override void Execute(Collider other)
        {
            base.Execute(other);

            if (SingletonMonoBehaviour<MapMgrBhv>.HasInstance())
            {
                m_ControlledStageCoach = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl();
                // The position is read now, so moving the target later does not change this drive.
                m_ControlledStageCoach.GoToTarget(m_Target.position, m_StopOnArrival, OnReachedTarget, m_MaxSpeedRatio, m_AccelRatio);
            }
            else
            {
                Debug.LogError("No MapMgrBhv instance, thus we cannot find the Stage Coach to trigger auto driving", gameObject);
            }
        }

        private void OnReachedTarget(bool success)
        {
            if (!success)
            {
                Debug.LogWarning("Stage Coach failed to reach target", gameObject);
            }

            m_ControlledStageCoach = null;
        }

        public override void EndExecution(Collider other)
        {
            base.EndExecution(other);
            // Clearing here only ends blocking; the drive itself is not cancelled here.
            m_ControlledStageCoach = null;
        }

        public override bool IsExecutionBlocking()
        {
            if (m_DoesBlockExecution && m_ControlledStageCoach != null)
            {
                return true;
            }

            return false;
        }
    }
}
