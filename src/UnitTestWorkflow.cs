/*
 * Sets up installers for unit tests. CreateMainInstaller builds a new main installer on every
 * call. Each scene save hides an active scene installer from the saved file, and the next
 * post-save step restores its flags. The other hooks do nothing.
 */
using System;
using UnityEngine;

public struct UnitTestWorkflow : IInstallerWorkflow
{
    public void CreateMainInstaller(Type type, Action callback)
    {
        RedExternal.RedDebug.Log(Assets.Code.Utils.TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, "[" + type.Name + "] requested", null);
        // No existing installer is checked, uninstalled or reused. The type must expose a public
        // static Create method with no parameters.
        Globals.MainInstaller = type.GetMethod("Create", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
            .Invoke(null, null) as IMainInstaller;

        // Here OnMainInstallerCreated does nothing, so the new installer's hide flags are left as
        // they are.
        OnMainInstallerCreated(Globals.MainInstaller);

        callback?.Invoke();
    }

    public void OnReloadScripts()
    {
        // do nothing
    }

    public void OnSubsystemRegistration()
    {
        // do nothing
    }

    public void OnApplicationQuit(IInstaller installer)
    {
        // do nothing
    }

    public void OnMainInstallerCreated(IMainInstaller installer)
    {
        // do nothing
    }

    public void OnEnterPlayMode(IMainInstaller mainInstaller)
    {
        // do nothing
    }

    public void OnEnterEditMode(IMainInstaller mainInstaller)
    {
        // do nothing
    }

    public void OnScenePreSave(IMainInstaller mainInstaller)
    {
        var mainSceneInstaller = mainInstaller as MonoBehaviourInstaller;
        // Only an installer that is active and enabled is hidden. Any other installer is saved
        // normally.
        if (mainSceneInstaller != null && mainSceneInstaller.isActiveAndEnabled)
        {
            Assets.Code.Utils.GameObjectUtils.SetHideFlagsRecursively(mainSceneInstaller.gameObject, HideFlags.DontSave);
        }
    }

    public void OnScenePostSave(IMainInstaller mainInstaller)
    {
        var mainSceneInstaller = mainInstaller as MonoBehaviourInstaller;
        if (mainSceneInstaller != null)
        {
            // The flags are reset to None for any scene installer, whether or not the pre-save
            // step hid it.
            Assets.Code.Utils.GameObjectUtils.SetHideFlagsRecursively(mainSceneInstaller.gameObject, HideFlags.None);
        }
    }
}
