/*
 * Moves a horse-drawn coach one physics tick at a time. Each tick it finds nearby road points,
 * chooses a movement-variable set in priority order (intersection, speed requests, narration, fast
 * travel, base), and lets StageCoachInternalState update speed and turn speed. It then clamps
 * heading and position to the road and moves the rigidbody. The same tick passes speed and turn
 * blends to both HorseBhv instances and smooths the camera follow and look-at targets toward
 * weighted road positions. Callers nest intersection and narration counters with paired Enter/Exit
 * calls, cap speed per requester, and register delegates that can veto player input.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Code.Map;
using Assets.Code.Utils;
using Assets.Code.Inputs;
using Assets.Code.Options;
using System;
using Assets.Code.Game.Events;
using Assets.Code.Run;
using Assets.Code.Events;
using Assets.Code.Audio;
using Assets.Code.UI.Options;
using Assets.Code.UI.Events;
using Assets.Code.UI.Managers;
using Assets.Code.Audio.Narration;
using Assets.Code.Math;
using Assets.Code.Utils.Behaviors;

namespace Assets.Code.Game.StageCoach
{
    /// <summary>
    /// This behaviour handles:
    /// 1) stagecoach physics
    /// 2) getting input for how to move
    /// 3) when to apply Intersection Vs normal movement variables
    /// </summary>
    public class StageCoachVehicleControlBhv : MonoBehaviour, IVehicleControl, IGameModeExitStart
    {
        // inspector values

        //acceleration parameters
        [SerializeField] private Math.Range m_accelTime = new Math.Range(2f, 1f);
        /// <summary>
        /// The acceleration used each tick comes from m_accelRange at the run's torch percentage;
        /// m_accelTime is always read at 1 and passed to UpdateSpeed.
        /// </summary>
        [SerializeField] private Math.Range m_accelRange = new Math.Range(2f, 5f);
        [SerializeField] private float m_friction = 3f;
        [SerializeField] private float m_forceStopAccel = 10f;
        [SerializeField] private float m_maxReverseSpd = 5f;

        // turning
        [SerializeField] private float m_turnMaxSpd = 120f;
        /// <summary>
        /// Used twice: as the Move-axis magnitude above which the player counts as driving, and as
        /// the lowest fraction of m_maxSpd that SetNarrationMaxMoveSpd allows.
        /// </summary>
        private const float IS_DRIVING_ACCEL_THRESHOLD = 0.1f;
        /// <summary>
        /// World-space distance between this body and the coach rigidbody above which FixedUpdate
        /// asks MapMgrBhv to reset the stagecoach.
        /// </summary>
        private const float HORSE_COACH_DELTA_RESET_MAGNITUDE = 5f;

        [Header("Game Object Links")]
        [SerializeField] private Transform m_VisualEffectTransformPosition;
        [Header("Camera Movement Vars")]
        [SerializeField, Range(0.01f, 1f), Tooltip("The Weighed ratio for camera's follow weighed average. 1 will eliminate the weighed avg")] private float m_followErosionRatio = 0.2f;
        [SerializeField, Range(0.01f, 1f), Tooltip("The Weighed ratio for camera's look at weighed average. 1 will eliminate the weighed avg")] private float m_lookAtErosionRatio = 0.2f;
        [SerializeField, Range(0.01f, 1f), Tooltip("The Weighed ratio for camera's follow prediction between using the player's direction and using their position. 1 is fully position, 0 is fully angle")] private float m_distanceToAngleWeightedRatio = 0.25f;

        /// <summary>
        /// Fallback of GetMaxSpeed and the base of the narration speed clamp; FixedUpdate itself
        /// starts from m_baseMoveVars.MaxSpd.
        /// </summary>
        [SerializeField] private float m_maxSpd = 10f;
        /// <summary>
        /// Upper bound, in degrees per second, on the turn rate returned by ClampRotationToRoad,
        /// whether or not the road range clamps the turn.
        /// </summary>
        [SerializeField] private float m_clampedTurnMaxSpd = 120f;

        // narration panel stuff
        [SerializeField] private float m_narrationMaxSpd = 5f;

        [SerializeField] private Transform m_CameraFollowTarget;
        [SerializeField] private Transform m_CameraLookAtTarget;

        [Header("Course Correction Vars"), Tooltip("This is mostly a programmer value. Helps cut off minor road deviations from being considered interesections (particularly mesh point between 2 road segments)")]
        [SerializeField] private float m_divergingRoadThresholdAngle = 5f;
        [Tooltip("This overcompensates when forcing the horses back into the road when hitting the edge of a road")]
        [SerializeField] private float m_roadOverturn = 0.01f;
        [Tooltip("0 to 0.5 value which is used to squeeze horses within road (since SC has width)")]
        [SerializeField] private float m_maxDistFromRoad = 0.8f;
        [Tooltip("Angle where we start considering the SC out of alignment with road")]
        [SerializeField] private float m_snapDeviationThreshold = 2f;
        /// <summary>
        /// These snap values go straight into m_state.UpdateTurnSpd with the closest road tangent,
        /// so their meaning is defined there and not in this class.
        /// </summary>
        [SerializeField] private float m_fullSnapForceTime = 5f;
        [SerializeField] private float m_snapTurnAccel = 180;
        [SerializeField] private float m_snappedTurnMaxSpd = 120;
        [SerializeField] private float m_snapSafeZoneRatio = 0.2f;
        [SerializeField] private AnimationCurve m_snapForceCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        [SerializeField] private AnimationCurve m_edgeStiffnessCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        /// <summary>
        /// Sets the range of m_turnAnimTime to minus this value through plus this value; dividing
        /// by it maps that range to -1..1 before m_turnSpdBlendCurve is evaluated.
        /// </summary>
        [SerializeField] private float m_turnSpdFullBlendTime = 3f;
        [SerializeField] private AnimationCurve m_turnSpdBlendCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [SerializeField] private HorseBhv m_leftHorse;
        [SerializeField] private HorseBhv m_rightHorse;
        
        //Horses and coach accound for motion blur which can shake their position
        //This flag is part of a fix to prevent horses from attempting to find the ground
        //Because their root position doesn't know about the shake, 
        //if the virtual camera is too far away from that, the FindGround() Assert will fire 
        private bool m_hasUpdatedHorsePositionsAndTilts = false;

        [Header("Forward Movement Vars")]
        [SerializeField] private AnimationCurve m_accelCurve;

        [Header("Turning Movement Vars")]
        [SerializeField] private MovementVariables m_baseMoveVars;

        [Header("Intersection Movement Vars")]
        [SerializeField] private MovementVariables m_intersectionMoveVars;

        [Header("Narration Panel Movement Vars")]
        [SerializeField] private MovementVariables m_narrationPanelMoveVars;

        [Header("Fast Travel Movement Vars")]
        [SerializeField] private Math.Range m_fastTravelTriggerRatio;
        /// <summary>
        /// Fast travel can start only while the coach is within m_fastTravelTriggerRatio of the
        /// lane and moving at least this fast. Once active, it continues while progress is before
        /// m_maxFastTravelRatio and speed stays above half of m_fastTravelMoveVars.MaxSpd.
        /// </summary>
        [SerializeField] private float m_fastTravelMinSpeedToTrigger;
        [SerializeField] private float m_fastTravelBoostAccel;
        [SerializeField] private float m_maxFastTravelRatio;
        [SerializeField] private MovementVariables m_fastTravelMoveVars;

        /// <summary>
        /// Holds all speed, turn, target and force-stop state. GetInternalState and
        /// SetInternalState swap this reference, so every m_state call acts on whichever instance
        /// was set last.
        /// </summary>
        private StageCoachInternalState m_state = new StageCoachInternalState();

        /// <summary>
        /// Search radius for road points in GetDrivingRoadContext, taken in Awake as the distance
        /// between the two camera targets.
        /// </summary>
        private float m_lookAtDist = 10;

        int m_intersectionSelectedOptionIndex = -1;
        /// <summary>
        /// Checked by IsPlayerInputEnabled; a single delegate returning false blocks input.
        /// </summary>
        private List<CanDriveFunc> m_CanDriveDelegates = new List<CanDriveFunc>();
        private bool m_canUpdateCameraTargets = true;
        /// <summary>
        /// Rewritten every tick by Overwrite from the chosen movement set and the steering
        /// sensitivity, then passed to UpdateTurnSpd.
        /// </summary>
        private MovementVariables m_tempMovementVars = new MovementVariables();

        private static Rect RECT_IN_INTERSECTION_POSITION = new Rect(0f, 0f, 200f, 50f);

        [SerializeField] GameObject m_coachGObj;
        [SerializeField] GameObject m_horsesGObj;
        [SerializeField] GameObject m_torchStatesParent;

        /// <summary>
        /// The key is kept and passed to m_state.UpdateSpeed on every tick.
        /// </summary>
        public void SetInputBlockingControlReason(string locKey)
        {
            m_noInputReasonLocKey = locKey;
        }

        /// <summary>
        /// Counter rather than flag so overlapping intersection zones nest; intersection movement
        /// variables apply while it is above zero.
        /// </summary>
        public void EnterIntersectionSlowdown()
        {
            ++m_intersectionCount;
        }

        public void ExitIntersectionSlowdown()
        {
            --m_intersectionCount;
        }

        /// <summary>
        /// The counter lets overlapping panels nest. Force-forward starts on each entry that leaves
        /// the count positive.
        /// </summary>
        public void EnterNarrationPanel()
        {
            ++m_narrationPanelCount;
            if (m_narrationPanelCount > 0)
            {
                m_state.StartForceForward();
            }
        }

        public void ExitNarrationPanel()
        {
            // Force-forward stops only once every entered panel has exited, that is, when the
            // count reaches zero or below.
            --m_narrationPanelCount;
            if (m_narrationPanelCount <= 0)
            {
                m_state.StopForceForward();
            }
        }

        /// <summary>
        /// Looks up the wagon's torch parent lazily and caches it. The VariableAppearanceBhv is
        /// searched again on every read, and null is returned when no wagon or parent is found.
        /// </summary>
        public VariableAppearanceBhv TorchStates
        {
            get
            {
                if (m_torchStatesParent == null)
                {
                    WagonBhv wagon = m_coachGObj.GetComponentInChildren<WagonBhv>();
                    if (wagon != null)
                    {
                        m_torchStatesParent = wagon.GetTorchStatesParent();
                    }
                }
                if (m_torchStatesParent != null)
                {
                    return m_torchStatesParent.GetComponentInChildren<VariableAppearanceBhv>();
                }
                return null;
            }
        }

        /// <summary>
        /// These three transform properties return the assigned transform when there is one and
        /// this object's own transform otherwise, so callers never get null from an empty field.
        /// </summary>
        public Transform VisualEffectGraphTransform
        {
            get
            {
                if (m_VisualEffectTransformPosition != null)
                {
                    return m_VisualEffectTransformPosition;
                }

                return transform;
            }
        }

        public Transform CameraFollowTarget
        {
            get
            {
                if (m_CameraFollowTarget != null)
                {
                    return m_CameraFollowTarget;
                }

                return transform;
            }
        }

        public Transform CameraLookAtTarget
        {
            get
            {
                if (m_CameraLookAtTarget != null)
                {
                    return m_CameraLookAtTarget;
                }

                return transform;
            }
        }

        /// <summary>
        /// Explicit interface member that forwards to MonoBehaviour's gameObject.
        /// </summary>
        GameObject IVehicleControl.gameObject => base.gameObject;

        public GameObject GetHorsesGObj()
        {
            return m_horsesGObj;
        }

        public GameObject GetCoachGObj()
        {
            return m_coachGObj;
        }

        private Rigidbody m_coachRigidbody;
        /// <summary>
        /// Cached on first read from the coach object's children. OnStageCoachSkinChanged clears
        /// the cache, so the next read finds the new skin's rigidbody.
        /// </summary>
        public Rigidbody VehicleRigidbody
        {
            get
            {
                if (m_coachRigidbody == null && m_coachGObj != null)
                {
                    m_coachRigidbody = m_coachGObj.GetComponentInChildren<Rigidbody>();
                }
                return m_coachRigidbody;
            }
        }

        /// <summary>
        /// True while at least one narration panel is entered, whether or not narration audio is
        /// playing.
        /// </summary>
        public bool IsDrivingThroughNarrationPanel()
        {
            return m_narrationPanelCount > 0;
        }

        /// <summary>
        /// Retrieves the Stagecoach's internal state.
        /// This can be used in conjunction with SetInternalState() as a way to cache the stagecoach's driving parameters.
        /// This also means you can technically change the stagecoach behaviour in real-time by changing a different internal state.
        /// </summary>
        public object GetInternalState()
        {
            // Returns the live instance, so changes made through the returned object affect
            // driving straight away.
            return m_state;
        }

        /// <summary>
        /// Mannually sets the Stagecoach's internal state.
        /// This can be used in conjunction with GetInternalState() as a way to cache the stagecoach's driving parameters.
        /// This also means you can technically change the stagecoach behaviour in real-time by changing a different internal state.
        /// </summary>
        /// <param name="state"></param>
        public void SetInternalState(object state)
        {
            // The cast with as gives null for any object that is not a StageCoachInternalState,
            // and m_state then becomes null; pass only objects obtained from GetInternalState.
            StageCoachInternalState internalState = state as StageCoachInternalState;
            m_state = internalState;
        }

        /// <summary>
        /// Sets whether the FocusTargets (Camera look at and follow targets) should be updated
        /// </summary>
        /// <param name="canUpdateCameraTargets"></param>
        public void SetCanUpdateCameraTargets(bool canUpdateCameraTargets)
        {
            m_canUpdateCameraTargets = canUpdateCameraTargets;
            Debug.Log($"{nameof(StageCoachVehicleControlBhv)}:{nameof(SetCanUpdateCameraTargets)} {nameof(m_canUpdateCameraTargets)}:{canUpdateCameraTargets}", this);
        }

        /// <summary>
        /// Sets the speed that narration is driven (will be ignored during intersections)
        /// </summary>
        /// <param name="maxMoveSpd"></param>
        public void SetNarrationMaxMoveSpd(float maxMoveSpd)
        {
            // Keeps narration speed between 10% and 150% of m_maxSpd; for example, with m_maxSpd
            // 10, a request of 20 becomes 15 and a request of 0.5 becomes 1.
            m_narrationMaxSpd = Mathf.Clamp(maxMoveSpd, m_maxSpd * IS_DRIVING_ACCEL_THRESHOLD, m_maxSpd * 1.5f);
        }

        /// <summary>
        /// Sets the turn speed modification when using the mouse to steer
        /// </summary>
        /// <param name="mouseDrivingTurnMult"></param>
        public void SetMouseDrivingTurnMult(float mouseDrivingTurnMult)
        {
            m_state.SetMouseDrivingTurnMult(mouseDrivingTurnMult);
        }

        /// <summary>
        /// Sets whether stagecoach will be forced to continually move forward
        /// </summary>
        /// <param name="alwaysMoveForward"></param>
        public void SetInputAlwaysMoveForward(bool alwaysMoveForward)
        {
            m_state.SetInputAlwaysMoveForward(alwaysMoveForward);
        }

        public bool GetAlwaysMoveForward()
        {
            return m_state.GetAlwaysMoveForward();
        }

        /// <summary>
        /// Reads both camera targets directly, so they must be assigned. Their world Y heights
        /// become fixed offsets added back after smoothing. Their local positions are kept for
        /// ResetCameraTargets, and both weighted averages are seeded at the current target
        /// positions.
        /// </summary>
        void Awake()
        {
            m_body = GetComponent<Rigidbody>();
            m_lookAtDist = m_CameraLookAtTarget.position.Distance(m_CameraFollowTarget.position);

            m_camLookAtYOffset = Vector3.up * m_CameraLookAtTarget.position.y;
            m_camFollowYOffset = Vector3.up * m_CameraFollowTarget.position.y;
            m_camFollowInitLocalPosition = m_CameraFollowTarget.localPosition;
            m_camLookAtInitLocalPosition = m_CameraLookAtTarget.localPosition;

            m_followWeighedAvg = new WeighedAvg<Vector3>(m_CameraFollowTarget.position, m_followErosionRatio);
            m_lookAtWeighedAvg = new WeighedAvg<Vector3>(m_CameraLookAtTarget.position, m_lookAtErosionRatio);
            m_cameraTargetsUpdatedLastFrame = false;
        }

        void Start()
        {
            AddListeners();

            // Pushes pending transform changes to the physics scene so the first FixedUpdate's
            // rigidbody moves start from current positions.
            UnityEngine.Physics.SyncTransforms();
        }

        private void OnDestroy()
        {
            RemoveListeners();
        }

        private void AddListeners()
        {
            EventManager.AddListener<EventStageCoachSkinChanged>(OnStageCoachSkinChanged);
            EventManager.AddListener<EventActiveInputDeviceChanged>(OnEventActiveInputDeviceChanged);
        }

        private void RemoveListeners()
        {
            EventManager.RemoveListener<EventStageCoachSkinChanged>(OnStageCoachSkinChanged);
            EventManager.RemoveListener<EventActiveInputDeviceChanged>(OnEventActiveInputDeviceChanged);
        }

        private void OnStageCoachSkinChanged(EventStageCoachSkinChanged stageCoachSkinChangedEvent)
        {
            // Clears only the cache; VehicleRigidbody fetches the new skin's rigidbody on its next
            // read.
            m_coachRigidbody = null;
        }

        private void OnEventActiveInputDeviceChanged(EventActiveInputDeviceChanged obj)
        {
            // When the input device changes while the driving input blocker is shown, the coach is
            // force-stopped; false means the stop is not for a barricade.
            if(SingletonMonoBehaviour<CommonUiBhv>.Instance.IsDrivingInputBlockerActive)
            {
                ForceStop(false);
            }
        }

        public void OnGameModeExitStart(GameModeType exitingGameMode)
        {
            // Leaving a game mode always turns off forced forward input so it does not carry over.
            m_state.SetInputAlwaysMoveForward(false);
        }

        /// <summary>
        /// Runs the whole driving tick. The road context, speed and turn are computed before
        /// movement. Movement is applied only when speed is nonzero, while horse animation and
        /// camera targets update every driving tick.
        /// </summary>
        void FixedUpdate()
        {
            // Nothing moves unless the map manager exists and reports the driving state.
            if (SingletonMonoBehaviour<MapMgrBhv>.Instance != null && SingletonMonoBehaviour<MapMgrBhv>.Instance.IsInDrivingState())
            {
                // Input is re-enabled or disabled every tick from the CanDrive delegates, so a
                // delegate's answer takes effect on the next physics step.
                m_state.EnableInput(IsPlayerInputEnabled);

                float deltaTime = Time.fixedDeltaTime;
                // Editor preference that scales the simulation step; it scales deltaTime for
                // speed, turning and movement, but not the horse turn-animation timer further
                // down.
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.FAST_DRIVING))
                {
                    deltaTime *= TextBasedEditorPrefs.GetFloat(TextBasedEditorPrefsBaseType.FAST_DRIVING_MULTIPLIER);
                }
                Transform currTransform = transform;
                Vector3 currPos = currTransform.position;
                Vector2 currPos2D = currPos.ToXZ();
                Vector2 currHeading = currTransform.forward.ToXZ();

                // Found once per tick and shared by turn clamping, position clamping and camera
                // weighting below.
                DrivingRoadContext roadContext = GetDrivingRoadContext(currPos);
                // With no road point there is nothing to clamp to; the tick ends whether or not
                // the reset is accepted.
                if (!roadContext.HasClosestRoad())
                {
                    if (SingletonMonoBehaviour<MapMgrBhv>.Instance.TryResetStagecoach())
                    {
                        Debug.LogError("Could not find a road at position " + currPos + " either Tiles are missing roads, floor colliders or we reloaded in the middle of nowhere");
                        return;
                    }
                    return;
                }

                // The non-short-circuit & makes both horses update even when the left one fails.
                // The flag then keeps later failures from causing resets once any tick has fully
                // succeeded.
                if (m_leftHorse.UpdatePositionAndTilt() 
                    & m_rightHorse.UpdatePositionAndTilt())
                {
                    //If we can update the position and the tilt of the horses, do the following, if not we can reset back to a valid state
                    m_hasUpdatedHorsePositionsAndTilts = true;
                }
                else if (!m_hasUpdatedHorsePositionsAndTilts)
                {
                    if (SingletonMonoBehaviour<MapMgrBhv>.Instance.TryResetStagecoach())
                    {
                        Debug.LogError("Could not find ground for horses " + currPos + " either Tiles are missing roads, floor colliders or we reloaded in the middle of nowhere");
                        return;
                    }
                }

                // Compares against the cached coach rigidbody field, so this check runs only after
                // VehicleRigidbody has been read since the last skin change.
                if (m_body != null
                    && m_coachRigidbody != null)
                {
                    Vector3 currDiff = m_body.transform.position - m_coachRigidbody.transform.position;
                    float currDiffMag = currDiff.magnitude;
                    if (currDiffMag > HORSE_COACH_DELTA_RESET_MAGNITUDE)
                    {
                        if (SingletonMonoBehaviour<MapMgrBhv>.Instance.TryResetStagecoach())
                        {
                            Debug.LogError("Horses are too far away [" + currDiffMag + "] from coach, resetting coach");
                            return;
                        }
                    }
                }
                // The previous tick's fast-travel state is kept so that start and stop events fire
                // only on a change; the flag is cleared and set again below only if fast travel
                // still applies.
                bool wasFastTravelling = m_canFastTravel;
                m_canFastTravel = false;

                float maxSpd = m_baseMoveVars.MaxSpd;

                MovementVariables moveVars = m_baseMoveVars;
                // Priority order: intersections override everything. Otherwise the
                // highest-priority speed request caps speed while keeping base variables, then
                // narration applies only while narration audio plays, then fast travel.
                if (m_intersectionCount > 0)
                {
                    moveVars = m_intersectionMoveVars;
                    maxSpd = moveVars.MaxSpd;
                }
                else
                {
                    if (m_speedAdjustmentRequests.Count > 0)
                    {
                        // The list is kept sorted by ascending priority, so the last entry is the
                        // highest priority and its cap wins.
                        maxSpd = m_speedAdjustmentRequests[m_speedAdjustmentRequests.Count - 1].MaxSpeed;
                    }
                    else if (m_narrationPanelCount > 0 && SingletonMonoBehaviour<NarrationMgr>.Instance.IsPlaying)
                    {
                        moveVars = m_narrationPanelMoveVars;
                        maxSpd = m_narrationMaxSpd;
                    }
                    else if (CanFastTravel(wasFastTravelling))
                    {
                        // Setting m_fastTravelledSinceLastNode makes the once-per-encounter
                        // trigger unavailable until the lane progress reaches a node again.
                        m_canFastTravel = true;
                        m_fastTravelledSinceLastNode = true;
                        moveVars = m_fastTravelMoveVars;
                        maxSpd = moveVars.MaxSpd;
                        
                        // Event and boost fire only on the tick fast travel starts, not on every
                        // tick it continues.
                        if(!wasFastTravelling)
                        {
                            EventFastTravelChanged.Trigger(true);

                            m_state.StartFastTravelBoost();
                        }
                    }
                }

                // Covers every way of leaving fast travel, including an intersection or a speed
                // request taking priority.
                if (wasFastTravelling && !m_canFastTravel)
                {
                    EventFastTravelChanged.Trigger(false);
                    m_state.StopFastTravelBoost();
                }
                var progress = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetProgress();
                // Reaching a node resets the once-per-encounter allowance used by CanFastTravel.
                if (progress.IsAtNode())
                {
                    m_fastTravelledSinceLastNode = false;
                }
                
                // The profile option gives steering sensitivity unless an editor preference
                // overrides it; the value is folded into the temporary movement variables.
                float currSteeringSensitivity = OptionsGame.Instance.ProfileOptions.GetFloatValue(OptionsValue.STEERING_SENSITIVITY);
                if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OVERRIDE_OPTIONS))
                {
                    currSteeringSensitivity = TextBasedEditorPrefs.GetFloat(TextBasedEditorPrefsBaseType.OPTIONS_STEERING_SENSITIVITY);
                }

                m_tempMovementVars.Overwrite(moveVars, currSteeringSensitivity);

                // More torch gives a value from further along m_accelRange; for example, with the
                // default 2 to 5 range a full torch reads the high end.
                float torchPercent = SingletonMonoBehaviour<RunBhv>.Instance.RunValues.GetPercentage(RunValueType.TORCH);
                float accel = m_accelRange.GetValue(torchPercent);

                Vector2 closestRoadPos = roadContext.m_closestRoadPoint.m_pos.ToXZ();
                Vector2 closestRoadTangeant = roadContext.m_closestRoadPoint.m_tangeant.ToXZ();
                // Input counts as enabled only while the UI's driving input blocker is not active;
                // the stop flag is true only when the blocker is active and is also marked to stop
                // driving.
                bool moveInputsEnabled = !SingletonMonoBehaviour<CommonUiBhv>.Instance.IsDrivingInputBlockerActive;

                bool drivingInputBlockerActive = !moveInputsEnabled && SingletonMonoBehaviour<CommonUiBhv>.Instance.IsDrivingStopIfInputBlockerActive;
                // Speed is updated before turn speed because the turn below is scaled by the speed
                // ratio taken from the new speed.
                m_state.UpdateSpeed(deltaTime, currPos2D, m_accelCurve, accel, m_friction, m_forceStopAccel, m_fastTravelBoostAccel, m_accelTime.GetValue(1f), m_maxReverseSpd, maxSpd, moveInputsEnabled, drivingInputBlockerActive, m_noInputReasonLocKey);
                // Turn speed is steered toward the closest road point and tangent, with snapping
                // tuned by the snap settings and the intersection flag from the road context.
                m_state.UpdateTurnSpd(deltaTime, 
                                     currPos2D, 
                                     currHeading, 
                                     closestRoadPos, 
                                     closestRoadTangeant, 
                                     roadContext.m_inIntersection, 
                                     m_tempMovementVars, 
                                     m_snapTurnAccel, 
                                     m_snappedTurnMaxSpd, 
                                     m_snapDeviationThreshold, 
                                     m_snapSafeZoneRatio, 
                                     m_fullSnapForceTime, 
                                     m_snapForceCurve);

                //Ease the speed of turning off the horse
                float turnSpeed = m_state.GetTurnSpeed() * MathUtils.AbsCopy(GetSpeedRatio());

                // The turn rate is limited so the new heading stays inside the road's allowed
                // angle range and never exceeds m_clampedTurnMaxSpd.
                float clampedTurn = ClampRotationToRoad(deltaTime, currHeading, turnSpeed, roadContext.m_range, m_clampedTurnMaxSpd);

                var spd = m_state.GetSpeed();
                // A stopped coach skips position and rotation updates entirely, so the clamped
                // turn is only applied while moving.
                if (spd != 0)
                {
                    float distMoved = spd * deltaTime;

                    // While heading to a forced target, the state gives the heading and may
                    // shorten distMoved through ref, for example so the coach does not overshoot
                    // the target.
                    var isGoingToTarget = m_state.IsGoingToTarget();
                    if(isGoingToTarget)
                    {
                        currHeading = m_state.AdvanceTowardsTarget(currPos2D, ref distMoved);
                    }
                    // Moves along the current heading in the XZ plane; the rigidbody rotation
                    // below uses clampedTurn, so position uses the old heading and rotation
                    // catches up in the same step.
                    currPos2D += currHeading * distMoved;

                    // compute y offset (for horses to be at the right level)
                    currPos = currPos2D.ToX0Y();
                    // The height is the mean of the two horses' heights, and the XZ position is
                    // clamped afterwards so the height is kept.
                    currPos.y = (m_leftHorse.transform.position.y + m_rightHorse.transform.position.y) * 0.5f;

                    // force stagecoach within the course
                    currPos = ClampPosToRoad(currPos, roadContext);

                    // compute turning
                    Quaternion bodyRotation = currTransform.rotation;
                    // Rotates about the downward axis, so a positive turn value turns the opposite
                    // way to a positive rotation about Vector3.up.
                    bodyRotation = Quaternion.AngleAxis(clampedTurn * deltaTime, Vector3.down) * bodyRotation;

                    // apply forces
                    m_body.MovePosition(currPos);
                    // MovePosition and MoveRotation are used so the rigidbody interpolates toward
                    // the pose.
                    m_body.MoveRotation(bodyRotation);
                }

                //Provide HorseBhv with turning input
                float turnRatio = GetTurnSpeedRatio();
                // m_turnAnimTime moves toward the sign of the turn ratio and decays toward zero
                // when there is no turn. Inside FixedUpdate, Time.deltaTime returns the fixed
                // step, so the fast-driving multiplier does not change this timer.
                if (turnRatio < 0.0f)
                {
                    m_turnAnimTime = Mathf.Max(m_turnAnimTime - Time.deltaTime, -m_turnSpdFullBlendTime);
                }
                else if (turnRatio > 0.0f)
                {
                    m_turnAnimTime = Mathf.Min(m_turnAnimTime + Time.deltaTime, m_turnSpdFullBlendTime);
                }
                else if (m_turnAnimTime < 0f)
                {
                    m_turnAnimTime = Mathf.Min(m_turnAnimTime + Time.deltaTime, 0.0f);
                }
                else
                {
                    m_turnAnimTime = Mathf.Max(m_turnAnimTime - Time.deltaTime, 0.0f);
                }

                // With the default 3-second blend, turning fully one way for 1.5 seconds gives an
                // input of 0.5 to the blend curve.
                float turnSpdRatio = m_turnSpdBlendCurve.Evaluate(m_turnAnimTime / m_turnSpdFullBlendTime);
                m_leftHorse.SetTurnSpdRatio(turnSpdRatio);
                m_rightHorse.SetTurnSpdRatio(turnSpdRatio);

                //Update speed animation values
                float horseSpdRatio = GetSpeedRatio();
                // Both horses get the same 0 to 1 speed ratio; negative speeds give 0 because
                // GetSpeedRatio clamps to 0..1.
                m_leftHorse.SetSpeedRatio(horseSpdRatio);
                m_rightHorse.SetSpeedRatio(horseSpdRatio);

                //Update camera focus targets
                if (m_canUpdateCameraTargets)
                {
                    // Camera targets follow the road only while the editor preference is on.
                    // Turning it off after following resets the targets once to their local start
                    // positions.
                    if (TextBasedEditorPrefsBaseType.CAMERA_FOLLOWS_ROAD.GetValue())
                    {
                        m_cameraFollowedRoads = true;

                        Vector2 playerForward2D = (m_body.rotation * Vector3.forward).ToXZ();

                        Vector3 newFollowDesiredPos = GetWeighedAvgFollow(currPos, playerForward2D, roadContext);
                        Vector3 newLookAtDesiredPos = GetWeighedAvgLookAt(currPos, playerForward2D, roadContext);

                        // The first update after a pause snaps both averages to the new positions
                        // instead of blending from stale values.
                        if (!m_cameraTargetsUpdatedLastFrame)
                        {
                            m_followWeighedAvg.SetValue(newFollowDesiredPos);
                            m_lookAtWeighedAvg.SetValue(newLookAtDesiredPos);
                        }
                        else
                        {
                            m_followWeighedAvg.AddValue(newFollowDesiredPos);
                            m_lookAtWeighedAvg.AddValue(newLookAtDesiredPos);
                        }

                        // The stored Y heights are added back after averaging, and the follow
                        // target can be pushed along the road tangent by m_followZOffset.
                        Vector3 averageFollowPos = m_followWeighedAvg.GetAverage() + m_camFollowYOffset 
                            + m_followZOffset * roadContext.m_closestRoadPoint.m_tangeant;
                        Vector3 averageLookAtPos = m_lookAtWeighedAvg.GetAverage() + m_camLookAtYOffset;

                        m_CameraFollowTarget.position = averageFollowPos;
                        m_CameraLookAtTarget.position = averageLookAtPos;
                        m_cameraTargetsUpdatedLastFrame = true;
                    }
                    else if (m_cameraFollowedRoads)
                    {
                        m_cameraFollowedRoads = false;
                        m_cameraTargetsUpdatedLastFrame = false;

                        ResetCameraTargets();
                    }
                }
                else
                {
                    // Clearing the flag here makes the next allowed update snap instead of blend.
                    m_cameraTargetsUpdatedLastFrame = false;
                }
            }
        }

        /// <summary>
        /// Decides whether fast travel applies this tick; an ongoing fast travel uses looser
        /// continue rules than a new start does.
        /// </summary>
        private bool CanFastTravel(bool isFastTravelling)
        {
            /// Block Fast Travel during Narration panel
            if (IsDrivingThroughNarrationPanel()) { return false; }

            /// Block Fast Travel in Inkfire valley
            if (AudioConditionUtils.IsDrivingInValley && RoadMaterialUtils.InInkfireTile) { return false; }

            MapMgrBhv mapMgr = SingletonMonoBehaviour<MapMgrBhv>.Instance;
            if (mapMgr == null) { return false; }

            /// fast travel in area between encounters
            if (isFastTravelling)
            {
                // Once active, fast travel continues while lane progress is before
                // m_maxFastTravelRatio and speed stays above half the fast-travel cap; for
                // example, with a cap of 20 it ends once speed drops to 10.
                return mapMgr.GetProgress().IsBeforeRatioOfLane(m_maxFastTravelRatio) && m_state.GetSpeed() > m_fastTravelMoveVars.MaxSpd * 0.5f;
            }
            
            /// Trigger Lambo once per Encounter, driving from narration balloon open point.
            if (m_fastTravelledSinceLastNode == false) 
            {
                // A new start needs the once-per-encounter allowance, progress inside the trigger
                // ratio range, and at least the minimum trigger speed.
                if (mapMgr.GetProgress().IsWithinRatioRangeOfLane(m_fastTravelTriggerRatio))
                {
                    return m_state.GetSpeed() >= m_fastTravelMinSpeedToTrigger;
                }
            }

            return false;
        }

        /// <summary>
        /// Blends two projected road positions with weights based on the angle between the forward
        /// direction and the direction to each projection. The 0.01 floor keeps every weight term
        /// above zero. Weights are 1 minus each angle over their sum; for angles 10 and 30, the sum
        /// is 40 and the weights are 0.75 and 0.25.
        /// </summary>
        private Vector3 GetWeighedAvgLookAt(Vector3 pos, Vector2 forward2D, DrivingRoadContext roadContext)
        {
            var newPos = new Vector3();

            List<float> inverseAngles = new List<float>();
            foreach (Vector3 closePos in roadContext.m_closeRoadProjections)
            {
                inverseAngles.Add(0.01f + Mathf.Abs(Assets.Code.Math.Vector2Utils.AngleBetween((closePos - pos).ToXZ(), forward2D)));
            }
            int bestIndex = 0;
            int secondBestIndex = 0;
            for (int i = 1; i < inverseAngles.Count; i++)
            {
                if (inverseAngles[i] < inverseAngles[bestIndex])
                {
                    secondBestIndex = bestIndex;
                    bestIndex = i;
                    continue;
                }

                if (inverseAngles[i] < inverseAngles[secondBestIndex])
                {
                    secondBestIndex = i;
                }
            }
            float ratio = inverseAngles[bestIndex] + inverseAngles[secondBestIndex];

            // The two weights always add to 1, and when both indices are the same point the result
            // is that point with weights 0.5 and 0.5.
            newPos += roadContext.m_closeRoadProjections[bestIndex] * (1f - inverseAngles[bestIndex] / ratio);
            newPos += roadContext.m_closeRoadProjections[secondBestIndex] * (1f - inverseAngles[secondBestIndex] / ratio);

            return newPos;
        }

        /// <summary>
        /// Blends the two road points nearest in XZ distance. Each point's weight mixes a distance
        /// share and a tangent-angle share, and the starting second index is 1 when at least two
        /// points exist.
        /// </summary>
        private Vector3 GetWeighedAvgFollow(Vector3 pos, Vector2 forward2D, DrivingRoadContext rotationRangeInfo)
        {
            var newPos = new Vector3();

            List<float> distances = new List<float>();
            List<float> inverseAngles = new List<float>();
            foreach (RoadPointInfo roadPoint in rotationRangeInfo.m_closeRoadPoints)
            {
                distances.Add(0.0001f + (roadPoint.m_pos - pos).ToXZ().magnitude);
                inverseAngles.Add(0.0001f + Mathf.Abs(Assets.Code.Math.Vector2Utils.AngleBetween(roadPoint.m_tangeant.ToXZ(), forward2D)));
            }

            int bestIndex = 0;
            int secondBestIndex = Mathf.Min(1, distances.Count - 1);
            for (int i = 1; i < distances.Count; i++)
            {
                if (distances[i] < distances[bestIndex])
                {
                    secondBestIndex = bestIndex;
                    bestIndex = i;
                    continue;
                }

                if (distances[i] < distances[secondBestIndex])
                {
                    secondBestIndex = i;
                }
            }
            float distanceRatio = distances[bestIndex] + distances[secondBestIndex];
            float angleRatio = inverseAngles[bestIndex] + inverseAngles[secondBestIndex];

            // m_distanceToAngleWeightedRatio multiplies the distance shares and its complement
            // multiplies the angle shares, so a value of 1 weights by position alone, as the
            // tooltip says.
            float angleWeight = m_distanceToAngleWeightedRatio;
            float distWeight = 1f - angleWeight;
            float bestDistWeight = 1f - distances[bestIndex] / distanceRatio;
            float bestAngleWeight = 1f - inverseAngles[bestIndex] / angleRatio;
            float secondBestDistWeight = 1f - distances[secondBestIndex] / distanceRatio;
            float secondBestAngleWeight = 1f - inverseAngles[secondBestIndex] / angleRatio;

            // For distances 2 and 6 (shares 0.75 and 0.25), equal angles (0.5 each) and a ratio of
            // 0.25: 0.25*0.75+0.75*0.5 = 0.5625 and 0.25*0.25+0.75*0.5 = 0.4375, which add to 1.
            newPos += rotationRangeInfo.m_closeRoadPoints[bestIndex].m_pos * ((angleWeight * (bestDistWeight)) + (distWeight * (bestAngleWeight)));
            newPos += rotationRangeInfo.m_closeRoadPoints[secondBestIndex].m_pos * ((angleWeight * (secondBestDistWeight)) + (distWeight * (secondBestAngleWeight)));
            return newPos;
        }

        /// <summary>
        /// Keeps the coach within a radius of the closest road point in XZ only. The radius is
        /// m_maxDistFromRoad times ROAD_SIZE times that point's road width; without a closest
        /// point, the target itself is the centre and nothing is clamped.
        /// </summary>
        private Vector3 ClampPosToRoad(Vector3 targetPos, DrivingRoadContext rotationRangeInfo)
        {
            Vector3 closestRoadPos = targetPos;
            float roadSizeOffset = m_maxDistFromRoad * GameConstants.ROAD_SIZE;
            if (rotationRangeInfo.HasClosestRoad())
            {
                closestRoadPos = rotationRangeInfo.m_closestRoadPoint.m_pos;
                roadSizeOffset *= rotationRangeInfo.m_closestRoadPoint.m_roadWidth;
            }

            //Clamp the position to not be off road (bc doing it via physics is too finicky)
            Vector2 targetPos2D = targetPos.ToXZ();
            Vector2 closestPos2D = closestRoadPos.ToXZ();
            Vector2 clampVector = targetPos2D - closestPos2D;
            // A point farther than the radius is pulled back along the same direction onto the
            // circle; for example, with a radius of 8, a point 12 away ends 8 away.
            if (clampVector.magnitude > roadSizeOffset)
            {
                clampVector.Normalize();
                targetPos2D = closestPos2D + clampVector * roadSizeOffset;
            }

            targetPos.x = targetPos2D.x;
            targetPos.z = targetPos2D.y;

            return targetPos;
        }

        /// <summary>
        /// Returns a turn rate in degrees per second. Adding 360 puts the heading in the same frame
        /// as the ranges from GetRoadRotationRange, which add 360 to the road angle.
        /// </summary>
        private float ClampRotationToRoad(float deltaTime, Vector2 dir2D, float turningSpeed, Math.Range positiveRotationRange, float maxTurnSpd)
        {
            float angle = dir2D.GetAngle() + 360f;
            float newAngle = angle + turningSpeed * deltaTime;

            //If my rotation is within the target rotation, don't clamp
            if (positiveRotationRange.IsInRange(newAngle))
            {
                return turningSpeed.ClampCopy(-maxTurnSpd, maxTurnSpd);
            }

            // Out of range, the rate is the one that lands exactly on the range edge; for example,
            // angle 400, range 370..410, rate 100 and dt 0.2 give 420, clamped to 410, so
            // (410-400)/0.2 = 50.
            return ((positiveRotationRange.Clamp(newAngle) - angle).ClampedAngle() / deltaTime).ClampCopy(-maxTurnSpd, maxTurnSpd);
        }

        /// <summary>
        /// Collects nearby road points and merges the allowed heading ranges of every point within
        /// m_maxDistFromRoad*ROAD_SIZE. It flags an intersection when tangents diverge and keeps
        /// the closest point for clamping.
        /// </summary>
        private DrivingRoadContext GetDrivingRoadContext(Vector3 currPos)
        {
            // Seeded with min at float.MaxValue and max at float.MinValue; if no road ranges are
            // merged, it stays that way.
            Math.Range range = new Math.Range(float.MaxValue, float.MinValue);
            RoadPointInfo closestPoint = null;
            bool inIntersection = false;
            float closestDistSqr = float.MaxValue;
            float closestDistSqrNormalized = float.MaxValue;
            float maxDistFromRoadSqrInRoadWidth = MathUtils.Squared(GameConstants.ROAD_SIZE * .5f);
            int nbDistToOptimize = 0;
            if (MapUtils.TryGetNearPointsAndProjectionsOnPaths(currPos, m_lookAtDist, out List<RoadPointInfo> closePoints, out List<Vector3> closeRoadProjections))
            {
                foreach (RoadPointInfo pointOnCurve in closePoints)
                {
                    float distSqr = (pointOnCurve.m_pos).DistanceSqr(currPos);
                    // Distance squared over half the road size squared; its square root is the
                    // distance in half-road widths. For example, with half size 5, distance 4
                    // gives 16/25 = 0.64 and a root of 0.8 for the stiffness curve.
                    float distSqrInRoadWidth = distSqr / maxDistFromRoadSqrInRoadWidth;
                    if (distSqr < MathUtils.Squared(m_maxDistFromRoad * GameConstants.ROAD_SIZE))
                    {
                        nbDistToOptimize += 1;
                        range.MergeWith(GetRoadRotationRange(currPos,
                                                             pointOnCurve,
                                                             m_edgeStiffnessCurve.Evaluate(distSqrInRoadWidth.Sqrt())));
                        // Compared against the closest point found so far in the loop; a tangent
                        // more than m_divergingRoadThresholdAngle away from it marks an
                        // intersection.
                        if (closestPoint != null && closestPoint.GetAngleBetween2DTangents(pointOnCurve) > m_divergingRoadThresholdAngle)
                        {
                            inIntersection = true;
                        }
                    }

                    if (distSqr < closestDistSqr)
                    {
                        closestDistSqr = distSqr;
                        closestDistSqrNormalized = distSqrInRoadWidth.Clamp01Copy();
                        closestPoint = pointOnCurve;
                    }
                }

                // When no point is close enough, the closest one alone defines the range. When the
                // search found no points, a full -180..180 range and a made-up point at the coach
                // with its forward direction are used.
                if (nbDistToOptimize == 0)
                {
                    if (closestPoint != null)
                    {
                        range.MergeWith(GetRoadRotationRange(currPos,
                                                            closestPoint,
                                                            m_edgeStiffnessCurve.Evaluate(closestDistSqrNormalized.Sqrt())));
                    }
                    else
                    {
                        Debug.LogError($"Couldn't find a nearby RoadSegment at position {currPos}");
                        range = new Math.Range(-180f, 180f);

                        //Default to any point available
                        closestPoint = new RoadPointInfo(currPos, transform.forward, 1f);
                    }
                }
            }

            return new DrivingRoadContext(range, inIntersection, closestPoint, closePoints, closeRoadProjections);
        }

        /// <summary>
        /// Pairs of positions and tangents are removed when both match an earlier pair. Removing by
        /// swapping with the last element brings a new element to index j, so j only advances when
        /// nothing was removed.
        /// </summary>
        private void RemoveDuplicates(List<Vector3> closePositions, List<Vector3> closeTangents)
        {
            int count = closePositions.Count;
            for (int i = 0; i < count; i++)
            {
                Vector3 position = closePositions[i];
                Vector3 tangent = closeTangents[i];
                int j = i + 1;
                while (j < count)
                {
                    if (closePositions[j] == position && closeTangents[j] == tangent)
                    {
                        ListUtils.RemoveAtWithLastSwap(closePositions, j);
                        ListUtils.RemoveAtWithLastSwap(closeTangents, j);
                        count--;
                    }
                    else
                    {
                        j++;
                    }
                }
            }
        }

        private void ResetCameraTargets()
        {
            m_CameraFollowTarget.localPosition = m_camFollowInitLocalPosition;
            m_CameraLookAtTarget.localPosition = m_camLookAtInitLocalPosition;
        }

        /// <summary>
        /// Builds the allowed heading range around the road tangent from the maximum steering angle
        /// option. The limit on the side pointing away from the road is scaled down by the edge
        /// stiffness.
        /// </summary>
        private Math.Range GetRoadRotationRange(Vector3 pos, RoadPointInfo closestPoint, float correctionStiffness)
        {
            float maxSteeringAngle = OptionsGame.Instance.ProfileOptions.GetFloatValue(OptionsValue.MAX_STEERING_ANGLE);
            if (TextBasedEditorPrefs.GetBool(TextBasedEditorPrefsBaseType.OVERRIDE_OPTIONS))
            {
                maxSteeringAngle = TextBasedEditorPrefs.GetFloat(TextBasedEditorPrefsBaseType.OPTIONS_MAX_STEERING_ANGLE);
            }

            Math.Range rotationRange = new Math.Range(-maxSteeringAngle, maxSteeringAngle);
            Vector2 roadTangent2D = closestPoint.m_tangeant.ToXZ();
            float roadAngle = roadTangent2D.GetAngle() + 360f;

            //Stiffen the side pointing away from the road
            float edgeCorrection = 1f - correctionStiffness * (1f + m_roadOverturn);
            // The side is chosen by whether the offset from the road point is clockwise of the
            // tangent, so only the limit that would steer further off the road is reduced.
            if (Vector2Utils.IsCW((pos - closestPoint.m_pos).ToXZ(), roadTangent2D))
            {
                rotationRange.m_max *= edgeCorrection;
            }
            else
            {
                rotationRange.m_min *= edgeCorrection;
            }

            // The offset of the road angle plus 360 makes the range absolute and in the same frame
            // as ClampRotationToRoad's heading.
            rotationRange.m_min += roadAngle;
            rotationRange.m_max += roadAngle;
            return rotationRange;
        }

        /// <summary>
        /// Editor drawing of the current road context. It calls GetDrivingRoadContext, so it can
        /// log the same missing-road error outside play.
        /// </summary>
        void OnDrawGizmos()
        {
            if (enabled
                && gameObject.activeInHierarchy
                && !gameObject.IsGameObjectInPrefabEditingScene())
            {
                DrivingRoadContext drivingRoadContext = GetDrivingRoadContext(transform.position);

                Vector3 position = transform.position;
                Vector3 forward = transform.forward;

                // Draw forward rotation range min and max
                Gizmos.color = Color.red;
                // The range values include the 360 offset, which gives the same direction when
                // used as a polar angle.
                position.DrawArrow(  Vector2Utils.CreatePolar(drivingRoadContext.m_range.m_min, 5.0f).ToX0Y(), 0.25f, 20f, 8);
                position.DrawArrow(  Vector2Utils.CreatePolar(drivingRoadContext.m_range.m_max, 5.0f).ToX0Y(), 0.25f, 20f, 8);

                // Draw current forward
                Gizmos.color = Color.white;
                position.DrawArrow(forward * 5.0f, 0.25f, 20f, 8);

                // Draw closest road point tangeant
                Gizmos.color = drivingRoadContext.m_inIntersection ? Color.magenta : Color.green;
                position.DrawArrow(drivingRoadContext.m_closestRoadPoint.m_tangeant * 5.0f, 0.25f, 20f, 8);

                // Draw Horse Position
                Gizmos.DrawWireCube(position, Vector3.one);

                Gizmos.color = Color.cyan;
                Gizmos.DrawWireCube(m_CameraFollowTarget.position, Vector3.one);
                Gizmos.DrawWireCube(m_CameraLookAtTarget.position, Vector3.one);
                Gizmos.DrawWireSphere(m_lookAtWeighedAvg.GetAverage(), 0.5f);
                Gizmos.DrawWireSphere(m_followWeighedAvg.GetAverage(), 0.5f);
                foreach (RoadPointInfo closePointOnCurve in drivingRoadContext.m_closeRoadPoints)
                {
                    Gizmos.DrawWireSphere(closePointOnCurve.m_pos, 0.25f);
                }

                // Shows the forced target only while the internal state reports a target in
                // progress.
                if (m_state.IsGoingToTarget())
                {
                    Gizmos.color = Color.blue;
                    Vector3 targetDir = m_state.m_targetPos - position;
                    position.DrawArrow(targetDir, 0.25f, 20, 8);
                    m_state.m_targetPos.DrawText("Going To Target", Color.blue, TextAnchor.MiddleLeft, 30);
                }
            }
        }

        private bool m_cameraFollowedRoads = false;
        private Rigidbody m_body;

        /// <summary>
        /// Distance along the closest road tangent added to the smoothed follow target.
        /// </summary>
        private float m_followZOffset = 0f;
        private WeighedAvg<Vector3> m_followWeighedAvg;
        private WeighedAvg<Vector3> m_lookAtWeighedAvg;

        // turning animation
        private float m_turnAnimTime = 0f;

        private Vector3 m_camLookAtYOffset;
        private Vector3 m_camFollowYOffset;
        private Vector3 m_camLookAtInitLocalPosition;
        private Vector3 m_camFollowInitLocalPosition;

        // intersection counter (for slowing down, ...)
        private int m_intersectionCount = 0;
        /// <summary>
        /// Nesting count of entered narration panels; see EnterNarrationPanel and
        /// ExitNarrationPanel.
        /// </summary>
        private int m_narrationPanelCount = 0;
        private bool m_cameraTargetsUpdatedLastFrame = false;
        private string m_noInputReasonLocKey;

        private List<SpeedAdjustmentRequest> m_speedAdjustmentRequests = new List<SpeedAdjustmentRequest>();

        /// <summary>
        /// A speed cap from one requester. Entries are ordered by Priority in
        /// m_speedAdjustmentRequests, and FixedUpdate reads only the last one.
        /// </summary>
        private class SpeedAdjustmentRequest
        {
            public UnityEngine.Object Requester { get; }
            public int Priority { get; }
            public float MaxSpeed { get; }

            public SpeedAdjustmentRequest(UnityEngine.Object requester, int priority, float maxSpeed)
            {
                Requester = requester;
                Priority = priority;
                MaxSpeed = maxSpeed;
            }
        }

        private bool m_canFastTravel;
        private bool m_fastTravelledSinceLastNode;

        /// <summary>
        /// Get the acceleration multiplier (should be between 0 and 1)
        /// </summary>
        public float GetAccelMultiplier()
        {
            return m_state.GetAccelMultiplier();
        }

        /// <summary>
        /// Get speed ratio between 0 and 1 (for speed indicator)
        /// </summary>
        public float GetSpeedRatio()
        {
            // A negative speed gives 0 and speeds above the current cap give 1; the cap comes from
            // GetMaxSpeed.
            return (m_state.GetSpeed() / GetMaxSpeed()).Clamp01Copy();
        }

        /// <summary>
        /// Get the max speed of the stagecoach based on the current movement states
        /// </summary>
        public float GetMaxSpeed()
        {
            // Follows FixedUpdate's order of choice except for speed-adjustment requests, which it
            // does not consult, and it falls back to m_maxSpd.
            if (m_intersectionCount > 0)
            {
                return m_intersectionMoveVars.MaxSpd;
            }

            if (m_narrationPanelCount > 0 
                && SingletonMonoBehaviour<NarrationMgr>.Instance.IsPlaying)
            {
                return m_narrationMaxSpd;
            }

            // Passing the current fast-travel flag applies the continue rules while fast travel is
            // active and the start rules otherwise.
            if (CanFastTravel(m_canFastTravel))
            {
                return m_fastTravelMoveVars.MaxSpd;
            }

            return m_maxSpd;
        }

        /// <summary>
        /// Get turn speed ratio based off the max spd available (for speed indicator)
        /// </summary>
        public float GetTurnSpeedRatio()
        {
            // Turn speed is divided by m_turnMaxSpd and clamped to -1..1, so the sign gives the
            // turn direction.
            return Mathf.Clamp(m_state.GetTurnSpeed() / m_turnMaxSpd, -1.0f, 1.0f);
        }

        /// <summary>
        /// Get only forward speed
        /// </summary>
        public float GetSpeed()
        {
            return m_state.GetSpeed();
        }

        /// <summary>
        /// Is the stagecoach currently slowing down because of a barricade
        /// </summary>
        public bool IsStoppingForBarricade()
        {
            return m_state.IsStoppingForBarricade();
        }

        /// <summary>
        /// Forcefully make the stagecoach stop immediately
        /// </summary>
        public void ForceStop(bool isStoppingForBarricade, Action<bool> onForcedStop = null)
        {
            // onForcedStop and the barricade flag are handed to the internal state, which decides
            // when the callback runs.
            m_state.ForceStop(isStoppingForBarricade, onForcedStop);
        }

        public void RegisterCanDriveDelegate(CanDriveFunc canDriveDelegate)
        {
            m_CanDriveDelegates.Add(canDriveDelegate);
        }

        public void UnregisterCanDriveDelegate(CanDriveFunc canDriveDelegate)
        {
            m_CanDriveDelegates.Remove(canDriveDelegate);
        }

        /// <summary>
        /// Keeps the list in ascending priority order. Scanning from the end removes this
        /// requester's entries met along the way, and the new request goes just after the first
        /// entry of lower priority.
        /// </summary>
        public void RegisterSpeedAdjustment(UnityEngine.Object requester, int priority, float maxSpeed)
        {
            var newPriorityIndex = 0;
            // For priorities 1,3,5 a new 4 stops at 3 and is inserted at index 2. An equal
            // priority lands before the existing one, so the older request of that priority stays
            // last and keeps precedence.
            for(var i = m_speedAdjustmentRequests.Count - 1; i > -1; --i)
            {
                if(m_speedAdjustmentRequests[i].Requester == requester)
                {
                    m_speedAdjustmentRequests.RemoveAt(i);
                }
                else if(priority > m_speedAdjustmentRequests[i].Priority)
                {
                    newPriorityIndex = i + 1;
                    break;
                }
            }

            m_speedAdjustmentRequests.Insert(newPriorityIndex, new SpeedAdjustmentRequest(requester, priority, maxSpeed));
        }

        public void UnregisterSpeedAdjustment(UnityEngine.Object requester)
        {
            // Descending order lets RemoveAt run without skipping the next element; every entry
            // from the requester is removed.
            for (var i = m_speedAdjustmentRequests.Count - 1; i > -1; --i)
            {
                if (m_speedAdjustmentRequests[i].Requester == requester)
                {
                    m_speedAdjustmentRequests.RemoveAt(i);
                }
            }
        }


        /// <summary>
        /// Forcefully makes the stagecoach go to a position
        /// </summary>
        public void GoToTarget(Vector3 targetPos, bool stopOnArrival, Action<bool> onReachedTarget = null, float maxSpdRatio = 1.0f, float accelRatio = 1.0f)
        {
            // Targets, stop-on-arrival, callback and speed and acceleration ratios are held by the
            // internal state, and FixedUpdate follows them through IsGoingToTarget and
            // AdvanceTowardsTarget.
            m_state.GoToTarget(targetPos, stopOnArrival, onReachedTarget, maxSpdRatio, accelRatio);
        }

        /// <summary>
        /// Check if player's input is enabled
        /// </summary>
        public bool IsPlayerInputEnabled
        {
            get
            {
                // An empty list allows input. Null delegates and delegates with no Target, such as
                // static methods, are skipped and never block.
                foreach (CanDriveFunc canDriveDel in m_CanDriveDelegates)
                {
                    if (canDriveDel != null && canDriveDel.Target != null && !canDriveDel.Invoke())
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Check if player is currently driving
        /// </summary>
        public bool IsPlayerDriving
        {
            get
            {
                // Counts as driving only when input is allowed and the Move axis magnitude is
                // above 0.1.
                return IsPlayerInputEnabled 
                    && Mathf.Abs(SingletonMonoBehaviour<InputSystemBhv>.Instance.GetAxis("Move")) > IS_DRIVING_ACCEL_THRESHOLD;
            }
        }
    }
}
