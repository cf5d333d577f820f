/*
 * Hooks called at the start and end of a kill, given the dying and death actor resources.
 */
using Assets.Code.Actor;

namespace Assets.Code.Combat
{
    public interface IOnKill
    {
        void StartKill(ResourceActor dyingActor, ResourceActor deathActor);
        void EndKill(ResourceActor dyingActor, ResourceActor deathActor);
    }
}
