/*
 * Scriptable settings for map generation: a loaded-steps-per-second value, hardcoded biome
 * overrides, a map offset and an optional-biome threshold, plus column and row counts derived from
 * BiomeDataMgr limits. Initialize sorts the override list once, guarded by a non-serialized flag.
 * The override lookups rely on that order to return the highest-priority match. GetMapOffset calls
 * Initialize itself, but the override lookups don't, so Awake or an explicit Initialize call has
 * to come first.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Assets.Code.Game;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Utils;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Math;
using Assets.Code.Player;

namespace Assets.Code.Map.Generation
{
    public class MapGenerationData : ScriptableObject
    {
        [Space(10)]
        [Header("Dynamic Generation")]
        [SerializeField]
        private float m_loadedStepsPerSecond = 60;

        [Space(10)]
        [Header("Node Generation")]
        [SerializeField] private List<BiomeOverride> m_biomeHardcodedOverrides = new List<BiomeOverride>();

        // To layout the map differently
        [SerializeField] private UnityEngine.Vector2 m_mapOffset;

        // Might become specific to biomes, but for now this is the min required number of biomes
        [SerializeField] private int m_optionalMinBiomeTypicalCount;

        /// <summary>
        /// Not serialized, so it starts false after each load and the sort runs again.
        /// </summary>
        [NonSerialized] private bool m_initialized = false;
        /// <summary>
        /// Clears the flag so that the next Initialize call sorts again.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        private void ResetForExpPlayMode()
        {
            // To ensure a new seed value every time you enter exp play mode
            m_initialized = false;
        }
        private void Awake()
        {
            Initialize();
        }
        /// <summary>
        /// Required to be called after the generation of random seed, and deserialization of scriptable object, since those two will override changes here
        /// </summary>
        public void Initialize()
        {
            // Runs once per flag reset; the sort uses BiomeOverride's own ordering, which the
            // lookups below treat as priority.
            if (!m_initialized)
            {
                Debug.Log($"{this.name} - Initialized : {m_initialized}");
                m_initialized = true;
                m_biomeHardcodedOverrides.Sort();
            }
        }

        // Members - Interface
        public UnityEngine.Vector2 GetMapOffset()
        {
            Initialize();
            return m_mapOffset;
        }
        public bool GetIsOptionalBiomeValid(int biomeTypicalCount, int runTotalBiomeTypicalCount)
        {
            bool isOptionalBiomeValid = false;
            // Valid only while typicals remain and at least the minimum were visited. With a
            // minimum of 2 and a run total of 5, a count of 3 is valid, 1 is below the minimum,
            // and 5 has none left.
            if (biomeTypicalCount < runTotalBiomeTypicalCount)
            {
                // There are still typicals to visit
                isOptionalBiomeValid = biomeTypicalCount >= m_optionalMinBiomeTypicalCount;
            }
            return isOptionalBiomeValid;
        }

        /// <summary>
        /// Checked with IsConstraintsMet
        /// </summary>
        public bool HasHardcodedBiomeOverride(BiomeGenerationData genData)
        {
            // Priority Ordered List
            foreach (BiomeOverride biomeOverride in m_biomeHardcodedOverrides)
            {
                // The first match in sorted order wins; the test equals the one in
                // GetHardcodedBiomeOverride(genData), so a true result means that call finds an
                // override.
                if (genData.IsSame(biomeOverride.GetBiomeGenData()) && biomeOverride.IsConstraintMet())
                {
                    return true;
                }
            }
            return false;
        }
        public BiomeOverride GetHardcodedBiomeOverride(BiomeGenerationData genData, MapOverrideConditionType conditionType)
        {
            // Priority Ordered List
            foreach (BiomeOverride biomeOverride in m_biomeHardcodedOverrides)
            {
                // Same scan, filtered by a condition type; with no match it logs an error and
                // returns null.
                if (genData.IsSame(biomeOverride.GetBiomeGenData()) && biomeOverride.IsConstraintMet(conditionType))
                {
                    return biomeOverride;
                }
            }
            Debug.LogError("Could not find a valid hardcoded biome for " + genData.GetBiomeType().GetName() + " with condition " + conditionType.GetName());
            return null;
        }
        /// <summary>
        /// Checked with IsConstraintsMet
        /// </summary>
        public BiomeOverride GetHardcodedBiomeOverride(BiomeGenerationData genData)
        {
            // Priority Ordered List
            foreach (BiomeOverride biomeOverride in m_biomeHardcodedOverrides)
            {
                if (genData.IsSame(biomeOverride.GetBiomeGenData()) && biomeOverride.IsConstraintMet())
                {
                    return biomeOverride;
                }
            }
            Debug.LogError("Should always call HasHardcodedBiomeOverride before assuming one exists");
            return null;
        }

        // Members - Loading
        public float GetLoadedStepsPerSecond()
        {
            return m_loadedStepsPerSecond;
        }

        // Members - Biome Data
        public int GetRequiredNumberOfCols()
        {
            int maxNumberOfNodesPerRow = SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetMaxNumberOfNodesPerRow();
            int maxSideBuffer = SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetMaxSideBuffer();
            int maxNumNodes = SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetMaxAdditionalNodeSlots() + maxNumberOfNodesPerRow;
            int maxNumLanes = SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetMaxAdditionalLaneSlots() + (maxNumberOfNodesPerRow * 2) - 1;
            int maxDistBetweenLanes = SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetMaxDistBetweenLanes();
            int maxDistBetweenNodes = SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetMaxDistBetweenNodes();

            // Columns fit the wider of the node and lane layouts plus a side buffer on each edge.
            // Example: 3 nodes per row, 1 extra node slot and a node gap of 2 give 4 + 3*2 = 10; 0
            // extra lane slots give 3*2-1 = 5 lanes, and a lane gap of 1 gives 5 + 4 = 9; a side
            // buffer of 2 gives 4 + 10 = 14.
            int maxNodeSpace = maxNumNodes + (maxNumNodes - 1) * maxDistBetweenNodes;
            int maxLaneSpace = maxNumLanes + (maxNumLanes - 1) * maxDistBetweenLanes;
            return (maxSideBuffer * 2) + Mathf.Max(maxNodeSpace, maxLaneSpace);
        }
        public int GetRequiredNumberOfRows()
        {
            return SingletonMonoBehaviour<BiomeDataMgr>.Instance.GetRequiredNumberOfRows();
        }
    }
}
