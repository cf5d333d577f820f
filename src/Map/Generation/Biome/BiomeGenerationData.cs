/*
 * Holds the seeded choice of a biome for generation. Its type, run length and row set index are
 * serialized, while the biome data, node generation data and row set configuration are looked up
 * again from a BiomeDataMgr. SetBiome stores the type and length and fetches at once. After
 * loading from JSON, FinalizeFromJson must run before use, because the looked-up fields are not
 * saved. Most other methods delegate to the fetched BiomeData and so need a successful fetch
 * first. BiomeGenerationOverride keeps a serialized list of these and fetches each one in
 * Initilize.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Combat.BattleConfiguration;
using Assets.Code.Game;
using Assets.Code.Grid;
using Assets.Code.Library;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Math;
using Assets.Code.Rendering.Lighting;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;
using UnityEngine;

namespace Assets.Code.Map.Generation.Biome
{
    /// <summary>
    /// Seeded Data for a specific biome generation
    /// This class MUST only ever cleanly:
    ///  - Serialize its internal data for persistent session save and restore
    ///  - Deserialize, and fetch its data from the BiomeDataMgr
    /// </summary>
    [Serializable]
    public class BiomeGenerationData
    {
        /// <summary>
        /// FetchData uses this to select the node generation data from the biome data.
        /// </summary>
        [SerializeField] private int m_runLength;

        [SerializeField] private SelectionBiomeType m_type = new SelectionBiomeType(BiomeType.CITY);

        [DontSerializeToJson] private BiomeData m_biomeData;
        [DontSerializeToJson] private NodeGenData m_nodeGenData;

        [DontSerializeToJson] private BiomeRowSetConfiguration m_biomeRowSetConfiguration;
        /// <summary>
        /// A value of -1 means no row set has been chosen yet. FetchData rolls one and stores it,
        /// so a saved index restores the same row set.
        /// </summary>
        [SerializeField] private int m_biomeRowSetConfigurationIndex = -1;

        /// <summary>
        /// Field initializers leave the type at CITY and the index at -1, with nothing fetched.
        /// </summary>
        private BiomeGenerationData()
        {
        }

        public BiomeGenerationData(BiomeType type, int runLength = 0)
        {
            SetBiome(type, runLength);
        }

        public void FetchData()
        {
            FetchData(SingletonMonoBehaviour<BiomeDataMgr>.Instance);
        }

        private void FetchData(BiomeDataMgr mgr)
        {
            m_biomeData = mgr.GetBiomeData(m_type);
            m_nodeGenData = m_biomeData.GetRunLengthNodeGenData(m_runLength);
            var rowSetConfigurations = m_biomeData.GetRowSetConfigurations();
            // For example, with three row sets an index of -1 is rolled from the BIOME random
            // stream to 0, 1 or 2, while a restored index of 5 is logged and reset to 0.
            if (m_biomeRowSetConfigurationIndex == -1)
                m_biomeRowSetConfigurationIndex = RandomContainer.UpTo(RandomIdentifier.BIOME, rowSetConfigurations.Count);
            else if (m_biomeRowSetConfigurationIndex >= rowSetConfigurations.Count)
            {
                Debug.LogError(string.Format(
                    "BiomeGenerationData: Invalid m_biomeRowSetConfigurationIndex {0} resetting to 0",
                    m_biomeRowSetConfigurationIndex));
                m_biomeRowSetConfigurationIndex = 0;
            }

            // With an empty configuration list nothing is assigned, and m_biomeRowSetConfiguration
            // keeps its previous value.
            if (m_biomeRowSetConfigurationIndex < rowSetConfigurations.Count)
                m_biomeRowSetConfiguration = rowSetConfigurations[m_biomeRowSetConfigurationIndex];
        }


        public BiomeData GetBiomeDataRef()
        {
            return m_biomeData;
        }

        public NodeGenData GetNodeGenDataRef()
        {
            return m_nodeGenData;
        }

        public BiomeRowSetConfiguration GetBiomeRowSetConfiguration()
        {
            return m_biomeRowSetConfiguration;
        }

        public BiomeType GetBiomeType()
        {
            return m_type;
        }

        public int GetRunLength()
        {
            return m_runLength;
        }

        /// <summary>
        /// Only stores the index and returns it; the configuration itself changes on the next
        /// FetchData.
        /// </summary>
        public int SetBiomeRowSetConfigurationIndex(int index)
        {
            return m_biomeRowSetConfigurationIndex = index;
        }

        public void SetBiome(BiomeType type, int runLength)
        {
            m_type = type;
            m_runLength = runLength;
            // The running singleton is used when present. Otherwise the manager is found even if
            // inactive, then loaded from its addressable prefab, and data is fetched from
            // whichever one was found.
            if (SingletonMonoBehaviour<BiomeDataMgr>.HasInstance(false))
            {
                FetchData();
                return;
            }

            // Fetch the manager incase it is turned off
            var mgrPrefab =
                UnityEngine.Object.FindObjectOfType<BiomeDataMgr>(true);
            if (mgrPrefab == null)
            {
                var managerPrefabObject = AddressableUtils.LoadAsset<GameObject>("Systems/BiomeDataMgr.prefab");
                if (managerPrefabObject != null)
                    mgrPrefab = managerPrefabObject.GetComponentInChildren<BiomeDataMgr>(true);
            }

            if (mgrPrefab != null)
            {
                // The fetched data comes from the inactive or prefab manager found here, not from
                // a running singleton.
                FetchData(mgrPrefab);
                return;
            }

            Debug.LogError(
                "Could not find a BiomeDataMgr resource with a BiomeDataMgr attached to it");
        }

        public void PreloadBiomeData()
        {
            // Reads the row set configuration's name, so FetchData must have assigned one before
            // this is called.
            Debug.Log($"BiomeGenerationData: Preloading Biome: {m_type.GetName()} Run Length: {m_runLength} Row Set: {m_biomeRowSetConfiguration.name}");
            m_biomeData.PreloadAddressables(false, true);
        }

        public void UnloadBiomeData()
        {
            m_biomeData.UnloadAddressables();
        }

        public CustomShape GetActiveStageCoachShape()
        {
            return m_biomeData.GetActiveStageCoachShape();
        }

        public CustomShape GetActiveShape(ActiveShapeType activeShapeType)
        {
            return m_biomeData.GetActiveShape(activeShapeType);
        }

        public float GetActiveShapeOffset(ActiveShapeType activeShapeType)
        {
            return m_biomeData.GetActiveShapeOffset(activeShapeType);
        }

        public bool IsReadyToLoad()
        {
            return m_biomeData.IsLoaded();
        }

        /// <summary>
        /// Reports whether preloading has started, not whether it has finished.
        /// </summary>
        public bool IsUnloadable()
        {
            return m_biomeData.HasStartedPreloading();
        }

        #region BiomeBackgroundProceduralProps

        public IReadOnlyList<GridShapeDescription> GetOrderedRoadGridShapeDescriptions()
        {
            return m_biomeData.GetOrderedRoadGridShapeDescriptions();
        }

        public IReadOnlyList<TileRoadBhv> GetOrderedRoadTiles()
        {
            return m_biomeData.GetOrderedRoadTiles();
        }


        public IReadOnlyList<GridShapeDescription> GetOrderedDecorGridShapeDescriptions()
        {
            return m_biomeData.GetOrderedDecorGridShapeDescriptions();
        }
        
        public IReadOnlyList<TileDecorBhv> GetOrderedDecorTiles()
        {
            return m_biomeData.GetOrderedDecorTiles();
        }


        public IReadOnlyList<TileSkirtBhv> GetOrderedSkirt1Tiles()
        {
            return m_biomeData.GetOrderedSkirt1Tiles();
        }

        public IReadOnlyList<GridShapeDescription> GetOrderedSkirt1GridShapeDescriptions()
        {
            return m_biomeData.GetOrderedSkirt1GridShapeDescriptions();
        }

        public IReadOnlyList<TileSkirtBhv> GetOrderedSkirt2Tiles()
        {
            return m_biomeData.GetOrderedSkirt2Tiles();
        }

        public IReadOnlyList<GridShapeDescription> GetOrderedSkirt2GridShapeDescriptions()
        {
            return m_biomeData.GetOrderedSkirt2GridShapeDescriptions();
        }

        #endregion

        public int GetRequiredAfterRowBuffer(NodeType nodeType)
        {
            return m_biomeData.GetRequiredAfterRowBuffer(nodeType);
        }

        public int GetRequiredBeforeRowBuffer(NodeType nodeType)
        {
            return m_biomeData.GetRequiredBeforeRowBuffer(nodeType);
        }


        /// <summary>
        /// Creation and simulation both pass on the caller's random container, so the caller
        /// decides which random stream is consumed.
        /// </summary>
        public TileNodeBhv CreateNodeTile(NodeType nodeType, string nodeSubType,
            IRandomIdentifierContainer randomIdentifier)
        {
            return m_biomeData.CreateNodeTile(nodeType, nodeSubType, randomIdentifier);
        }

        public TileNodeBhv SimulateCreateNodeTile(NodeType nodeType,
            IRandomIdentifierContainer randomIdentifier)
        {
            return m_biomeData.SimulateCreateNodeTile(nodeType, randomIdentifier);
        }


        public IEnvironmentEffectContainer GetLighting(int seed)
        {
            return m_biomeData.GetLighting(seed);
        }

        public int RollLightingIndex(IRandomIdentifierContainer randomId)
        {
            return m_biomeData.RollLightingIndex(randomId);
        }

        /// <summary>
        /// Compares only the biome types; run length and row set index are ignored.
        /// </summary>
        public bool IsSame(BiomeGenerationData o)
        {
            return m_type.Equals(o.m_type);
        }

        public override string ToString()
        {
            return m_type.ToString();
        }

        /// <summary>
        /// Rebuilds the unsaved references from the saved type, length and index. A saved index
        /// keeps its row set instead of rolling again.
        /// </summary>
        public void FinalizeFromJson()
        {
            // This data is not serialized, fetch it
            FetchData();
        }
    } // Class

    /// <summary>
    /// Serialized list of biome generation entries. Initilize must run after loading so that each
    /// entry fetches the data its serialization leaves out.
    /// </summary>
    [Serializable]
    public class BiomeGenerationOverride
    {
        [SerializeField]
        private List<BiomeGenerationData> m_overridenBiomes = new List<BiomeGenerationData>();
        public void Initilize()
        {
            foreach (BiomeGenerationData overriddenBiome in m_overridenBiomes)
            {
                overriddenBiome.FetchData();
            }
        }

        public int GetNumberOfOverridenBiomes() { return m_overridenBiomes.Count; }

        /// <summary>
        /// The index is not checked here, so it must be below GetNumberOfOverridenBiomes.
        /// </summary>
        public BiomeGenerationData GetOverriddenBiome(int index) { return m_overridenBiomes[index]; }
    }
} // Namespace
