/*
 * Coordinates installer start-up through static state: one main installer, a list of pending
 * installer instances, a list of completed installer types and per-type completion callbacks. An
 * installer that finishes calls InvokeInstallCallbacks, which fires and drops callbacks for its
 * type, marks the type completed and removes the installer from the pending list. Removing the
 * last pending installer fires the one-shot all-installs-complete callbacks.
 * RegisterPostInstallerCallback runs the callback immediately if its target has already completed.
 * ResetGlobals and ResetInstallerInstances tear installers down and clear this state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Assets.Code.Utils;
using RedExternal;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

/// <summary>
/// Provides access to engine level globals. This is data that is required to be shared between the editor and play session
/// </summary>
public static class Globals
{
    public const string DEPENDENCY_MAP_FILE = "SystemStartDependencies.json";
    /// <summary>
    /// {0} is filled with the system name; the resource form omits the leading "Assets/".
    /// </summary>
    public const string SYSTEM_ASSET_PATH_FORMAT = "Assets/AddressableResources/Systems/{0}.prefab";
    public const string SYSTEM_RESOURCE_PATH_FORMAT = "AddressableResources/Systems/{0}.prefab";

    /// <summary>
    /// Set while the workflow is creating the main installer and cleared in the workflow's
    /// completion callback, so calls made in between do not start a second creation.
    /// </summary>
    private static bool s_creatingMainInstaller = false;
    public static IMainInstaller MainInstaller { get; set; }

    /// <summary>
    /// Multicast delegate that is fired once and then set to null, so each registration runs at
    /// most once.
    /// </summary>
    private static Action s_pendingInstallCompleteCallbacks;

    /// <summary>
    /// Custom install event callback,
    /// </summary>
    private static Dictionary<Type, Action> s_installCompletionCallbacks = new Dictionary<Type, Action>();

    /// <summary>
    /// Whether the unit tests are running or not. Last I checked there wasn't a way to check this.
    /// </summary>
    public static bool UnitTestRunning { get; set; }

    /// <summary>
    /// Holds types, not instances. Each completion appends its type, and UnregisterInstaller's
    /// List.Remove drops only one occurrence.
    /// </summary>
    private static List<Type> s_completedInstallers = new List<Type>();
    private static List<IInstaller> s_pendingInstallers = new List<IInstaller>();

    public static IInstallerWorkflow Workflow => default(DefaultWorkflow);

    public static void CreateMainInstaller<T>()
    {
        Type type = typeof(T);
        if (!typeof(IMainInstaller).IsAssignableFrom(type) || type.IsInterface)
        {
            Debug.LogError($"Attempted to create a MainInstaller from {type.Name} but it does not implement IMainInstaller");
        }

        // Ignored while a creation is in progress or once a main installer exists.
        if (!s_creatingMainInstaller && MainInstaller == null)
        {
            s_creatingMainInstaller = true;
            Workflow.CreateMainInstaller(type,
                                         () =>
                                         {
                                             s_creatingMainInstaller = false;
                                         });
        }
    }

    public static void RegisterPendingInstaller(IInstaller installer)
    {
        s_pendingInstallers.Add(installer);
    }

    public static void UnregisterInstaller(IInstaller installer)
    {
        if (s_pendingInstallers.Contains(installer))
        {
            s_pendingInstallers.Remove(installer);
        }

        Type type = installer.GetType();
        if (s_completedInstallers.Contains(type))
        {
            s_completedInstallers.Remove(type);
        }

        // Compares the main installer by reference, so only this exact instance clears
        // MainInstaller.
        if (MainInstaller == installer)
        {
            MainInstaller = null;
        }
    }

    public static void RegisterPendingInstallsCompleteCallback(Action callback)
    {
        // Listeners accumulate until the pending list is next emptied by InvokeInstallCallbacks.
        s_pendingInstallCompleteCallbacks += callback;
    }

    /// <summary>
    /// Attach a callback that will be invoked as soon as T has been installed
    /// </summary>
    public static void RegisterPostInstallerCallback<T>(Action callback, [CallerMemberName] string callerMemberName = "", [CallerFilePath] string callerFilePath = "") where T : IInstaller
    {
        Type installerType = typeof(T);
        // For main installer types, the check uses the live MainInstaller's state instead of the
        // completed list. If it is absent, not a T, or not yet Loaded, the callback is queued.
        if (typeof(IMainInstaller).IsAssignableFrom(installerType) && !installerType.IsInterface)
        {
            if (!MainInstaller.IsNULL() && MainInstaller is T && MainInstaller.State == InstallerState.Loaded)
            {
                // In this instance T === MainInstaller
                // and MainInstaller has already finished loading
                callback.Invoke();
                return;
            }
        }
        else if (s_completedInstallers.Contains(installerType))
        {
            callback.Invoke();
            return;
        }


        var fileName = System.IO.Path.GetFileNameWithoutExtension(callerFilePath);
        RedDebug.Log(TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG,
                     $"Registering for [{installerType.Name}] from [{fileName}.{callerMemberName}] playing={Application.isPlaying}");

        // The indexer getter throws for a missing key, so the entry is seeded with null before +=
        // combines the callback.
        if (!s_installCompletionCallbacks.ContainsKey(installerType))
        {
            s_installCompletionCallbacks.Add(installerType, null);
        }

        s_installCompletionCallbacks[installerType] += callback;
    }

    public static void InvokeInstallCallbacks<T>() where T : IInstaller
    {
        bool removedPendingInstaller = false;
        Action eventCallback;
        if (s_installCompletionCallbacks.TryGetValue(typeof(T), out eventCallback) && eventCallback != null)
        {
            eventCallback();
        }

        // The entry is removed after firing. Later registrations for a non-main type then take the
        // completed-list path and run at once.
        s_installCompletionCallbacks.Remove(typeof(T));
        s_completedInstallers.Add(typeof(T));

        // Only the first pending installer that is a T, including subclasses, is removed.
        for (int i = 0; i < s_pendingInstallers.Count; i++)
        {
            if (s_pendingInstallers[i] is T)
            {
                s_pendingInstallers.RemoveAt(i);
                removedPendingInstaller = true;
                break;
            }
        }

        // The all-complete callbacks fire only when this call removed an installer and left the
        // list empty; nulling them makes them one-shot.
        if (removedPendingInstaller && s_pendingInstallers.Count == 0)
        {
            s_pendingInstallCompleteCallbacks?.Invoke();
            s_pendingInstallCompleteCallbacks = null;
        }
    }

    /// <summary>
    /// Same sequence as the generic overload, but keyed by the installer's runtime type and
    /// removing this exact instance from the pending list.
    /// </summary>
    public static void InvokeInstallCallbacks(IInstaller installer)
    {
        Type type = installer.GetType();
        Action eventCallback;
        if (s_installCompletionCallbacks.TryGetValue(type, out eventCallback) && eventCallback != null)
        {
            eventCallback();
        }

        s_installCompletionCallbacks.Remove(type);
        s_completedInstallers.Add(installer.GetType());

        // List.Remove returns false for an installer that is not pending, so the all-complete
        // callbacks do not fire in that case.
        if (s_pendingInstallers.Remove(installer) && s_pendingInstallers.Count == 0)
        {
            s_pendingInstallCompleteCallbacks?.Invoke();
            s_pendingInstallCompleteCallbacks = null;
        }
    }

    public static void DebugLog()
    {
        StringBuilder builder = new StringBuilder();
        builder.AppendLine("DebugLogGlobals");
        builder.Append("CurrentInstaller=").AppendLine(MainInstaller != null ? MainInstaller.ToString() : "none");
        builder.Append("CurrentInstallerState=").AppendLine(MainInstaller != null ? MainInstaller.State.ToString() : "none");
        builder.Append("SystemCount=").AppendLine(MainInstaller != null ? MainInstaller.Systems.GetSystems().Count.ToString() : "none");

        foreach (KeyValuePair<Type, Action> kvp in s_installCompletionCallbacks)
        {
            builder.Append($"{kvp.Key}Listeners=").AppendLine((kvp.Value != null).ToString());
        }
    }

    public static void ResetGlobalsFromScriptReload()
    {
        Workflow.OnReloadScripts();
    }

    public static void ResetGlobals()
    {
        RedDebug.Log(TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, "Reset Globals");

        ResetInstallerInstances();

        UnitTestRunning = false;
        s_creatingMainInstaller = false;

        s_installCompletionCallbacks.Clear();
        s_completedInstallers.Clear();

        s_pendingInstallCompleteCallbacks = null;
    }

    /// <summary>
    /// The filter applies only to installers found in loaded scenes; the tracked MainInstaller is
    /// always torn down.
    /// </summary>
    public static void ResetInstallerInstances(Predicate<IMainInstaller> filter=null)
    {
        RedDebug.Log(TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, "Reset GameInstaller Instances");

        //Attempted cleanup from valid installer
        if (!MainInstaller.IsNULL())
        {
            var installer = MainInstaller;
            installer.Uninstall(false);

            // ensure we destroy any existing systems
            installer.Systems.DestroySystemInstances();

            UnregisterInstaller(installer);

            // destroy the installer gameobject
            GameObjectUtils.UnityObjectDestroy((installer as MonoBehaviour)?.gameObject);

            MainInstaller = null;
        }

        //Get main installer from installed scenes, uninstall where required
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            foreach (GameObject obj in scene.GetRootGameObjects())
            {
                IMainInstaller installer;
                if ((installer = obj.GetComponent<IMainInstaller>()) != null)
                {
                    if (filter == null || filter(installer))
                    {
                            // Exceptions are swallowed, so a failing installer does not stop
                            // cleanup of the remaining root objects and scenes.
                            try
                            {
                                installer.Uninstall(true);
                                // ensure we destroy any existing systems
                                installer.Systems.DestroySystemInstances();

                                MonoBehaviourInstaller monoInstaller = installer as MonoBehaviourInstaller;
                                // Only installers that are active and enabled have their
                                // GameObject destroyed.
                                if (monoInstaller != null && monoInstaller.isActiveAndEnabled)
                                {
                                    monoInstaller.gameObject.UnityObjectDestroy();
                                }
                            }
                            catch (Exception) {}
                    }
                }
            }
        }
        DebugLog();
    }

    public static void CreateGameInstaller()
    {

      // Only registers a log message for when GameInstaller completes; it does not create anything
      // itself.
      Globals.RegisterPostInstallerCallback<GameInstaller>(() =>
        {
          RedDebug.Log(TextBasedEditorPrefsBaseType.LOAD_SEQUENCER_TAG, "Game Installer Finished");
        });

    }

    /// <summary>
    /// SubsystemRegistration runs at the start of play, before the first scene loads.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    public static void OnSubsystemRegistration()
    {
        Workflow.OnSubsystemRegistration();
    }
}
