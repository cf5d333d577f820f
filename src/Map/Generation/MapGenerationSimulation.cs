/*
 * Tracks a dry run of map generation without creating objects. A TileCounter checks and records
 * per-tile placement limits, and can be reset for the whole game or for one scope. Separate
 * per-tile dictionaries and lists count placed decor, skirt and road objects, so each tile's share
 * of its kind can be read as a ratio. Nodes are only collected, and Reset clears everything.
 */
using System.Collections.Generic;

namespace Assets.Code.Map.Generation
{
    public class MapGenerationSimulation
    {
        /// <summary>
        /// Placement limits live here, apart from the count dictionaries: IncrementTileCount
        /// updates only this, and the SimulatePlaced methods update only the dictionaries and
        /// lists.
        /// </summary>
        private TileCounter m_tileCounter = new TileCounter();

        /// <summary>
        /// Each value counts map objects of that tile added to the matching list, so no count
        /// exceeds that list's length.
        /// </summary>
        private Dictionary<TileDecorBhv, int> m_decorTileCounts = new Dictionary<TileDecorBhv, int>();
        private Dictionary<TileSkirtBhv, int> m_skirtTileCounts = new Dictionary<TileSkirtBhv, int>();
        private Dictionary<TileRoadBhv, int> m_roadTileCounts = new Dictionary<TileRoadBhv, int>();

        private List<MapObjectDecor> m_decorMapObjs = new List<MapObjectDecor>();
        private List<MapObjectSkirt> m_skirtMapObjs = new List<MapObjectSkirt>();
        private List<MapObjectRoad> m_roadMapObjs = new List<MapObjectRoad>();
        private List<MapObjectNode> m_nodeMapObjs = new List<MapObjectNode>();

        public void Reset()
        {
            m_decorTileCounts.Clear();
            m_skirtTileCounts.Clear();
            m_roadTileCounts.Clear();
            m_decorMapObjs.Clear();
            m_skirtMapObjs.Clear();
            m_roadMapObjs.Clear();
            m_nodeMapObjs.Clear();

            // ResetScope resets just one given scope and leaves the counts and lists alone.
            m_tileCounter.Reset(Scope.GAME);
        }

        public bool CanPlaceTile(Tile tile)
        {
            return m_tileCounter.CanPlaceTile(tile);
        }
        public void IncrementTileCount(Tile tile)
        {
            m_tileCounter.IncrementCount(tile);
        }

        public float GetDecorRatio(TileDecorBhv tileBhv)
        {
            // With no objects it returns 0 instead of dividing by zero; otherwise it returns the
            // tile's share, e.g. 3 of 12 decor objects gives 0.25.
            if (GetTotalDecor() == 0)
            {
                return 0;
            }
            return (float)GetDecorCount(tileBhv) / GetTotalDecor();
        }
        public float GetSkirtRatio(TileSkirtBhv tileBhv)
        {
            if (GetTotalSkirt() == 0)
            {
                return 0;
            }
            return (float)GetSkirtCount(tileBhv) / GetTotalSkirt();
        }
        public float GetRoadRatio(TileRoadBhv tileBhv)
        {
            if (GetTotalRoad() == 0)
            {
                return 0;
            }
            return (float)GetRoadCount(tileBhv) / GetTotalRoad();
        }

        public int GetTotalDecor()
        {
            return m_decorMapObjs.Count;
        }
        public int GetTotalSkirt()
        {
            return m_skirtMapObjs.Count;
        }
        public int GetTotalRoad()
        {
            return m_roadMapObjs.Count;
        }

        public int GetDecorCount(TileDecorBhv tileBhv)
        {
            // A tile that was never placed gives 0 rather than throwing.
            if (m_decorTileCounts.ContainsKey(tileBhv))
            {
                return m_decorTileCounts[tileBhv];
            }
            return 0;
        }
        public int GetSkirtCount(TileSkirtBhv tileBhv)
        {
            if (m_skirtTileCounts.ContainsKey(tileBhv))
            {
                return m_skirtTileCounts[tileBhv];
            }
            return 0;
        }
        public int GetRoadCount(TileRoadBhv tileBhv)
        {
            if (m_roadTileCounts.ContainsKey(tileBhv))
            {
                return m_roadTileCounts[tileBhv];
            }
            return 0;
        }

        // Member Methods
        public void SimulatePlacedDecorTile(MapObjectDecor mapObj)
        {
            TileDecorBhv tileBhv = mapObj.GetTileDecor();
            // A tile's first placement adds it with a count of 1 and later ones add to it; the
            // object is also listed so the total includes it.
            if (m_decorTileCounts.ContainsKey(tileBhv))
            {
                m_decorTileCounts[tileBhv] += 1;
            }
            else
            {
                m_decorTileCounts.Add(tileBhv, 1);
            }
            m_decorMapObjs.Add(mapObj);

        }
        public void SimulatePlacedSkirtTile(MapObjectSkirt mapObj)
        {
            TileSkirtBhv tileBhv = mapObj.GetTileSkirt();
            if (m_skirtTileCounts.ContainsKey(tileBhv))
            {
                m_skirtTileCounts[tileBhv] += 1;
            }
            else
            {
                m_skirtTileCounts.Add(tileBhv, 1);
            }
            m_skirtMapObjs.Add(mapObj);
        }

        public void SimulatePlacedRoadTile(MapObjectRoad mapObj)
        {
            TileRoadBhv tileBhv = mapObj.GetTileRoad();
            if (m_roadTileCounts.ContainsKey(tileBhv))
            {
                m_roadTileCounts[tileBhv] += 1;
            }
            else
            {
                m_roadTileCounts.Add(tileBhv, 1);
            }
            m_roadMapObjs.Add(mapObj);
        }
        public void SimulateCreateNode(MapObjectNode mapObj)
        {
            // Nodes are collected but not counted per tile and not used by any ratio.
            m_nodeMapObjs.Add(mapObj);
        }

        public void ResetScope(Scope scope)
        {
            m_tileCounter.Reset(scope);
        }
    }
}
