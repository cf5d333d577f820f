/*
 * A decor map object that covers the cells of a given shape permutation for a TileSkirtBhv and
 * attaches itself when constructed.
 */
using Assets.Code.Grid;
using UnityEngine;

namespace Assets.Code.Map.Generation {
    public class MapObjectSkirt : MapObject {
        public MapObjectSkirt(TileSkirtBhv tile, Vector2Int coords, Grid<MapObject> gridRef, ShapePermutation permutation) : base(tile, gridRef.GetCell(coords), permutation, MapObjectType.DECOR) {
            Attach();
        }

        public TileSkirtBhv GetTileSkirt() => GetTile() as TileSkirtBhv;
    }
}
