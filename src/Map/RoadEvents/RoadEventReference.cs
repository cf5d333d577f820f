/*
 * Serializable GUID reference to an asset's RoadEventBhv component.
 */
using Assets.Code.Utils;
using System;

namespace Assets.Code.Map.RoadEvents
{
    [Serializable]
    public class RoadEventReference : ComponentAssetReference<RoadEventBhv>
    {
        public RoadEventReference(string guid) : base(guid)
        { }
    }
}
