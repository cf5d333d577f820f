/*
 * Callback run when a debug loader finishes; it is given the debug game mode type.
 */
using Assets.Code.Game;

namespace Assets.Code.Debugging
{
    public interface IOnDebugLoaderComplete
    {
        void OnDebugLoaderComplete(GameModeType debugModeType);
    }
}
