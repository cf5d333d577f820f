/*
 * Temporarily changes the vehicle's maximum speed after a collider enters. A coroutine registers a
 * speed adjustment keyed by this component, waits m_timeToApply seconds, then unregisters it.
 */
using System.Collections;
using Assets.Code.Management;
using Assets.Code.Map;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Game
{
    public class TriggerStagecoachMaxSpeedChangeBhv : TriggerPresentationBhv
    {
        [SerializeField, Header("Speed Adjustment")] private float m_maxSpeedModification = 1.0f;
        [SerializeField] private float m_timeToApply = 3.0f;
        [SerializeField] private int m_priority = 1;

        private Coroutine m_runningCoroutine;
        private void OnDisable()
        {
            // A deactivated GameObject stops its coroutines before they reach their own unregister
            // step, so a pending adjustment is removed here.
            if (m_runningCoroutine is not null)
            {
                MapMgrBhv.Instance.GetVehicleControl().UnregisterSpeedAdjustment(this);
                m_runningCoroutine = null;
            }
        }

        public override void Execute(Collider other)
        {
            base.Execute(other);

            // A second entry stops the earlier routine and restarts the application period.
            if (m_runningCoroutine is not null)
            {
                StopCoroutine(m_runningCoroutine);
            }
            // For example, entering at 0 s and again at 2 s, with 3 s to apply, removes the
            // adjustment at 5 s.
            m_runningCoroutine = StartCoroutine(ApplyMaxSpeedRoutine());
        }

        private IEnumerator ApplyMaxSpeedRoutine()
        {
            IVehicleControl stageVehicleControl = MapMgrBhv.Instance.GetVehicleControl();
            stageVehicleControl.RegisterSpeedAdjustment(this,m_priority, m_maxSpeedModification);
            yield return new WaitForSeconds(m_timeToApply);
            stageVehicleControl.UnregisterSpeedAdjustment(this);
            m_runningCoroutine = null;

            yield break;
        }
    }
}
