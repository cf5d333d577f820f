/*
 * Adds, removes and checks unlocks by their string id.
 */
namespace Assets.Code.Unlock
{
    public interface IUnlockContainer
    {
        void AddUnlock(string unlockId);
        void RemoveUnlock(string unlockId);
        bool GetIsUnlocked(string unlockId);
    }
}
