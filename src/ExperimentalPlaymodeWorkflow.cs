/*
 * Keeps a single main installer in Globals but replaces it when a different type is requested: the
 * current one is uninstalled and cleared before the new one is created through its public static
 * Create. Script reloads and subsystem registration both reset Globals, and a script reload also
 * resets InstallerRegister. On quit, loaded installers other than the main one uninstall
 * themselves. Entering play mode destroys the GameObject of a main installer that is loaded or
 * failed.
 */
using Assets.Code.Loading.Installers;
using Assets.Code.Utils;
using RedExternal;
using System;
using UnityEngine;

public struct ExperimentalPlaymodeWorkflow : IInstallerWorkflow
{
    public void CreateMainInstaller(Type type, Action callback)
    {
        // Example: Globals holds an installer of type A and B is requested, so A is uninstalled
        // and cleared, and the check below then creates B. A second request for B changes nothing.
        if (!Globals.MainInstaller.IsNULL() && Globals.MainInstaller.GetType() != type)
        {
            RedDebug.Log(TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, "Requested a new installer from " + Globals.MainInstaller.GetType().Name + " to " + type.Name);
            Globals.MainInstaller.Uninstall(true);
            Globals.MainInstaller = null;
        }
        if (Globals.MainInstaller.IsNULL())
        {
            RedDebug.Log(TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, $"[{type.Name}] requested");
            Globals.MainInstaller = type.GetMethod("Create", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).Invoke(null, null) as IMainInstaller;
            OnMainInstallerCreated(Globals.MainInstaller);
        }
        callback?.Invoke();
    }

    public void OnReloadScripts()
    {
        RedDebug.Log(TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, "Reset Globals From Script Reload");
        Globals.ResetGlobals();
        InstallerRegister.Reset();
    }
    public void OnSubsystemRegistration()
    {
        RedDebug.Log(TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, "Reset Globals From SubsystemRegistration");
        Globals.ResetGlobals();
    }
    public void OnApplicationQuit(IInstaller installer)
    {
        // Parses as (installer is IMainInstaller) == false, so the main installer is never
        // uninstalled here.
        if (installer.State == InstallerState.Loaded && installer is IMainInstaller == false)
        {
            installer.Uninstall(true);
        }
    }
    public void OnMainInstallerCreated(IMainInstaller installer) { /* NOT USED! */ }
    public void OnEnterPlayMode(IMainInstaller mainInstaller)
    {
        // Failed installers are destroyed as well as loaded ones, so a failed attempt does not
        // linger into play mode.
        if (mainInstaller.State == InstallerState.Loaded || mainInstaller.State == InstallerState.Failed)
        {
            DestroyInstaller(mainInstaller);
        }
    }
    public void OnEnterEditMode(IMainInstaller mainInstaller) { /* NOT USED! */ }

    public void OnScenePreSave(IMainInstaller installer)
    {
        MonoBehaviourInstaller mono = installer as MonoBehaviourInstaller;
        if (mono != null && mono.isActiveAndEnabled)
        {
            mono.gameObject.SetHideFlagsRecursively(HideFlags.DontSave);
        }
    }
    public void OnScenePostSave(IMainInstaller mainInstaller)
    {
        MonoBehaviourInstaller mono = mainInstaller as MonoBehaviourInstaller;
        if (mono != null)
        {
            mono.gameObject.SetHideFlagsRecursively(HideFlags.None);
        }
    }

    private void DestroyInstaller(IInstaller installer)
    {
        // Only MonoBehaviourInstaller owns a GameObject; other installer kinds are not touched.
        MonoBehaviourInstaller mono = installer as MonoBehaviourInstaller;
        if (mono != null)
        {
            GameObjectUtils.UnityObjectDestroy(mono.gameObject);
        }
    }
}
