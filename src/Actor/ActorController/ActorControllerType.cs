/*
 * How an actor's actions are chosen: by input, at random, or by test controllers.
 */
using Assets.Code.Utils;

namespace Assets.Code.Actor.ActorController
{
    public enum ActorControllerType
    {
        INPUT,
        RANDOM,
        TEST,
        SEQUENTIAL_SKILL_TEST,
        COUNT
    }
}
