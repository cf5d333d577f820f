/*
 * Receives a parameterless notification for the awake stage after scenes are loaded.
 */
namespace Assets.Code.Loading
{
    public interface IScenesLoadedAwake
    {
        void OnScenesLoadedAwake();
    }
}
