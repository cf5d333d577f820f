/*
 * Roles an actor plays when an affinity tick is triggered.
 */
namespace Assets.Code.Affinity
{
    public enum AffinityTickTriggerRoleType
    {
        PARTICIPATING,
        PARTICIPATING_SELF,
        OBSERVING_PERFORMER,
        OBSERVING_TARGET,
        COUNT
    }
}
