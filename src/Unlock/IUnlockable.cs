/*
 * Content that can be tied to an UnlockDefinition, reports its unlock id and state, describes its
 * content and validates its unlock.
 */
namespace Assets.Code.Unlock
{
    public interface IUnlockable
    {
        string GetUnlockId();
        bool GetHasUnlock();
        bool GetIsUnlocked();

        void SetUnlock(UnlockDefinition unlockDefinition);

        string GetContentDescription();

        bool ValidateUnlock();
    }
}
