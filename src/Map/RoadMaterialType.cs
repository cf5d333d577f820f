/*
 * Fixed set of road surface kinds built as custom enum values. The constructor is private, so the
 * fourteen static fields are the only instances. Each carries a lowercase name and a numeric
 * material id from 0 to 13.
 */
using Assets.Code.Utils;
using Assets.Code.Utils.Attributes;

namespace Assets.Code.Map {
    public class RoadMaterialType : CustomEnum<RoadMaterialType> {
        [StaticInitializer]
        public static RoadMaterialType STONE = new RoadMaterialType("STONE".ToLowerInvariant(), 0);
        public static RoadMaterialType MUD = new RoadMaterialType("MUD".ToLowerInvariant(), 1);
        public static RoadMaterialType WOOD = new RoadMaterialType("WOOD".ToLowerInvariant(), 2);
        public static RoadMaterialType SNOW = new RoadMaterialType("SNOW".ToLowerInvariant(), 3);
        public static RoadMaterialType DIRT = new RoadMaterialType("DIRT".ToLowerInvariant(), 4);
        public static RoadMaterialType CAVE_PLANKS = new RoadMaterialType("CAVE_PLANKS".ToLowerInvariant(), 5);
        public static RoadMaterialType INKFIRE = new RoadMaterialType("INKFIRE".ToLowerInvariant(), 6);
        public static RoadMaterialType PUDDLES = new RoadMaterialType("PUDDLES".ToLowerInvariant(), 7);
        public static RoadMaterialType STONE_WITH_LEAVES = new RoadMaterialType("STONE_WITH_LEAVES".ToLowerInvariant(), 8);
        public static RoadMaterialType DOCKS = new RoadMaterialType("DOCKS".ToLowerInvariant(), 9);
        public static RoadMaterialType SAND = new RoadMaterialType("SAND".ToLowerInvariant(), 10);
        public static RoadMaterialType SLUDGE = new RoadMaterialType("SLUDGE".ToLowerInvariant(), 11);
        public static RoadMaterialType STRAW = new RoadMaterialType("STRAW".ToLowerInvariant(), 12);
        public static RoadMaterialType ROUGH_ROAD = new RoadMaterialType("ROUGH_ROAD".ToLowerInvariant(), 13);

        /// <summary>
        /// Distinct per value, counting up in declaration order.
        /// </summary>
        public readonly int m_materialId;

        private RoadMaterialType(string name, int materialId) : base(name) {
            m_materialId = materialId;
        }
    }
}
