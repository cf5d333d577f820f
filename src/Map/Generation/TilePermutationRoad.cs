/*
 * A pooled pairing of a road tile, a shape permutation and a flag telling the tile to reverse its
 * roads when placed. Create takes an instance from the shared static pool and fills all three
 * values. Free clears the tile and shape and returns the instance to the pool.
 */
using Assets.Code.Grid;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;

namespace Assets.Code.Map.Generation
{
    public class TilePermutationRoad : TilePermutation<TileRoadBhv>, IFreeable
    {
        /// <summary>
        /// TileRoadBhv.Init reads this flag and reverses every road definition before the roads are
        /// initialized and translated. Clear does not reset it; Construct overwrites it on reuse.
        /// </summary>
        public bool m_reverseRoads
        {
            get;
            private set;
        }

        public static Pool<TilePermutationRoad> s_Pool = new Pool<TilePermutationRoad>(3000);

        public static TilePermutationRoad Create(TileRoadBhv roadBhv, ShapePermutation permutation, bool reverseRoads)
        {
            var instance = s_Pool.Create();
            instance.Construct(roadBhv, permutation, reverseRoads);
            return instance;
        }

        public TilePermutationRoad()
        {

        }

        protected void Construct(TileRoadBhv roadBhv, ShapePermutation permutation, bool reverseRoads)
        {
            // Sets the tile and shape through the base Construct, then stores the reverse flag.
            Construct(roadBhv, permutation);
            m_reverseRoads = reverseRoads;
        }

        public void Free()
        {
            Clear();
            s_Pool.Free(this);
        }
    }
}
