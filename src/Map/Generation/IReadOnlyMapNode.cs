/*
 * Read-only map node view: its tile behavior, its node type, positions for the node and its main
 * cell, and the lanes coming in and going out.
 */
using Assets.Code.Map.Generation.Row;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation
{
    public interface IReadOnlyMapNode
    {
        TileNodeBhv GetTileNode();
        NodeType GetNodeType();
        Vector3 GetPosition();
        Vector3 GetMainCellPosition();

        IReadOnlyList<IReadOnlyLane> GetIncomingLanes();
        IReadOnlyList<IReadOnlyLane> GetOutgoingLanes();
    }
}
