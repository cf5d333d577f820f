/*
 * Simulates a stage coach's forward speed and turn speed tick by tick, under a driving mode that
 * is player input, drive to a target point, forced stop or no input. A caller steps UpdateSpeed
 * and UpdateTurnSpd with the frame time and road data, then reads GetSpeed and GetTurnSpeed to
 * move the coach, using AdvanceTowardsTarget to cap movement at the target. GoToTarget, ForceStop
 * and EnableInput switch modes. Leaving a pending target or forced stop reports false to its
 * callback, and completing one reports true. When no turn is requested, turn speed is steered to
 * line the heading up with the nearest road tangent.
 */
using UnityEngine;

namespace Assets.Code.Game.StageCoach
{
    using System;
    using Inputs;
    using Math;
    using Options;
    using Utils;
    using Assets.Code.UI.Options;
    using MathUtils = Code.Math.MathUtils;

    public class StageCoachInternalState
    {
        // speed
        private float m_maxSpeedRatioWhileGotoTarget = 1f;
        /// <summary>
        /// Together with the max-speed ratio above, scales accel and maxSpd in UpdateSpeed only
        /// while in GO_TO_TARGET; GoToTarget sets both, and the default of 1 leaves them unchanged.
        /// </summary>
        private float m_accelRatioWhileGotoTarget = 1f;
        /// <summary>
        /// Throttle for the current tick: positive accelerates forward, negative brakes or
        /// reverses, and 0 coasts under friction. In PLAYER_INPUT, if no input branch assigns it,
        /// it keeps the previous tick's value.
        /// </summary>
        private float m_accelMult;
        /// <summary>
        /// Steering for the tick: -1, 0 or 1 in GO_TO_TARGET, and the mouse-driving offset minus
        /// the Steering axis in PLAYER_INPUT.
        /// </summary>
        private float m_turnMult;

        private float m_spd;
        private float m_turnSpd;

        /// <summary>
        /// Selects which branch of UpdateSpeed and UpdateTurnSpd runs. It is changed only by
        /// GoToTarget, ForceStop, EnableInput, AdvanceTowardsTarget on arrival, and UpdateSpeed
        /// when a forced stop reaches zero.
        /// </summary>
        private DrivingMode m_drivingMode;
        private bool m_fastTravelBoost;
        private bool m_forceForward;
        /// <summary>
        /// Latched full-throttle flag. Any positive input sets it when HOLD_TO_DRIVE is off.
        /// Negative input, no-input and forced-stop ticks, and GO_TO_TARGET with stopOnArrival
        /// clear it.
        /// </summary>
        private bool m_inputAlwaysMoveForward;
        private bool m_isStoppingAtBarricade;
        public Action<bool> m_onForcedStop;

        public Vector3 m_targetPos;
        public bool m_stopOnArrival;
        public Action<bool> m_onReachedTarget;
        private const float GO_TO_TARGET_TURN_MIN_DOT_PRODUCT = -0.25f;
        private const float GO_TO_TARGET_TURN_MAX_DOT_PRODUCT = 0.99f; // cos(8degree)

        /// <summary>
        /// Time spent off-heading while snapping, scaled by the speed ratio and zeroed whenever a
        /// turn is requested; GetSnapRatio turns it into the position on the snap curve.
        /// </summary>
        public float m_timeSinceLastHeadingDeviation;
        public float m_timeTurning;

        public bool m_snapping;
        public bool m_snappingFaster;

        /// <summary>
        /// Last projected stopping angle and heading error from the snap step, kept as public
        /// values and not read within this class.
        /// </summary>
        public float m_projectedAngle;
        public float m_angleBetween;

        /// <summary>
        /// Progress from 0 to 1 along the acceleration curve; it grows by
        /// timeDelta*|m_accelMult|/accelTime while accelerating and resets to 0 otherwise.
        /// </summary>
        private float m_accelRatio;
        private bool m_disableTurning;
        private float m_mouseDrivingTurnMult;

        public float GetAccelMultiplier()
        {
            return m_accelMult;
        }

        public void SetSpeed(float speed)
        {
            m_spd = speed;
        }

        public float GetSpeed()
        {
            return m_spd;
        }

        public void SetTurnSpeed(float turnSpeed)
        {
            m_turnSpd = turnSpeed;
        }

