/*
 * Keeps a single main installer in Globals and drives it through editor and play-mode events.
 * CreateMainInstaller reuses an existing installer of the requested type, or uninstalls one of
 * another type and builds a replacement through reflection. Script reloads reset Globals.
 * Subsystem registration reruns a loader that has already finished, and quitting uninstalls loaded
 * non-main installers. Installers created outside play mode are marked so they are not saved. The
 * play-mode and scene-save hooks do nothing.
 */
using System;
using UnityEngine;
using LoadingSequencer.Src;

public struct PersistentInstallerExperimentalPlaymodeWorkflow : IInstallerWorkflow
{
    public void CreateMainInstaller(Type type, Action callback)
    {
        // Request a new installer
        if (!Globals.MainInstaller.IsNULL() && Globals.MainInstaller.GetType() != type)
        {
            // A loaded installer of a different type is torn down and cleared here, so the null
            // check below builds its replacement.
            RedExternal.RedDebug.Log(Assets.Code.Utils.TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, "Requested a new installer from " + Globals.MainInstaller.GetType().Name + " to " + type.Name, null);
            Globals.MainInstaller.Uninstall(true);
            Globals.MainInstaller = null;
        }

        if (Globals.MainInstaller.IsNULL())
        {
            RedExternal.RedDebug.Log(Assets.Code.Utils.TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, "[" + type.Name + "] requested", null);
            // The type must expose a public static Create method that takes no parameters. If it
            // does not, GetMethod returns null and Invoke throws. A result that is not an
            // IMainInstaller is stored as null.
            Globals.MainInstaller = type.GetMethod("Create", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .Invoke(null, null) as IMainInstaller;

            OnMainInstallerCreated(Globals.MainInstaller);
        }

        // The callback runs whether the installer was reused or newly created.
        callback?.Invoke();
    }

    public void OnReloadScripts()
    {
        RedExternal.RedDebug.Log(Assets.Code.Utils.TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, "Reset Globals From Script Reload", null);
        Globals.ResetGlobals();
    }

    /// <summary>
    /// With no main installer, there is nothing to restart.
    /// </summary>
    public void OnSubsystemRegistration()
    {
        if (Globals.MainInstaller.IsNULL())
        {
            return;
        }

        var loadSequencer = Globals.MainInstaller.Loader as LoadSequencer;
        if(loadSequencer != null)
        {
            // TotalCount above zero means work was queued, and RemainingCount of zero means it all
            // completed. Only then is the loader run again.
            if(loadSequencer.TotalCount > 0f && loadSequencer.RemainingCount == 0)
            {
                // Done Loading, notify installers to start up
                Globals.MainInstaller.Loader.Run("ExperimentalPlaymodeRestart");
            }
        }
    }

    public void OnApplicationQuit(IInstaller installer)
    {
        // The main installer is skipped, which leaves its cleanup to the main installer itself.
        if(installer.State == InstallerState.Loaded && !(installer is IMainInstaller))
        {
            // Auto Cleanup, Main does that
            installer.Uninstall(true);
        }
    }

    public void OnMainInstallerCreated(IMainInstaller installer)
    {
        // This applies only in edit mode to an installer that has already loaded.
        if (!Application.isPlaying && installer.State == InstallerState.Loaded)
        {
            var installMonoBehaviour = installer as MonoBehaviour;
            if (installMonoBehaviour != null)
            {
                // DontSave keeps the installer's whole hierarchy out of saved scenes.
                Assets.Code.Utils.GameObjectUtils.SetHideFlagsRecursively(installMonoBehaviour.gameObject, HideFlags.DontSave);
            }
        }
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
        // do nothing
    }

    public void OnScenePostSave(IMainInstaller mainInstaller)
    {
        // do nothing
    }
}
