/*
 * UI setup and teardown in three calls: PreInitUI, InitUI and DestroyUI.
 */
namespace Assets.Code.UI
{
    public interface IUiInitializable
    {
        void PreInitUI();
        void InitUI();
        void DestroyUI();
    }
}
