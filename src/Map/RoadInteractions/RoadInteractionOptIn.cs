/*
 * Opt-in interaction that becomes available only after the player presses Interact. Entering
 * subscribes to the Interact action and exiting unsubscribes. A performed press latches a flag
 * that CanInteract reports until OnInteract clears it. The base condition id is never consulted.
 */
using Assets.Code.Map.RoadEvents;
using Assets.Code.Inputs;

namespace Assets.Code.Map.RoadInteractions
{
    [System.Serializable]
    public class RoadInteractionOptIn : RoadInteraction
    {
        bool m_forceStop = false;
        bool m_canInteract = false;

        protected RoadInteractionOptIn() : base() { }

        public RoadInteractionOptIn(RoadEventInteractionType interactionType, string conditionId, bool forceStop)
        : base(interactionType, conditionId)
        {
            m_forceStop = forceStop;
        }

        public override void OnEnter(bool canTrigger)
        {
            // canTrigger is ignored here. Each OnEnter must be paired with an OnExit, which
            // removes this listener.
            InputSystemBhv.AddListener("Interact", HandleInputInteractPressed);
        }

        public override void OnExit()
        {
            InputSystemBhv.RemoveListener("Interact", HandleInputInteractPressed);
        }

        public override bool CanInteract()
        {
            return m_canInteract;
        }

        public override void OnInteract()
        {
            m_canInteract = false;
        }

        void HandleInputInteractPressed(string action, InputActionDelegateValues values)
        {
            // Only the performed phase counts, so a press sets the flag and later input never
            // clears it.
            if (values.m_performed)
            {
                m_canInteract = true;
            }
        }

        public override bool ForceStopOnInteract()
        {
            return m_forceStop;
        }
    }
}
