/*
 * Who takes additional damage: the performer, the target, or a front or back neighbour of either.
 */
namespace Assets.Code.Actor
{
    public enum AdditionalDamageActorType
    {
        PERFORMER,
        PERFORMER_NEIGHBOR_FRONT,
        PERFORMER_NEIGHBOR_BACK,
        TARGET,
        TARGET_NEIGHBOR_FRONT,
        TARGET_NEIGHBOR_BACK,
        COUNT
    }
}
