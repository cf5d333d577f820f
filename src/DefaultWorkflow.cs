/*
 * Creates the main installer at most once while Globals holds none, by calling a public static
 * Create on the requested type, and keeps an existing installer even if a different type is
 * requested. A loaded MonoBehaviour installer's GameObject is destroyed on entering play mode, and
 * its hierarchy is flagged DontSave only for the duration of a scene save. Globals are reset only
 * when the main installer itself quits.
 */
using Assets.Code.Utils;
using RedExternal;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public struct DefaultWorkflow : IInstallerWorkflow
{
    public void CreateMainInstaller(Type type, Action callback)
    {
        if (Globals.MainInstaller.IsNULL())
        {
            RedDebug.Log(TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, $"[{type.Name}] requested.");
            // The type must declare a public static parameterless Create returning an
            // IMainInstaller; any other return type makes the cast store null.
            Globals.MainInstaller = type.GetMethod("Create", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).Invoke(null, null) as IMainInstaller;
            OnMainInstallerCreated(Globals.MainInstaller);
        }
        // Runs whether or not an installer was created, so callers continue even when one already
        // existed; a null callback is skipped.
        callback?.Invoke();
    }

    // Force scene load validation.
    private IEnumerator CreateMainInstallerRoutine(Type type, Action callback)
    {
        yield return null;
        for (int i = 0; i < SceneManager.sceneCount; ++i)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            while (!scene.isLoaded)
            {
                yield return null;
            }
        }

        yield return null;
        if (Globals.MainInstaller.IsNULL())
        {
            RedDebug.Log(TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, $"[{type.Name}] requested.");
            Globals.MainInstaller = type.GetMethod("Create", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).Invoke(null, null) as IMainInstaller;
            OnMainInstallerCreated(Globals.MainInstaller);
        }

        callback();
    }

    public void OnReloadScripts() { /* NOT USED! */ }
    public void OnSubsystemRegistration() { /* NOT USED! */ }
    public void OnApplicationQuit(IInstaller installer)
    {
        // Quitting non-main installers leaves Globals untouched.
        if (installer is IMainInstaller)
        {
            Globals.ResetGlobals();
        }
    }
    public void OnMainInstallerCreated(IMainInstaller installer) { /* NOT USED! */ }
    public void OnEnterPlayMode(IMainInstaller mainInstaller)
    {
        // If the installer was previously loaded, destroy its object.
        if (mainInstaller.State == InstallerState.Loaded)
        {
            // Installers that are not MonoBehaviourInstaller have no GameObject and are left
            // alone.
            MonoBehaviourInstaller mono = mainInstaller as MonoBehaviourInstaller;
            if (mono != null)
            {
                GameObjectUtils.UnityObjectDestroy(mono.gameObject);
            }
        }
    }
    public void OnEnterEditMode(IMainInstaller mainInstaller) { /* NOT USED! */ }
    public void OnScenePreSave(IMainInstaller mainInstaller)
    {
        MonoBehaviourInstaller mono = mainInstaller as MonoBehaviourInstaller;
        // Inactive or disabled installers keep their flags and are saved normally.
        if (mono != null && mono.isActiveAndEnabled)
        {
            mono.gameObject.SetHideFlagsRecursively(HideFlags.DontSave);
        }
    }
    public void OnScenePostSave(IMainInstaller mainInstaller)
    {
        MonoBehaviourInstaller mono = mainInstaller as MonoBehaviourInstaller;
        // Clears flags on any MonoBehaviourInstaller, active or not, so every flag set in pre-save
        // is undone.
        if (mono != null)
        {
            mono.gameObject.SetHideFlagsRecursively(HideFlags.None);
        }
    }
}