        public float GetTurnSpeed()
        {
            return m_turnSpd;
        }

        public bool IsTurning()
        {
            return m_timeTurning > 0;
        }

        public float GetTimeTurning()
        {
            return m_timeTurning;
        }

        public bool IsStoppingForBarricade()
        {
            return m_isStoppingAtBarricade;
        }

        public bool IsListeningForPlayerInput()
        {
            return m_drivingMode == DrivingMode.PLAYER_INPUT;
        }

        public bool IsGoingToTarget()
        {
            return m_drivingMode == DrivingMode.GO_TO_TARGET;
        }

        public bool IsForcedForward()
        {
            return m_forceForward;
        }

        /// <summary>
        /// True while the snap deviation timer is running; any requested turn zeroes it.
        /// </summary>
        public bool IsSnapingToRoad()
        {
            return (m_timeSinceLastHeadingDeviation > 0f);
        }

        public float GetSnapRatio(float snapTime)
        {
            // Fraction of snapTime elapsed on the deviation timer, clamped to 0..1; for example
            // 0.3 against a snapTime of 0.6 gives 0.5, and 0.9 gives 1.
            return MathUtils.Clamp01Copy(m_timeSinceLastHeadingDeviation / snapTime);
        }

        public void StartForceForward()
        {
            m_forceForward = true;
        }

        public void StopForceForward()
        {
            m_forceForward = false;
        }

        public bool IsFastTravelBoosting()
        {
            return m_fastTravelBoost;
        }

        public void StartFastTravelBoost()
        {
            m_fastTravelBoost = true;
        }

        public void StopFastTravelBoost()
        {
            m_fastTravelBoost = false;
        }

        public void DisableTurning()
        {
            m_disableTurning = true;
        }

        public void EnableTurning()
        {
            m_disableTurning = false;
        }

        /// <summary>
        /// Returns the unit direction from pos2D to the target on the XZ plane and clamps dist to
        /// the remaining distance, so at 3 units away a dist of 5 becomes 3. On reaching the target
        /// the mode drops to NO_INPUT and speed is zeroed if stopOnArrival was requested.
        /// </summary>
        public Vector2 AdvanceTowardsTarget(Vector2 pos2D, ref float dist)
        {
            var targetDirection = m_targetPos.ToXZ() - pos2D;
            float magnitude = targetDirection.magnitude;

            // Unity's Normalize yields a zero vector when the coach is already on the target.
            targetDirection.Normalize();

            if (dist >= magnitude)
            {
                dist = magnitude;
                if (m_onReachedTarget != null)
                {
                    m_onReachedTarget(true);
                    // Cleared after invoking, so the success callback fires at most once even if
                    // this is called again.
                    m_onReachedTarget = null;
                }

                m_drivingMode = DrivingMode.NO_INPUT;

                if (m_stopOnArrival)
                {
                    SetSpeed(0);
                }
            }

            return targetDirection;
        }

