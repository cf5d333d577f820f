/*
 * Decor map object that resolves its main cell from coords in the grid, passes the permutation to
 * MapObject and attaches itself in the constructor.
 */
using Assets.Code.Grid;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    public class MapObjectDecor : MapObject
    {
        public MapObjectDecor(TileDecorBhv tile, Vector2Int coords, Grid<MapObject> gridRef, ShapePermutation permutation)
            : base(tile, gridRef.GetCell(coords), permutation, MapObjectType.DECOR)
        {
            Attach();
        }
        public TileDecorBhv GetTileDecor()
        {
            // The as cast returns null if the stored tile isn't a TileDecorBhv.
            return GetTile() as TileDecorBhv;
        }
    }
}
