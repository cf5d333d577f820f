/*
 * A road interaction that fires only after an Interact input, or at once when built with
 * triggerImmediately. It always force-stops the vehicle and needs no collider triggers. It records
 * the vehicle start position once the map is playable or the vehicle spawns, and each update
 * disables itself when the vehicle is gone or has moved past DISABLE_DISTANCE in z. Disable clears
 * the input flag and removes the input listener and update hook, so CanInteract cannot pass again
 * afterwards.
 */
using Assets.Code.Map.RoadEvents;
using System;
using Assets.Code.Map.Generation;
using Assets.Code.Math;
using Assets.Code.Utils;
using UnityEngine;
using Assets.Code.Events;
using Assets.Code.Game;
using Assets.Code.Inputs;
using Assets.Code.Management;
using Assets.Code.Map.Events;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Map.RoadInteractions
{
    [Serializable]
    public class RoadInteractionRetrigger : RoadInteraction
    {
        /// <summary>
        /// Forward z travel from the recorded start after which the interaction gives up. Example:
        /// start z 5 and vehicle z 15.5 gives 10.5, which is over 10, so it disables.
        /// </summary>
        private const float DISABLE_DISTANCE = 10.0f;

        protected RoadInteractionRetrigger()
            : base()
        { }

        public RoadInteractionRetrigger(RoadEventInteractionType interactionType, string conditionId, bool triggerImmediately)
            : base(interactionType, conditionId)
        {
            InputSystemBhv.AddListener("Interact", HandleInputInteractPressed);

            if (MapMgrBhv.Instance.IsPlayable())
            {
                SetupFromMapMgr();
            }
            else
            {
                EventManager.AddListener<EventSpawnedVehicle>(Handle_EventSpawnedVehicle, true, 0);
            }

            // With triggerImmediately, CanInteract passes the input check without a press.
            m_hasInteractInput = triggerImmediately;
        }

        ~RoadInteractionRetrigger()
        {
            Disable();
        }

        /// <summary>
        /// Requires a pending press; only then are the base class conditions checked.
        /// </summary>
        public override bool CanInteract()
        {
            bool canInteract = false;
            if (m_hasInteractInput)
            {
                canInteract = base.CanInteract();
            }
            return canInteract;
        }

        public override void OnInteract()
        {
            base.OnInteract();
            m_hasInteractInput = false;

            Disable();
        }

        public override bool ForceStopOnInteract()
        {
            return true;
        }

        public override bool RequiresColliderTriggers()
        {
            return false;
        }

        /// <summary>
        /// The m_enabled check means only the first call from OnInteract, MonoUpdate or the
        /// finalizer does any work.
        /// </summary>
        private void Disable()
        {
            if (m_enabled == false)
            {
                return;
            }

            m_enabled = false;
            m_hasInteractInput = false;

            InputSystemBhv.RemoveListener("Interact", HandleInputInteractPressed);

            MonoBehaviourRunner.UnregisterUpdate(MonoUpdate);
        }

        private void SetupFromMapMgr()
        {
            m_stageCoachControl = MapMgrBhv.Instance.GetVehicleControl();
            m_startingStagecoachPosition = m_stageCoachControl.gameObject.transform.position;

            MonoBehaviourRunner.RegisterUpdate(MonoUpdate);
        }

        /// <summary>
        /// Callbacks whose m_performed is false are ignored.
        /// </summary>
        private void HandleInputInteractPressed(string action, InputActionDelegateValues values)
        {
            if (values.m_performed == false)
            {
                return;
            }

            m_hasInteractInput = true;
        }

        private void Handle_EventSpawnedVehicle(EventSpawnedVehicle evt)
        {
            SetupFromMapMgr();
        }

        private void MonoUpdate()
        {
            // The UnityEngine.Object comparison catches a destroyed vehicle component that is
            // still a non-null C# reference.
            bool disable =
                m_stageCoachControl == null ||
                (m_stageCoachControl is UnityEngine.Object vehicleObject && vehicleObject == null) ||
                m_stageCoachControl.gameObject == null ||
                m_stageCoachControl.gameObject.transform.position.z - m_startingStagecoachPosition.z > DISABLE_DISTANCE;

            if (disable)
            {
                Disable();
            }
        }

        private bool m_enabled = true;
        private bool m_hasInteractInput = false;
        private IVehicleControl m_stageCoachControl;
        private Vector3 m_startingStagecoachPosition;
    }
}