        /// <summary>
        /// Integrates m_spd for one tick in two stages. First it picks the throttle m_accelMult for
        /// the current driving mode. It then applies acceleration, braking, friction or forced-stop
        /// deceleration. This keeps speed within -maxReverseSpd..maxSpd; if speed is already
        /// outside that range, it is eased back.
        /// </summary>
        public void UpdateSpeed(float timeDelta, Vector2 posXZ, AnimationCurve accelCurve, float accel, float friction, float forceStopAccel,
            float fastTravelBoostAccel, float accelTime, float maxReverseSpd, float maxSpd, bool listenToInput, bool stopIfNotListeningToInput, string noInputReasonLocKey = null)
        {
            if (m_drivingMode == DrivingMode.PLAYER_INPUT)
            {
                // Forced forward and fast-travel boost override the player's axis with full
                // throttle.
                if (m_forceForward || m_fastTravelBoost)
                {
                    m_accelMult = 1f;
                }
                else if (listenToInput)
                {
                    m_accelMult = (InputSystemBhv.Instance).GetAxis("Move");
                }
                else if (stopIfNotListeningToInput)
                {
                    // Full braking here also releases the always-forward latch just below.
                    m_accelMult = -1f;
                }

                if (m_accelMult > 0)
                {
                    // Without hold-to-drive, one forward press latches full throttle until a
                    // negative input clears it.
                    if (!OptionsGame.Instance.ProfileOptions.GetBoolValue(OptionsValue.HOLD_TO_DRIVE))
                    {
                        SetInputAlwaysMoveForward(true);
                    }
                }
                else if (m_accelMult < 0)
                {
                    SetInputAlwaysMoveForward(false);
                }

                if (GetAlwaysMoveForward())
                {
                    m_accelMult = 1;
                }
                else if (!TextBasedEditorPrefsBaseType.ALLOW_REVERSE_DRIVING.GetValue())
                {
                    m_accelMult = MathUtils.Clamp01Copy(m_accelMult);
                }
            }
            else if (m_drivingMode == DrivingMode.GO_TO_TARGET)
            {
                // These scale this tick's local accel and maxSpd only, and the scaled accel also
                // feeds the stopping-distance estimate below.
                accel *= m_accelRatioWhileGotoTarget;
                maxSpd *= m_maxSpeedRatioWhileGotoTarget;

                if (m_stopOnArrival)
                {
                    SetInputAlwaysMoveForward(false);
                }

                var targetDirection = m_targetPos.ToXZ() - posXZ;

                // Brakes once the stopping distance, speed*stopTime/2 (v²/2a under constant
                // deceleration), reaches the remaining distance. Example: speed 10, accel 4,
                // friction 5 gives stopTime 10/5 = 2 and stopDist 10; at 12 units away it
                // accelerates, at 8 it brakes. Reversing always accelerates forward. Within about
                // 0.32 units (sqrMagnitude 0.1), or without stopOnArrival, it drives at full
                // throttle.
                if (m_stopOnArrival && targetDirection.sqrMagnitude > 0.1f)
                {
                    var dist = targetDirection.magnitude;
                    var stopTime = m_spd.AbsCopy() / Mathf.Max(accel, friction);
                    var stopDist = m_spd * stopTime * 0.5f;

                    if ((m_spd < 0) || ((m_spd >= 0) && (stopDist < dist)))
                    {
                        m_accelMult = 1;
                    }
                    else
                    {
                        m_accelMult = -1;
                    }
                }
                else
                {
                    m_accelMult = 1;
                }
            }
            else
            {
                // No-input and forced-stop modes give zero throttle, which also resets
                // m_accelRatio below.
                SetInputAlwaysMoveForward(false);
                m_accelMult = 0;
            }

            if (m_accelMult > 0f)
            {
                // Example: accelTime 2 and timeDelta 0.5 at full throttle step the ratio 0, 0.25,
                // 0.5 and so on, reaching 1 after 2 seconds.
                m_accelRatio = MathUtils.Clamp01Copy(m_accelRatio + timeDelta * MathUtils.AbsCopy(m_accelMult) / accelTime);
            }
            else
            {
                m_accelRatio = 0f;
            }

            // A forced stop ignores the throttle and decelerates by forceStopAccel toward 0 from
            // either direction. The clamps keep speed from crossing zero, so the exact equality
            // check below can fire.
            if (m_drivingMode == DrivingMode.FORCE_STOP)
            {
                if (m_spd < 0)
                {
                    m_spd += forceStopAccel * timeDelta;
                    m_spd = m_spd.ClampCopy(-maxReverseSpd, 0);
                }
                else
                {
                    m_spd -= forceStopAccel * timeDelta;
                    m_spd = m_spd.ClampCopy(0, maxSpd);
                }

                if (m_spd == 0)
                {
                    // Completion reports true once, clears the barricade flag and leaves the coach
                    // in NO_INPUT.
                    if (m_onForcedStop != null)
                    {
                        m_onForcedStop(true);
                        m_onForcedStop = null;
                    }

                    m_isStoppingAtBarricade = false;
                    m_drivingMode = DrivingMode.NO_INPUT;
                }
            }
            else if (m_accelMult != 0)
            {
                if (m_fastTravelBoost)
                {
                    // The boost uses its own fixed acceleration instead of the curve-shaped one.
                    accel = fastTravelBoostAccel;
                }
                else
                {
                    accel *= accelCurve.Evaluate(m_accelRatio);
                }

                // When the throttle opposes the current motion, braking is at least as strong as
                // friction.
                if ((m_spd * m_accelMult) < 0)
                {
                    accel = Mathf.Max(accel, friction);
                }

                // Above the limit, for example after a GoToTarget ratio lowered maxSpd, speed is
                // eased down by at least friction rather than cut at once.
                if (m_spd > maxSpd)
                {
                    m_spd -= Mathf.Max(friction, accel * m_accelMult) * timeDelta;
                }
                else if (m_spd < -maxReverseSpd)
                {
                    m_spd += Mathf.Max(friction, accel * m_accelMult) * timeDelta;
                }
                else
                {
                    m_spd += accel * m_accelMult * timeDelta;
                    m_spd = MathUtils.ClampCopy(m_spd, -maxReverseSpd, maxSpd);
                    // The boost ends by itself once the clamp lands exactly on maxSpd.
                    if (m_fastTravelBoost && m_spd == maxSpd)
                    {
                        m_fastTravelBoost = false;
                    }
                }
            }
            else
            {
                // Zero throttle: friction pulls speed toward 0 from either side without
                // overshooting.
                if (m_spd < 0)
                {
                    m_spd += friction * timeDelta;
                    m_spd = m_spd.ClampCopy(-maxReverseSpd, 0);
                }
                else
                {
                    m_spd -= friction * timeDelta;
                    m_spd = Mathf.Max(0, m_spd);
                }
            }
        }


