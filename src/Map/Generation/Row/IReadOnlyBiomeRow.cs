/*
 * Read-only view of one biome row: its row index, its start and end y coordinates, its start
 * position, its node count, its node instances and links, and the coordinates of its road cells.
 */
using Assets.Code.Map.Generation.Biome;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation.Row
{
    public interface IReadOnlyBiomeRow
    {
        int GetNumberOfNodes();
        int GetRowIndex();
        int GetStartYCoord();
        int GetEndYCoord();
        Vector3 GetStartPosition();
        List<Vector2Int> GetRoadCoords();
        IReadOnlyList<NodeInstance> GetNodeInstances();
        IReadOnlyList<NodeLink> GetNodeLinks();
    }
}
