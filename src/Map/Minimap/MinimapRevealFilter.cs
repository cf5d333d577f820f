/*
 * Decides by random roll whether a minimap icon or link is revealed. One chance is stored per node
 * type and per route type, indexed by enum value. The parameterless constructor reads the chances
 * from the run's scouting stats. The other gives a single chance to the listed types, or to every
 * type when a list is null, and zero to the rest.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Game;
using Assets.Code.Map.Generation;
using Route = Assets.Code.Map.Generation.Route;
using Assets.Code.Math;
using Assets.Code.Run;
using Assets.Code.Utils;

namespace Assets.Code.Map.Minimap
{
    public class MinimapRevealFilter : IMinimapRevealFilter
    {
        /// <summary>
        /// Indexed by NodeType enum value, with one entry for every value below SIZE; the route
        /// list works the same way for route types.
        /// </summary>
        private List<float> m_revealChances = new List<float>();
        private List<float> m_routeTypeRevealChances = new List<float>();

        public MinimapRevealFilter()
        {
            for (int i = 0; i < NodeType.SIZE.EnumValue; ++i)
            {
                NodeType type = CustomEnum<NodeType>.Cast( i );
                float chance = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue( RunStatType.SCOUT_NODE_CHANCE, type.GetName() );
                m_revealChances.Add( chance );
            }
            for (int i = 0; i < Route.RouteType.SIZE.EnumValue; ++i)
            {
                Route.RouteType type = CustomEnum<Route.RouteType>.Cast( i );
                float chance = SingletonMonoBehaviour<RunBhv>.Instance.RunManager.GetStatValue( RunStatType.SCOUT_ROUTE_CHANCE, type.GetName() );
                m_routeTypeRevealChances.Add( chance );
            }
        }

        /// <summary>
        /// Types left out of a non-null list get 0, and a null list applies revealChance to every
        /// type.
        /// </summary>
        public MinimapRevealFilter( float revealChance,
                                    IReadOnlyList<NodeType> revealNodeTypes,
                                    IReadOnlyList<Route.RouteType> revealRouteTypes )
        {
            for (int i = 0; i < NodeType.SIZE.EnumValue; ++i)
            {
                float nodeChance = revealChance;
                NodeType type = CustomEnum<NodeType>.Cast( i );
                if (revealNodeTypes != null && !revealNodeTypes.Contains( type ))
                {
                    nodeChance = 0.0f;
                }
                m_revealChances.Add( nodeChance );
            }
            for (int i = 0; i < Route.RouteType.SIZE.EnumValue; ++i)
            {
                float routeChance = revealChance;
                Route.RouteType type = CustomEnum<Route.RouteType>.Cast( i );
                if (revealRouteTypes != null && !revealRouteTypes.Contains( type ))
                {
                    routeChance = 0.0f;
                }
                m_routeTypeRevealChances.Add( routeChance );
            }
        }

        public bool ShouldReveal( MinimapIcon icon )
        {
            NodeType type = icon.GetNodeType();
            // Reveals when the MINIMAP_GEN roll is below the type's chance: a roll of 0.4 reveals
            // against a chance of 0.5 but not against 0.3.
            return RandomContainer.GetValue( RandomIdentifier.MINIMAP_GEN ) < m_revealChances[type.EnumValue];
        }

        public bool ShouldReveal( MinimapLink link )
        {
            Route.RouteType type = link.RouteDef.m_RouteType;
            return RandomContainer.GetValue( RandomIdentifier.MINIMAP_GEN ) < m_routeTypeRevealChances[type.EnumValue];
        }
    }
}
