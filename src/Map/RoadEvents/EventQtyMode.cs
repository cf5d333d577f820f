/*
 * How the number of road events is set: by density, at random, or as a constant.
 */
namespace Assets.Code.Map.RoadEvents
{
    public enum EventQtyMode
    {
        DENSITY,
        RANDOM,
        CONSTANT
    }
}
