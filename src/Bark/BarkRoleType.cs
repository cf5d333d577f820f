/*
 * Roles an actor fills when a bark is triggered.
 */
namespace Assets.Code.Bark
{
    public enum BarkRoleType
    {
        PERFORMER,
        TARGET,
        OBSERVING_PERFORMER,
        OBSERVING_TARGET,
        COUNT
    }
}
