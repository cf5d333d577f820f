/*
 * A serializable, typed asset reference to a decor tile prefab, built from its guid.
 */
using System;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation
{
    [Serializable]
    public class TileDecorReference : ComponentAssetReference<TileDecorBhv>
    {
        public TileDecorReference(string guid) : base(guid)
        {
        }
    }

}
