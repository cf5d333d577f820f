/*
 * Keeps the camera trailing the stage coach in each LateUpdate. It places a target point behind
 * the coach at a distance and pitch picked from the coach's speed ratio, moves toward that point
 * at a speed that accelerates and brakes, and turns to face the coach's CameraFollowTarget. When
 * MapMgrBhv reports a different vehicle control, the camera re-acquires the coach's components,
 * rescales its settings and snaps straight to the target instead of easing there.
 */
using Assets.Code.Math;
using Assets.Code.Map;
using Assets.Code.Utils;
using UnityEngine;

namespace Assets.Code.Game
{
    /// <summary>
    /// Moves the camera towards an offset from a target location
    /// </summary>
    public class CameraCarriageBhv : MonoBehaviour
    {
        [SerializeField] private Range m_desiredDist = new Range(3.5f, 3.5f);
        [SerializeField] private Range m_pitchAngle = new Range(25, 23);
        [SerializeField] private float m_accel = 10f;
        [SerializeField] private bool m_scaleAccelAndDistToCarriage = true;
        /// <summary>
        /// Holds the inspector acceleration from the first rescale, so each later coach scales from
        /// that base instead of compounding: accel 10 at scale 2 gives 20, and a following coach at
        /// scale 0.5 gives 5, not 10.
        /// </summary>
        private float? m_unscaledAccel;
        private IVehicleControl m_vehicleControl;
        private Animation.CameraFollowTarget m_CamFollowTarget;
        private Vector3 m_targetPos;
        /// <summary>
        /// Current approach speed, carried between frames by MoveTowardsPos.
        /// </summary>
        private float m_spd;

        private void LateUpdate()
        {
            //re-acquire the vehicle control if it isn't set (yet) or has changed (e.g. nulled or switched stage coaches during combat)
            if (m_vehicleControl == null || m_vehicleControl != MapMgrBhv.Instance.GetVehicleControl())
            {
                GameObject stageCoachGO = MapMgrBhv.Instance.GetStageCoachGameObject();
                // With no coach this frame nothing moves or turns, and the check repeats next
                // LateUpdate.
                if (stageCoachGO != null)
                {
                    if (m_scaleAccelAndDistToCarriage)
                    {
                        if (m_unscaledAccel == null)
                            m_unscaledAccel = m_accel;
                        m_accel = m_unscaledAccel.Value * stageCoachGO.transform.localScale.x;
                        m_desiredDist.SetScale(stageCoachGO.transform.localScale.x);
                    }
                    m_vehicleControl = stageCoachGO.GetComponentInChildren<IVehicleControl>();
                    m_CamFollowTarget = stageCoachGO.GetComponentInChildren<Animation.CameraFollowTarget>();
                    UpdateTargetPos();
                    // Snapping on acquisition puts the camera on the new coach at once rather than
                    // gliding over from its old spot.
                    transform.position = m_targetPos;
                    transform.rotation = Quaternion.LookRotation(m_CamFollowTarget.gameObject.transform.position - transform.position, Vector3.up);
                }
            }
            else
            {
                UpdateTargetPos();
                MoveTowardsPos();
                transform.rotation = Quaternion.LookRotation(m_CamFollowTarget.transform.position - transform.position, Vector3.up);
            }
        }

        private void UpdateTargetPos()
        {
            float spdRatio = m_vehicleControl.GetSpeedRatio();

            Vector3 carPos = m_CamFollowTarget.gameObject.transform.position;
            Vector3 sceneCarPos = m_vehicleControl.gameObject.transform.position;
            Vector3 sceneCarFwd = m_vehicleControl.gameObject.transform.forward;
            // Crossing forward with up gives a horizontal axis perpendicular to the coach's
            // heading; rotating the offset around it tilts the camera by the pitch angle.
            Vector3 rotAxis = Vector3Utils.Cross(sceneCarFwd, Vector3.up);
            Quaternion rot = Quaternion.AngleAxis(-m_pitchAngle.GetValue(spdRatio), rotAxis);
            m_targetPos = sceneCarPos - rot * (sceneCarFwd * m_desiredDist.GetValue(spdRatio));
        }

        private void MoveTowardsPos()
        {
            //if too far away, accelerate the camera's approach to the target; otherwise, decelerate once within an arbitrary distance of the target
            Vector3 camPos = transform.position;
            float dist = Vector3Utils.Distance(camPos, m_targetPos);
            // Stopping distance v²/(2a). At speed 4 with accel 10 it is 0.8, so braking starts
            // within 0.8 of the target and acceleration resumes only beyond 1.2. Between the two,
            // the speed is held.
            float breakDist = MathUtils.Squared(m_spd) / m_accel * 0.5f;
            if (dist <= breakDist)
            {
                if (breakDist > 0f)
                    m_spd -= m_accel * EaseUtils.EaseSmooth2StartEnd(dist / breakDist) * Time.deltaTime;
            }
            else if (dist >= (breakDist * 1.5f))
            {
                m_spd += m_accel * Time.deltaTime;
            }
            m_spd = MathUtils.ClampCopy(m_spd, 0, m_spd);

            //calculate the amount to advance towards the desired pos for this frame and normalize direction vector
            float dt = m_spd * Time.deltaTime;
            // Caps the step at the remaining distance so the camera never overshoots the target.
            if (dt > dist)
                dt = dist;

            transform.position = camPos + Vector3Utils.GetNormalized(m_targetPos - camPos) * dt;
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
        }
    }
}
