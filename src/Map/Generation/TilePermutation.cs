/*
 * Pairs a tile with the shape permutation (flip and rotation angle) it will be placed with, and
 * orders pairs by comparing their tiles only. Subclasses reuse instances from pools. The
 * parameterless constructor builds an empty object, Construct fills it, and Clear resets both
 * properties before the object goes back to a pool.
 */
using System;
using Assets.Code.Grid;
using Assets.Code.Utils;
using Assets.Code.Utils.Interfaces;

namespace Assets.Code.Map.Generation
{
    public class TilePermutation<T> : IComparable<TilePermutation<T>> where T : IComparable<T>
    {
        public T m_tile
        {
            get;
            private set;
        }

        public ShapePermutation m_shapePermutation
        {
            get;
            private set;
        }

        protected TilePermutation()
        {

        }

        protected TilePermutation(T tileBhv, ShapePermutation permutationRef)
        {
            m_tile = tileBhv;
            m_shapePermutation = permutationRef;
        }

        /// <summary>
        /// Does the same assignment as the two-argument constructor, but for instances taken from a
        /// pool instead of built new.
        /// </summary>
        protected void Construct(T tileBhv, ShapePermutation permutationRef)
        {
            m_tile = tileBhv;
            m_shapePermutation = permutationRef;
        }

        public int CompareTo(TilePermutation<T> other)
        {
            // Only m_tile is compared, so two permutations of the same tile with different shapes
            // compare equal. When T is a reference type, calling this on a cleared instance
            // throws.
            return this.m_tile.CompareTo(other.m_tile);
        }

        public void Clear()
        {
            // Resets both references so a pooled instance keeps no tile or shape alive.
            m_tile = default(T);
            m_shapePermutation = null;
        }
    }
}
