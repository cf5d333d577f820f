/*
 * How an actor's death is presented, ranging from none to an in-line zoom-in.
 */
namespace Assets.Code.Actor
{
    public enum DeathPresentationType
    {
        None,
        Standard,
        Detach,
        InLineZoomIn
    }
}
