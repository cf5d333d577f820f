/*
 * Kinds of interaction a road event can have, with NONE as the last member.
 */
namespace Assets.Code.Map.RoadEvents
{
    public enum RoadEventInteractionType
    {
        OPT_IN,
        DRIVE_THROUGH,
        OBSTACLE,
        PARKING,
        RETRIGGER,
        NONE
    }
}
