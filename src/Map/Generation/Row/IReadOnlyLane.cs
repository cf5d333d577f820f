/*
 * A lane running from one node to another, with its coordinates, its index, the paths entering and
 * leaving it, a used flag, and gizmo drawing against the map grid.
 */
using Assets.Code.Grid;
using UnityEngine;

namespace Assets.Code.Map.Generation.Row
{
    public interface IReadOnlyLane
    {
        Vector2Int GetCoords();
        int GetIndex();
        MapObjectNode GetFromNode();
        MapObjectNode GetToNode();
        PathSegment GetIncomingPath();
        PathSegment GetOutgoingPath();

        bool IsUsed();
        void OnDrawGizmos(Grid<MapObject> gridRef);
    }
}
