/*
 * Ways to heal when an actor changes class; COUNT ends the list.
 */
namespace Assets.Code.Actor
{
    public enum ActorChangeClassHealType
    {
        MAX_HP,
        MAX_HP_DELTA,
        COUNT
    }
}
