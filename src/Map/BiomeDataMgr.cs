/*
 * Keeps the scene's list of biome data assets, initializes each one when the singleton
 * initializes, and checks the list for null entries and repeated biome types. Other code then
 * looks biomes up by type, either directly or through a generation record. It also reads maxima
 * taken across every biome to size shared generation structures such as the row count, nodes per
 * row and spacing. Initialize must have run before lookups are relied on, since each biome's own
 * Initialize is called there.
 */
using System.Collections.Generic;

using Assets.Code.Grid;
using Assets.Code.Map.Generation.Biome;
using Assets.Code.Math;
using Assets.Code.Map.Generation;

using LoadingSequencer.Src;

using UnityEngine;

namespace Assets.Code.Map {
    public class BiomeDataMgr : Utils.SingletonMonoBehaviour<BiomeDataMgr> {

        /// <summary>
        /// Order matters: lookups return the first entry of a type, and Validate reports problems
        /// by their index in this list.
        /// </summary>
        [SerializeField]
        private List<BiomeData> m_biomeDatas = new List<BiomeData>();


        /// <summary>
        /// Runs the same setup as runtime initialization, but only when HasInstance(false) reports
        /// no instance.
        /// </summary>
        public void ForceInitializeForEditor() {
            if (!HasInstance(false)) {
                Initialize();
            }
        }

		[RunInMainThread]
		protected override void Initialize() {

			// Base setup runs first and the biomes are initialized next, so Validate runs last on
			// the fully prepared list.
			base.Initialize();

			foreach (BiomeData biomeData in m_biomeDatas) {
                biomeData.Initialize();
			}

            Validate();
        }

        public BiomeData GetBiomeData(BiomeGenerationData biomeGenData) {
            return GetBiomeData(biomeGenData.GetBiomeType());
        }

        /// <summary>
        /// Linear search that returns the first entry of the type. With duplicates the later
        /// entries are never returned, and a missing type gives null.
        /// </summary>
        public BiomeData GetBiomeData(BiomeType type) {
            foreach (BiomeData data in m_biomeDatas) {
                if (data.GetBiomeType() == type) {
                    return data;
                }
            }

            return null;
        }

        public RowSpacingGenerationData GetBiomeRowSpacing(BiomeGenerationData biomeGenData) {
            return GetBiomeRowSpacing(biomeGenData.GetBiomeType());
        }

        /// <summary>
        /// Null when no biome of this type is registered, so callers must check before use.
        /// </summary>
        public RowSpacingGenerationData GetBiomeRowSpacing(BiomeType type) {
            BiomeData biomeData = GetBiomeData(type);

            if(biomeData != null) {
                return biomeData.GetRowSpacing();
            }

            return null;
        }

        /// <summary>
        /// Bounds the rows any single biome can need: for each biome, rows behind plus rows ahead
        /// plus 2, times the sum of that biome's tallest row and the largest grid shape height.
        /// Example: 3 behind, 5 ahead, max row height 2 and largest shape 4 give (2 + 4) * 10 = 60,
        /// returned as 61 after the safeguard row if no biome needs more. An empty list returns 1.
        /// </summary>
        public int GetRequiredNumberOfRows() {
            int maxNbRows = 0;
            int maxRowHeight = GridShape.GetLargestHeight();

            foreach (BiomeData biomeData in m_biomeDatas) {
                int biomeRowCount = biomeData.GetNumberOfRowsLeftBehind() + 2  + biomeData.GetNumberOfRowsInAdvance();
                maxNbRows = MathUtils.Max((biomeData.GetMaxRowHeight() + maxRowHeight) * biomeRowCount, maxNbRows);
            }

            // Add 1 more row as a safeguard.
            ++maxNbRows;

            return maxNbRows;
        }

        public int GetMaxNumberOfNodesPerRow() {
            // Starts at 1, so the result is at least 1 even with no biomes.
            int maxNbNodes = 1;
            foreach (BiomeData biomeData in m_biomeDatas) {
                maxNbNodes = MathUtils.Max(maxNbNodes, biomeData.GetMaxNumberOfNodesPerRow());
            }
            return maxNbNodes;
        }

        public int GetMaxSideBuffer() {
            // Starts at 0, so an empty list yields 0; the following getters apply the same pattern
            // to other row spacing values.
            int maxSideBuffer = 0;
            foreach (BiomeData biomeData in m_biomeDatas) {
                maxSideBuffer = MathUtils.Max(biomeData.GetRowSpacing().GetSideBuffer(), maxSideBuffer);
            }
            return maxSideBuffer;
        }

        public int GetMaxAdditionalNodeSlots() {
            int maxAddNodeSlots = 0;
            foreach (BiomeData biomeData in m_biomeDatas) {
                maxAddNodeSlots = MathUtils.Max(biomeData.GetRowSpacing().GetAdditionalNodeSlots(), maxAddNodeSlots);
            }
            return maxAddNodeSlots;
        }

        public int GetMaxAdditionalLaneSlots() {
            int maxAddLaneSlots = 0;
            foreach (BiomeData biomeData in m_biomeDatas) {
                maxAddLaneSlots = MathUtils.Max(biomeData.GetRowSpacing().GetAdditionalLaneSlots(), maxAddLaneSlots);
            }
            return maxAddLaneSlots;
        }

        public int GetMaxDistBetweenLanes() {
            int distMax = 0;
            foreach (BiomeData biomeData in m_biomeDatas) {
                // Takes the largest upper bound (m_max) of the lane distance range over all
                // biomes.
                distMax = MathUtils.Max(biomeData.GetRowSpacing().GetDistBetweenLanes().m_max, distMax);
            }
            return distMax;
        }

        public int GetMaxDistBetweenNodes() {
            int distMax = 0;
            foreach (BiomeData biomeData in m_biomeDatas) {
                distMax = MathUtils.Max(biomeData.GetRowSpacing().GetDistBetweenNodes().m_max, distMax);
            }
            return distMax;
        }

        public int GetBiomeCount() {
            return m_biomeDatas.Count;
        }

        /// <summary>
        /// Returns the same list behind a read-only interface, not a copy.
        /// </summary>
        public IReadOnlyList<BiomeData> GetBiomeDatas() {
            return m_biomeDatas;
        }

        /// <summary>
        /// Only logs: nothing is removed or reordered, so a repeated type still resolves to its
        /// first entry in GetBiomeData.
        /// </summary>
        private void Validate() {
            int size = m_biomeDatas.Count;

            for ( int biomeIndex = 0; biomeIndex < size; ++biomeIndex ) {

                BiomeData biomeData = m_biomeDatas[biomeIndex];

                // Validate no entry is null.
                if (biomeData == null) {
                    Debug.LogError($"The {biomeIndex}th BiomeData in the BiomeDataMgr is null");
                    continue;
                }

                // Validate repeated types.
                for (int compIndex = biomeIndex + 1; compIndex < size; ++compIndex) {
                    BiomeData compBiomeData = m_biomeDatas[compIndex];

                    if (biomeData.GetBiomeType() == compBiomeData.GetBiomeType()) {
                        Debug.LogError("2 BiomeDatas have the same type of :" + biomeData.GetBiomeType().GetName());
                    }
                }
            }
        }
    }
}
