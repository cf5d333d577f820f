/*
 * Queues that act-outs can run on; COUNT gives their number.
 */
namespace Assets.Code.ActOut
{
    public enum ActOutQueueType
    {
        COMBAT,
        BANTER,
        STORY,
        INN,
        COUNT
    }
}
