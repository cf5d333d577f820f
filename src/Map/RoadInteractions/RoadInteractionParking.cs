/*
 * Parking interaction that is available only while the map manager's vehicle is effectively
 * stopped. The condition id is ignored because CanInteract is replaced entirely.
 */
using System;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Utils;

namespace Assets.Code.Map.RoadInteractions
{
    [Serializable]
    public class RoadInteractionParking : RoadInteraction
    {
        protected RoadInteractionParking() : base(){}

        public RoadInteractionParking(RoadEventInteractionType interactionType, string conditionId)
        : base(interactionType, conditionId)
        {
        }

        public override bool CanInteract()
        {
            float skSpeed = SingletonMonoBehaviour<MapMgrBhv>.Instance.GetVehicleControl().GetSpeed();

            // The 1e-06 threshold tolerates float noise instead of requiring an exact zero speed.
            return skSpeed < 1e-06f;
        }
    }
}
