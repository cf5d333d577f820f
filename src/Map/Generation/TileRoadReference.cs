/*
 * A serializable, typed asset reference to a road tile prefab, built from its guid.
 */
using System;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation
{
    [Serializable]
    public class TileRoadReference : ComponentAssetReference<TileRoadBhv>
    {
        public TileRoadReference(string guid) : base(guid)
        {
        }
    }
}
