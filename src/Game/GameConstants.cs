/*
 * Holds fixed world dimensions read through getters: a 10-unit tile, a 6-unit road, a tile scale
 * of 1 and a vehicle spawn height offset of 1.
 */
namespace Assets.Code.Game
{
    public static class GameConstants
    {
        // ---------------------------
        // CONSTANTS
        // ---------------------------
        private const float     DEFAULT_TILE_SIZE               = 10;
        private const float     DEFAULT_ROAD_RATIO              = 0.6f;

        //----------------------------
        // PROPERTIES
        //----------------------------
        public static float     ROAD_SIZE               { get { return 6 ; } }
        public static float     TILE_SIZE               { get { return DEFAULT_TILE_SIZE ; } }
        public static float     VEHICLE_SPAWN_Y_OFFSET  { get { return 1; } }
        public static float     TILE_SCALE              { get { return 1f; } }
    }
}
