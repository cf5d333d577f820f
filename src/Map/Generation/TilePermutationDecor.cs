/*
 * A pooled pairing of a decor tile and a shape permutation. Create takes an instance from the
 * shared static pool and fills it. Free clears the tile and shape references and returns the
 * instance to that pool, so a freed instance must not be read afterwards.
 */
using Assets.Code.Grid;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;

namespace Assets.Code.Map.Generation
{
    public class TilePermutationDecor : TilePermutation<TileDecorBhv>, IFreeable
    {
        public static Pool<TilePermutationDecor> s_Pool = new Pool<TilePermutationDecor>(15000);

        public static TilePermutationDecor Create(TileDecorBhv decorBhv, ShapePermutation permutation)
        {
            TilePermutationDecor instance = s_Pool.Create();
            instance.Construct(decorBhv, permutation);
            return instance;
        }

        public TilePermutationDecor()
        {

        }

        protected void Construct(TileDecorBhv decorBhv, ShapePermutation permutation)
        {
            // Forwards to the base fill. The instance keeps no extra state of its own.
            base.Construct(decorBhv, permutation);
        }

        public void Free()
        {
            Clear();
            s_Pool.Free(this);
        }
    }
}
