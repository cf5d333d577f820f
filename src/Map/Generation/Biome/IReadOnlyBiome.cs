/*
 * Read-only views of a generated biome and of the scaffold that holds it together with the map
 * generation data and the grid. A biome reports its start position, the y coordinates and row
 * indices it spans, its rows, node count and lighting. It also reports whether it is playable or
 * empty, and whether more rows can be loaded or a row unloaded.
 */
using Assets.Code.Map.Generation.Row;
using Assets.Code.Rendering.Lighting;
using Assets.Code.Grid;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome
{
    public interface IReadOnlyBiome
    {
        BiomeData GetBiomeData();
        bool IsPlayable();
        bool IsEmpty();
        Vector3 GetStartPosition();
        int GetStartYCoord();
        int GetEndYCoord();
        int GetStartRowIndex();
        int GetEndRowIndex();
        bool CanLoadMoreRows();
        bool CanUnloadRow();
        int GetNodeQty();
        int GetLastBiomeRowIndex();

        IEnvironmentEffectContainer GetLighting();
        IReadOnlyList<IReadOnlyBiomeRow> GetBiomeRows();
    }

    public interface IReadOnlyBiomeScaffold
    {
        IReadOnlyBiome GetReadOnlyBiome();
        MapGenerationData GetMapGenData();
        Grid<MapObject> GetGrid();
    }
}
