/*
 * Keys for sorting actors, by name or by class name.
 */
namespace Assets.Code.Actor
{
    public enum ActorSortType
    {
        NAME,
        CLASS_NAME,
        COUNT
    }
}
