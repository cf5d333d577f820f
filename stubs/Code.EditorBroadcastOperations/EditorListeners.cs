// Stand-in for the maker's library Code.EditorBroadcastOperations: the listener interfaces through which the
// Unity editor tells scene objects about saves and play-mode changes. A player build never raises them.
namespace Code.EditorBroadcastOperations
{
    public interface IEditorBroadcastListener { }

    public interface IEditorScenePreSaveListener { void OnScenePreSave(); }

    public interface IEditorScenePostSaveListener { void OnScenePostSave(); }

    public interface IEditorExitingEditMode { void OnEditorExitingEditMode(); }

    public interface IEditorEnteredEditMode { void OnEditorEnteredEditMode(); }

    public interface IEditorExitingPlayMode { void OnEditorExitingPlayMode(); }

    public interface IEditorPlayModeChanged { void OnEditorPlayModeChanged(); }
}
