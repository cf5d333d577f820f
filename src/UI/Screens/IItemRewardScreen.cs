/*
 * Reward screen controls: a presenting flag, start and stop of a button-hold sound, and playback
 * keyed by unlock id.
 */
namespace Assets.Code.UI.Screens
{
    public interface IItemRewardScreen
    {
        bool IsPresenting { get; }
        void StartButtonHoldSfx();
        void StopButtonHoldSfx();
        void PlayRewardPresentation(string unlockId);
    }
}
