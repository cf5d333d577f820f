/*
 * A serializable, typed asset reference to a skirt tile prefab, built from its guid.
 */
using System;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation
{
    [Serializable]
    public class TileSkirtReference : ComponentAssetReference<TileSkirtBhv>
    {
        public TileSkirtReference(string guid) : base(guid)
        {
        }
    }
}
