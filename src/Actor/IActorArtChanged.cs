/*
 * Callback through which actor behaviours learn that a class's resource actor has loaded.
 */
namespace Assets.Code.Actor
{
    public interface IActorArtChanged
    {
        void OnClassLoaded(ActorBhv actorBhv, ResourceActor resourceActor);
    }
}
