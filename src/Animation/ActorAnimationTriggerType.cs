/*
 * Animation triggers an actor can receive: only DEATH, plus COUNT.
 */
namespace Assets.Code.Animation
{
    public enum ActorAnimationTriggerType
    {
        DEATH,
        COUNT
    }
}
