/*
 * Manages one biome's stretch of the map as a sliding window of rows. Rows are created in index
 * order from a BiomeScaffold and appended to m_rows, where they stay even after being unloaded.
 * Two cursors, m_nextRowToLoadIndex and m_nextRowToUnloadIndex, mark which rows count as loaded.
 * Each load call attaches the row created by the previous call, so attachment trails creation by
 * one row. The window is trimmed from the back until it fits the biome data's left-behind plus
 * in-advance limit. OnEnter and OnExit bracket the biome's lighting on the shared "Driving" stack,
 * and the simulated variants repeat the loading steps against a MapGenerationSimulation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Code.Grid;
using Assets.Code.Map.Events;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Map.Generation.Row;
using Assets.Code.Math;
using Assets.Code.Rendering.Lighting;
using Assets.Code.Utils;

namespace Assets.Code.Map.Generation.Biome
{
    public class Biome : IReadOnlyBiome
    {
        /// <summary>
        /// Every row created so far, unloaded ones included. Creation starts at index 0 and goes up
        /// by one, so a row's list position equals the index it was created with.
        /// </summary>
        private List<BiomeRow> m_rows = new List<BiomeRow>();
        /// <summary>
        /// Holds the same rows as m_rows behind the read-only interface; CreateNextRow and
        /// SimulateCreateNextRow add to both lists so they stay in step.
        /// </summary>
        private List<IReadOnlyBiomeRow> m_readOnlyRows = new List<IReadOnlyBiomeRow>();
        private int m_startingRowIndex;
        private int m_lastEndNodeRowIndex;
        /// <summary>
        /// Index of the next row to create. Rows from m_nextRowToUnloadIndex up to, but not
        /// including, this index count as loaded.
        /// </summary>
        private int m_nextRowToLoadIndex;
        private int m_nextRowToUnloadIndex;
        /// <summary>
        /// Set once a previous row has been attached; IsPlayable also requires at least one created
        /// row.
        /// </summary>
        private bool m_isPlayable;
        private BiomeData m_biomeData;
        private NodeGenData m_nodeGenData;
        private BiomeGenerationData m_biomeGenData;
        private MapGenerationData m_mapGenDataRef;
        private Grid<MapObject> m_mapGenGridRef;
        private BiomeScaffold m_scaffold;
        /// <summary>
        /// Most recently created row, which waits to be attached by the next load call.
        /// </summary>
        private BiomeRow m_prevRow;
        private BiomeRow m_introRow;
        /// <summary>
        /// Handle returned when OnEnter pushes lighting onto the Driving stack; OnExit releases it.
        /// </summary>
        private IReleaseable m_lightingDataResource;

        public Biome(MapGenerationData mapGenDataRef, Grid<MapObject> mapGenGridRef, BiomeGenerationData genData, BiomeScaffold scaffold, int startingRowIndex)
        {
            m_biomeData = genData.GetBiomeDataRef();
            m_nodeGenData = genData.GetNodeGenDataRef();
            m_biomeGenData = genData;
            m_mapGenDataRef = mapGenDataRef;
            m_mapGenGridRef = mapGenGridRef;
            m_scaffold = scaffold;

            // Creates filler rows for indices 0 up to startingRowIndex - 1. Each call advances
            // m_nextRowToLoadIndex, so the cursor already equals startingRowIndex afterwards.
            for (int i = 0; i < startingRowIndex; i++)
            {
                CreateNextRow(true);
            }

            m_startingRowIndex = startingRowIndex;
            m_nextRowToLoadIndex = startingRowIndex;
            m_nextRowToUnloadIndex = 0;

            // Trims the fillers down to the window size. Example: startingRowIndex 10 with 2 rows
            // behind and 3 in advance gives 10 loaded rows, so five are unloaded and
            // m_nextRowToUnloadIndex ends at 5.
            while(GetNumberOfLoadedRows() > m_biomeData.GetNumberOfRowsLeftBehind() + m_biomeData.GetNumberOfRowsInAdvance())
            {
                FunctionUtils.ExecuteIterable(UnloadRowIterable());
            }
        }

        public void OnEnter(bool isLoad)
        {
            // A map-generation lighting override takes precedence over the scaffold's lighting.
            // Either way, the pushed data stays on the stack until OnExit releases the handle.
            if(Singleton<MapGenerationOverridesMgr>.Instance.HasLightingOverride())
            {
                m_lightingDataResource = SingletonMonoBehaviour<EnvironmentEffectsMgr>.Instance.GetStack("Driving").PushLightingData(Singleton<MapGenerationOverridesMgr>.Instance.GetLightingOverride());
            }
            else
            {
                m_lightingDataResource = SingletonMonoBehaviour<EnvironmentEffectsMgr>.Instance.GetStack("Driving").PushLightingData(m_scaffold.GetLighting());
            }

            EventEnterBiome.Trigger(m_biomeData.GetBiomeType(), isLoad);
        }

        public int GetNumberOfRowsLeftBehind()
        {
            return m_biomeData.GetNumberOfRowsLeftBehind();
        }
        public int GetNumberOfRowsInAdvance()
        {
            return m_biomeData.GetNumberOfRowsInAdvance();
        }
        public int GetBiomeIndex()
        {
            return m_scaffold.GetBiomeIndex();
        }
        public int GetRowCount()
        {
            return m_scaffold.GetRowCount();
        }
        public void OnExit()
        {
            if (m_lightingDataResource != null)
            {
                m_lightingDataResource.Release();
            }
        }
        public BiomeData GetBiomeData()
        {
            return m_biomeData;
        }
        public NodeGenData GetNodeGenData()
        {
            return m_nodeGenData;
        }
        public BiomeGenerationData GetBiomeGenerationData()
        {
            return m_biomeGenData;
        }
        public BiomeType GetBiomeType()
        {
            return m_biomeGenData.GetBiomeType();
        }
        public BiomeScaffold GetBiomeScaffold()
        {
            return m_scaffold;
        }
        public bool IsPlayable()
        {
            return m_rows.Count > 0 && m_isPlayable;
        }
        public bool IsEmpty()
        {
            return m_rows.Count == 0;
        }
        public Vector3 GetStartPosition()
        {
            // Valid only once the row at m_startingRowIndex has been created, which happens on the
            // first load past the fillers; the indexing relies on list position matching row
            // index.
            return m_rows[m_startingRowIndex].GetStartPosition();
        }
        public int GetStartYCoord()
        {
            return m_scaffold.GetStartYCoord();
        }
        public int GetEndYCoord()
        {
            return m_scaffold.GetEndYCoord();
        }
        public int GetLastEndNodeYCoord()
        {
            return m_scaffold.GetLastEndNodeYCoord();
        }
        public float GetTravelRatio(Vector3 pos)
        {
            // Measures progress along the grid's Y axis from the biome start to its last end node,
            // sampled at the middle column; the grid's 2D y is compared with world z. Example: a
            // start cell at y 0, an end cell at y 100 and pos.z 25 give 0.25, while positions
            // before the start or past the end clamp to 0 or 1.
            int center = m_mapGenGridRef.GetCols() / 2;
            Vector2Int start = new Vector2Int(center, GetStartYCoord());
            Vector2Int end = new Vector2Int(center, GetLastEndNodeYCoord());
            Vector2 startPos = m_mapGenGridRef.GetCell(start).GetPosition();
            Vector2 endPos = m_mapGenGridRef.GetCell(end).GetPosition();

            float distance = endPos.y - startPos.y;
            return MathUtils.Clamp01Copy((pos.z - startPos.y) / distance);
        }
        public int GetStartRowIndex()
        {
            return m_startingRowIndex;
        }
        public int GetEndRowIndex()
        {
            return m_scaffold.GetEndRowIndex();
        }

        public bool CanLoadRow(int rowIndex)
        {
            return rowIndex < m_scaffold.GetRowCount();
        }
        public bool CanLoadMoreRows()
        {
            return m_nextRowToLoadIndex < m_scaffold.GetRowCount();
        }
        public bool CanUnloadRow()
        {
            return m_nextRowToUnloadIndex < m_rows.Count;
        }

        /// <summary>
        /// Width of the load window. Unloaded rows stay in m_rows, so this differs from
        /// m_rows.Count.
        /// </summary>
        public int GetNumberOfLoadedRows()
        {
            return m_nextRowToLoadIndex - m_nextRowToUnloadIndex;
        }

        public int GetNodeQty()
        {
            return m_scaffold.GetNodeQty();
        }
        public IEnvironmentEffectContainer GetLighting()
        {
            return m_scaffold.GetLighting();
        }
        public BiomeRow GetLatestLoadedRow()
        {
            // Relies on list position matching row index; it throws if no row has been created.
            return m_rows[m_nextRowToLoadIndex - 1];
        }

        public IReadOnlyList<IReadOnlyBiomeRow> GetBiomeRows()
        {
            return m_readOnlyRows;
        }
        public BiomeRow GetBiomeRowAtPosition(Vector3 pos)
        {
            Vector2Int coords = m_mapGenGridRef.GetCoords(pos);
            // Clamps negative Y to 0, so positions before the first cell match the row whose range
            // covers Y 0.
            coords.y = Mathf.Max(0, coords.y);

            // Linear scan over every created row, unloaded ones included. It returns the first row
            // whose inclusive Y range contains the coordinate, or null if none does.
            foreach (BiomeRow biomeRow in m_rows)
            {
                if (coords.y >= biomeRow.GetStartYCoord() && coords.y <= biomeRow.GetEndYCoord())
                {
                    return biomeRow;
                }
            }

            return null;
        }
        public BiomeRow GetBiomeRowAtRowIndex(int rowIndex)
        {
            // Offsets by the first row's index rather than assuming it is 0. It throws when m_rows
            // is empty or the index falls outside the list.
            int firstRowIndex = ListUtils.First(m_rows).GetRowIndex();
            return m_rows[rowIndex - firstRowIndex];
        }
        public int GetLastBiomeRowIndex()
        {
            return ListUtils.Last(m_rows).GetRowIndex();
        }

        /// <summary>
        /// Creates the next row but attaches the one created by the previous call, which leaves the
        /// newest row unattached. After m_prevRow is cleared, the first call attaches nothing, so
        /// the biome becomes playable only on the second call.
        /// </summary>
        public void LoadNextRow()
        {
            //load next generation row
            BiomeRow rowToLoad = CreateNextRow(false);

            //attach previous row and mark the map as playable once valid:
            if (m_prevRow != null)
            {
                m_prevRow.Attach();
                m_isPlayable = true;
            }
            m_prevRow = rowToLoad;
        }
        /// <summary>
        /// Coroutine form of LoadNextRow. It yields the previous row's attach enumerator before
        /// marking the biome playable.
        /// </summary>
        public IEnumerator LoadNextRowIterable()
        {
            //load next generation row
            BiomeRow rowToLoad = CreateNextRow(false);

            //attach previous row and mark the map as playable once valid:
            if (m_prevRow != null)
            {
                yield return m_prevRow.AttachIterable(null);
                m_isPlayable = true;
            }
            m_prevRow = rowToLoad;
            yield return null;
        }
        /// <summary>
        /// Skips loading ahead to rowIndex by creating filler rows, then loads one real row. No
        /// fillers are made if the load cursor is already at or past rowIndex.
        /// </summary>
        public IEnumerator StartLoadAtSpecificRow(int rowIndex)
        {
            //create filler rows up to the specific row index
            while (m_nextRowToLoadIndex < rowIndex)
            {
                CreateNextRow(true);
            }

            // Cleared so that loading the real row at rowIndex does not attach the last filler;
            // the real row itself is attached by the next load call.
            m_prevRow = null;
            yield return LoadNextRowIterable();

            // Same trim as in the constructor, run after the new row is created so that row counts
            // toward the window.
            while (GetNumberOfLoadedRows() > GetNumberOfRowsLeftBehind() + GetNumberOfRowsInAdvance())
            {
                FunctionUtils.ExecuteIterable(UnloadRowIterable());
            }

            yield return null;
        }
        /// <summary>
        /// Simulated twin of LoadNextRowIterable: the row comes from the scaffold's simulation
        /// path, and attachment gets mapSimulation instead of null.
        /// </summary>
        public IEnumerator SimulateLoadNextRowIterable(MapGenerationSimulation mapSimulation)
        {
            //load next generation row
            BiomeRow rowToLoad = SimulateCreateNextRow(mapSimulation);

            //attach previous row and mark the map as playable once valid:
            if (m_prevRow != null)
            {
                //attach to biome row
                yield return m_prevRow.AttachIterable(mapSimulation);

                m_isPlayable = true;
            }
            m_prevRow = rowToLoad;
            yield return null;
        }

        public IEnumerator UnloadRowIterable()
        {
            // The post-increment advances the back of the window, while the row object stays in
            // m_rows. Indexing past the list throws, which CanUnloadRow guards against.
            yield return m_rows[m_nextRowToUnloadIndex++].UnloadIterable(null);
        }
        public IEnumerator SimulateUnloadRowIterable(MapGenerationSimulation mapSimulation)
        {
            yield return m_rows[m_nextRowToUnloadIndex++].UnloadIterable(mapSimulation);
        }
        public void UnloadAllRows()
        {
            // Runs each non-null row's unload synchronously, visiting every row in m_rows
            // regardless of the unload cursor.
            foreach (var row in m_rows)
            {
                if(row != null)
                {
                    FunctionUtils.ExecuteIterable(row.UnloadIterable(null));
                }
            }
            // Moves the cursor to the end. Because m_nextRowToLoadIndex always equals
            // m_rows.Count, the loaded count becomes zero and CanUnloadRow returns false.
            m_nextRowToUnloadIndex = m_rows.Count;
        }
        public void OnDrawGizmos()
        {
            foreach (BiomeRow row in m_rows)
            {
                row.OnDrawGizmos();
            }
        }
        public bool CheckDestroyedGObjs(List<GameObject> outDestroyedObjects)
        {
            bool foundDestroyed = false;
            // Doesn't stop at the first hit, so every row gets to append its destroyed objects to
            // the output list.
            foreach (BiomeRow row in m_rows)
            {
                if (row.CheckDestroyedGObjs(outDestroyedObjects))
                {
                    foundDestroyed = true;
                }
            }
            return foundDestroyed;
        }

        private BiomeRow CreateNextRow(bool isFiller)
        {
            BiomeRow row;

            // Uses the load cursor as the new row's index, which keeps row indices strictly
            // increasing along the list.
            row = m_scaffold.CreateRow(m_nextRowToLoadIndex, isFiller);
            m_rows.Add(row);
            m_readOnlyRows.Add(row);
            m_nextRowToLoadIndex++;
            return row;
        }

        private BiomeRow SimulateCreateNextRow(MapGenerationSimulation mapSimulation)
        {
            BiomeRow row = m_scaffold.SimulateCreateRow(m_nextRowToLoadIndex, mapSimulation);

            m_rows.Add(row);
            m_readOnlyRows.Add(row);
            m_nextRowToLoadIndex++;
            return row;
        }
    }
}
