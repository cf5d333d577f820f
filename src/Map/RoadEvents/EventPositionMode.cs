/*
 * Selects whether a road event position is measured as a distance or as a percent.
 */
namespace Assets.Code.Map.RoadEvents
{
    public enum EventPositionMode
    {
        DISTANCE,
        PERCENT
    }
}
