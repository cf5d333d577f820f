/*
 * Five lateral spawn slots, whose values rise from FAR_LEFT (0) to FAR_RIGHT (4).
 */
namespace Assets.Code.Map.RoadEvents
{
    public enum RoadEventSpawnLocation
    {
        FAR_LEFT,
        LEFT,
        CENTER,
        RIGHT,
        FAR_RIGHT
    }
}
