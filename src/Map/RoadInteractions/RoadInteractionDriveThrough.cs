/*
 * Drive-through interaction whose overrides only forward to the base, so it behaves exactly like
 * RoadInteraction: CanInteract is gated by the condition, there is no forced stop, and collider
 * triggers are required.
 */
using System;
using Assets.Code.Map.RoadEvents;

namespace Assets.Code.Map.RoadInteractions
{
    [Serializable]
    public class RoadInteractionDriveThrough : RoadInteraction
    {   
        protected RoadInteractionDriveThrough() : base(){}

        public RoadInteractionDriveThrough(RoadEventInteractionType interactionType, string conditionId)
        : base(interactionType, conditionId)
        {
        }

        public override void OnEnter(bool canTrigger)
        {
            base.OnEnter(canTrigger);
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
