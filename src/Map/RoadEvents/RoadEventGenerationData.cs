/*
 * Holds serializable settings for where road events are placed along a road and how many are
 * created. Placement is distance-based or percent-based; quantity comes from density, a constant
 * or a randomizer. Inspector fields are shown according to the active mode. Generation code reads
 * values through getters, checks ShouldGenerateRoadEvents for each row, and calls
 * GetTargetNumberOfEvents, or RollNumberOfEvents ahead of time for random quantities. The
 * randomizer is initialised lazily, so whichever of those two methods runs first fixes the value
 * passed to its Init.
 */
using Assets.Code.Math;
using Assets.Code.Math.Randomizer;
using Assets.Code.Utils.Attributes;
using UnityEngine;

using static Assets.Code.Utils.Attributes.ComparisonType;
using static Assets.Code.Utils.Attributes.DisablingType;

namespace Assets.Code.Map.RoadEvents
{
    [System.Serializable]
    public class RoadEventGenerationData
    {
        /// <summary>
        /// This constructor sets only five values. Every other field keeps its initializer, and
        /// both mode enums stay at their default values.
        /// </summary>
        public static RoadEventGenerationData MAP_OVERRIDE_DEFAULT_GENERATION_DATA = new RoadEventGenerationData(5, 0.2f, 0.08f, 1.5f, 1.5f);

        [SerializeField]
        private EventPositionMode m_eventPositionMode;

        /// <summary>
        /// Distance-mode fields are drawn only when m_eventPositionMode is DISTANCE.
        /// </summary>
        [Conditional("m_eventPositionMode", EQUALS, EventPositionMode.DISTANCE, DONT_DRAW, false)]
        [SerializeField]
        private float m_approxSlotsPerCell = 5.0f;

        [Conditional("m_eventPositionMode", EQUALS, EventPositionMode.DISTANCE, DONT_DRAW, false)]
        [Range(0.0f, 1.0f)]
        [SerializeField]
        private float m_placementOffset = 0.2f;

        [Conditional("m_eventPositionMode", EQUALS, EventPositionMode.DISTANCE, DONT_DRAW, false)]
        [Range(0.0f, 100.0f)]
        [Tooltip("distance in number of cells")]
        [SerializeField]
        private float m_safeDistance = 1.5f;

        [Conditional("m_eventPositionMode", EQUALS, EventPositionMode.DISTANCE, DONT_DRAW, false)]
        [Range(0.0f, 100.0f)]
        [Tooltip("distance in number of cells")]
        [SerializeField]
        private float m_nodeSafeDistance = 2.5f;

        [Conditional("m_eventPositionMode", EQUALS, EventPositionMode.DISTANCE, DONT_DRAW, false)]
        [Range(0.0f, 100.0f)]
        [Tooltip("distance in number of cells")]
        [SerializeField]
        private float m_intersectionSafeDistance = 1.5f;

        [Conditional("m_eventPositionMode", EQUALS, EventPositionMode.DISTANCE, DONT_DRAW, false)]
        [Range(0.0f, 100.0f)]
        [Tooltip("distance in number of cells")]
        [SerializeField]
        private float m_roadEventSafeDistance = 0.0f;

        /// <summary>
        /// Percent-mode fields are drawn only when m_eventPositionMode is PERCENT.
        /// </summary>
        [Conditional("m_eventPositionMode", EQUALS, EventPositionMode.PERCENT, DONT_DRAW, false)]
        [Range(0.0f, 1.0f)]
        [SerializeField]
        private float m_roadPercentMin = 0.0f;

        [Conditional("m_eventPositionMode", EQUALS, EventPositionMode.PERCENT, DONT_DRAW, false)]
        [Range(0.0f, 1.0f)]
        [SerializeField]
        private float m_roadPercentMax = 1.0f;

        [Conditional("m_eventPositionMode", EQUALS, EventPositionMode.PERCENT, DONT_DRAW, false)]
        [Range(0.0f, 1.0f)]
        [Tooltip("note: if 0 only one spawn point will be created")]
        [SerializeField]
        private float m_roadPercentBetween = 0.0f;

        [SerializeField]
        private EventQtyMode m_eventQtyMode;

        /// <summary>
        /// Density is the share of a road's spawn points that get an event. GetTargetNumberOfEvents
        /// rounds it down.
        /// </summary>
        [Conditional("m_eventQtyMode", EQUALS, EventQtyMode.DENSITY, DONT_DRAW, false)]
        [Range(0.0f, 1.0f)]
        [SerializeField]
        private float m_density = 0.2f;

