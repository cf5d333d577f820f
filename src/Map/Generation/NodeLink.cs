/*
 * Describes a connection from a start node index to an end node index in one row of the map, and
 * rolls its road event counts and route at construction. Each road event category gets one of four
 * quantities: an override value; -1 when the category is not prerolled; 0 when the biome data
 * rules out events for this row; or a rolled count scaled by the run's spawn multiplier.
 * UpdatePrerolledRoadEventQtys later re-rolls the prerolled quantities that are not overridden.
 * The lane is attached afterwards through SetLane.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Map.Generation.Overrides;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Rules;
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Map.Generation
{
    public class NodeLink : IComparable<NodeLink>
    {
        public readonly int m_startIndex;
        public readonly int m_endIndex;
        public readonly int m_row;

        /// <summary>
        /// Not written to JSON, so a link loaded from JSON has no lane until SetLane is called.
        /// </summary>
        [DontSerializeToJson]
        private Lane m_lane;
        
        private RouteDefinition m_Route;

        /// <summary>
        /// One slot per RoadEventCategory; -1 means no prerolled quantity, which is what
        /// HasPrerolledQty tests for.
        /// </summary>
        private List<int> m_roadEventQtys = ListUtils.Create(RoadEventCategory.SIZE.EnumValue, -1);

        /// <summary>
        /// Records the categories whose quantity came from a ConnectionOverride, so
        /// UpdatePrerolledRoadEventQtys leaves them alone. Not written to JSON, so it is empty
        /// after loading.
        /// </summary>
        [DontSerializeToJson]
        private HashSet<int> m_overriddenRoadEventQtys = new HashSet<int>();

        public NodeLink() { } //use only if serializing from client

        /// <summary>
        /// The end index is taken from the override's GetIndex.
        /// </summary>
        public NodeLink(int startIndex, ConnectionOverride connectionOverride, Biome.BiomeData biomeData,
            NodeLink previousRowNodeLink, int rowIndex, int qtyOfRows, IRandomIdentifierContainer randomIdentifier) 
            : this(startIndex, connectionOverride.GetIndex(), connectionOverride, biomeData, previousRowNodeLink, rowIndex, qtyOfRows, randomIdentifier)
        {
            
        }
        public NodeLink(int startIndex, int endIndex, Biome.BiomeData biomeData,
            NodeLink previousRowNodeLink, int rowIndex, int qtyOfRows, IRandomIdentifierContainer randomIdentifier) 
            : this(startIndex, endIndex, null, biomeData, previousRowNodeLink, rowIndex, qtyOfRows, randomIdentifier)
        {
        }

        private NodeLink(int startIndex, int endIndex, ConnectionOverride connectionOverride, Biome.BiomeData biomeData,
            NodeLink previousRowNodeLink, int rowIndex, int qtyOfRows, IRandomIdentifierContainer randomIdentifier)
        {
            m_startIndex = startIndex;
            m_endIndex = endIndex;
            m_row = rowIndex;

            // Roll Road Events for this link
            for (int i = 0; i < RoadEventCategory.SIZE.EnumValue; ++i)
            {
                RoadEventCategory category = CustomEnum<RoadEventCategory>.Cast(i);

                // An override applies even to categories that are not prerolled, and it skips both
                // the roll and the row check.
                if (connectionOverride != null && connectionOverride.SpecifiesRoadEventQty(category))
                {
                    m_roadEventQtys[category.EnumValue] = connectionOverride.GetRoadEventQty(category);
                    m_overriddenRoadEventQtys.Add(category.EnumValue);
                    continue;
                }
                else if (!category.m_isPrerolled)
                {
                    continue;
                }

                RoadEventGenerationData generationData = biomeData.GetRoadEventGenerationData(category);

                // Stored as 0 rather than -1, so HasPrerolledQty reports true for this category
                // with nothing to spawn.
                if (!generationData.ShouldGenerateRoadEvents(rowIndex, qtyOfRows))
                {
                    m_roadEventQtys[category.EnumValue] = 0;
                    continue;
                }

                float statMultiplier = RunManager.GetEditorSafeRunStatValue(RunStatType.MAP_GENERATION_ROAD_EVENT_SPAWN_MULTIPLIER, category.GetName());
                float numEvents = generationData.RollNumberOfEvents(randomIdentifier);
                // For example, a rolled 2 with a multiplier of 1.5 stores 3 events.
                m_roadEventQtys[category.EnumValue] = (numEvents * statMultiplier).RoundToInt();

            }

            // Roll Special Route for this link
            var biome = Library.Library<string, Biome.BiomeDefinition>.Instance.GetLibraryElement(biomeData.GetBiomeType().GetName());
            RouteType desiredRouteType = null;
            RouteType previousRouteType = null;
            // An override's route type is used on its own, with previousRouteType left null. The
            // previous row link's route is consulted only when there is no override, and that link
            // must already have rolled its route.
            if (connectionOverride != null) // Check override
            {
                desiredRouteType = connectionOverride.GetRouteType();
            }
            else if (previousRowNodeLink != null)
            {
                previousRouteType = previousRowNodeLink.Route.m_RouteType;
            }
            m_Route = RouteCalculation.RollRoute(biome, desiredRouteType, previousRouteType, rowIndex, qtyOfRows, randomIdentifier);
        }

        /// <summary>
        /// Orders links by start index, then by end index; o must not be null.
        /// </summary>
        public int CompareTo(NodeLink o)
        {
            if (m_startIndex == o.m_startIndex) {
                return m_endIndex.CompareTo(o.m_endIndex);
            }
            return m_startIndex.CompareTo(o.m_startIndex);
        }

        public void UpdatePrerolledRoadEventQtys(Biome.BiomeData biomeData, int rowIndex, int qtyOfRows, IRandomIdentifierContainer randomIdentifier)
        {
            for (int i = 0; i < RoadEventCategory.SIZE.EnumValue; ++i)
            {
                RoadEventCategory category = CustomEnum<RoadEventCategory>.Cast(i);

                if (!category.m_isPrerolled || m_overriddenRoadEventQtys.Contains(category.EnumValue))
                {
                    continue;
                }

                RoadEventGenerationData generationData = biomeData.GetRoadEventGenerationData(category);
                // Unlike the constructor, a row where events are not generated keeps its existing
                // quantity instead of being reset to 0.
                if (!generationData.ShouldGenerateRoadEvents(rowIndex, qtyOfRows))
                {
                    continue;
                }

                float statMultiplier = RunManager.GetEditorSafeRunStatValue(RunStatType.MAP_GENERATION_ROAD_EVENT_SPAWN_MULTIPLIER, category.GetName());
                float numEvents = generationData.RollNumberOfEvents(randomIdentifier);
                m_roadEventQtys[category.EnumValue] = (numEvents * statMultiplier).RoundToInt();

            }
        }

        public bool HasPrerolledQty(RoadEventCategory category)
        {
            return m_roadEventQtys[category.EnumValue] >= 0;
        }

        public int GetRoadEventQty(RoadEventCategory category)
        {
            return m_roadEventQtys[category.EnumValue];
        }

        /// <summary>
        /// Writes directly without touching the override set, so a later
        /// UpdatePrerolledRoadEventQtys can replace this value for a prerolled category.
        /// </summary>
        public void SetRoadEventQty(RoadEventCategory category, int qty)
        {
            m_roadEventQtys[category.EnumValue] = qty;
        }

        public Lane GetLane() { return m_lane; }
        public void SetLane(Lane lane) { m_lane = lane; }

        /// <summary>
        /// True when one link starts strictly after the other and ends strictly before it. For
        /// example, 0→1 and 1→0 cross, while 0→1 and 0→2 share a start and do not.
        /// </summary>
        public bool IsCrossing(NodeLink o) {
            return m_startIndex > o.m_startIndex && m_endIndex < o.m_endIndex || o.m_startIndex > m_startIndex && o.m_endIndex < m_endIndex;
        }

        /// <summary>
        /// Compares the lane's endpoints by reference, so SetLane must have been called first.
        /// </summary>
        public bool IsLink(MapObjectNode from, MapObjectNode to) {
            return m_lane.GetFromNode() == from && m_lane.GetToNode() == to;
        }

        public RouteDefinition Route => m_Route;
    }
}