        /// <summary>
        /// Integrates m_turnSpd for one tick. A requested turn (m_turnMult nonzero) accelerates
        /// turn speed directly. Otherwise, when moving forward away from an intersection and
        /// outside the road's center safe zone, it steers toward the closest road tangent. In every
        /// other case friction decays turn speed to 0.
        /// </summary>
        public void UpdateTurnSpd(float timeDelta, Vector2 posXZ, Vector2 forwardXZ, Vector2 closestRoadPosXZ, Vector2 closestRoadTangentXZ,
            bool atIntersection, MovementVariables moveVars, float snapAccel, float snappedTurnMaxSpd, float deviationThreshold,
            float snapSafeZoneRatio, float fullSnapForceTime, AnimationCurve snapCurve)
        {
            m_snappingFaster = false;
            m_snapping = false;

            if (m_drivingMode == DrivingMode.PLAYER_INPUT)
            {
                if (m_disableTurning)
                {
                    m_turnMult = 0;
                }
                else
                {
                    // The axis is subtracted, so a positive Steering value gives a negative
                    // m_turnMult.
                    m_turnMult = m_mouseDrivingTurnMult - (InputSystemBhv.Instance).GetAxis("Steering");
                }
            }
            else if (m_drivingMode == DrivingMode.GO_TO_TARGET)
            {
                var targetDirection = m_targetPos.ToXZ() - posXZ;

                // Within about 0.32 units of the target, m_turnMult keeps its previous value.
                if (targetDirection.sqrMagnitude > 0.1f)
                {
                    var dotProduct = forwardXZ.normalized.Dot(targetDirection.normalized);

                    // When the coach is nearly facing the target it does not turn. Between the two
                    // dot thresholds it turns at full rate toward the target's side, with a
                    // clockwise target mapping to -1.
                    if (dotProduct > GO_TO_TARGET_TURN_MAX_DOT_PRODUCT)
                    {
                        m_turnMult = 0;
                    }
                    else if (dotProduct > GO_TO_TARGET_TURN_MIN_DOT_PRODUCT)
                    {
                        if (Vector2Utils.IsCW(forwardXZ, targetDirection))
                        {
                            m_turnMult = -1;
                        }
                        else
                        {
                            m_turnMult = 1;
                        }
                    }
                    else
                    {
                        // A target more than about 104 degrees off the heading (dot at or below
                        // -0.25) is treated as behind the coach.
                        Debug.LogError("StageCoach: Trying to drive to target that is behind coach so forcing stop");
                        // in the rare case when the direction is in the
                        // opposite direction then just stop.
                        m_turnMult = 0;
                        ForceStop(false);
                    }
                }
            }
            else
            {
                m_turnMult = 0;
            }

            if (m_turnMult != 0)
            {
                // Any requested turn restarts the snap deviation timer, so snapping ramps up from
                // zero after steering stops.
                m_timeSinceLastHeadingDeviation = 0;
                m_timeTurning = m_timeTurning + Time.deltaTime;
                var accel = moveVars.TurnAccel;

                if (MathUtils.IsDifferentSignThan(m_turnSpd, m_turnMult))
                {
                    // stopping, use friction
                    accel = Mathf.Max(accel, moveVars.TurnFriction);
                }

                // Turn speed changes by TurnAccel*m_turnMult per second and is capped at
                // ±TurnMaxSpd.
                m_turnSpd += accel * m_turnMult * timeDelta;
                m_turnSpd = m_turnSpd.ClampCopy(-moveVars.TurnMaxSpd, moveVars.TurnMaxSpd);
            }
            else
            {
                m_timeTurning = 0f;
                // Snapping only applies while moving forward.
                bool validMove = m_spd > 0;

                var distance = Vector2Utils.DistanceSqr(posXZ, closestRoadPosXZ);
                // The safe-zone radius is snapSafeZoneRatio times half the road size, compared as
                // a squared distance. With a ratio of 0.5, the coach is left alone within a
                // quarter road width of the closest road point.
                bool insideSafezone = distance < MathUtils.Squared((snapSafeZoneRatio * GameConstants.ROAD_SIZE * 0.5f));

                if (validMove && !atIntersection && (!insideSafezone))
                {
                    m_snapping = true;
                    m_snappingFaster = false;

                    var fullSpeedRatio = GetSnapRatio(fullSnapForceTime);

                    // accelMax uses the curve at the current deviation ratio, and accelMin looks
                    // two ticks further along it. Both are floored at 0.0001 because accelMin
                    // divides the stopping estimate below.
                    var accelMax = Mathf.Max(0.0001f, snapAccel * snapCurve.Evaluate(fullSpeedRatio));
                    var accelMin = Mathf.Max(0.0001f, snapAccel * snapCurve.Evaluate(((m_timeSinceLastHeadingDeviation + (timeDelta * 2f)) / fullSnapForceTime).Clamp01Copy()));

                    // This speed fraction from 0 to 1 scales how fast the deviation timer grows,
                    // so a slow coach ramps snap strength more slowly.
                    float moveRatio = (m_spd / moveVars.MaxSpd).AbsCopy().Clamp01Copy();

                    // get signed difference in heading
                    var angleBetween = forwardXZ.SignedAngleBetween(closestRoadTangentXZ);

                    // Projects how far the heading would still rotate if turn speed grew for two
                    // more ticks at accelMin and then braked at accelMin: half of speed times stop
                    // time, padded by two ticks. Example: |turnSpd| 30, accelMin 60 and timeDelta
                    // 0.02 give 32.4, then (0.54 + 0.04) * 32.4 * 0.5 ≈ 9.4.
                    var turnSpdIfFullyslowed = Mathf.Min(Mathf.Abs(m_turnSpd) + (accelMin * 2f * (timeDelta)), moveVars.TurnMaxSpd);
                    var turnAngleIfFullSlow = ((turnSpdIfFullyslowed / accelMin) + (timeDelta * 2f)) * (turnSpdIfFullyslowed) * (0.5f);

                    bool deviating = (angleBetween.AbsCopy() > deviationThreshold);

                    if (deviating)
                    {
                        m_timeSinceLastHeadingDeviation += (timeDelta * moveRatio);
                    }

                    var changeSpeedAmountSnap = accelMax * timeDelta;
                    var changeSpeedAmountFake = moveVars.TurnFriction * timeDelta;

                    m_projectedAngle = turnAngleIfFullSlow;
                    m_angleBetween = angleBetween;

                    var turnSpdPrior = m_turnSpd;

                    // Speeds up only if the projected angle falls short of 97.5% of the heading
                    // error. In the example a heading error of 12 (11.7 after scaling) needs more
                    // turn speed, while 9 does not, so braking begins and the heading settles on
                    // the tangent.
                    bool needSpeedUp = (turnAngleIfFullSlow < Mathf.Abs(angleBetween * 0.975f));
                    if (deviating && needSpeedUp)
                    {
                        var dirModify = angleBetween.NormalizedCopy();
                        m_snappingFaster = true;

                        // Turn speed pointing away from the road is reversed only at the
                        // TurnFriction rate; otherwise it grows at the snap rate.
                        if ((m_turnSpd * dirModify) < 0)
                        {
                            m_turnSpd += dirModify * changeSpeedAmountFake;
                        }
                        else
                        {
                            m_turnSpd += dirModify * changeSpeedAmountSnap;
                        }
                    }
                    else
                    {
                        // When not speeding up, turn speed is braked at the snap rate and set to 0
                        // if that step would flip its sign.
                        if (!m_turnSpd.IsEpsilonZero())
                        {
                            m_turnSpd -= m_turnSpd.NormalizedCopy() * changeSpeedAmountSnap;

                            if (m_turnSpd.IsDifferentSignThan(turnSpdPrior))
                            {
                                m_turnSpd = 0;
                            }
                        }
                    }

                    // Snapping turn speed has its own cap, separate from the TurnMaxSpd clamp
                    // applied below.
                    m_turnSpd = m_turnSpd.ClampCopy(-snappedTurnMaxSpd, snappedTurnMaxSpd);
                }
                else if (m_turnSpd < 0)
                {
                    m_turnSpd += moveVars.TurnFriction * timeDelta;
                    m_turnSpd = m_turnSpd.Min0Copy();
                }
                else if (m_turnSpd > 0)
                {
                    m_turnSpd -= moveVars.TurnFriction * timeDelta;
                    m_turnSpd = m_turnSpd.Max0Copy();
                }

                m_turnSpd = m_turnSpd.ClampCopy(-moveVars.TurnMaxSpd, moveVars.TurnMaxSpd);
            }
        }

