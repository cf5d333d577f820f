/*
 * Hooks for an installer workflow: script reload, subsystem registration, main installer creation,
 * play and edit mode changes, scene saves and application quit.
 */
using System;

public interface IInstallerWorkflow
{
    void OnReloadScripts();
    void OnSubsystemRegistration();
    void CreateMainInstaller(Type type, Action callback);
    void OnApplicationQuit(IInstaller installer);
    void OnMainInstallerCreated(IMainInstaller installer);
    void OnEnterPlayMode(IMainInstaller mainInstaller);
    void OnEnterEditMode(IMainInstaller mainInstaller);
    void OnScenePreSave(IMainInstaller mainInstaller);
    void OnScenePostSave(IMainInstaller mainInstaller);
}
