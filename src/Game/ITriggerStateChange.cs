/*
 * Receives a TriggerState either as a live change or as a value restored on load, through two
 * separate calls.
 */
namespace Assets.Code.Game
{
    public interface ITriggerStateChange
    {
        void SetTriggerState(TriggerState triggerState);
        void LoadTriggerState(TriggerState triggerState);
    }
}
