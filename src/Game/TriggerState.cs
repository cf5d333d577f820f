/*
 * Trigger stages None, Triggered, Executed and Completed; None is value 0 and therefore the
 * default.
 */
namespace Assets.Code.Game
{
    public enum TriggerState
    {
        None,
        Triggered,
        Executed,
        Completed
    }

}
