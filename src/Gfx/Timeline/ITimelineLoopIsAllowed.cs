/*
 * Lets an object report, through one read-only flag, whether a timeline may loop.
 */
namespace Assets.Code.Gfx.Timeline
{
    public interface ITimelineLoopIsAllowed
    {
        bool IsTimelineLoopAllowed { get; }
    }
}
