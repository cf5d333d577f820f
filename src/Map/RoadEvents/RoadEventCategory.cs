/*
 * Defines the fixed set of road event categories as a custom enum. Each category carries a
 * prerolled flag, a gizmo color, and whether spawn-point and safe-distance gizmos are drawn; among
 * the named categories only AMBUSH draws the safe-distance gizmo, and none is prerolled.
 */
using Assets.Code.Utils;
using UnityEngine;
using Assets.Code.Utils.Attributes;
namespace Assets.Code.Map.RoadEvents
{
    public class RoadEventCategory : CustomEnum<RoadEventCategory>
    {
        [StaticInitializer]
        public static readonly RoadEventCategory OBJECTS = new RoadEventCategory("Objects", false, Color.blue, true, false);
        public static readonly RoadEventCategory BANTER = new RoadEventCategory("Banter", false, Color.yellow, true, false);
        public static readonly RoadEventCategory AMBUSH = new RoadEventCategory("Ambush", false, Color.green, true, true);
        public static readonly RoadEventCategory ROUTE = new RoadEventCategory("Route", false, Color.magenta, true, false);

        public readonly bool m_isPrerolled;
        public readonly Color m_gizmoColor;
        public readonly bool m_drawSpawnPointGizmo;
        public readonly bool m_drawSafeDistanceGizmo;

        /// <summary>
        /// SIZE and NONE have no name, a clear color and no gizmos. RoadEventBhv holds NONE until
        /// Init runs.
        /// </summary>
        public static readonly RoadEventCategory SIZE = new RoadEventCategory(null, false, Color.clear,false,false);
        public static readonly RoadEventCategory NONE = new RoadEventCategory(null, false, Color.clear,false,false);

        private RoadEventCategory(string name, bool isPrerolled, Color gizmoColor, bool drawSpawnPointGizmo, bool drawSafeDistanceGizmo) : base(name)
        {
            m_isPrerolled = isPrerolled;
            m_gizmoColor = gizmoColor;
            m_drawSpawnPointGizmo = drawSpawnPointGizmo;
            m_drawSafeDistanceGizmo = drawSafeDistanceGizmo;
        }
    }
}
