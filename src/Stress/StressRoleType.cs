/*
 * Stress roles; COUNT is 4, the number of roles before it.
 */
namespace Assets.Code.Stress
{
    public enum StressRoleType
    {
        PERFORMER,
        TARGET,
        OBSERVING_PERFORMER,
        OBSERVING_TARGET,
        COUNT
    }
}
