using Assets.Code.Utils;
using Assets.Code.Utils.Behaviors;
using System;
using UnityEngine;

namespace Assets.Code.Game
{
    public delegate bool CanDriveFunc();

    /// <summary>
    /// Multi-purpose object that allows for the player to drive the vehicle too.
    /// 
    /// - Handles speed while coasting to a stop
    /// - Allows us to receive Rigidbody collision messages, etc.
    /// </summary>
    /// 
    public interface IVehicleControl
    {
        /// <summary>
        /// Multiplier applied to acceleration.
        /// </summary>
        float GetAccelMultiplier(); 

        /// <summary>
        /// Ratio of current speed to the maximum speed.
        /// </summary>
        float GetSpeedRatio();
        float GetSpeed();
        
        // Narration Velocity/Momentum
        void SetNarrationMaxMoveSpd(float maxSpd);

        // Return and Driving State
        bool IsStoppingForBarricade();

        // Force Stop
        void ForceStop(bool isStoppingForBarricade, Action<bool> onForcedStop = null);

        // Go To Target
        void GoToTarget(Vector3 targetPos, bool stopOnArrival = false, Action<bool> onReached = null, float maxSpdRatio = 1.0f, float maxAccelRatio = 1.0f);
        
        // Driving Checks
        bool IsPlayerInputEnabled { get; }
        bool IsPlayerDriving { get; }
        /// <summary>
        /// Unregister with the same delegate instance that was registered.
        /// </summary>
        void RegisterCanDriveDelegate(CanDriveFunc canDriveDelegate);
        void UnregisterCanDriveDelegate(CanDriveFunc canDriveDelegate);

        // Speed Adjustments
        void RegisterSpeedAdjustment(UnityEngine.Object requester, int priority, float maxSpeed);
        /// <summary>
        /// Requests are keyed by requester, so each one removes only its own.
        /// </summary>
        void UnregisterSpeedAdjustment(UnityEngine.Object requester);

        /// <summary>
        /// Takes a localization key rather than display text.
        /// </summary>
        void SetInputBlockingControlReason(string locKey);
        
        // State Communication for AutoDrive vs Player Drive
        object GetInternalState();
        void SetInternalState(object state);

        // Intersection Slowdown Effect
        void EnterIntersectionSlowdown();
        void ExitIntersectionSlowdown();

        // Narrative Panel Controls
        void EnterNarrationPanel();
        void ExitNarrationPanel();
        bool IsDrivingThroughNarrationPanel();

        //StageCoach References
        GameObject gameObject { get; }
        Transform VisualEffectGraphTransform { get; }
        VariableAppearanceBhv TorchStates { get; }
        Transform CameraFollowTarget { get; }
        Transform CameraLookAtTarget { get; }
        Rigidbody VehicleRigidbody { get; }

        bool GetAlwaysMoveForward();
        void SetInputAlwaysMoveForward(bool active);
        void SetMouseDrivingTurnMult(float mult);
        void SetCanUpdateCameraTargets(bool canUpdateCameraTargets);
    }

}
