/*
 * Receives a parameterless notification for the start stage after scenes are loaded.
 */
namespace Assets.Code.Loading
{
	public interface IScenesLoadedStart
    {
        void OnScenesLoadedStart();
    }
}
