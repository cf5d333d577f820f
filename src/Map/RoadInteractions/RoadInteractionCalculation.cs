/*
 * Factory that maps a RoadEventInteractionType to its RoadInteraction subclass, calls Init on the
 * new object and returns it. An unhandled type logs an error and yields null, so callers must
 * handle a null result.
 */
using Assets.Code.Map.RoadEvents;
using UnityEngine;

namespace Assets.Code.Map.RoadInteractions
{
    public static class RoadInteractionCalculation
    {
        public static RoadInteraction CreateRoadInteraction(RoadEventInteractionType roadEventInteractionType, string conditionId)
        {
            RoadInteraction roadEventInteraction = null;

            switch(roadEventInteractionType)
            {
                // OPT_IN passes false as forceStop, so its ForceStopOnInteract returns false.
                // RETRIGGER passes true as its third argument.
                case RoadEventInteractionType.OPT_IN:
                    roadEventInteraction = new RoadInteractionOptIn(roadEventInteractionType, conditionId, false);
                    break;
                case RoadEventInteractionType.RETRIGGER:
                    roadEventInteraction = new RoadInteractionRetrigger(roadEventInteractionType, conditionId, true);
                    break;
                case RoadEventInteractionType.DRIVE_THROUGH:
                    roadEventInteraction = new RoadInteractionDriveThrough(roadEventInteractionType, conditionId);
                    break;
                case RoadEventInteractionType.OBSTACLE:
                    roadEventInteraction = new RoadInteractionObstacle(roadEventInteractionType, conditionId);
                    break;
                case RoadEventInteractionType.PARKING:
                    roadEventInteraction = new RoadInteractionParking(roadEventInteractionType, conditionId);
                    break;
                default:
                    Debug.LogError("Road Interaction: Unhandled RoadEventInteractionType:[" + roadEventInteractionType.ToString() + "]");
                    break;
            }

            // Init runs only on a created object and only after construction, so any setup in Init
            // sees both base fields already set.
            if (roadEventInteraction != null)
            {
                roadEventInteraction.Init();
            }

            return roadEventInteraction;
        }
    }
}
