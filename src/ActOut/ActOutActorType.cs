/*
 * Roles an actor can take in an act-out; COUNT marks their number.
 */
namespace Assets.Code.ActOut
{
    public enum ActOutActorType
    {
        SELF,
        OTHER,
        PERFORMER,
        TARGET,
        PARTY,
        COUNT
    }
}