        [Conditional("m_eventQtyMode", EQUALS, EventQtyMode.CONSTANT, DONT_DRAW, false)]
        [SerializeField]
        private int m_qtyConstant = 1;
        /// <summary>
        /// Used only in RANDOM quantity mode, and initialised on first use by RollNumberOfEvents or
        /// GetTargetNumberOfEvents.
        /// </summary>
        [Conditional("m_eventQtyMode", EQUALS, EventQtyMode.RANDOM, DONT_DRAW, false)]
        [SerializeField]
        private CustomRandomizerInt m_qtyRandomizer;

        /// <summary>
        /// The exact row range that these two skip counts produce is computed in
        /// ShouldGenerateRoadEvents.
        /// </summary>
        [SerializeField]
        private int m_startingRowsToSkip = 0;

        [SerializeField]
        private int m_endingRowsToSkip = 0;

        public RoadEventGenerationData(float approxSlotsPerCell, float placementOffset, float density, float safeDistance, float nodeSafeDistance)
        {
            this.m_approxSlotsPerCell = approxSlotsPerCell;
            this.m_placementOffset = placementOffset;
            this.m_density = density;
            this.m_safeDistance = safeDistance;
            this.m_nodeSafeDistance = nodeSafeDistance;
        }

        public EventPositionMode GetEventPositionMode()
        {
            return m_eventPositionMode;
        }

        public float GetApproxSlotsPerCell()
        {
            return m_approxSlotsPerCell;
        }

        public float GetPlacementOffset()
        {
            return m_placementOffset;
        }

        public float GetDensity()
        {
            return m_density;
        }

        public float GetSafeDistance()
        {
            return m_safeDistance;
        }

        public float GetNodeSafeDistance()
        {
            return this.m_nodeSafeDistance;
        }

        public float GetIntesectionSafeDistance()
        {
            return this.m_intersectionSafeDistance;
        }

        public float GetRoadEventSafeDistance()
        {
            return this.m_roadEventSafeDistance;
        }

        public float GetRoadPercentMin()
        {
            return this.m_roadPercentMin;
        }

        public float GetRoadPercentMax()
        {
            return this.m_roadPercentMax;
        }

        public float GetRoadPercentBetween()
        {
            return this.m_roadPercentBetween;
        }

        /// <summary>
        /// Only a random quantity can be rolled before spawn points are known. Density needs the
        /// spawn point count, and a constant needs no roll.
        /// </summary>
        public bool IsQtyPrerollable()
        {
            return m_eventQtyMode == EventQtyMode.RANDOM;
        }

        /// <summary>
        /// Allowed rows are from the starting skip up to, but not including, qtyOfRows minus the
        /// ending skip minus 1, so even with an ending skip of zero the last row gets no events.
        /// Example: 10 rows, starting skip 1, ending skip 2 gives a bound of 7, so rows 1 to 6
        /// generate.
        /// </summary>
        public bool ShouldGenerateRoadEvents(int rowIndex, int qtyOfRows)
        {
            int indexBeforeLastRow = qtyOfRows - m_endingRowsToSkip - 1;
            return rowIndex >= m_startingRowsToSkip && rowIndex < indexBeforeLastRow;
        }

        public int GetStartingRowsToSkip()
        {
            return m_startingRowsToSkip;
        }

        public int GetEndingRowsToSkip()
        {
            return m_endingRowsToSkip;
        }

        //effectively precomputes the number of road events that will be generated
        public int RollNumberOfEvents(IRandomIdentifierContainer randomIdentifier)
        {
            if (!this.m_qtyRandomizer.IsInitialized())
            {
                this.m_qtyRandomizer.Init(0);
            }
            return this.m_qtyRandomizer.GetRandomValue(randomIdentifier);
        }

        /// <summary>
        /// Example: in DENSITY mode, 13 spawn points at density 0.2 give floor(2.6) = 2, and fewer
        /// than 5 points give 0. Any mode not handled below logs an error and returns 0.
        /// </summary>
        public int GetTargetNumberOfEvents(int numberOfSpawnPointsOnRoad, IRandomIdentifierContainer randomIdentifier)
        {
            if (m_eventQtyMode == EventQtyMode.DENSITY)
            {
                return Mathf.FloorToInt(numberOfSpawnPointsOnRoad * m_density);
            }
            else if (m_eventQtyMode == EventQtyMode.RANDOM)
            {
                if (!m_qtyRandomizer.IsInitialized())
                {
                    m_qtyRandomizer.Init(numberOfSpawnPointsOnRoad);
                }
                return m_qtyRandomizer.GetRandomValue(randomIdentifier);
            }else if (m_eventQtyMode == EventQtyMode.CONSTANT)
            {
                return m_qtyConstant;
            }
            else
            {
                Debug.LogError("Unhandled case for GetTargetNumberOfEvents");
                return 0;
            }
        }

        /// <summary>
        /// Returns true only in DISTANCE position mode.
        /// </summary>
        public bool GetRemoveRoadSpawnPointsInArea()
        {
            return m_eventPositionMode == EventPositionMode.DISTANCE;
        }
    }
}
