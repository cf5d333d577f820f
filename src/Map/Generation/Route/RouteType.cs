/*
 * Defines a fixed set of route kinds as shared instances of a custom enum, each named by its
 * lowercased identifier, plus a serializable wrapper that holds one chosen kind and defaults to
 * SAFE.
 */
using Assets.Code.Utils.Attributes;
using Assets.Code.Utils;
using Assets.Code.Utils.Serialization;

namespace Assets.Code.Map.Generation.Route
{
    public class RouteType : CustomEnum<RouteType>
    {
        [StaticInitializer]
        public static readonly RouteType SAFE = new RouteType("SAFE".ToLowerInvariant());
        public static readonly RouteType ROUGH_PATCH = new RouteType("ROUGH_PATCH".ToLowerInvariant());
        public static readonly RouteType HAZARD = new RouteType("HAZARD".ToLowerInvariant());
        public static readonly RouteType COMBAT = new RouteType("COMBAT".ToLowerInvariant());
        public static readonly RouteType OBLIVION_TEAR = new RouteType("OBLIVION_TEAR".ToLowerInvariant());
        public static readonly RouteType SIZE = new RouteType("SIZE".ToLowerInvariant());

        /// <summary>
        /// Private, so the static fields above are the only instances.
        /// </summary>
        private RouteType(string name) : base(name) { }
    }
    [System.Serializable]
    public class SelectionRouteType : SelectionCustomEnum<RouteType>
    {
        public SelectionRouteType() : base(RouteType.SAFE)
        {
        }
        public SelectionRouteType(RouteType routeType) : base(routeType)
        {
        }

        /// <summary>
        /// Lets a RouteType be assigned wherever a SelectionRouteType is expected, building a new
        /// wrapper on each conversion.
        /// </summary>
        public static implicit operator SelectionRouteType(RouteType enumValue)
        {
            return new SelectionRouteType(enumValue);
        }
    }
}
