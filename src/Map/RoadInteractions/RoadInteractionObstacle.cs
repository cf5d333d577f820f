/*
 * Obstacle interaction that keeps the base condition check but returns true from
 * ForceStopOnInteract, so interacting with it reports a forced stop.
 */
using System;
using Assets.Code.Map.RoadEvents;

namespace Assets.Code.Map.RoadInteractions
{
    [Serializable]
    public class RoadInteractionObstacle : RoadInteraction
    {
        protected RoadInteractionObstacle() : base(){}
        
        public RoadInteractionObstacle(RoadEventInteractionType interactionType, string conditionId)
        : base(interactionType, conditionId)
        {
        }

        public override bool ForceStopOnInteract()
        {
            return true;
        }
    }
}
