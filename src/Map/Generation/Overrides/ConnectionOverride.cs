/*
 * Describes one link from a node to a node in the next row, chosen by index, with a route type and
 * optional per-category road event counts. A count of -1 (SYSTEM_OVERRIDE) leaves the count to
 * generation. Callers check SpecifiesRoadEventQty before reading GetRoadEventQty.
 */
using System;
using Assets.Code.Map.Generation.Route;
using Assets.Code.Map.RoadEvents;
using Assets.Code.Utils.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Code.Map.Generation.Overrides
{
    [Serializable]
    public class ConnectionOverride
    {
        /// <summary>
        /// Any negative count is treated as unspecified, because the checks test for values &gt;=
        /// 0.
        /// </summary>
        public const int SYSTEM_OVERRIDE = -1;
        
        /// <summary>
        /// Position of the target node within the next row.
        /// </summary>
        [SerializeField]
        private int m_indexOfNext;
        
        [Space(10)]
        [SerializeField]
        private SelectionRouteType m_routeType = default;

        [Space(10)]
        [SerializeField]
        private int m_objectRoadEvents = SYSTEM_OVERRIDE;
        
        [SerializeField]
        private int m_banterRoadEvents = SYSTEM_OVERRIDE;
        
        [SerializeField]
        private int m_ambushRoadEvents = SYSTEM_OVERRIDE;
        
        /// <summary>
        /// Used only by serialization.
        /// </summary>
        private ConnectionOverride()
        {
            
        }
        /// <summary>
        /// Only the target index is set, so the route type is default and every road event count
        /// stays SYSTEM_OVERRIDE.
        /// </summary>
        public ConnectionOverride(int i)
        {
            m_indexOfNext = i;
        }

        public int GetIndex()
        {
            return m_indexOfNext;
        }

        public RouteType GetRouteType()
        {
            // Unwraps the serialized selection through SelectionCustomEnum<RouteType> to reach the
            // plain enum.
            return (RouteType) (SelectionCustomEnum<RouteType>)m_routeType;
        }

        public bool SpecifiesRoadEventQty(RoadEventCategory category)
        {
            if (category == RoadEventCategory.OBJECTS)
            {
                return m_objectRoadEvents >= 0;
            }
            if (category == RoadEventCategory.BANTER)
            {
                return m_banterRoadEvents >= 0;
            }
            if (category == RoadEventCategory.AMBUSH)
            {
                return m_ambushRoadEvents >= 0;
            }
            // ROUTE never has a quantity in a connection.
            if (category == RoadEventCategory.ROUTE)
            {
                return false;
            }

            Debug.LogError("Unhandled RoadEventCategory " + category);
            return false;
        }

        /// <summary>
        /// Returns -1 for an unspecified category. ROUTE and unknown categories log an error and
        /// return 0.
        /// </summary>
        public int GetRoadEventQty(RoadEventCategory category)
        {
            if (category == RoadEventCategory.OBJECTS)
            {
                return m_objectRoadEvents;
            }
            if (category == RoadEventCategory.BANTER)
            {
                return m_banterRoadEvents;
            }
            if (category == RoadEventCategory.AMBUSH)
            {
                return m_ambushRoadEvents;
            }

            Debug.LogError("Unhandled RoadEventCategory " + category);
            return 0;
        }
    }
}
