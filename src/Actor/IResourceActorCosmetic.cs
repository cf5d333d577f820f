/*
 * Exposes the display name of a cosmetic actor resource.
 */
namespace Assets.Code.Actor
{
    public interface IResourceActorCosmetic
    {
        string ActorName { get; }
    }
}