        /// <summary>
        /// Switches to FORCE_STOP after reporting false to whichever target or earlier forced stop
        /// was pending. The new callback receives true from UpdateSpeed once speed reaches 0.
        /// </summary>
        public void ForceStop(bool isStoppingForBarricade, Action<bool> onForcedStop = null)
        {
            if (m_drivingMode == DrivingMode.GO_TO_TARGET && m_onReachedTarget != null)
            {
                m_onReachedTarget(false);
            }
            else if (m_drivingMode == DrivingMode.FORCE_STOP && m_onForcedStop != null)
            {
                m_onForcedStop(false);
            }

            m_drivingMode = DrivingMode.FORCE_STOP;
            m_onForcedStop = onForcedStop;
            m_isStoppingAtBarricade = isStoppingForBarricade;
        }

        /// <summary>
        /// Starts driving to targetPos, cancelling any pending forced stop or earlier target by
        /// reporting false to its callback. The ratios scale acceleration and top speed for this
        /// drive only, and the barricade flag is cleared.
        /// </summary>
        public void GoToTarget(Vector3 targetPos, bool stopOnArrival, Action<bool> onReachedTarget = null, float maxSpdRatio = 1f, float accelRatio = 1f)
        {
            if (m_drivingMode == DrivingMode.FORCE_STOP && m_onForcedStop != null)
            {
                m_onForcedStop(false);
            }
            else if (m_drivingMode == DrivingMode.GO_TO_TARGET && m_onReachedTarget != null)
            {
                m_onReachedTarget(false);
            }
            m_isStoppingAtBarricade = false;
            m_drivingMode = DrivingMode.GO_TO_TARGET;
            m_targetPos = targetPos;
            m_stopOnArrival = stopOnArrival;
            m_onReachedTarget = onReachedTarget;
            m_maxSpeedRatioWhileGotoTarget = maxSpdRatio;
            m_accelRatioWhileGotoTarget = accelRatio;
        }

        public void EnableInput(bool enable)
        {
            // Only toggles between NO_INPUT and PLAYER_INPUT, so it never interrupts a drive to a
            // target or a forced stop.
            if (enable)
            {
                if (m_drivingMode == DrivingMode.NO_INPUT)
                {
                    m_drivingMode = DrivingMode.PLAYER_INPUT;
                }
            }
            else
            {
                if (m_drivingMode == DrivingMode.PLAYER_INPUT)
                {
                    m_drivingMode = DrivingMode.NO_INPUT;
                }
            }
        }

        public void SetInputAlwaysMoveForward(bool inputAlwaysMoveForward)
        {
            m_inputAlwaysMoveForward = inputAlwaysMoveForward;
        }

        public bool GetAlwaysMoveForward()
        {
            return m_inputAlwaysMoveForward;
        }

        public void SetMouseDrivingTurnMult(float mouseDrivingTurnMult)
        {
            m_mouseDrivingTurnMult = mouseDrivingTurnMult;
        }
    }
}
