using LoadingSequencer.Src;

/// <summary>
/// Creates the systems and sets up their resolvers; Loader runs after both are done.
/// </summary>
public interface IInstaller
{
    /// <summary>
    /// Loading controller meant to run after <see cref="IInstaller.Systems"/> created and resolvers set up.
    /// </summary>
    ILoadSequencer Loader { get; }

    SystemsContainer Systems { get; }

    InstallerState State { get; }

    void SetupSystemResolvers();

    /// <summary>
    /// unregister decides whether the installer is also unregistered.
    /// </summary>
    void Uninstall(bool unregister);
}

public interface IMainInstaller : IInstaller
{
    UnityEngine.Transform SystemsRoot { get; }
}

/// <summary>
/// Failed is a final state, separate from Loaded.
/// </summary>
public enum InstallerState
{
    None,
    Loading,
    Loaded,
    Failed,
}
